// Stand-in for the surveillance SDK (VideoOS.Platform): the item and identity types the project uses.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VideoOS.Platform
{
	public enum FolderType { No, SystemDefined, UserDefined }

	public enum HasChildren { No, Yes, LazyLoaded }

	public enum ItemHierarchy { SystemDefined, UserDefined, Both }

	/// <summary>Kinds of items the stand-in knows beside the plug-in kinds of the site file.</summary>
	public static class Kind
	{
		public static readonly Guid Server = new Guid("2d4f6a10-0000-4000-8000-000000000001");
		public static readonly Guid Camera = new Guid("2d4f6a10-0000-4000-8000-000000000002");
	}

	/// <summary>Identifies a server: its type ("XPCO" management server, "XPCORS" recording server), address and id.</summary>
	public class ServerId
	{
		public ServerId() { }

		public ServerId(string serverType, string serverHostname, int serverport, Guid id)
		{
			ServerType = serverType;
			ServerHostname = serverHostname;
			Serverport = serverport;
			Id = id;
		}

		public string ServerType { get; set; }
		public string ServerHostname { get; set; }
		public int Serverport { get; set; }
		public Guid Id { get; set; }

		/// <summary>The server's web address, null when it has no host.</summary>
		[XmlIgnore]
		public Uri Uri => string.IsNullOrEmpty(ServerHostname) ? null : new UriBuilder("http", ServerHostname, Serverport).Uri;

		public override bool Equals(object obj) => obj is ServerId other && other.Id == Id && other.ServerType == ServerType;

		public override int GetHashCode() => Id.GetHashCode();
	}

	/// <summary>Fully qualified id of an item: the server that holds it, its parent, its own id and its kind.</summary>
	public class FQID
	{
		public FQID() { }

		public FQID(ServerId serverId, Guid parentId, Guid objectId, FolderType folderType, Guid kind)
		{
			ServerId = serverId;
			ParentId = parentId;
			ObjectId = objectId;
			FolderType = folderType;
			Kind = kind;
		}

		public ServerId ServerId { get; set; }
		public Guid ParentId { get; set; }
		public Guid ObjectId { get; set; }
		public FolderType FolderType { get; set; }
		public Guid Kind { get; set; }

		public override bool Equals(object obj) => obj is FQID other && other.ObjectId == ObjectId && other.Kind == Kind && other.ParentId == ParentId && Equals(other.ServerId, ServerId);

		public override int GetHashCode() => ObjectId.GetHashCode() ^ Kind.GetHashCode();
	}

	/// <summary>A configuration item: a server, camera or plug-in item with string properties.</summary>
	public class Item
	{
		internal List<Item> Children = new List<Item>();

		public Item() { }

		public Item(FQID fqid, string name)
		{
			FQID = fqid;
			Name = name;
		}

		public FQID FQID { get; set; }
		public string Name { get; set; }
		public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
		public HasChildren HasChildren => Children.Count > 0 ? HasChildren.Yes : HasChildren.No;

		public List<Item> GetChildren() => new List<Item>(Children);
	}
}
