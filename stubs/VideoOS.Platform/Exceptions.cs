// Stand-in for the surveillance SDK: the login exceptions the project catches.
using System;

namespace VideoOS.Platform.SDK.Platform
{
	public class MIPException : Exception
	{
		public MIPException(string message) : base(message) { }
	}

	public class ServerNotFoundMIPException : MIPException
	{
		public ServerNotFoundMIPException(string message) : base(message) { }
	}

	public class InvalidCredentialsMIPException : MIPException
	{
		public InvalidCredentialsMIPException(string message) : base(message) { }
	}

	public class LoginFailedInternalMIPException : MIPException
	{
		public LoginFailedInternalMIPException(string message) : base(message) { }
	}
}
