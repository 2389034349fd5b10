// Stand-in for the surveillance SDK: the configuration read from the site at login.
using System;
using System.Collections.Generic;
using System.Linq;

namespace VideoOS.Platform
{
	public class Configuration
	{
		/// <summary>Service type id of the management server's log service.</summary>
		public static readonly Guid LogServiceId = new Guid("2d4f6a10-0000-4000-8000-000000000010");

		public static Configuration Instance { get; } = new Configuration();

		/// <summary>The site as the last login or refresh read it.</summary>
		internal Site Current;

		/// <summary>The site as the last login or token renewal saw it, to tell what changed.</summary>
		internal Site LastSeen;

		public FQID ServerFQID => Current?.SiteFQID;

		public class ServiceURIInfo
		{
			public List<string> UriArray { get; } = new List<string>();
		}

		public List<ServiceURIInfo> GetRegisteredServiceUriInfo(Guid serviceType, ServerId serverId)
		{
			var result = new List<ServiceURIInfo>();
			if (serviceType == LogServiceId && Current != null && Current.LogServiceUris.Count > 0)
			{
				var info = new ServiceURIInfo();
				info.UriArray.AddRange(Current.LogServiceUris);
				result.Add(info);
			}
			return result;
		}

		/// <summary>Reads the site again from the management server.</summary>
		public void RefreshConfiguration(Guid pluginId)
		{
			try
			{
				Current = SDK.Environment.FetchSite();
			}
			catch (Exception)
			{
				// The configuration read before stays in use.
			}
		}

		public List<Item> GetItemConfigurations(Guid pluginId, Item parent, Guid kind) =>
			Current?.PluginItems.Where(i => i.FQID.Kind == kind && (parent == null || i.FQID.ParentId == parent.FQID.ObjectId)).ToList() ?? new List<Item>();

		public Item GetItem(FQID fqid) => Current?.AllItems().FirstOrDefault(i => i.FQID.ObjectId == fqid.ObjectId && i.FQID.Kind == fqid.Kind);

		/// <summary>Top-level items of a kind; Guid.Empty asks for every kind.</summary>
		public List<Item> GetItemsByKind(Guid kind, ItemHierarchy hierarchy) =>
			Current?.Servers.Where(i => kind == Guid.Empty || i.FQID.Kind == kind).ToList() ?? new List<Item>();
	}
}
