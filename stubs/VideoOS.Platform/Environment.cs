// Stand-in for the surveillance SDK: the SDK environment that logs in to the management server stand-in
// and keeps the login token fresh.
using System;
using System.Linq;
using System.Net;
using System.Threading;
using VideoOS.Platform.Login;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform.SDK
{
	public static class Environment
	{
		static readonly object _lock = new object();
		static Uri _serverUri;
		static ICredentials _credentials;
		static Timer _renewalTimer;

		/// <summary>How often the token is renewed; a failed renewal empties the token.</summary>
		public static TimeSpan TokenRenewalInterval { get; set; } = TimeSpan.FromSeconds(60);

		/// <summary>
		/// Does nothing in this stub, while the real SDK's Initialize sets up the SDK and must run
		/// before other SDK calls.
		/// </summary>
		public static void Initialize()
		{
		}

		/// <summary>
		/// masterOnly is ignored here and in Login, so child sites are never reached, unlike the
		/// real SDK, where false also logs in to them.
		/// </summary>
		public static void AddServer(Uri serverUri, ICredentials credentials, bool masterOnly)
		{
			lock (_lock)
			{
				_serverUri = serverUri;
				_credentials = credentials;
				EnvironmentManager.Instance.CurrentSite = new FQID(new ServerId("XPCO", serverUri.Host, serverUri.Port, Guid.Empty), Guid.Empty, Guid.Empty, FolderType.No, Kind.Server);
			}
		}

		public static void Login(Uri serverUri, bool masterOnly)
		{
			lock (_lock)
			{
				var site = Site.Fetch(serverUri, _credentials);
				Configuration.Instance.Current = Configuration.Instance.LastSeen = site;
				EnvironmentManager.Instance.CurrentSite = site.SiteFQID;
				LoginSettingsCache.LoginSettings.Clear();
				LoginSettingsCache.LoginSettings.Add(new LoginSettings { Guid = site.SiteFQID.ObjectId, Token = site.Token });
				_renewalTimer?.Dispose();
				_renewalTimer = new Timer(RenewToken, null, TokenRenewalInterval, TokenRenewalInterval);
			}
		}

		internal static Site FetchSite()
		{
			lock (_lock)
			{
				return Site.Fetch(_serverUri, _credentials);
			}
		}

		public static void Logout(Uri serverUri)
		{
			lock (_lock)
			{
				_renewalTimer?.Dispose();
				_renewalTimer = null;
			}
		}

		public static void RemoveAllServers()
		{
			lock (_lock)
			{
				_renewalTimer?.Dispose();
				_renewalTimer = null;
				LoginSettingsCache.LoginSettings.Clear();
			}
		}

		/// <summary>Logs in again: a new token, or an empty one when that fails; changed plug-in items are announced.</summary>
		static void RenewToken(object state)
		{
			LoginSettings settings;
			Site fresh = null;
			lock (_lock)
			{
				if (_renewalTimer == null || LoginSettingsCache.LoginSettings.Count != 1)
					return;
				settings = LoginSettingsCache.LoginSettings[0];
				try
				{
					fresh = FetchSite();
				}
				catch (Exception)
				{
				}
			}
			settings.Token = fresh == null ? string.Empty : fresh.Token;
			settings.RaiseTokenChanged();
			if (fresh != null && EnvironmentManager.Instance.EnableConfigurationChangedService)
			{
				Item changed = fresh.ChangedPluginItems(Configuration.Instance.LastSeen).FirstOrDefault();
				Configuration.Instance.LastSeen = fresh;
				if (changed != null)
				{
					EnvironmentManager.Instance.SendMessage(new Message("Server.ConfigurationChangedIndication") { RelatedFQID = changed.FQID });
				}
			}
		}
	}
}
