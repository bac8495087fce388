// Stands in for the author's library Toolkit, which is not to be had: written from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;
using Toolkit.Updater.Data;

namespace Toolkit.Updater
{
	/// <summary>
	/// When shown, fetches the update description at configUrl (one line a file, name TAB
	/// version, the name relative to the description) and replaces each file beside the exe whose
	/// version differs from the record. Nothing is installed unless every download succeeded.
	/// </summary>
	public class UpdateForm : Form
	{
		#region Designer
		private System.Windows.Forms.TextBox messageTextBox;
		private System.Windows.Forms.Button closeButton;

		private void InitializeComponent()
		{
			this.messageTextBox = new System.Windows.Forms.TextBox();
			this.closeButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// messageTextBox
			// 
			this.messageTextBox.Location = new System.Drawing.Point(12, 12);
			this.messageTextBox.Multiline = true;
			this.messageTextBox.ReadOnly = true;
			this.messageTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.messageTextBox.Size = new System.Drawing.Size(360, 120);
			// 
			// closeButton
			// 
			this.closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.closeButton.Location = new System.Drawing.Point(297, 140);
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.Text = "閉じる(&C)";
			// 
			// UpdateForm
			// 
			this.AcceptButton = this.closeButton;
			this.CancelButton = this.closeButton;
			this.ClientSize = new System.Drawing.Size(384, 175);
			this.Controls.Add(this.messageTextBox);
			this.Controls.Add(this.closeButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ネットワーク更新";
			this.Shown += new System.EventHandler(this.UpdateForm_Shown);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private string configUrl;
		private UpdateConfig config;

		public UpdateRecord UpdateRecord { get; private set; }
		public bool Finished { get; private set; }

		public UpdateForm(string configUrl, UpdateConfig config, UpdateRecord record)
		{
			InitializeComponent();
			this.configUrl = configUrl;
			this.config = config;
			UpdateRecord = record;
		}

		private void UpdateForm_Shown(object sender, EventArgs e)
		{
			Cursor = Cursors.WaitCursor;
			Refresh();
			try
			{
				messageTextBox.Text = Run();
			}
			catch (Exception ex)
			{
				messageTextBox.Text = "更新できませんでした: " + ex.Message;
			}
			Cursor = Cursors.Default;
		}

		private string Run()
		{
			string dir = Path.GetDirectoryName(Application.ExecutablePath);
			var downloads = new List<string[]>();
			using (WebClient client = new WebClient())
			{
				client.Proxy = config.Proxy == "" ? null : new WebProxy(config.Proxy);
				try
				{
					foreach (string line in client.DownloadString(configUrl).Split('\n'))
					{
						string[] item = line.Trim().Split('\t');
						if (item.Length != 2 || !NeedsUpdate(UpdateRecord, item[0], item[1]))
							continue;
						string tmp = Path.Combine(dir, Path.GetFileName(item[0]) + ".new");
						downloads.Add(new string[] { item[0], item[1], tmp });
						client.DownloadFile(new Uri(new Uri(configUrl), item[0]), tmp);
					}
				}
				catch
				{
					foreach (string[] d in downloads)
						File.Delete(d[2]);
					throw;
				}
			}
			if (downloads.Count == 0)
				return "最新です。";

			UpdateRecord record = new UpdateRecord();
			record.Files.AddRange(UpdateRecord.Files);
			string message = "更新しました:";
			foreach (string[] d in downloads)
			{
				string file = Path.Combine(dir, Path.GetFileName(d[0]));
				File.Delete(file);
				File.Move(d[2], file);
				record.Files.RemoveAll(f => f.Name == d[0]);
				record.Files.Add(new UpdateFile { Name = d[0], Version = d[1] });
				message += "\r\n" + d[0] + " " + d[1];
			}
			UpdateRecord = record;
			Finished = true;
			return message;
		}

		/// <summary>
		/// A file needs an update when the record has no version for it or another one.
		/// </summary>
		private static bool NeedsUpdate(UpdateRecord record, string name, string version)
		{
			return record.GetVersion(name) != version;
		}
	}
}
