/*
 * Measures and paints a tag's text from one Config. Font and colours are fixed when the drawer is
 * built, while margin, decoration type and anti-aliasing are read from the config on each call.
 * GetSize and Draw use the same string format and rendering hint, so the measured size matches
 * what is drawn.
 */
using System;
using System.Drawing;
using System.Drawing.Text;

namespace ふせん
{
	public class TagDrawer : IDisposable
	{
		Config config;
		Font font;
		public Font Font
		{
			get
			{
				return font;
			}
		}

		Brush fontBrush;
		Brush decoBrush;
		Brush bgBrush;

		public TagDrawer(Config config)
		{
			this.config = config;
			font = new Font(config.FontFamily, config.FontSize, config.FontStyle);
			fontBrush = new SolidBrush((Color)config.FontColor);
			decoBrush = new SolidBrush((Color)config.DecorationColor);
			bgBrush = new SolidBrush((Color)config.TagColor);
		}

		#region IDisposable メンバ

		public void Dispose()
		{
			bgBrush.Dispose();
			decoBrush.Dispose();
			fontBrush.Dispose();
			font.Dispose();
		}

		#endregion

		public Size GetSize(Graphics g, string text)
		{
			using (StringFormat format = new StringFormat())
			{
				format.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
				if (config.AntiAlias)
				{
					g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
				}
				else
				{
					g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
				}
				// A width of int.MaxValue leaves the text unwrapped; the result is scaled by
				// PageScale and truncated to whole pixels.
				SizeF size = g.MeasureString(text, font, int.MaxValue, format);
				var result = new Size((int)(size.Width * g.PageScale), (int)(size.Height * g.PageScale));
				result.Width += config.TagMargin.Width * 2;
				result.Height += config.TagMargin.Height * 2;

				// A shadow adds one gap to the right and bottom only; a hem adds one gap on every
				// side. For example, a 100x30 text with a 32x24 margin and a hem gap of 2 gives
				// 168x82.
				if (config.DecorationType == 1)
				{
					int shadowGap = GetShadowGap();
					result.Width += shadowGap;
					result.Height += shadowGap;
				}
				else if (config.DecorationType == 2)
				{
					int hemGap = GetHemGap();
					result.Width += hemGap * 2;
					result.Height += hemGap * 2;
				}

				// Both sides have a floor of 8 pixels, so empty text still gets a drawable size.
				if (result.Width < 8)
					result.Width = 8;
				if (result.Height < 8)
					result.Height = 8;

				return result;
			}
		}

		public void Draw(Graphics g, string text, Rectangle clientRectangle)
		{
			// The whole rectangle is filled before it is shrunk, so the margin shows the tag
			// colour.
			g.FillRectangle(bgBrush, clientRectangle);

			using (StringFormat format = new StringFormat())
			{
				format.FormatFlags = StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
				if (config.AntiAlias)
				{
					g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
				}
				else
				{
					g.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
				}

				// clientRectangle is a struct copy, so shrinking it by the margin on each side
				// leaves the caller's rectangle unchanged.
				clientRectangle.Location += config.TagMargin;
				clientRectangle.Width -= config.TagMargin.Width * 2;
				clientRectangle.Height -= config.TagMargin.Height * 2;

				if (config.DecorationType == 1)
				{
					int shadowGap = GetShadowGap();
					var shadowPos = clientRectangle.Location + new Size(shadowGap, shadowGap);
					g.DrawString(text, font, decoBrush, new Rectangle(shadowPos, clientRectangle.Size), format);
				}
				else if (config.DecorationType == 2)
				{
					int hemGap = GetHemGap();
					// Draws eight copies in the decoration colour. Four are offset up, left, right
					// and down by the full gap, and four diagonally by half the gap; with a gap of
					// 1, integer division makes the diagonal offsets 0.
					var hemPos = clientRectangle.Location + new Size(0, -hemGap);
					g.DrawString(text, font, decoBrush, new Rectangle(hemPos, clientRectangle.Size), format);
					hemPos = clientRectangle.Location + new Size(-hemGap, 0);
					g.DrawString(text, font, decoBrush, new Rectangle(hemPos, clientRectangle.Size), format);
					hemPos = clientRectangle.Location + new Size(hemGap, 0);
					g.DrawString(text, font, decoBrush, new Rectangle(hemPos, clientRectangle.Size), format);
					hemPos = clientRectangle.Location + new Size(0, hemGap);
					g.DrawString(text, font, decoBrush, new Rectangle(hemPos, clientRectangle.Size), format);

					hemPos = clientRectangle.Location + new Size(-hemGap / 2, -hemGap / 2);
					g.DrawString(text, font, decoBrush, new Rectangle(hemPos, clientRectangle.Size), format);
					hemPos = clientRectangle.Location + new Size(hemGap / 2, -hemGap / 2);
					g.DrawString(text, font, decoBrush, new Rectangle(hemPos, clientRectangle.Size), format);
					hemPos = clientRectangle.Location + new Size(-hemGap / 2, hemGap / 2);
					g.DrawString(text, font, decoBrush, new Rectangle(hemPos, clientRectangle.Size), format);
					hemPos = clientRectangle.Location + new Size(hemGap / 2, hemGap / 2);
					g.DrawString(text, font, decoBrush, new Rectangle(hemPos, clientRectangle.Size), format);
				}

				// Drawn last so the text sits on top of the shadow or hem copies.
				g.DrawString(text, font, fontBrush, clientRectangle, format);
			}
		}

		private int GetShadowGap()
		{
			// Grows with the font's line height: a height of 32 gives 2 and a height of 64 gives
			// 3, and both give a hem gap of 2.
			return font.Height / 32 + 1;
		}

		private int GetHemGap()
		{
			return GetShadowGap() / 2 + 1;
		}
	}
}
