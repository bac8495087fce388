// Stands in for the author's library Toolkit, which is not to be had: written from its callers.
using System;
using System.Collections.Generic;

namespace Toolkit.Updater.Data
{
	/// <summary>
	/// The update's network setting: a proxy as host:port, empty for a direct connection.
	/// </summary>
	public class UpdateConfig
	{
		public string Proxy = "";
	}

	/// <summary>
	/// What the last updates installed: each file's name and version.
	/// </summary>
	public class UpdateRecord
	{
		public List<UpdateFile> Files = new List<UpdateFile>();

		public string GetVersion(string name)
		{
			UpdateFile file = Files.Find(f => f.Name == name);
			return file == null ? null : file.Version;
		}
	}

	public class UpdateFile
	{
		public string Name;
		public string Version;
	}
}
