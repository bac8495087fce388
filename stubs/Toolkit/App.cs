// Stands in for the author's library Toolkit, which is not to be had: written from its callers.
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Toolkit.App
{
	public static class App
	{
		private static bool restart;

		/// <summary>
		/// Asks for the program to be started again when the Initializer is disposed.
		/// </summary>
		public static void SetRestart()
		{
			restart = true;
		}

		/// <summary>
		/// Wraps the whole run of the program; its Dispose starts the exe again after SetRestart.
		/// </summary>
		public class Initializer : IDisposable
		{
			public void Dispose()
			{
				if (restart)
				{
					restart = false;
					Process.Start(Application.ExecutablePath);
				}
			}
		}
	}
}
