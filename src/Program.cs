/*
 * Runs the application inside Toolkit's initializer and single-instance guard. A /close argument
 * posts WM_CLOSE to the window handle read from saved Data, then exits, and errors in that step
 * are ignored. Without it, only the first instance shows DummyForm.
 */
using System;
using System.Windows.Forms;
using Toolkit.App;

namespace ふせん
{
	internal static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			using (new App.Initializer())
			{
				using (var antiMulti = new Toolkit.AntiMultiplex())
				{
					foreach (string a in args)
					{
						if (a == "/close")
						{
							try
							{
								var data = Data.Deserialize();
								var window = new Toolkit.Windows.Window(new IntPtr(data.WindowHandle));
								window.PostMessage((int)Toolkit.Windows.WindowMessage.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
							}
							catch
							{
							}

							return;
						}
					}

					if (antiMulti.FirstRun)
					{
						Application.EnableVisualStyles();
						Application.SetCompatibleTextRenderingDefault(false);
						Application.Run(new DummyForm());
					}
				}
			}
		}
	}
}
