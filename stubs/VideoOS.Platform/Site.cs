// Stand-in for the surveillance SDK: the site as the management server stand-in hands it out at login.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using VideoOS.Platform.SDK.Platform;

namespace VideoOS.Platform
{
	/// <summary>One login answer of the management server: token, site, recorders with cameras, plug-in items.</summary>
	internal class Site
	{
		internal string Token;
		internal FQID SiteFQID;
		internal List<Item> Servers = new List<Item>();
		internal List<Item> PluginItems = new List<Item>();
		internal List<string> LogServiceUris = new List<string>();

		/// <summary>Logs in at serverUri + "sdk/login"; unreachable and refused credentials raise the SDK's exceptions.</summary>
		internal static Site Fetch(Uri serverUri, ICredentials credentials)
		{
			var request = (HttpWebRequest)WebRequest.Create(new Uri(serverUri, "sdk/login"));
			request.Credentials = credentials;
			request.Timeout = 10000;
			try
			{
				using (var response = request.GetResponse())
				using (var reader = new StreamReader(response.GetResponseStream()))
				{
					return Parse(serverUri, XElement.Parse(reader.ReadToEnd()));
				}
			}
			catch (WebException e) when (e.Response is HttpWebResponse http && http.StatusCode == HttpStatusCode.Unauthorized)
			{
				throw new InvalidCredentialsMIPException(e.Message);
			}
			catch (WebException e) when (e.Response == null)
			{
				throw new ServerNotFoundMIPException(e.Message);
			}
			catch (Exception e) when (!(e is MIPException))
			{
				throw new LoginFailedInternalMIPException(e.Message);
			}
		}

		static Site Parse(Uri serverUri, XElement site)
		{
			var result = new Site { Token = (string)site.Attribute("token") };
			var siteServerId = new ServerId("XPCO", serverUri.Host, serverUri.Port, (Guid)site.Attribute("id"));
			result.SiteFQID = new FQID(siteServerId, Guid.Empty, siteServerId.Id, FolderType.No, Kind.Server);
			var siteItem = new Item(result.SiteFQID, (string)site.Attribute("name"));
			foreach (var recorder in site.Elements("recorder"))
			{
				var uri = new Uri((string)recorder.Attribute("webServerUri"));
				var recorderServerId = new ServerId("XPCORS", uri.Host, uri.Port, (Guid)recorder.Attribute("id"));
				var recorderItem = new Item(new FQID(recorderServerId, siteServerId.Id, recorderServerId.Id, FolderType.No, Kind.Server), (string)recorder.Attribute("name"));
				foreach (var camera in recorder.Elements("camera"))
				{
					recorderItem.Children.Add(new Item(new FQID(recorderServerId, recorderServerId.Id, (Guid)camera.Attribute("id"), FolderType.No, Kind.Camera), (string)camera.Attribute("name")));
				}
				siteItem.Children.Add(recorderItem);
			}
			result.Servers.Add(siteItem);
			foreach (var element in site.Elements("item"))
			{
				var item = new Item(new FQID(siteServerId, (Guid)element.Attribute("parent"), (Guid)element.Attribute("id"), FolderType.No, (Guid)element.Attribute("kind")), (string)element.Attribute("name"));
				foreach (var property in element.Elements("property"))
				{
					item.Properties[(string)property.Attribute("name")] = (string)property.Attribute("value");
				}
				result.PluginItems.Add(item);
			}
			result.LogServiceUris.AddRange(site.Elements("logService").Select(e => (string)e.Attribute("uri")));
			return result;
		}

		/// <summary>Plug-in items that differ from those of another answer (added, removed or changed).</summary>
		internal IEnumerable<Item> ChangedPluginItems(Site other)
		{
			string Key(Item item) => item.FQID.ObjectId + "|" + item.FQID.Kind + "|" + item.FQID.ParentId + "|" + item.Name + "|" + string.Join(";", item.Properties.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
			var mine = PluginItems.ToDictionary(Key);
			var theirs = other.PluginItems.ToDictionary(Key);
			return mine.Where(p => !theirs.ContainsKey(p.Key)).Concat(theirs.Where(p => !mine.ContainsKey(p.Key))).Select(p => p.Value);
		}

		/// <summary>All items: servers, the recorders and cameras below them, and plug-in items.</summary>
		internal IEnumerable<Item> AllItems()
		{
			IEnumerable<Item> Walk(Item item) => new[] { item }.Concat(item.Children.SelectMany(Walk));
			return Servers.SelectMany(Walk).Concat(PluginItems);
		}
	}
}
