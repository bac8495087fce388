// Stands in for the author's library Toolkit, which is not to be had: written from its callers.
using System;
using System.IO;

namespace Toolkit.IO
{
	public static class Utility
	{
		/// <summary>
		/// The path in its letter case on disk; a part that matches nothing is left as given.
		/// </summary>
		public static string GetCorrectPath(string path)
		{
			string dir = Path.GetDirectoryName(path);
			if (string.IsNullOrEmpty(dir))
				return path;
			dir = GetCorrectPath(dir);
			string name = Path.GetFileName(path);
			if (Directory.Exists(dir) && !File.Exists(Path.Combine(dir, name)) && !Directory.Exists(Path.Combine(dir, name)))
			{
				foreach (string entry in Directory.GetFileSystemEntries(dir))
				{
					if (string.Equals(Path.GetFileName(entry), name, StringComparison.OrdinalIgnoreCase))
					{
						name = Path.GetFileName(entry);
						break;
					}
				}
			}
			return Path.Combine(dir, name);
		}
	}
}
