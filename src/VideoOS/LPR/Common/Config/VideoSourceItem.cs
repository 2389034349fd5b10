/*
 * Wraps a platform Item for an LPR camera and turns its string properties into typed settings.
 * CameraFQID, CountryModules, RecognitionSettings and StoppingCriterion are rebuilt from
 * Properties on every read. They go through the Get helpers, which parse and fall back to a
 * default. DeserializeItem builds an Item from XML and hands it to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using VideoOS.Platform;

namespace VideoOS.LPR.Common.Config
{
    /// <summary>
    /// An LPR camera configured on the LPR server. Its settings are the item's string properties, read
    /// with the invariant culture; an absent or unreadable value gives the default.
    /// </summary>
    public class VideoSourceItem : Item, IVideoSourceConfig
    {
        /// <summary>
        /// Takes the FQID and name from item and copies its properties into a new dictionary.
        /// Adding or changing keys on either item afterwards does not touch the other.
        /// </summary>
        public VideoSourceItem(Item item)
            : base(item.FQID, item.Name)
        {
            Properties = new Dictionary<string, string>(item.Properties);
        }

        /// <summary>The camera the LPR camera analyses (property CameraId).</summary>
        public FQID CameraFQID
        {
            // The camera is looked up on this item's server; with no FQID the server id is null. A
            // missing or unreadable CameraId gives Guid.Empty as the object id.
            get { return new FQID(FQID == null ? null : FQID.ServerId, Guid.Empty, GetGuid("CameraId"), FolderType.No, Kind.Camera); }
        }

        /// <summary>The configured countries (property CountryModules, comma separated).</summary>
        public string[] CountryModules
        {
            // " DK, SE ,,NL" gives DK, SE and NL, with empty entries dropped. A missing property
            // gives an empty array, because the empty string splits into one empty entry.
            get { return GetString("CountryModules").Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).ToArray(); }
        }

        public RecognitionSettings RecognitionSettings
        {
            get
            {
                // Each is null unless the property holds exactly that many numbers. So
                // "10,20,300,200" gives a 300 by 200 area at (10,20), while "10,20" gives
                // RectangleF.Empty.
                float[] area = GetFloats("Area", 4);
                float[] maskSize = GetFloats("MaskSize", 2);
                byte[] mask;
                try
                {
                    // A missing Mask is the empty string, which decodes to an empty array. Text
                    // that is not valid base64 throws and also ends as an empty array.
                    mask = Convert.FromBase64String(GetString("Mask"));
                }
                catch (FormatException)
                {
                    mask = new byte[0];
                }
                // Absent or unreadable values give a character height of 15 to 50, angle 0, and
                // not flipped or inverted. The int cast truncates MaskSize, so "640.7,480" gives
                // 640 by 480.
                return new RecognitionSettings
                {
                    Area = area == null ? RectangleF.Empty : new RectangleF(area[0], area[1], area[2], area[3]),
                    Mask = mask,
                    MaskSize = maskSize == null ? Size.Empty : new Size((int)maskSize[0], (int)maskSize[1]),
                    MinHeight = GetFloat("MinHeight", 15),
                    MaxHeight = GetFloat("MaxHeight", 50),
                    Angle = GetFloat("Angle", 0),
                    Flipped = GetBool("Flipped"),
                    Inverted = GetBool("Inverted")
                };
            }
        }

        public StoppingCriterion StoppingCriterion
        {
            get
            {
                // Integer settings are read as floats and truncated, so a TimeLimit of "1500.9"
                // gives 1500. The defaults are 1000, 75, 1 plate, 30, not interlaced and 10.
                return new StoppingCriterion
                {
                    TimeLimit = (int)GetFloat("TimeLimit", 1000),
                    MinConfidence = GetFloat("MinConfidence", 75),
                    MaxPlates = (int)GetFloat("MaxPlates", 1),
                    RejectConfidence = GetFloat("RejectConfidence", 30),
                    Interlaced = GetBool("Interlaced"),
                    FrameRate = GetFloat("FrameRate", 10)
                };
            }
        }

        /// <summary>
        /// Reads an item serialized as &lt;VideoSourceItem Id="guid" Name="name"&gt; with one
        /// &lt;Property Key="key" Value="value"/&gt; a property; null for input it cannot read.
        /// </summary>
        public static VideoSourceItem DeserializeItem(string serializedItem)
        {
            try
            {
                // Malformed text throws XmlException. A null input throws ArgumentNullException,
                // which is an ArgumentException. Both are caught below and give null.
                XElement element = XElement.Parse(serializedItem);
                XAttribute id = element.Attribute("Id");
                // element.Name is compared as an XName with no namespace, so a root in any
                // namespace is refused.
                if (element.Name != "VideoSourceItem" || id == null)
                {
                    return null;
                }
                // new Guid throws FormatException for an Id that is not a Guid, which returns
                // null. The FQID has no server id and the LPR camera kind, and a missing Name
                // becomes empty.
                var item = new Item(new FQID(null, Guid.Empty, new Guid(id.Value), FolderType.No, Constants.LPRVideoSourceKind), (string)element.Attribute("Name") ?? string.Empty);
                foreach (XElement property in element.Elements("Property"))
                {
                    string key = (string)property.Attribute("Key");
                    string value = (string)property.Attribute("Value");
                    // A missing attribute casts to null. One incomplete Property rejects the whole
                    // item rather than being skipped. A repeated Key keeps its last Value.
                    if (key == null || value == null)
                    {
                        return null;
                    }
                    item.Properties[key] = value;
                }
                return new VideoSourceItem(item);
            }
            catch (Exception e) when (e is XmlException || e is FormatException || e is ArgumentException)
            {
                return null;
            }
        }

        private string GetString(string name)
        {
            string value;
            // A missing key or a null value gives the empty string, so every parser below gets
            // non-null text and its default applies.
            return Properties.TryGetValue(name, out value) && value != null ? value : string.Empty;
        }

        private Guid GetGuid(string name)
        {
            Guid value;
            return Guid.TryParse(GetString(name), out value) ? value : Guid.Empty;
        }

        private float GetFloat(string name, float defaultValue)
        {
            float value;
            // NumberStyles.Float with the invariant culture accepts "1.5", "-2" and "1e3" but not
            // "1,5" or thousands separators.
            return float.TryParse(GetString(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        private bool GetBool(string name)
        {
            bool value;
            // Accepts "true" or "false" in any case. Any other text reads as false.
            return bool.TryParse(GetString(name), out value) && value;
        }

        /// <summary>A comma separated list of exactly count numbers, or null.</summary>
        private float[] GetFloats(string name, int count)
        {
            // A missing property splits into one empty part, which fails to parse and gives null.
            // "1,2,3" with count 4 parses but fails the length check below.
            string[] parts = GetString(name).Split(',');
            float[] values = new float[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                {
                    return null;
                }
            }
            return values.Length == count ? values : null;
        }
    }
}
