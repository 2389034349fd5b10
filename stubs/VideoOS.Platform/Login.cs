// Stand-in for the surveillance SDK: the cached login settings.
using System;
using System.Collections.Generic;

namespace VideoOS.Platform.Login
{
	public class LoginSettings
	{
		public Guid Guid { get; set; }
		public string Token { get; set; }

		/// <summary>Raised when the token is renewed; an empty token means the login is lost.</summary>
		public event EventHandler TokenChangedEvent;

		internal void RaiseTokenChanged() => TokenChangedEvent?.Invoke(this, EventArgs.Empty);
	}

	public static class LoginSettingsCache
	{
		public static List<LoginSettings> LoginSettings { get; } = new List<LoginSettings>();
	}
}
