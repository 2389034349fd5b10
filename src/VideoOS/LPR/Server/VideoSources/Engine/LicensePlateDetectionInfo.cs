/*
 * Turns one text recognition message from the engine into a plate reading, using one regular
 * expression held by each instance. The constructor either fills every field from a match or
 * throws ArgumentException, so a caller never gets a half-filled object. The video source raises
 * no event for a reading whose confidence is zero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Security.Policy;
using System.Text.RegularExpressions;
using System.Timers;
using VideoOS.LPR.Common.WCF.DataContracts;

namespace VideoOS.LPR.Server.VideoSources.Engine
{
    /// <summary>
    /// One plate reading parsed from a recognition message of the form plate [confidence]
    /// &lt;country,style&gt; (char height) {(x,y)...}.
    /// </summary>
    class LicensePlateDetectionInfo
    {
        /// <summary>
        /// The time comes from the caller, not from the message text.
        /// </summary>
        public DateTime Time { get; set; }
        public string RegistrationNumber { get; set; }
        /// <summary>
        /// This stays zero when the bracketed value is zero; the video source drops such readings.
        /// </summary>
        public float Confidence { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// This is an empty string when the message has no comma part, because an unmatched group's
        /// Value is empty.
        /// </summary>
        public string Style { get; set; }
        public float CharacterHeight { get; set; }

        public Point[] BoundingBox { get; set; }

        /// <summary>
        /// Up to four corner points are captured; a fourth group repeated with * keeps only its
        /// last match.
        /// </summary>
        private Regex regex = new Regex(@"^(?<plate>\S+)\s+\[(?<confidence>\d+(\.\d+)?)\]\s+\<(?<country>\S+?)(,(?<style>\S+))?\>\s+\((?<charHeight>\d+(\.\d+)?)\)\s+" +
                                        @"{(\((?<x1>\d+(\.\d+)?),(?<y1>\d+(\.\d+)?)\))?(\((?<x2>\d+(\.\d+)?),(?<y2>\d+(\.\d+)?)\))?" +
                                        @"(\((?<x3>\d+(\.\d+)?),(?<y3>\d+(\.\d+)?)\))?(\((?<x4>\d+(\.\d+)?),(?<y4>\d+(\.\d+)?)\))*}$");

        public LicensePlateDetectionInfo(DateTime time, string message)
        {
            Time = time;

            // For example, "AB123 [87.5] <XYZ,1> (22) {(10,20)(110,20)(110,60)(10,60)}" gives
            // plate AB123, confidence 87.5, country XYZ, style 1, character height 22 and four
            // points.
            Match m = regex.Match(message);
            if (m.Success)
            {
                float f;
                List<Point> boundingBox = new List<Point>();
                RegistrationNumber = m.Groups["plate"].Value;
                // Culture-invariant parsing so a dot is always the decimal separator whatever the
                // server locale.
                if (Single.TryParse(m.Groups["confidence"].Value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out f))
                    Confidence = f;
                Country = m.Groups["country"].Value;
                Style = m.Groups["style"].Value;
                if (Single.TryParse(m.Groups["charHeight"].Value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out f))
                    CharacterHeight = f;
                float x, y;
                // A corner is added only when both of its coordinates parse. An absent group has
                // an empty Value, so TryParse fails and that point is skipped. Points that are
                // present keep their order.
                if (Single.TryParse(m.Groups["x1"].Value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out x) &&
                    Single.TryParse(m.Groups["y1"].Value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out y))
                    boundingBox.Add(new Point{X = x, Y = y});
                if (Single.TryParse(m.Groups["x2"].Value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out x) &&
                    Single.TryParse(m.Groups["y2"].Value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out y))
                    boundingBox.Add(new Point { X = x, Y = y });
                if (Single.TryParse(m.Groups["x3"].Value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out x) &&
                    Single.TryParse(m.Groups["y3"].Value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out y))
                    boundingBox.Add(new Point { X = x, Y = y });
                if (Single.TryParse(m.Groups["x4"].Value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out x) &&
                    Single.TryParse(m.Groups["y4"].Value, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out y))
                    boundingBox.Add(new Point { X = x, Y = y });
                // The box holds only the corners that were present, so it may have 0 to 4 points.
                BoundingBox = boundingBox.ToArray();
            }
            else
                throw new ArgumentException(@"The parameter does not match the required pattern.", "message");
        }
    }
}
