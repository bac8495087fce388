/*
 * Shows one tag as a borderless window, kept off the taskbar, that paints a cached bitmap of its
 * file's text. ReloadTagFile rereads the file and redraws the bitmap through a TagDrawer only when
 * the text changed or a redraw is forced, then applies opacity and snapping. Double-click, the
 * edit menu and one system command raise OnEdit, and Edit opens the configured editor. OnNewForm
 * and OnDeleteForm maintain the snap links between tags, and closing copies the position back into
 * TagData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Toolkit;
using Toolkit.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using Toolkit.Windows;
using System.Diagnostics;
using System.ComponentModel;

namespace ふせん
{
	public class TagForm : Form
	{
		#region Designer
		private System.ComponentModel.IContainer components;
		private Toolkit.Forms.Snapper snapper1;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
		private System.Windows.Forms.ToolStripMenuItem 編集EToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem 削除DToolStripMenuItem;

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TagForm));
			this.snapper1 = new Toolkit.Forms.Snapper();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.編集EToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.削除DToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.編集EToolStripMenuItem,
            this.削除DToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(153, 70);
			// 
			// 編集EToolStripMenuItem
			// 
			this.編集EToolStripMenuItem.Name = "編集EToolStripMenuItem";
			this.編集EToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.編集EToolStripMenuItem.Text = "編集(&E)";
			this.編集EToolStripMenuItem.Click += new System.EventHandler(this.編集EToolStripMenuItem_Click);
			// 
			// 削除DToolStripMenuItem
			// 
			this.削除DToolStripMenuItem.Name = "削除DToolStripMenuItem";
			this.削除DToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.削除DToolStripMenuItem.Text = "削除(&D)";
			this.削除DToolStripMenuItem.Click += new System.EventHandler(this.削除DToolStripMenuItem_Click);
			// 
			// TagForm
			// 
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.ContextMenuStrip = this.contextMenuStrip1;
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "TagForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.TagForm_Paint);
			this.DoubleClick += new System.EventHandler(this.TagForm_DoubleClick);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TagForm_FormClosing);
			this.contextMenuStrip1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		#endregion

		public delegate void EditDelegate(TagForm sender, EventArgs e);
		public event EditDelegate OnEdit;

		private TagData data;
		public TagData TagData
		{
			get
			{
				return data;
			}
		}

		/// <summary>
		/// FileName joins this folder with TagData.FileName, so OnChangeFileName also redirects
		/// reads, edits and deletes.
		/// </summary>
		private string tagsDir;
		public string FileName
		{
			get
			{
				return Path.Combine(tagsDir, data.FileName);
			}
		}

		private string text;
		/// <summary>
		/// Starts at 1x1 and is replaced, with the old bitmap disposed, each time ReloadTagFile
		/// redraws.
		/// </summary>
		private Bitmap bufferBmp;

		private EditorForm editorForm;

		public TagForm(TagData data, string tagsDir)
		{
			InitializeComponent();

			snapper1.Register(this);

			this.data = data;
			this.tagsDir = tagsDir;
			this.Location = data.Location;
			bufferBmp = new Bitmap(1, 1);
		}

		private void TagForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Writes the final position into the TagData object the caller passed in, before the
			// buffer is released.
			data.Location = this.Location;
			bufferBmp.Dispose();
		}

		public void ReloadTagFile(Config config, TagDrawer drawer, bool redrawForce)
		{
			string fileName = FileName;
			// A missing file leaves the text and the bitmap unchanged, but opacity and snapping
			// below are still applied.
			if (File.Exists(fileName))
			{
				string newText = File.ReadAllText(fileName).Trim();
				if (redrawForce || text != newText)
				{
					text = newText;
					using (Graphics g = Graphics.FromHwnd(this.Handle))
					{
						Size size = drawer.GetSize(g, text);
						snapper1.ClientSize = size;
						bufferBmp.Dispose();
						bufferBmp = new Bitmap(size.Width, size.Height);
					}
					using (Graphics g = Graphics.FromImage(bufferBmp))
					{
						drawer.Draw(g, text, ClientRectangle);
					}
					// Update repaints at once instead of waiting for the next paint cycle.
					Invalidate();
					Update();
				}
			}

			Opacity = config.Opacity / 100.0;
			snapper1.Enable = config.Snap;
		}

		public void OnChangeFileName(string newFileName)
		{
			data.FileName = newFileName;
		}

		public void OnNewForm(TagForm form)
		{
			snapper1.Targets.Add(new SnapTargetControl(form));
			// Links both ways, so each tag snaps to the other; OnDeleteForm removes only this
			// form's link.
			form.snapper1.Targets.Add(new SnapTargetControl(this));
		}

		public void OnDeleteForm(TagForm form)
		{
			snapper1.Targets.RemoveAll(t =>
			{
				var target = t as SnapTargetControl;
				return target != null && target.Control == form;
			});
		}

		public void Edit(Config config)
		{
			// EditorType values other than 0, 1 and 2 open nothing.
			switch (config.EditorType)
			{
				case 0:
				{
					// 関連付けされてるエディタを起動する(存在しなければ notepad.exe)
					// The lookup file goes to the user's temp folder, which is writable even
					// where the exe's folder is not.
					string tmpFileName = Path.Combine(
						Path.GetTempPath(),
						"tmp");
					// Appends $ until the name is free: tmp.txt, then tmp$.txt, then tmp$$.txt.
					while (File.Exists(tmpFileName + ".txt"))
						tmpFileName += "$";

					tmpFileName += ".txt";
					string editor;
					try
					{
						// The empty .txt file exists only so the program associated with that
						// extension can be looked up; finally deletes it even if the lookup
						// throws.
						File.WriteAllBytes(tmpFileName, new byte[0]);
						editor = Assoc.FindExecutable(tmpFileName);
					}
					finally
					{
						File.Delete(tmpFileName);
					}

					if (File.Exists(editor))
					{
						// The path is quoted so a name with spaces reaches the editor as one
						// argument.
						Process.Start(editor, '"' + FileName + '"');
					}
					else
					{
						editor = Environment.ExpandEnvironmentVariables(@"%windir%\notepad.exe");
						if (File.Exists(editor))
						{
							Process.Start(editor, '"' + FileName + '"');
						}
						else
						{
							Shell.Open(FileName);	// 放って置いたら編集プログラムが起動するかも
						}
					}

					break;
				}

				case 1:
				{
					// 簡易エディタ
					if (editorForm == null || editorForm.IsDisposed)
					{
						editorForm = new EditorForm(this);
						editorForm.Show(this);
					}
					else
					{
						// Show with an owner throws on a form that is already visible, so the form
						// is hidden first and then brought forward.
						editorForm.Visible = false;
						editorForm.Show(this);
						editorForm.Activate();
						editorForm.BringToFront();
					}
					break;
				}

				case 2:
				{
					// 指定したエディタを起動する(失敗したらファイルを直接開いて放って置く)
					try
					{
						// A path that cannot be started raises Win32Exception, and the shell then
						// opens the file instead.
						Process.Start(config.EditorPath, '"' + FileName + '"');
					}
					catch (System.ComponentModel.Win32Exception)
					{
						Shell.Open(FileName);
					}
					break;
				}
			}
		}

		public void SetTopMost(bool topMost)
		{
			TopMost = topMost;
			Activate();
			BringToFront();
		}

		private void TagForm_Paint(object sender, PaintEventArgs e)
		{
			// Copies only the invalidated part of the bitmap to the same coordinates on the form.
			e.Graphics.DrawImage(bufferBmp,
				e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle,
				GraphicsUnit.Pixel);
		}

		protected override void WndProc(ref Message m)
		{
			const int WM_SYSCOMMAND = 0x112;
			const int WM_WINDOWPOSCHANGING = 0x46;
			const int WM_NCHITTEST = 0x0084;
			const int HTCLIENT = 1;
			const int HTCAPTION = 2;

			if (m.Msg == WM_SYSCOMMAND)
			{
				// One system command, matched after masking off its low four bits, is handled as a
				// double-click and never reaches base.
				if ((m.WParam.ToInt32() & 0xFFF0) == 0xF030)
				{
					TagForm_DoubleClick(this, null);
					return;
				}
			}

			base.WndProc(ref m);

			// After base handles the message, the WINDOWPOS in lParam is rewritten to ask for the
			// bottom of the z-order when the tag is not topmost.
			if (!TopMost && m.Msg == WM_WINDOWPOSCHANGING)
			{
				WINDOWPOS pos = (WINDOWPOS)Marshal.PtrToStructure(m.LParam, typeof(WINDOWPOS));
				pos.hwndInsertAfter = (IntPtr)(int)SetWindowsPosPosition.HWND_BOTTOM;
				Marshal.StructureToPtr(pos, m.LParam, false);
			}

			// Checked after base so the default hit-test result is known; only a client result is
			// changed.
			if (m.Msg == WM_NCHITTEST && m.Result.ToInt32() == HTCLIENT)
			{
				if ((MouseButtons & MouseButtons.Right) == 0)
				{
					// 右クリック以外はタイトルバー扱いにしてドラッグで移動できるようにする
					m.Result = (IntPtr)HTCAPTION;
				}
			}
		}

		private void TagForm_DoubleClick(object sender, EventArgs e)
		{
			編集EToolStripMenuItem_Click(this, null);
		}

		private void 編集EToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (OnEdit != null)
				OnEdit(this, null);
		}

		private void 削除DToolStripMenuItem_Click(object sender, EventArgs e)
		{
			const string message = "{0} を削除しますか?";
			if (MessageBox.Show(this, string.Format(message, FileName), "確認",
				MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
				File.Delete(FileName);
		}

		private enum SetWindowsPosPosition
		{
			HWND_TOP = 0,
			HWND_BOTTOM = 1,
			HWND_TOPMOST = -1,
			HWND_NOTOPMOST = -2,
		}

		/// <summary>
		/// Field order and types match the native layout that PtrToStructure reads and
		/// StructureToPtr writes back.
		/// </summary>
		private struct WINDOWPOS
		{
			public IntPtr hwnd;
			public IntPtr hwndInsertAfter;
			public int x;
			public int y;
			public int cx;
			public int cy;
			public uint flags;
		}
	}
}
