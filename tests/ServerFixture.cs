using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using VideoOS.LPR.Common.Config;
using VideoOS.LPR.Common.WCF;
using VideoOS.LPR.Common.WCF.Client;
using VideoOS.LPR.Server;
using VideoOS.LPR.Server.Log;
using Xunit;

namespace LPR.Tests
{
	/// <summary>The management server stand-in on loopback with a copy of the example site, for the server tests.</summary>
	public sealed class ServerFixture : IDisposable
	{
		/// <summary>
		/// The tests send this id as ManagementServerId and expect the API to accept it, and they
		/// send other ids to be refused.
		/// </summary>
		internal static readonly Guid SiteId = new Guid("8d2f4b6a-1c3e-4a5b-9f7d-0e2c4a6b8d01");
		internal static readonly Guid RecorderId = new Guid("8d2f4b6a-1c3e-4a5b-9f7d-0e2c4a6b8d02");
		internal const string LPRServerId = "6e0b9d7a-3c21-4f58-8a4e-2b1d0c9f7e01";
		const string Address = "http://localhost:18080/";

		internal readonly string SiteFile = Path.Combine(TestEnvironment.Folder, "site.xml");
		readonly ManagementServer.ManagementServer _managementServer;
		/// <summary>
		/// Filled from event handlers on other threads, so every access below takes the list's
		/// lock.
		/// </summary>
		readonly List<string> _calls = new List<string>();
		readonly List<string> _log = new List<string>();

		public ServerFixture()
		{
			TestEnvironment.Init();
			_managementServer = new ManagementServer.ManagementServer(Address, SiteFile);
			_managementServer.CallAnswered += line => { lock (_calls) _calls.Add(line); };
			_managementServer.Start();
			FileLogger.LogOccurred += (sender, e) => { lock (_log) _log.Add(e.LogMessage.Text); };
			// A token renewal every second lets edits to the site file, such as a changed password
			// or recorder, reach the running service within seconds; the waits in the tests rely
			// on this.
			VideoOS.Platform.SDK.Environment.TokenRenewalInterval = TimeSpan.FromSeconds(1);
		}

		/// <summary>The example site and the matching registry settings, then a started server.</summary>
		internal LPRService Start(Action<XElement> editSite = null, bool writeSettings = true)
		{
			EditSite(site =>
			{
				site.Element("logService").SetAttributeValue("uri", Address + "LogService/LogService.asmx");
				editSite?.Invoke(site);
			}, true);
			// With writeSettings false, the server login settings already in the registry stay as
			// they are.
			if (writeSettings)
				LPRServerRegistryHelper.UpdateServerInfo(new Uri(Address), "lpradmin", "Example-Passw0rd");
			Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\VideoOS\LPR\Server", "LPRServerId", LPRServerId);
			// Cleared just before the start, so that records from earlier tests cannot satisfy
			// Called or Logged.
			lock (_calls) _calls.Clear();
			lock (_log) _log.Clear();
			var service = new LPRService();
			service.StartService();
			return service;
		}

		/// <summary>
		/// Without fromExample, the edit applies to the current working copy, so edits add up
		/// within a test. The site is saved to a side file and then copied over, so the served file
		/// is only overwritten from a complete one.
		/// </summary>
		internal void EditSite(Action<XElement> edit, bool fromExample = false)
		{
			XElement site = XElement.Load(fromExample ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.xml") : SiteFile);
			edit(site);
			site.Save(SiteFile + ".new");
			File.Copy(SiteFile + ".new", SiteFile, true);
		}

		/// <summary>
		/// Single throws when no item, or more than one, has that name.
		/// </summary>
		internal static XElement Item(XElement site, string name) => site.Elements("item").Single(i => (string)i.Attribute("name") == name);

		internal bool Called(string prefix) { lock (_calls) return _calls.Any(c => c.StartsWith(prefix, StringComparison.Ordinal)); }

		internal bool Logged(string text) { lock (_log) return _log.Any(l => l.Contains(text)); }

		/// <summary>
		/// A new client for each call, on the port the server's web service uses.
		/// </summary>
		internal static ServerCommandClientWrapper Client() => new ServerCommandClientWrapper("http://localhost:" + WebServiceSettings.ServerWebServicePort);

		/// <summary>
		/// Checks the condition every 100 ms, always at least once, even with 0 seconds. It returns
		/// false once the time is over; with 5 seconds that is about 50 checks.
		/// </summary>
		internal static bool WaitFor(Func<bool> condition, int seconds)
		{
			var watch = Stopwatch.StartNew();
			while (!condition())
			{
				if (watch.Elapsed.TotalSeconds > seconds)
					return false;
				Thread.Sleep(100);
			}
			return true;
		}

		public void Dispose()
		{
			_managementServer.Stop();
		}
	}

	/// <summary>Base of the tests that start the server: stops it after each test.</summary>
	public abstract class ServiceTests : IClassFixture<ServerFixture>, IDisposable
	{
		protected readonly ServerFixture _fixture;
		protected LPRService _service;

		protected ServiceTests(ServerFixture fixture)
		{
			_fixture = fixture;
		}

		/// <summary>
		/// Runs after each test; the IsRunning check covers tests that stopped the service
		/// themselves.
		/// </summary>
		public void Dispose()
		{
			if (_service != null && _service.IsRunning)
				_service.StopService();
		}
	}
}
