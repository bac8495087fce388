// Stands in for the author's library Toolkit, which is not to be had: written from its callers.
using System;
using System.Runtime.InteropServices;

namespace Toolkit.Windows
{
	public enum WindowMessage
	{
		WM_CLOSE = 0x0010,
	}

	/// <summary>
	/// A window of any process on this X display, by its handle (the X window id under Mono).
	/// </summary>
	public class Window
	{
		private IntPtr handle;

		public Window(IntPtr handle)
		{
			this.handle = handle;
		}

		/// <summary>
		/// Sends the message as the X ClientMessage that Mono's Windows Forms dispatches to the
		/// window as a posted message. A zero or stale handle does nothing.
		/// </summary>
		public void PostMessage(int msg, IntPtr wParam, IntPtr lParam)
		{
			if (handle == IntPtr.Zero)
				return;
			IntPtr display = XOpenDisplay(IntPtr.Zero);
			if (display == IntPtr.Zero)
				return;
			IntPtr previous = XSetErrorHandler(IgnoreError);
			try
			{
				var e = new XClientMessageEvent();
				e.type = ClientMessage;
				e.window = handle;
				e.message_type = XInternAtom(display, "_SWF_PostMessageAtom", false);
				e.format = 32;
				e.l0 = handle;
				e.l1 = new IntPtr(msg);
				e.l2 = wParam;
				e.l3 = lParam;
				XSendEvent(display, handle, false, IntPtr.Zero, ref e);
				XSync(display, false);
			}
			finally
			{
				XRestoreErrorHandler(previous);
				XCloseDisplay(display);
			}
		}

		private const int ClientMessage = 33;

		private delegate int XErrorHandler(IntPtr display, IntPtr error);

		private static readonly XErrorHandler IgnoreError = delegate { return 0; };

		[StructLayout(LayoutKind.Sequential, Size = 192)]
		private struct XClientMessageEvent
		{
			public int type;
			public IntPtr serial;
			public bool send_event;
			public IntPtr display;
			public IntPtr window;
			public IntPtr message_type;
			public int format;
			public IntPtr l0, l1, l2, l3, l4;
		}

		[DllImport("libX11.so.6")]
		private static extern IntPtr XOpenDisplay(IntPtr name);

		[DllImport("libX11.so.6")]
		private static extern int XCloseDisplay(IntPtr display);

		[DllImport("libX11.so.6")]
		private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);

		[DllImport("libX11.so.6")]
		private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent e);

		[DllImport("libX11.so.6")]
		private static extern int XSync(IntPtr display, bool discard);

		[DllImport("libX11.so.6")]
		private static extern IntPtr XSetErrorHandler(XErrorHandler handler);

		[DllImport("libX11.so.6", EntryPoint = "XSetErrorHandler")]
		private static extern IntPtr XRestoreErrorHandler(IntPtr handler);
	}
}
