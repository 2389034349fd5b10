// Stand-in for the surveillance SDK: messages between the SDK and its receivers.
using System;

namespace VideoOS.Platform.Messaging
{
	public delegate object MessageReceiver(Message message, FQID sender, FQID related);

	public class Message
	{
		public Message(string messageId)
		{
			MessageId = messageId;
		}

		public string MessageId { get; }
		public FQID RelatedFQID { get; set; }
	}

	public class MessageIdFilter
	{
		public MessageIdFilter(string messageId)
		{
			MessageId = messageId;
		}

		public string MessageId { get; }
	}

	public static class MessageId
	{
		public static class System
		{
			public const string LicenseChangedIndication = "System.LicenseChangedIndication";
		}
	}
}
