// Stands in for the author's library Toolkit, which is not to be had: written from its callers.
using System;
using System.Diagnostics;
using System.IO;

namespace Toolkit.Windows
{
	/// <summary>
	/// File associations, asked of xdg-mime (Debian's xdg-utils) on this machine.
	/// </summary>
	public static class Assoc
	{
		/// <summary>
		/// The full path of the program associated with the file's type, or null when there is no
		/// xdg-mime, no association or no such program.
		/// </summary>
		public static string FindExecutable(string file)
		{
			string type = XdgMime("query filetype \"" + file + "\"");
			string desktop = type == null ? null : XdgMime("query default " + type);
			if (desktop == null)
				return null;
			string home = Environment.GetEnvironmentVariable("HOME") ?? "";
			string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			string dataDirs = Environment.GetEnvironmentVariable("XDG_DATA_DIRS");
			string dirs = (string.IsNullOrEmpty(dataHome) ? Path.Combine(home, ".local/share") : dataHome) + ":"
				+ (string.IsNullOrEmpty(dataDirs) ? "/usr/local/share:/usr/share" : dataDirs);
			foreach (string dir in dirs.Split(':'))
			{
				string path = Path.Combine(Path.Combine(dir, "applications"), desktop);
				if (!File.Exists(path))
					continue;
				foreach (string line in File.ReadAllLines(path))
				{
					if (line.StartsWith("Exec="))
						return FindOnPath(line.Substring(5).Trim().Split(' ')[0].Trim('"'));
				}
				return null;
			}
			return null;
		}

		private static string FindOnPath(string program)
		{
			if (Path.IsPathRooted(program))
				return File.Exists(program) ? program : null;
			foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':'))
			{
				string path = Path.Combine(dir, program);
				if (dir.Length > 0 && File.Exists(path))
					return path;
			}
			return null;
		}

		/// <summary>
		/// The first line xdg-mime prints, or null when it cannot run or prints nothing.
		/// </summary>
		private static string XdgMime(string arguments)
		{
			try
			{
				var info = new ProcessStartInfo("xdg-mime", arguments);
				info.UseShellExecute = false;
				info.RedirectStandardOutput = true;
				using (Process process = Process.Start(info))
				{
					string line = process.StandardOutput.ReadLine();
					process.WaitForExit();
					return string.IsNullOrEmpty(line) ? null : line.Trim();
				}
			}
			catch (System.ComponentModel.Win32Exception)
			{
				return null;
			}
		}
	}
}
