// Stands in for the author's library Toolkit, which is not to be had: written from its callers.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Toolkit
{
	/// <summary>
	/// Tells whether this is the only running instance of the exe. It holds an flock(2) on a lock
	/// file beside the exe until it is disposed; a named Mutex does not hold across processes
	/// under Mono.
	/// </summary>
	public class AntiMultiplex : IDisposable
	{
		private const int O_RDWR = 2, O_CREAT = 0x40, LOCK_EX = 2, LOCK_NB = 4;
		private int fd;

		public bool FirstRun { get; private set; }

		public AntiMultiplex()
		{
			fd = open(Application.ExecutablePath + ".lock", O_RDWR | O_CREAT, Convert.ToInt32("644", 8));
			FirstRun = fd >= 0 && flock(fd, LOCK_EX | LOCK_NB) == 0;
		}

		public void Dispose()
		{
			if (fd >= 0)
			{
				close(fd);
				fd = -1;
			}
		}

		[DllImport("libc", SetLastError = true)]
		private static extern int open(string path, int flags, int mode);

		[DllImport("libc")]
		private static extern int flock(int fd, int operation);

		[DllImport("libc")]
		private static extern int close(int fd);
	}
}
