/*
 * Checks that a note moved near another snaps its edge flush to it. The tests use real window
 * moves and read back the screen rectangle of the client area. Move pumps the loop ten times at 20
 * ms so the window system can apply the move and any snap before the position is read. Each case
 * sets the gap and alignment, then checks whether snapping did or did not happen.
 */
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ふせん;

namespace Fusen.Tests
{
	public class SnapperTests
	{
		/// <summary>
		/// Moves the note and gives the window system time to answer; returns what shows of it.
		/// </summary>
		static Rectangle Move(TagForm note, int x, int y)
		{
			note.Location = new Point(x, y);
			for (int i = 0; i < 10; i++)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			return note.RectangleToScreen(note.ClientRectangle);
		}

		[Fact]
		public void MovedNote_SnapsFlushToAnother()
		{
			Harness.Reset("一", "二");
			Harness.Run(form =>
			{
				TagForm a = Harness.Notes(form)[0], b = Harness.Notes(form)[1];
				Rectangle target = Move(a, 100, 100);
				// Placed 4 px right of a's right edge, b is pulled flush against it.
				Assert.Equal(target.Right, Move(b, target.Right + 4, 110).Left);
			});
		}

		[Fact]
		public void Snap_OnlyNearAnEnabledVisibleTarget()
		{
			Harness.Reset("一", "二");
			Harness.Run(form =>
			{
				TagForm a = Harness.Notes(form)[0], b = Harness.Notes(form)[1];
				Rectangle target = Move(a, 100, 100);
				// At a 30 px gap, b stays where it was put.
				Assert.Equal(target.Right + 30, Move(b, target.Right + 30, 110).Left);
				// Same-side edges snap too; with no overlap along the other axis nothing snaps.
				Assert.Equal(target.Left, Move(b, target.Left + 5, target.Top + 20).Left);
				Assert.Equal(target.Left + 5, Move(b, target.Left + 5, target.Bottom + 20).Left);

				var config = new Config { Snap = false };
				b.ReloadTagFile(config, new TagDrawer(config), false);
				// With Snap off in b's config, the 4 px gap stays.
				Assert.Equal(target.Right + 4, Move(b, target.Right + 4, 110).Left);
				config.Snap = true;
				b.ReloadTagFile(config, new TagDrawer(config), false);

				File.Delete(Harness.Note(0));
				// Once its file is deleted, a is disposed and no longer pulls b.
				Harness.Pump(() => a.IsDisposed);
				Assert.Equal(target.Right + 4, Move(b, target.Right + 4, 110).Left);
			});
		}
	}
}
