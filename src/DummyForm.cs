/*
 * Runs a hidden form that owns the tray icon and keeps one sticky-note window (TagForm) per .txt
 * file in a "tags" folder beside the executable. On load it scans that folder and matches each
 * file to saved TagData by case-insensitive name. It then opens a window for each file, drops
 * saved entries that have no file, and saves. A FileSystemWatcher then keeps the windows in step
 * with the folder: a new file opens a note in edit mode, a deleted one closes its note, a renamed
 * one renames it, and a changed one reloads it. Adding a note from the menu only writes a file, so
 * the window appears through the watcher. The watcher handlers lock tagForms, and Data is saved
 * after most changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Drawing;
using Toolkit.Updater;

namespace ふせん{
	public class DummyForm : Form{
		private System.ComponentModel.IContainer components;
		private NotifyIcon notifyIcon1;
		private ContextMenuStrip contextMenuStrip1;
		private ToolStripMenuItem 設定CToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem 実行ファイルのあるフォルダを開くMToolStripMenuItem;
		private ToolStripMenuItem 配布サイトを開くWToolStripMenuItem;
		private ToolStripMenuItem 作者へメールを送るEToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem 終了XToolStripMenuItem;
		private FileSystemWatcher fileSystemWatcher1;
		private ToolStripMenuItem 付箋の追加AToolStripMenuItem;
		private ToolStripMenuItem 最前面表示TToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripMenuItem ネットワーク更新設定OToolStripMenuItem;
		private ToolStripMenuItem ネットワーク更新NToolStripMenuItem;
		private Config config = new Config();
		private Data data = new Data();
		/// <summary>
		/// Open note windows. Their order decides which windows hear about new or deleted notes,
		/// and several handlers lock on this list.
		/// </summary>
		private List<TagForm> tagForms = new List<TagForm>();
		private ToolStripMenuItem 再起動RToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator5;
		private ToolStripMenuItem 一時的に隠すSToolStripMenuItem;
		private ToolStripMenuItem 再表示TToolStripMenuItem;
		private TagDrawer drawer;
		/// <summary>
		/// Shared always-on-top flag. CreateTagForm applies it to each new window, so new notes
		/// match the menu's checked state.
		/// </summary>
		private bool topMost;
		/// <summary>
		/// Holds exeDir\tags with no trailing separator, which the prefix test in GetTagFileName
		/// relies on.
		/// </summary>
		private readonly string tagsDir;

		protected override void Dispose(bool disposing){
			if (disposing && (components != null)){
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent(){
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DummyForm));
			this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.付箋の追加AToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.最前面表示TToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.設定CToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.実行ファイルのあるフォルダを開くMToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.配布サイトを開くWToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.作者へメールを送るEToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.ネットワーク更新設定OToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ネットワーク更新NToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.再起動RToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.終了XToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.fileSystemWatcher1 = new System.IO.FileSystemWatcher();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.一時的に隠すSToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.再表示TToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher1)).BeginInit();
			this.SuspendLayout();
			// 
			// notifyIcon1
			// 
			this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
			this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
			this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.付箋の追加AToolStripMenuItem,
            this.最前面表示TToolStripMenuItem,
            this.toolStripSeparator5,
            this.一時的に隠すSToolStripMenuItem,
            this.再表示TToolStripMenuItem,
            this.toolStripSeparator3,
            this.設定CToolStripMenuItem,
            this.toolStripSeparator1,
            this.実行ファイルのあるフォルダを開くMToolStripMenuItem,
            this.配布サイトを開くWToolStripMenuItem,
            this.作者へメールを送るEToolStripMenuItem,
            this.toolStripSeparator4,
            this.ネットワーク更新設定OToolStripMenuItem,
            this.ネットワーク更新NToolStripMenuItem,
            this.toolStripSeparator2,
            this.再起動RToolStripMenuItem,
            this.終了XToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(289, 320);
			// 
			// 付箋の追加AToolStripMenuItem
			// 
			this.付箋の追加AToolStripMenuItem.Name = "付箋の追加AToolStripMenuItem";
			this.付箋の追加AToolStripMenuItem.Size = new System.Drawing.Size(288, 22);
			this.付箋の追加AToolStripMenuItem.Text = "付箋の追加(&A)";
			this.付箋の追加AToolStripMenuItem.Click += new System.EventHandler(this.付箋の追加AToolStripMenuItem_Click);
			// 
			// 最前面表示TToolStripMenuItem
			// 
			this.最前面表示TToolStripMenuItem.Name = "最前面表示TToolStripMenuItem";
			this.最前面表示TToolStripMenuItem.Size = new System.Drawing.Size(288, 22);
			this.最前面表示TToolStripMenuItem.Text = "最前面表示(&T)";
			this.最前面表示TToolStripMenuItem.Click += new System.EventHandler(this.最前面表示TToolStripMenuItem_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(285, 6);
			// 
			// 設定CToolStripMenuItem
			// 
			this.設定CToolStripMenuItem.Name = "設定CToolStripMenuItem";
			this.設定CToolStripMenuItem.Size = new System.Drawing.Size(288, 22);
			this.設定CToolStripMenuItem.Text = "設定(&C)";
			this.設定CToolStripMenuItem.Click += new System.EventHandler(this.設定CToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(285, 6);
			// 
			// 実行ファイルのあるフォルダを開くMToolStripMenuItem
			// 
			this.実行ファイルのあるフォルダを開くMToolStripMenuItem.Name = "実行ファイルのあるフォルダを開くMToolStripMenuItem";
			this.実行ファイルのあるフォルダを開くMToolStripMenuItem.Size = new System.Drawing.Size(288, 22);
			this.実行ファイルのあるフォルダを開くMToolStripMenuItem.Text = "実行ファイルのあるフォルダを開く(&M)";
			this.実行ファイルのあるフォルダを開くMToolStripMenuItem.Click += new System.EventHandler(this.実行ファイルのあるフォルダを開くMToolStripMenuItem_Click);
			// 
			// 配布サイトを開くWToolStripMenuItem
			// 
			this.配布サイトを開くWToolStripMenuItem.Name = "配布サイトを開くWToolStripMenuItem";
			this.配布サイトを開くWToolStripMenuItem.Size = new System.Drawing.Size(288, 22);
			this.配布サイトを開くWToolStripMenuItem.Text = "配布サイトを開く(&W)";
			this.配布サイトを開くWToolStripMenuItem.Click += new System.EventHandler(this.配布サイトを開くWToolStripMenuItem_Click);
			// 
			// 作者へメールを送るEToolStripMenuItem
			// 
			this.作者へメールを送るEToolStripMenuItem.Name = "作者へメールを送るEToolStripMenuItem";
			this.作者へメールを送るEToolStripMenuItem.Size = new System.Drawing.Size(288, 22);
			this.作者へメールを送るEToolStripMenuItem.Text = "作者へメールを送る(&E)";
			this.作者へメールを送るEToolStripMenuItem.Click += new System.EventHandler(this.作者へメールを送るEToolStripMenuItem_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(285, 6);
			// 
			// ネットワーク更新設定OToolStripMenuItem
			// 
			this.ネットワーク更新設定OToolStripMenuItem.Name = "ネットワーク更新設定OToolStripMenuItem";
			this.ネットワーク更新設定OToolStripMenuItem.Size = new System.Drawing.Size(288, 22);
			this.ネットワーク更新設定OToolStripMenuItem.Text = "ネットワーク更新設定(&O)";
			this.ネットワーク更新設定OToolStripMenuItem.Click += new System.EventHandler(this.ネットワーク更新設定OToolStripMenuItem_Click);
			// 
			// ネットワーク更新NToolStripMenuItem
			// 
			this.ネットワーク更新NToolStripMenuItem.Name = "ネットワーク更新NToolStripMenuItem";
			this.ネットワーク更新NToolStripMenuItem.Size = new System.Drawing.Size(288, 22);
			this.ネットワーク更新NToolStripMenuItem.Text = "ネットワーク更新(&N)";
			this.ネットワーク更新NToolStripMenuItem.Click += new System.EventHandler(this.ネットワーク更新NToolStripMenuItem_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(285, 6);
			// 
			// 再起動RToolStripMenuItem
			// 
			this.再起動RToolStripMenuItem.Name = "再起動RToolStripMenuItem";
			this.再起動RToolStripMenuItem.Size = new System.Drawing.Size(288, 22);
			this.再起動RToolStripMenuItem.Text = "再起動(&R)";
			this.再起動RToolStripMenuItem.Click += new System.EventHandler(this.再起動RToolStripMenuItem_Click);
			// 
			// 終了XToolStripMenuItem
			// 
			this.終了XToolStripMenuItem.Name = "終了XToolStripMenuItem";
			this.終了XToolStripMenuItem.Size = new System.Drawing.Size(288, 22);
			this.終了XToolStripMenuItem.Text = "終了(&X)";
			this.終了XToolStripMenuItem.Click += new System.EventHandler(this.終了XToolStripMenuItem_Click);
			// 
			// fileSystemWatcher1
			// 
			this.fileSystemWatcher1.EnableRaisingEvents = true;
			this.fileSystemWatcher1.Filter = "*.txt";
			this.fileSystemWatcher1.NotifyFilter = System.IO.NotifyFilters.FileName;
			this.fileSystemWatcher1.SynchronizingObject = this;
			this.fileSystemWatcher1.Renamed += new System.IO.RenamedEventHandler(this.fileSystemWatcher1_Renamed);
			this.fileSystemWatcher1.Deleted += new System.IO.FileSystemEventHandler(this.fileSystemWatcher1_Deleted);
			this.fileSystemWatcher1.Created += new System.IO.FileSystemEventHandler(this.fileSystemWatcher1_Created);
			this.fileSystemWatcher1.Changed += new System.IO.FileSystemEventHandler(this.fileSystemWatcher1_Changed);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(285, 6);
			// 
			// 一時的に隠すSToolStripMenuItem
			// 
			this.一時的に隠すSToolStripMenuItem.Name = "一時的に隠すSToolStripMenuItem";
			this.一時的に隠すSToolStripMenuItem.Size = new System.Drawing.Size(288, 22);
			this.一時的に隠すSToolStripMenuItem.Text = "一時的に隠す(&H)";
			this.一時的に隠すSToolStripMenuItem.Click += new System.EventHandler(this.一時的に隠すSToolStripMenuItem_Click);
			// 
			// 再表示TToolStripMenuItem
			// 
			this.再表示TToolStripMenuItem.Enabled = false;
			this.再表示TToolStripMenuItem.Name = "再表示TToolStripMenuItem";
			this.再表示TToolStripMenuItem.Size = new System.Drawing.Size(288, 22);
			this.再表示TToolStripMenuItem.Text = "再表示(&T)";
			this.再表示TToolStripMenuItem.Click += new System.EventHandler(this.再表示TToolStripMenuItem_Click);
			// 
			// DummyForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(24, 24);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DummyForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Load += new System.EventHandler(this.DummyForm_Load);
			this.Shown += new System.EventHandler(this.DummyForm_Shown);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DummyForm_FormClosing);
			this.contextMenuStrip1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.fileSystemWatcher1)).EndInit();
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Places the borderless form just above and left of the union of all screen bounds, so it
		/// is never on any display. For example, screens (0,0,1920,1080) and (1920,0,1280,1024)
		/// give a union left/top of 0,0, and a 24×24 form then sits at (-24,-24). The tray tooltip
		/// shows the file version's build part.
		/// </summary>
		public DummyForm(){
			InitializeComponent();
			Visible = false;
			Rectangle rect = new Rectangle();
			foreach (Screen screen in Screen.AllScreens){
				rect = Rectangle.Union(rect, screen.Bounds);
			}
			Location = new Point(rect.Left - Size.Width, rect.Top - Size.Height);
			data = Data.Deserialize();
			config = Config.Deserialize();
			drawer = new TagDrawer(config);
			string exeDir = Path.GetDirectoryName(Application.ExecutablePath);
			tagsDir = Path.Combine(exeDir, "tags");
			int build = FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileBuildPart;
			notifyIcon1.Text = "ふせん build-" + build;
			notifyIcon1.Visible = true;
		}

		/// <summary>
		/// Keeps the hidden host from taking focus when it is shown.
		/// </summary>
		protected override bool ShowWithoutActivation{
			get{
				return true;
			}
		}

		/// <summary>
		/// Creates the folder if needed before the watcher is pointed at it. NotifyFilter is
		/// widened to Size and LastWrite so that edits raise Changed, not just renames. Only
		/// top-level .txt files are loaded, and the window handle is recorded in the saved data.
		/// </summary>
		private void DummyForm_Load(object sender, EventArgs e){
			Visible = false;
			if (!Directory.Exists(tagsDir)){
				Directory.CreateDirectory(tagsDir);
			}
			lock (tagForms){
				fileSystemWatcher1.Path = tagsDir;
				fileSystemWatcher1.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite;
				fileSystemWatcher1.EnableRaisingEvents = true;
				string[] files = Directory.GetFiles(tagsDir, "*.txt", SearchOption.TopDirectoryOnly);
				foreach (string file in files){
					string tagFileName = GetTagFileName(file);
					if (tagFileName == null){ continue; }
					TagData tagData = data.TagDataList.Find(delegate(TagData t){ return t.FileName.ToLower() == tagFileName.ToLower(); });
					if (tagData == null){
						tagData = new TagData(tagFileName);
						data.TagDataList.Add(tagData);
					}
					CreateTagForm(tagData);
				}
				// Runs after every file has a window, so saved entries whose file no longer exists
				// are discarded.
				GarbageTagDataList();
				data.WindowHandle = (long)Handle;
				data.Serialize();
			}
		}

		private void DummyForm_Shown(object sender, EventArgs e){
			Visible = false;
		}

		/// <summary>
		/// Disposes the tray icon, closes every note, clears the saved handle to 0, then saves.
		/// </summary>
		private void DummyForm_FormClosing(object sender, FormClosingEventArgs e){
			notifyIcon1.Dispose();
			foreach (TagForm form in tagForms){
				form.Close();
			}
			data.WindowHandle = 0;
			data.Serialize();
		}

		/// <summary>
		/// Shows the note owned by this form and loads its file. Existing notes are told about the
		/// new one before it joins tagForms, so it never receives its own OnNewForm. It does not
		/// add TagData to data; callers do that.
		/// </summary>
		private TagForm CreateTagForm(TagData d){
			TagForm form = new TagForm(d, tagsDir);
			form.OnEdit += tagForm_OnEdit;
			form.Show(this);
			form.ReloadTagFile(config, drawer, true);
			form.SetTopMost(topMost);
			foreach (TagForm f in tagForms){
				f.OnNewForm(form);
			}
			tagForms.Add(form);
			data.Serialize();
			return form;
		}

		/// <summary>
		/// Every window in tagForms, including the one being removed, gets OnDeleteForm before
		/// removal. The caller removes the TagData.
		/// </summary>
		private void DeleteTagForm(TagForm form){
			foreach (TagForm f in tagForms){
				f.OnDeleteForm(form);
			}
			tagForms.Remove(form);
			form.Dispose();
			data.Serialize();
		}

		/// <summary>
		/// Rebuilds the saved list from the open windows in tagForms order, so any entry without a
		/// window is dropped.
		/// </summary>
		private void GarbageTagDataList(){
			List<TagData> tagDataList = new List<TagData>();
			foreach (TagForm form in tagForms){
				tagDataList.Add(form.TagData);
			}
			data.TagDataList = tagDataList;
		}

		/// <summary>
		/// tagsフォルダ以下のファイルなら、そこからのパスを返す
		/// そうでなければnullを返す
		/// </summary>
		/// <param name="file">[in]フルパスのファイル名（大文字小文字区別する）</param>
		/// <returns></returns>
		private string GetTagFileName(string file){
			// The prefix test is case-sensitive, and the next character must be a separator. With
			// tagsDir C:\app\tags, "C:\app\tags\001.txt" gives "001.txt", while
			// "C:\app\tagsX\a.txt" gives null.
			if (file.Length <= tagsDir.Length || file.Substring(0, tagsDir.Length) != tagsDir || file[tagsDir.Length] != Path.DirectorySeparatorChar){
				return null;
			}
			return file.Substring(tagsDir.Length + 1);
		}

		private void tagForm_OnEdit(TagForm sender, EventArgs e){
			sender.Edit(config);
		}

		/// <summary>
		/// Tries 000.txt, 001.txt and so on, and writes the first free name with only a UTF-8 byte
		/// order mark. If 000 and 001 exist, it writes 002.txt. The Created handler then opens the
		/// window.
		/// </summary>
		private void 付箋の追加AToolStripMenuItem_Click(object sender, EventArgs e){
			int n = 0;
			for(;;){
				string file = string.Format("{0}\\{1}.txt", tagsDir, n.ToString("d3"));
				if (!File.Exists(file)){
					File.WriteAllBytes(file, new byte[]{0xef, 0xbb, 0xbf});
					return;
				}
				n++;
			}
		}

		private void 最前面表示TToolStripMenuItem_Click(object sender, EventArgs e){
			topMost = !topMost;
			最前面表示TToolStripMenuItem.Checked = topMost;
			foreach (TagForm form in tagForms){
				form.SetTopMost(topMost);
			}
		}

		/// <summary>
		/// The two items swap their enabled states, so only the action that applies is offered.
		/// </summary>
		private void 一時的に隠すSToolStripMenuItem_Click(object sender, EventArgs e){
			一時的に隠すSToolStripMenuItem.Enabled = false;
			再表示TToolStripMenuItem.Enabled = true;
			foreach (TagForm tagForm in tagForms){
				tagForm.Hide();
			}
		}

		private void 再表示TToolStripMenuItem_Click(object sender, EventArgs e){
			foreach (TagForm tagForm in tagForms){
				tagForm.Show();
			}
			再表示TToolStripMenuItem.Enabled = false;
			一時的に隠すSToolStripMenuItem.Enabled = true;
		}

		/// <summary>
		/// On OK, saves the new settings and rebuilds the drawer under the lock. Every note is then
		/// reloaded with the new config and drawer. Cancel changes nothing.
		/// </summary>
		private void 設定CToolStripMenuItem_Click(object sender, EventArgs e){
			using (ConfigForm form = new ConfigForm(config)){
				if (form.ShowDialog(this) == DialogResult.OK){
					config = form.Config;
					config.Serialize();
					lock (tagForms){
						drawer = new TagDrawer(config);
						foreach (TagForm tag in tagForms){
							tag.ReloadTagFile(config, drawer, true);
						}
					}
				}
			}
		}

		private void 実行ファイルのあるフォルダを開くMToolStripMenuItem_Click(object sender, EventArgs e){
			Toolkit.Shell.Open(Path.GetDirectoryName(Application.ExecutablePath));
		}

		private void 配布サイトを開くWToolStripMenuItem_Click(object sender, EventArgs e){
			Toolkit.Shell.Open("http://downloads.example/stickynotes/");
		}

		private void 作者へメールを送るEToolStripMenuItem_Click(object sender, EventArgs e){
			Toolkit.Shell.Open("http://contact.example:24497/site/mail/");
		}

		/// <summary>
		/// Update settings are saved only when the dialog returns OK.
		/// </summary>
		private void ネットワーク更新設定OToolStripMenuItem_Click(object sender, EventArgs e){
			using (UpdateConfigForm form = new UpdateConfigForm(config.UpdateConfig)){
				if (form.ShowDialog(this) == DialogResult.OK){
					config.UpdateConfig = form.Config;
					config.Serialize();
				}
			}
		}

		/// <summary>
		/// The update record is saved whatever the outcome. The app closes only when the update
		/// form reports Finished.
		/// </summary>
		private void ネットワーク更新NToolStripMenuItem_Click(object sender, EventArgs e){
			const string configUrl = "http://downloads.example/stickynotes/fs.cfg";
			using (UpdateForm form = new UpdateForm(configUrl, config.UpdateConfig, data.UpdateRecord)){
				form.ShowDialog(this);
				data.UpdateRecord = form.UpdateRecord;
				data.Serialize();
				if (form.Finished){
					Close();
				}
			}
		}

		private void 再起動RToolStripMenuItem_Click(object sender, EventArgs e){
			Toolkit.App.App.SetRestart();
			Close();
		}

		private void 終了XToolStripMenuItem_Click(object sender, EventArgs e){
			Close();
		}

		/// <summary>
		/// Runs on the UI thread because the watcher's SynchronizingObject is this form. If the
		/// reload throws, for example while another process still holds the file open, one pool
		/// thread retries every 500 ms through Invoke until a reload succeeds, for ten seconds at
		/// most and no longer than the form is open, so the handler itself never blocks.
		/// </summary>
		private void fileSystemWatcher1_Changed(object sender, FileSystemEventArgs e){
			lock (tagForms){
				WaitCallback func = null;
				// The event path is normalized by GetCorrectPath before the case-sensitive prefix
				// test in GetTagFileName.
				string tagFileName = GetTagFileName(Toolkit.IO.Utility.GetCorrectPath(e.FullPath));
				if (tagFileName == null){ return; }
				for (;;){
					try{
						InnerReloadTagFile(tagFileName);
						break;
					}
					catch (Exception){
						if (func == null){
							func = delegate(object arg){
								for (int retry = 0; retry < 20; retry++){
									Thread.Sleep(500);
									Exception exc = null;
									try{
										// Invoke waits for the UI thread, so exc is set before it
										// is checked below.
										Invoke(new MethodInvoker(delegate(){
											try{
												InnerReloadTagFile(tagFileName);
											}
											catch (Exception ex){
												exc = ex;
											}
										}));
									}
									catch (InvalidOperationException){
										break;	// The form has closed (ObjectDisposedException is one too).
									}
									if (exc == null){
										break;
									}
								}
							};
						}
						ThreadPool.QueueUserWorkItem(func);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Matches names case-insensitively. A file with no window is ignored.
		/// </summary>
		private void InnerReloadTagFile(string tagFileName){
			TagForm tag = tagForms.Find(delegate(TagForm t){ return t.TagData.FileName.ToLower() == tagFileName.ToLower(); });
			if (tag != null){
				tag.ReloadTagFile(config, drawer, false);
			}
		}

		/// <summary>
		/// Opens the new note in edit mode right away, so a note added from the menu is ready for
		/// typing.
		/// </summary>
		private void fileSystemWatcher1_Created(object sender, FileSystemEventArgs e){
			lock (tagForms){
				string tagFileName = GetTagFileName(Toolkit.IO.Utility.GetCorrectPath(e.FullPath));
				if (tagFileName == null){ return; }
				TagForm tagForm = CreateTagForm(new TagData(tagFileName));
				data.TagDataList.Add(tagForm.TagData);
				tagForm.Edit(config);
			}
		}

		/// <summary>
		/// A name with no open window is ignored. Otherwise both its saved data and its window are
		/// removed.
		/// </summary>
		private void fileSystemWatcher1_Deleted(object sender, FileSystemEventArgs e){
			lock (tagForms){
				string tagFileName = GetTagFileName(Toolkit.IO.Utility.GetCorrectPath(e.FullPath));
				if (tagFileName == null){ return; }
				TagForm tagForm = tagForms.Find(delegate(TagForm t){ return t.TagData.FileName.ToLower() == tagFileName.ToLower(); });
				if (tagForm != null){
					data.TagDataList.Remove(tagForm.TagData);
					DeleteTagForm(tagForm);
				}
			}
		}

		/// <summary>
		/// The old path is used as given, and only the new path goes through GetCorrectPath before
		/// renaming the matching note.
		/// </summary>
		private void fileSystemWatcher1_Renamed(object sender, RenamedEventArgs e){
			lock (tagForms){
				string tagFileName = GetTagFileName(e.OldFullPath);
				if (tagFileName == null){ return; }
				TagForm tagForm = tagForms.Find(delegate(TagForm t){ return t.TagData.FileName.ToLower() == tagFileName.ToLower(); });
				if (tagForm != null){
					tagForm.OnChangeFileName(GetTagFileName(Toolkit.IO.Utility.GetCorrectPath(e.FullPath)));
					data.Serialize();
				}
			}
		}

		/// <summary>
		/// Reuses the menu handlers with null event args. A DoubleClickAction not listed does
		/// nothing.
		/// </summary>
		private void notifyIcon1_DoubleClick(object sender, EventArgs e){
			switch (config.DoubleClickAction){
				case DoubleClickActions.AddTag:
					付箋の追加AToolStripMenuItem_Click(this, null);
					break;
				case DoubleClickActions.TopMost:
					最前面表示TToolStripMenuItem_Click(this, null);
					break;
				case DoubleClickActions.Config:
					設定CToolStripMenuItem_Click(this, null);
					break;
			}
		}
	}
}
