/*
 * Holds the user's display, editor and update settings as one serializable object, read with
 * Deserialize, written with Serialize and copied with Clone. ARGB carries each colour as four
 * bytes that cast back to a Color.
 */
using System;
using System.Drawing;
using Toolkit;
using Toolkit.Updater.Data;

namespace ふせん
{
	public class Config : Serializable, ICloneable
	{
		public string FontFamily = "ＭＳ Ｐゴシック";
		public float FontSize = 24.0f;
		public ARGB FontColor = new ARGB(Color.White);
		public bool AntiAlias = true;
		/// <summary>
		/// TagDrawer draws a drop shadow for 1 and a surrounding hem for 2; any other value draws
		/// no decoration.
		/// </summary>
		public int DecorationType = 2;
		public ARGB DecorationColor = new ARGB(Color.Gray);
		public ARGB TagColor = new ARGB(Color.Black);
		public Size TagMargin = new Size(32, 24);
		/// <summary>
		/// A percentage: TagForm divides it by 100, so 80 gives an opacity of 0.8.
		/// </summary>
		public int Opacity = 100;
		public bool Snap = true;
		public int EditorType = 1;
		public string EditorPath = @"%windir%\notepad.exe";
		public int DoubleClickAction = 1;
		public FontStyle FontStyle;
		public UpdateConfig UpdateConfig = new UpdateConfig();

		public void Serialize()
		{
			base.Serialize(".cfg");
		}

		public static Config Deserialize()
		{
			try
			{
				// Any failure to read or convert the saved file yields a Config with all defaults.
				return Deserialize<Config>(".cfg");
			}
			catch
			{
				return new Config();
			}
		}

		public Config Clone()
		{
			return (Config)this.MemberwiseClone();
		}

		#region ICloneable メンバ

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		#endregion
	}

	[Serializable]
	public struct ARGB
	{
		public byte A, R, G, B;

		public ARGB(Color c)
		{
			A = c.A;
			R = c.R;
			G = c.G;
			B = c.B;
		}

		public static explicit operator Color(ARGB argb)
		{
			return Color.FromArgb(argb.A, argb.R, argb.G, argb.B);
		}
	}

}
