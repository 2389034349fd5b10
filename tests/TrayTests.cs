/*
 * Tests the tray side of the LPR server: a log tail that passes on only new text, the about box,
 * status polling that follows the service, and the saved connection settings. Tests that start a
 * server keep it in the base class's _service field, and the server checks wait on
 * ServerFixture.WaitFor polling rather than fixed delays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VideoOS.LPR.Common.Config;
using VideoOS.LPR.Common.WCF.DataContracts;
using VideoOS.LPR.Server;
using VideoOS.LPR.Server.TrayController;
using Xunit;

namespace LPR.Tests
{
	public class TrayTests : ServiceTests
	{
		public TrayTests(ServerFixture fixture) : base(fixture)
		{
		}

		[Fact]
		public void TheLogViewWaitsForTheLogAndGetsOnlyNewText()
		{
			string folder = Path.Combine(TestEnvironment.Folder, "log-" + Guid.NewGuid().ToString("N"));
			string file = Path.Combine(folder, "LPRServer.log");
			var received = new List<string>();
			// MaxBytes caps how much of the newest log text one read passes on, which the capped
			// check below relies on.
			var fetch = new LogFetch(file) { MaxBytes = 64 };
			// Empty chunks are dropped so last() shows the newest real text; received is shared
			// with last(), so both take its lock.
			fetch.MoreData += (sender, text) => { lock (received) if (text.Length > 0) received.Add(text); return true; };
			Func<string> last = () => { lock (received) return received.LastOrDefault(); };
			fetch.Start();
			try
			{
				// The folder, then the file, as the server's logger creates them.
				Directory.CreateDirectory(folder);
				// The pauses let the fetch see the folder, then the empty file, before any text
				// exists, so the test covers its waiting.
				System.Threading.Thread.Sleep(500);
				File.WriteAllText(file, "");
				System.Threading.Thread.Sleep(500);
				// The expected text drops this two-space '#' suffix, while the single-space one in
				// the next append stays.
				File.AppendAllText(file, "Starting LPR server.  #8E360915FD3179FBCE0002E288B157D0\n");
				Assert.True(ServerFixture.WaitFor(() => last() == "Starting LPR server.", 5), "created: " + last());

				File.AppendAllText(file, "Token updated. #0123abc\n");
				Assert.True(ServerFixture.WaitFor(() => last() == "Token updated. #0123abc", 5), "appended: " + last());

				// Of these 105 bytes only the last 64 come through: 59 x's, a newline, "end" and
				// the final newline, which is trimmed.
				File.AppendAllText(file, new string('x', 100) + "\nend\n");
				Assert.True(ServerFixture.WaitFor(() => last() == new string('x', 59) + Environment.NewLine + "end", 5), "capped: " + last());

				// A log cut short, as by a rotation, is read again from its start.
				File.WriteAllText(file, "restarted\n");
				// Rewriting leaves the file shorter than the read position, which makes the fetch
				// start over.
				Assert.True(ServerFixture.WaitFor(() => last() == "restarted", 5), "truncated: " + last());
			}
			finally
			{
				// Stopped in finally so the fetch stops even when an assertion fails.
				fetch.Stop();
			}
		}

		[Fact]
		public void TheAboutBoxShowsTheProductVersion()
		{
			using (var aboutBox = new AboutBox())
			{
				aboutBox.Init();

				Assert.Equal("About XProtect LPR", aboutBox.Text);
				Assert.Contains(aboutBox.Controls.Cast<Control>(), c => c.Text == "Calbevia XProtect LPR 1.0a (428)");
			}
		}

		[Fact]
		public void StatusPollingFollowsTheServer()
		{
			_service = _fixture.Start();
			using (var commandClientManager = new CommandClientManager())
			{
				commandClientManager.Init();
				Assert.True(ServerFixture.WaitFor(() => commandClientManager.ServiceStatus != null, 5));
				Assert.Equal("Entrance LPR", commandClientManager.ServiceStatus.VideoSourceStatuses.Single().Name);

				_service.StopService();
				// Once the service stops, polling clears the status back to null.
				Assert.True(ServerFixture.WaitFor(() => commandClientManager.ServiceStatus == null, 5));
				commandClientManager.Close();
			}
		}

		[Fact]
		public void SavedSettingsAreWhatTheServerConnectsWith()
		{
			// As the settings dialog saves them, from its address and port fields.
			LPRServerRegistryHelper.UpdateServerInfo(new Uri("http://" + "localhost" + ":" + 18080), "lpradmin", "wrong");
			_service = _fixture.Start(null, false);
			Assert.True(_fixture.Logged("Invalid creadentials"));
			_service.StopService();

			LPRServerRegistryHelper.UpdateServerInfo(new Uri("http://" + "localhost" + ":" + 18080), "lpradmin", "Example-Passw0rd");
			_service = _fixture.Start(null, false);
			Assert.True(_fixture.Logged("Successfully connected to surveillance system."));
			// With the correct password, a status request for the fixture's site reports no
			// errors.
			Assert.Equal(ServiceErrors.None, ServerFixture.Client().GetStatus("", new GetStatusParams { ManagementServerId = ServerFixture.SiteId }).Errors);
		}
	}
}
