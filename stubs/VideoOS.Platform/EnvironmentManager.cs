// Stand-in for the surveillance SDK: the environment manager with its message receivers and licence manager.
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.License;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
	public class EnvironmentManager
	{
		readonly List<Tuple<MessageReceiver, MessageIdFilter>> _receivers = new List<Tuple<MessageReceiver, MessageIdFilter>>();

		public static EnvironmentManager Instance { get; } = new EnvironmentManager();

		/// <summary>The site logged in to; before a login, the server added.</summary>
		public FQID CurrentSite { get; internal set; }

		/// <summary>When on, token renewals announce changed plug-in items.</summary>
		public bool EnableConfigurationChangedService { get; set; }

		public LicenseManager LicenseManager { get; } = new LicenseManager();

		public object RegisterReceiver(MessageReceiver messageReceiver, MessageIdFilter messageIdFilter)
		{
			var registration = Tuple.Create(messageReceiver, messageIdFilter);
			lock (_receivers)
			{
				_receivers.Add(registration);
			}
			return registration;
		}

		public void UnRegisterReceiver(object registration)
		{
			lock (_receivers)
			{
				_receivers.Remove((Tuple<MessageReceiver, MessageIdFilter>)registration);
			}
		}

		internal void SendMessage(Message message)
		{
			List<Tuple<MessageReceiver, MessageIdFilter>> receivers;
			lock (_receivers)
			{
				receivers = _receivers.Where(r => r.Item2.MessageId == message.MessageId).ToList();
			}
			foreach (var receiver in receivers)
			{
				receiver.Item1(message, null, message.RelatedFQID);
			}
		}
	}
}
