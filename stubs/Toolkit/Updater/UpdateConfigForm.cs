// Stands in for the author's library Toolkit, which is not to be had: written from its callers.
using System;
using System.Windows.Forms;
using Toolkit.Updater.Data;

namespace Toolkit.Updater
{
	/// <summary>
	/// Edits a copy of the update's network setting; Config is that copy.
	/// </summary>
	public class UpdateConfigForm : Form
	{
		#region Designer
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox proxyTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.proxyTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(12, 15);
			this.label1.Text = "プロキシ (ホスト:ポート、空なら直接)(&P)";
			// 
			// proxyTextBox
			// 
			this.proxyTextBox.Location = new System.Drawing.Point(12, 35);
			this.proxyTextBox.Size = new System.Drawing.Size(300, 19);
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(156, 70);
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(237, 70);
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.Text = "キャンセル";
			// 
			// UpdateConfigForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(324, 105);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.proxyTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ネットワーク更新設定";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		public UpdateConfigForm(UpdateConfig config)
		{
			InitializeComponent();
			proxyTextBox.Text = config.Proxy;
		}

		public UpdateConfig Config
		{
			get
			{
				UpdateConfig config = new UpdateConfig();
				config.Proxy = proxyTextBox.Text.Trim();
				return config;
			}
		}
	}
}
