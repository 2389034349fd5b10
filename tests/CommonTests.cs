/*
 * Unit tests of the common LPR helpers that need no running server. They cover the round trip of
 * the server login settings through the registry, how VideoSourceItem turns string properties into
 * typed settings and falls back to defaults, which serialized forms DeserializeItem accepts or
 * refuses, and how LPRServiceStatusHelper ranks service and camera errors into an error, a warning
 * and a status text. The static constructor calls TestEnvironment.Init before the first test of
 * the class runs.
 */
using System;
using System.Drawing;
using System.Globalization;
using Microsoft.Win32;
using VideoOS.LPR.Common;
using VideoOS.LPR.Common.Config;
using VideoOS.LPR.Common.UI.LPRServiceStatus;
using VideoOS.LPR.Common.WCF.DataContracts;
using VideoOS.Platform;
using Xunit;

namespace LPR.Tests
{
	public class CommonTests
	{
		/// <summary>
		/// A static constructor runs once per test class, so TestEnvironment.Init has been called
		/// before any test here reads the registry or builds items.
		/// </summary>
		static CommonTests()
		{
			TestEnvironment.Init();
		}

		[Fact]
		public void ServerInfoIsReadBackWithThePasswordEncrypted()
		{
			// Writes the settings through the helper and then reads each part back through its
			// properties: the address and port parts are split off the stored URI, here
			// "mgmt.example" and 8081.
			LPRServerRegistryHelper.UpdateServerInfo(new Uri("http://mgmt.example:8081/"), "operator", "s3cret");

			Assert.Equal(new Uri("http://mgmt.example:8081/"), LPRServerRegistryHelper.ServerUri);
			Assert.Equal("mgmt.example", LPRServerRegistryHelper.GetAddressPart(LPRServerRegistryHelper.ServerUri));
			Assert.Equal(8081, LPRServerRegistryHelper.GetPortPart(LPRServerRegistryHelper.ServerUri));
			Assert.Equal("operator", LPRServerRegistryHelper.ServerUserName);
			Assert.Equal("s3cret", LPRServerRegistryHelper.ServerPassword);
			// Reads the raw registry value, bypassing the helper, to check that the password is
			// not stored in clear text even though ServerPassword gives "s3cret" back.
			string stored = (string)Registry.LocalMachine.OpenSubKey(@"SOFTWARE\VideoOS\LPR\Server").GetValue("ServerPassword");
			Assert.DoesNotContain("s3cret", stored);
			// Two reads of LPRServerId must give the same value.
			Assert.Equal(LPRServerRegistryHelper.LPRServerId, LPRServerRegistryHelper.LPRServerId);
		}

		/// <summary>
		/// Properties come as alternating key and value, for example ("MinHeight", "12.5"); an odd
		/// count would throw at properties[i + 1]. The item has no server, an empty parent and a
		/// fresh object id, with the LPR video source kind that VideoSourceItem expects.
		/// </summary>
		static VideoSourceItem Item(params string[] properties)
		{
			var item = new Item(new FQID(null, Guid.Empty, Guid.NewGuid(), FolderType.No, Constants.LPRVideoSourceKind), "Gate");
			for (int i = 0; i < properties.Length; i += 2)
			{
				item.Properties[properties[i]] = properties[i + 1];
			}
			return new VideoSourceItem(item);
		}

		[Fact]
		public void VideoSourceItemReadsItsProperties()
		{
			Guid camera = Guid.NewGuid();
			// The values show the tolerated forms: " DNK, SWE,," gives exactly DNK and SWE, so
			// entries are trimmed and empty ones dropped; Area is x, y, width, height; "true" and
			// "True" both count as true.
			var item = Item("CameraId", camera.ToString(), "CountryModules", " DNK, SWE,,", "Area", "0.1,0.2,0.5,0.25",
				"MinHeight", "12.5", "Flipped", "true", "TimeLimit", "800", "MinConfidence", "60", "FrameRate", "7.5", "Interlaced", "True");

			Assert.Equal(camera, item.CameraFQID.ObjectId);
			Assert.Equal(new[] { "DNK", "SWE" }, item.CountryModules);
			Assert.Equal(new RectangleF(0.1f, 0.2f, 0.5f, 0.25f), item.RecognitionSettings.Area);
			Assert.Equal(12.5f, item.RecognitionSettings.MinHeight);
			Assert.True(item.RecognitionSettings.Flipped);
			Assert.Equal(800, item.StoppingCriterion.TimeLimit);
			Assert.Equal(60f, item.StoppingCriterion.MinConfidence);
			Assert.Equal(7.5f, item.StoppingCriterion.FrameRate);
			Assert.True(item.StoppingCriterion.Interlaced);
		}

		[Fact]
		public void AbsentOrUnreadableSettingsGiveTheDefaults()
		{
			// Each present value is malformed: Area has three numbers instead of four, MinHeight
			// is not a number, Mask "***" is unreadable and "yes" is not a boolean. Absent keys
			// fall back as well, so every assertion below is a default.
			var item = Item("Area", "1,2,3", "MinHeight", "tall", "Mask", "***", "Flipped", "yes");

			Assert.Empty(item.CountryModules);
			Assert.Equal(Guid.Empty, item.CameraFQID.ObjectId);
			Assert.Equal(RectangleF.Empty, item.RecognitionSettings.Area);
			Assert.Empty(item.RecognitionSettings.Mask);
			Assert.Equal(Size.Empty, item.RecognitionSettings.MaskSize);
			Assert.Equal(15f, item.RecognitionSettings.MinHeight);
			Assert.Equal(50f, item.RecognitionSettings.MaxHeight);
			Assert.False(item.RecognitionSettings.Flipped);
			Assert.Equal(1000, item.StoppingCriterion.TimeLimit);
			Assert.Equal(1, item.StoppingCriterion.MaxPlates);
			Assert.Equal(10f, item.StoppingCriterion.FrameRate);
		}

		[Fact]
		public void DeserializeItemReadsTheSerializedForm()
		{
			// Serialized form: a VideoSourceItem root with Id and Name attributes and Property
			// children holding Key and Value. The kind is not in the XML; the item is given the
			// LPR video source kind.
			var item = VideoSourceItem.DeserializeItem("<VideoSourceItem Id=\"8d2f4b6a-1c3e-4a5b-9f7d-0e2c4a6b8d05\" Name=\"Gate\"><Property Key=\"CountryModules\" Value=\"DNK\" /></VideoSourceItem>");

			Assert.Equal(new Guid("8d2f4b6a-1c3e-4a5b-9f7d-0e2c4a6b8d05"), item.FQID.ObjectId);
			Assert.Equal(Constants.LPRVideoSourceKind, item.FQID.Kind);
			Assert.Equal("Gate", item.Name);
			Assert.Equal(new[] { "DNK" }, item.CountryModules);
		}

		/// <summary>
		/// Every case yields null rather than an exception: null, text that is not XML, a root of
		/// another name, no Id, an Id that is not a Guid, and a Property without a Value.
		/// </summary>
		[Theory]
		[InlineData(null)]
		[InlineData("not xml")]
		[InlineData("<Camera Id=\"8d2f4b6a-1c3e-4a5b-9f7d-0e2c4a6b8d05\" />")]
		[InlineData("<VideoSourceItem Name=\"no id\" />")]
		[InlineData("<VideoSourceItem Id=\"not a guid\" />")]
		[InlineData("<VideoSourceItem Id=\"8d2f4b6a-1c3e-4a5b-9f7d-0e2c4a6b8d05\"><Property Key=\"Enabled\" /></VideoSourceItem>")]
		public void DeserializeItemRefusesBadInput(string serialized)
		{
			Assert.Null(VideoSourceItem.DeserializeItem(serialized));
		}

		/// <summary>
		/// Builds a status with one camera per error given. The invariant culture makes the status
		/// texts come out in the English that the assertions compare.
		/// </summary>
		static LPRServiceStatusHelper Helper(ServiceErrors errors, params VideoSourceError[] videoSources)
		{
			var status = new GetStatusResp { Errors = errors, VideoSourceStatuses = Array.ConvertAll(videoSources, e => new VideoSourceStatus { Errors = e }) };
			return new LPRServiceStatusHelper(status, CultureInfo.InvariantCulture);
		}

		[Fact]
		public void StatusHelperTellsErrorsFromWarnings()
		{
			// A null status stands for an LPR server that does not answer, and it counts as an
			// error.
			var missing = new LPRServiceStatusHelper(null, CultureInfo.InvariantCulture);
			Assert.True(missing.Error);
			Assert.Equal("The LPR server does not answer.", missing.StatusText);

			var ok = Helper(ServiceErrors.None, VideoSourceError.None);
			Assert.False(ok.Error || ok.Warning);
			Assert.Equal("The LPR server is running.", ok.StatusText);

			// A polling error on the service and a process warning on a camera make a warning but
			// not an error; the text counts the one camera with a warning.
			var polling = Helper(ServiceErrors.PollingError, VideoSourceError.IntradaProcessWarning);
			Assert.False(polling.Error);
			Assert.True(polling.Warning);
			Assert.Contains("1 LPR camera(s) have warnings.", polling.StatusText);

			// A connection error plus two failing cameras: the lines are joined with
			// Environment.NewLine, and both a licence failure and a lost feed count among the "2
			// LPR camera(s) have errors".
			var failing = Helper(ServiceErrors.ConnectionError, VideoSourceError.VideoSourceLicenseInvalid, VideoSourceError.VideoFeedLost);
			Assert.True(failing.Error);
			Assert.Equal("Not connected to the surveillance system." + Environment.NewLine + "2 LPR camera(s) have errors.", failing.StatusText);
		}
	}
}
