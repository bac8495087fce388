/*
 * Serializable record of one tag: its file name and its screen position.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ふせん
{
	[Serializable]
	public class TagData
	{
		public string FileName;
		public Point Location;

		public TagData()
		{
		}

		public TagData(string fileName)
		{
			FileName = fileName;

			Rectangle rect = Screen.PrimaryScreen.WorkingArea;
			// For a 1920x1040 working area this gives (930, 490).
			Location = new Point(rect.Width / 2 - 30, rect.Height / 2 - 30);
		}
	}
}
