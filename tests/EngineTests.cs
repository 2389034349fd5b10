/*
 * End-to-end tests of the engine processes behind a test preview, run through the server's web
 * API. StartPreview starts the server, opens a client and starts a preview of the fixed camera;
 * the helpers then query its status, poll its plates and list its engine processes by scanning
 * /proc command lines. The test drives recognition by writing a text file named after the camera,
 * in the format that LicensePlateDetectionInfo parses. Other tests kill, suspend or break the
 * engine, fill the plate cache or move the recorder, and then wait on the fixture's log. The last
 * two tests parse recognition lines and engine output lines directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using VideoOS.LPR.Common.WCF.DataContracts;
using VideoOS.LPR.Common.WCF.Server;
using VideoOS.LPR.Server;
using VideoOS.LPR.Server.VideoSources.Engine;
using VideoOS.Platform;
using Xunit;

namespace LPR.Tests
{
	public class EngineTests : ServiceTests
	{
		/// <summary>
		/// The camera id names the feed file and is what Engines() looks for in each engine's
		/// command line.
		/// </summary>
		const string Camera = "8d2f4b6a-1c3e-4a5b-9f7d-0e2c4a6b8d04";
		readonly string _feed = Path.Combine(Environment.CurrentDirectory, "feeds", Camera + ".txt");
		/// <summary>
		/// Set only by StartPreview; PreviewStatus and Poll need StartPreview to have run first.
		/// </summary>
		IServerCommand _client;

		/// <summary>
		/// Each test starts with the feeds folder present and no feed file, so a new preview first
		/// reports a lost video feed.
		/// </summary>
		public EngineTests(ServerFixture fixture) : base(fixture)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(_feed));
			File.Delete(_feed);
		}

		/// <summary>
		/// Extra properties are raw attribute text: "Key=\"FrameRate\" Value=\"12.5\"" becomes
		/// &lt;Property Key="FrameRate" Value="12.5" /&gt;. The started service is stored in
		/// _service so that ServiceTests.Dispose stops it.
		/// </summary>
		Guid StartPreview(string countries, params string[] properties)
		{
			_service = _fixture.Start();
			_client = ServerFixture.Client();
			string item = "<VideoSourceItem Id=\"" + Guid.NewGuid() + "\" Name=\"Preview\"><Property Key=\"CameraId\" Value=\"" + Camera + "\" />" +
				"<Property Key=\"CountryModules\" Value=\"" + countries + "\" />" + string.Concat(properties.Select(p => "<Property " + p + " />")) + "</VideoSourceItem>";
			return _client.TestPreviewStart("", new TestPreviewStartParams { ManagementServerId = ServerFixture.SiteId, SerializedVideoSourceItem = item }).TestPreviewId;
		}

		VideoSourceStatus PreviewStatus(Guid id) =>
			_client.TestPreviewGetStatus("", new TestPreviewGetStatusParams { ManagementServerId = ServerFixture.SiteId, TestPreviewId = id }).VideoSourceStatus;

		/// <summary>
		/// CallHangTime is how long the call may wait for plates; with 0 seconds the test expects
		/// an empty answer at once when nothing is queued.
		/// </summary>
		DetectedLicensePlate[] Poll(Guid id, int seconds) =>
			_client.TestPreviewGetDetectedLicensePlates("", new TestPreviewGetDetectedLicensePlatesParams { ManagementServerId = ServerFixture.SiteId, TestPreviewId = id, CallHangTime = TimeSpan.FromSeconds(seconds) }).DetectedLicensePlates;

		/// <summary>Process ids of the running engines of the test camera.</summary>
		static int[] Engines() => Directory.GetDirectories("/proc").Select(d => Path.GetFileName(d)).Where(p => p.All(char.IsDigit))
			.Where(p => { try { string c = File.ReadAllText("/proc/" + p + "/cmdline"); return c.Contains("VideoOS.LPR.Engine.exe") && c.Contains(Camera); } catch (IOException) { return false; } })
			.Select(int.Parse).ToArray();

		[Fact]
		public void ATestPreviewReturnsThePlatesOfItsFeed()
		{
			// FrameRate 12.5 replaces the default of 10, and the status reports it once the feed
			// is running.
			Guid id = StartPreview("DNK", "Key=\"FrameRate\" Value=\"12.5\"");

			// Until the feed file exists, the preview reports VideoFeedLost; creating an empty
			// file clears that error.
			Assert.True(ServerFixture.WaitFor(() => PreviewStatus(id).Errors == VideoSourceError.VideoFeedLost, 10));
			File.WriteAllText(_feed, "");
			Assert.True(ServerFixture.WaitFor(() => PreviewStatus(id).Errors == VideoSourceError.None && PreviewStatus(id).FrameRate == 12.5f, 10));

			// The same plate within 5 s counts once; a poll returns at most LicensePlateApiReturnCount (100).
			File.AppendAllText(_feed, "AB12345 [90] <DNK,1> (30) {(1,2)(3,2)(3,4)(1,4)}\nAB12345 [91] <DNK,1> (30) {}\n" +
				string.Concat(Enumerable.Range(0, 100).Select(i => "CD" + i.ToString("000") + " [80.5] <SWE> (28) {}\n")));
			// Gives the engine time to pass every appended line on, so that all 101 distinct
			// plates (AB12345 once, plus CD000 to CD099) are queued before the first poll.
			System.Threading.Thread.Sleep(2000);
			DetectedLicensePlate[] plates = Poll(id, 10);
			// Trace: 101 plates are queued, so the first poll returns AB12345 followed by CD000 to
			// CD098, which makes 100.
			Assert.Equal(100, plates.Length);
			Assert.Equal("AB12345", plates[0].RegistrationNumber);
			// The four points come from "{(1,2)(3,2)(3,4)(1,4)}", and the country from "<DNK,1>".
			Assert.Equal(4, plates[0].BoundingBox.Length);
			Assert.Equal("DNK", plates[0].Country);
			Assert.Equal("CD000", plates[1].RegistrationNumber);
			Assert.Equal(80.5f, plates[1].Confidence);
			// The second poll gets the one plate that is left, CD099.
			Assert.Equal("CD099", Poll(id, 10).Single().RegistrationNumber);
			Assert.Empty(Poll(id, 0));

			Assert.NotEmpty(Engines());
			// Stopping removes the preview at once, so its status is null, and its engine is
			// expected to exit within 5 s.
			_client.TestPreviewStop("", new TestPreviewStopParams { ManagementServerId = ServerFixture.SiteId, TestPreviewId = id });
			Assert.Null(PreviewStatus(id));
			Assert.True(ServerFixture.WaitFor(() => Engines().Length == 0, 5));
		}

		[Fact]
		public void ATestPreviewNotPolledFor30SecondsIsStopped()
		{
			// The preview is never polled; the 40 s wait leaves a margin over the 30 s after which
			// the server stops it and logs why.
			Guid id = StartPreview("DNK");
			Assert.True(ServerFixture.WaitFor(() => Engines().Length == 1, 10));

			Assert.True(ServerFixture.WaitFor(() => Engines().Length == 0, 40));
			Assert.True(_fixture.Logged("Test preview LPR camera: Stopping: Preview. The LPR camera was not polled"));
		}

		[Fact]
		public void CountryModulesAreThoseInstalled()
		{
			// A host starts the service in a folder of its own: the server finds its engine all the same.
			Environment.CurrentDirectory = TestEnvironment.Folder;
			// FIN matches none of the installed modules (DNK1, NOR2, SWE1), so the preview fails
			// with FailedToStartIntradaProcessNoCountry and no engine is started.
			Guid id = StartPreview("FIN");

			var modules = _client.GetIntradaCountryModules("", new GetIntradaCountryModulesParams { ManagementServerId = ServerFixture.SiteId }).CountryModules;
			Assert.Equal(new[] { "DNK1", "NOR2", "SWE1" }, modules.OrderBy(m => m));
			Assert.True(ServerFixture.WaitFor(() => PreviewStatus(id).Errors == VideoSourceError.FailedToStartIntradaProcessNoCountry, 5));
			Assert.Empty(Engines());
		}

		[Fact]
		public void AnEngineThatExitsOrHangsIsStartedAgainUnlessItsLibraryFailed()
		{
			// The NOR2 module that the NOR preview runs on; moving it away later makes the next
			// engine start fail.
			string module = Path.Combine(Environment.CurrentDirectory, "intrada_cm_NOR2.dll");
			Guid id = StartPreview("NOR");
			Assert.True(ServerFixture.WaitFor(() => Engines().Length == 1, 10));
			int first = Engines()[0];

			// After a kill, a new engine with another process id must appear within 10 s.
			System.Diagnostics.Process.GetProcessById(first).Kill();
			Assert.True(ServerFixture.WaitFor(() => Engines().Any(e => e != first), 10));

			// A stopped engine answers no ALIVE poll: 10 s after the first one it is killed and started again.
			int hung = Engines().Single();
			// SIGSTOP suspends the process, which stays listed in /proc but stops answering.
			System.Diagnostics.Process.Start("kill", "-STOP " + hung).WaitForExit();
			Assert.True(ServerFixture.WaitFor(() => _fixture.Logged("Process did not respond to ALIVE message: Preview"), 25));
			Assert.True(ServerFixture.WaitFor(() => Engines().Any(e => e != hung), 10));

			// The finally block moves the module back, so that later tests still find it.
			File.Move(module, module + ".away");
			try
			{
				// The engine restarted after this kill cannot load its library. The server logs
				// ERROR_LIBRARY_INIT and, unlike the two cases above, starts no new engine: none
				// within 5 s and still none 2 s later. The status is then IntradaProcessError.
				System.Diagnostics.Process.GetProcessById(Engines().Single()).Kill();
				Assert.True(ServerFixture.WaitFor(() => _fixture.Logged("Error signalled: ERROR_LIBRARY_INIT"), 10));
				Assert.True(ServerFixture.WaitFor(() => Engines().Length == 0, 5));
				System.Threading.Thread.Sleep(2000);
				Assert.Empty(Engines());
				Assert.Equal(VideoSourceError.IntradaProcessError, PreviewStatus(id).Errors);
			}
			finally
			{
				File.Move(module + ".away", module);
			}
		}

		[Fact]
		public void CachedPlatesAreReturnedAfterTheNextStart()
		{
			// The cache is written as an XML list of plates in Program.AppDataPath before the
			// server starts. After the start the file is gone, and its plate is returned with the
			// same VideoSourceId.
			string cache = Path.Combine(Program.AppDataPath, "DetectedLicensePlateCache.txt");
			Directory.CreateDirectory(Program.AppDataPath);
			var plate = new DetectedLicensePlate { RegistrationNumber = "XY98765", Time = DateTime.Now, VideoSourceId = new FQID(null, Guid.Empty, Guid.NewGuid(), FolderType.No, Guid.Empty), BoundingBox = new Point[0] };
			using (var writer = new StreamWriter(cache))
			{
				new XmlSerializer(typeof(List<DetectedLicensePlate>)).Serialize(writer, new List<DetectedLicensePlate> { plate });
			}

			_service = _fixture.Start();

			Assert.False(File.Exists(cache));
			var plates = ServerFixture.Client().GetDetectedLicensePlates("", new GetDetectedLicensePlatesParams { ManagementServerId = ServerFixture.SiteId }).DetectedLicensePlates;
			Assert.Equal("XY98765", plates.Single().RegistrationNumber);
			Assert.Equal(plate.VideoSourceId, plates.Single().VideoSourceId);
		}

		[Fact]
		public void ARecorderFailoverRestartsTheEngineWithTheNewUri()
		{
			StartPreview("DNK");
			Assert.True(ServerFixture.WaitFor(() => Engines().Length == 1, 10));

			_fixture.EditSite(site =>
			{
				site.Element("recorder").SetAttributeValue("webServerUri", "http://localhost:7564/");
				site.Element("recorder").SetAttributeValue("lastModified", "2026-12-02T08:00:00Z");
			});

			Assert.True(ServerFixture.WaitFor(() => _fixture.Logged("Engine started: DNK1 http://localhost:7564/ " + Camera), 30));
			Assert.True(_fixture.Logged("Restarting process because recording server uri changed: Preview"));
		}

		[Theory]
		[InlineData("AB12345 [90] <DNK> (30)")]
		[InlineData("AB12345 [high] <DNK> (30) {}")]
		[InlineData("AB 12345 [90] <DNK> (30) {}")]
		public void ARecognitionMessageOutOfPatternIsRefused(string message)
		{
			// Each line lacks part of the pattern: the first has no bounding box braces, the
			// second a non-numeric confidence, and the third a space in the registration number.
			Assert.Throws<ArgumentException>(() => new LicensePlateDetectionInfo(DateTime.Now, message));
		}

		[Fact]
		public void EngineOutputIsSplitIntoTimeTypeAndMessage()
		{
			// Fields are tab-separated: time, type, message, then any further fields as Args. A
			// RESOLVED_ message maps to its WARNING_ counterpart, a time without milliseconds is
			// accepted, a missing message gives an empty string, and a first field that is not a
			// time throws.
			var resolved = new ProcessOutputMessage("2026-12-14T10:00:00.000\tLOG\tRESOLVED_VIDEO_FEED_LOST\textra");
			Assert.Equal(new DateTime(2026, 12, 14, 10, 0, 0), resolved.Time);
			Assert.Equal("LOG", resolved.Type);
			Assert.True(resolved.IsResolvedMessage);
			Assert.Equal("WARNING_VIDEO_FEED_LOST", resolved.GetCorrespondingWarningMessage());
			Assert.Equal(new[] { "extra" }, resolved.Args);
			Assert.Equal(string.Empty, new ProcessOutputMessage("2026-12-14T10:00:00\tALIVE").Message);
			Assert.Throws<ArgumentException>(() => new ProcessOutputMessage("no time\tALIVE\t10"));
		}
	}
}
