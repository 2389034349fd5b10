// Stand-in for the surveillance SDK: credential helper and the database field type NmDatabase implements.
using System;
using System.Net;

namespace VideoOS.Platform
{
	public static class Util
	{
		public static CredentialCache BuildCredentialCache(Uri uri, string userName, string password, string authenticationType)
		{
			var cache = new CredentialCache();
			cache.Add(uri, authenticationType, new NetworkCredential(userName, password));
			return cache;
		}
	}
}

namespace VideoOS.Platform.Database.FieldTypes
{
	public interface IMultiTable
	{
	}
}
