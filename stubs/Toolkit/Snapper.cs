// Stands in for the author's library Toolkit, which is not to be had: written from its callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Toolkit.Forms
{
	/// <summary>
	/// Something a form snaps to: its edges are Bounds, and it counts only while Visible.
	/// </summary>
	public abstract class SnapTarget
	{
		public abstract Rectangle Bounds { get; }
		public abstract bool Visible { get; }
	}

	public class SnapTargetControl : SnapTarget
	{
		public Control Control { get; private set; }

		public SnapTargetControl(Control control)
		{
			Control = control;
		}

		/// <summary>
		/// The control's place with its client size: what shows of a borderless form (Mono counts
		/// a border in Bounds that it does not draw).
		/// </summary>
		public override Rectangle Bounds
		{
			get { return new Rectangle(Control.Location, Control.ClientSize); }
		}

		public override bool Visible
		{
			get { return !Control.IsDisposed && Control.Visible; }
		}
	}

	/// <summary>
	/// While Enable is true, a move of the registered form that brings one of its edges within
	/// Distance pixels of a target's edge, facing it or on the same side, places it flush, as long
	/// as the two overlap along the other axis.
	/// </summary>
	public class Snapper : Component
	{
		private const int Distance = 8;

		private Form form;
		private bool moving;

		public List<SnapTarget> Targets { get; private set; }
		public bool Enable { get; set; }

		public Snapper()
		{
			Targets = new List<SnapTarget>();
			Enable = true;
		}

		public Size ClientSize
		{
			set { form.ClientSize = value; }
		}

		public void Register(Form form)
		{
			this.form = form;
			form.Move += delegate
			{
				if (moving || !Enable)
					return;
				moving = true;
				form.Location = Snap(new Rectangle(form.Location, form.ClientSize));
				moving = false;
			};
		}

		/// <summary>
		/// The place where a form with these bounds snaps to, or its own place.
		/// </summary>
		private Point Snap(Rectangle r)
		{
			int bestX = Distance + 1, bestY = Distance + 1;
			int x = r.X, y = r.Y;
			foreach (SnapTarget target in Targets)
			{
				if (!target.Visible)
					continue;
				Rectangle t = target.Bounds;
				if (r.Top < t.Bottom && t.Top < r.Bottom)
				{
					foreach (int edge in new int[] { t.Right, t.Left, t.Left - r.Width, t.Right - r.Width })
						Nearer(ref bestX, ref x, r.X, edge);
				}
				if (r.Left < t.Right && t.Left < r.Right)
				{
					foreach (int edge in new int[] { t.Bottom, t.Top, t.Top - r.Height, t.Bottom - r.Height })
						Nearer(ref bestY, ref y, r.Y, edge);
				}
			}
			return new Point(x, y);
		}

		private static void Nearer(ref int best, ref int result, int from, int to)
		{
			if (Math.Abs(to - from) < best)
			{
				best = Math.Abs(to - from);
				result = to;
			}
		}
	}
}
