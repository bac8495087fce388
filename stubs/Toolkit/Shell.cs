// Stands in for the author's library Toolkit, which is not to be had: written from its callers.
using System;
using System.Diagnostics;

namespace Toolkit
{
	/// <summary>
	/// Hands a file, folder or URL to the desktop, as Process.Start does on Windows; Mono's
	/// Process.Start does not reach xdg-open here.
	/// </summary>
	public static class Shell
	{
		/// <summary>
		/// Throws Win32Exception when there is no xdg-open.
		/// </summary>
		public static void Open(string target)
		{
			var info = new ProcessStartInfo("xdg-open", "\"" + target + "\"");
			info.UseShellExecute = false;
			Process.Start(info).Dispose();
		}
	}
}
