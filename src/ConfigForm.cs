/*
 * Shows the settings in a dialog and collects the edits into a private clone of the Config passed
 * in. The constructor fills the controls from that config. The font and colour buttons write
 * straight into the clone through their dialogs. The remaining controls are copied into it only
 * when the Config property is read. After the dialog closes with OK, the caller reads Config; this
 * class never writes to the object passed in, so on Cancel nothing needs undoing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ふせん
{
	/// <summary>
	/// The settings dialog. It edits a copy of the config, so キャンセル leaves the original as it was.
	/// </summary>
	public class ConfigForm : Form
	{
		#region Designer
		private System.Windows.Forms.Label fontLabel;
		private System.Windows.Forms.Button fontButton;
		private System.Windows.Forms.Label fontColorLabel;
		private System.Windows.Forms.Button fontColorButton;
		private System.Windows.Forms.Label decorationColorLabel;
		private System.Windows.Forms.Button decorationColorButton;
		private System.Windows.Forms.Label tagColorLabel;
		private System.Windows.Forms.Button tagColorButton;
		private System.Windows.Forms.Label decorationTypeLabel;
		private System.Windows.Forms.ComboBox decorationTypeComboBox;
		private System.Windows.Forms.Label marginWidthLabel;
		private System.Windows.Forms.NumericUpDown marginWidthNumericUpDown;
		private System.Windows.Forms.Label marginHeightLabel;
		private System.Windows.Forms.NumericUpDown marginHeightNumericUpDown;
		private System.Windows.Forms.Label opacityLabel;
		private System.Windows.Forms.NumericUpDown opacityNumericUpDown;
		private System.Windows.Forms.Label editorTypeLabel;
		private System.Windows.Forms.ComboBox editorTypeComboBox;
		private System.Windows.Forms.Label editorPathLabel;
		private System.Windows.Forms.TextBox editorPathTextBox;
		private System.Windows.Forms.Label doubleClickActionLabel;
		private System.Windows.Forms.ComboBox doubleClickActionComboBox;
		private System.Windows.Forms.CheckBox antiAliasCheckBox;
		private System.Windows.Forms.CheckBox snapCheckBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;

		private void InitializeComponent()
		{
			this.fontLabel = new System.Windows.Forms.Label();
			this.fontButton = new System.Windows.Forms.Button();
			this.fontColorLabel = new System.Windows.Forms.Label();
			this.fontColorButton = new System.Windows.Forms.Button();
			this.decorationColorLabel = new System.Windows.Forms.Label();
			this.decorationColorButton = new System.Windows.Forms.Button();
			this.tagColorLabel = new System.Windows.Forms.Label();
			this.tagColorButton = new System.Windows.Forms.Button();
			this.decorationTypeLabel = new System.Windows.Forms.Label();
			this.decorationTypeComboBox = new System.Windows.Forms.ComboBox();
			this.marginWidthLabel = new System.Windows.Forms.Label();
			this.marginWidthNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.marginHeightLabel = new System.Windows.Forms.Label();
			this.marginHeightNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.opacityLabel = new System.Windows.Forms.Label();
			this.opacityNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.editorTypeLabel = new System.Windows.Forms.Label();
			this.editorTypeComboBox = new System.Windows.Forms.ComboBox();
			this.editorPathLabel = new System.Windows.Forms.Label();
			this.editorPathTextBox = new System.Windows.Forms.TextBox();
			this.doubleClickActionLabel = new System.Windows.Forms.Label();
			this.doubleClickActionComboBox = new System.Windows.Forms.ComboBox();
			this.antiAliasCheckBox = new System.Windows.Forms.CheckBox();
			this.snapCheckBox = new System.Windows.Forms.CheckBox();
			this.okButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.marginWidthNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.marginHeightNumericUpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.opacityNumericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// fontLabel
			// 
			this.fontLabel.AutoSize = true;
			this.fontLabel.Location = new System.Drawing.Point(12, 16);
			this.fontLabel.Name = "fontLabel";
			this.fontLabel.Text = "フォント(&F)";
			// 
			// fontButton
			// 
			this.fontButton.Location = new System.Drawing.Point(140, 12);
			this.fontButton.Name = "fontButton";
			this.fontButton.Size = new System.Drawing.Size(220, 23);
			this.fontButton.Click += new System.EventHandler(this.fontButton_Click);
			// 
			// fontColorLabel
			// 
			this.fontColorLabel.AutoSize = true;
			this.fontColorLabel.Location = new System.Drawing.Point(12, 44);
			this.fontColorLabel.Name = "fontColorLabel";
			this.fontColorLabel.Text = "文字色(&O)";
			// 
			// fontColorButton
			// 
			this.fontColorButton.Location = new System.Drawing.Point(140, 40);
			this.fontColorButton.Name = "fontColorButton";
			this.fontColorButton.Size = new System.Drawing.Size(220, 23);
			this.fontColorButton.Click += new System.EventHandler(this.fontColorButton_Click);
			// 
			// decorationColorLabel
			// 
			this.decorationColorLabel.AutoSize = true;
			this.decorationColorLabel.Location = new System.Drawing.Point(12, 72);
			this.decorationColorLabel.Name = "decorationColorLabel";
			this.decorationColorLabel.Text = "装飾の色(&L)";
			// 
			// decorationColorButton
			// 
			this.decorationColorButton.Location = new System.Drawing.Point(140, 68);
			this.decorationColorButton.Name = "decorationColorButton";
			this.decorationColorButton.Size = new System.Drawing.Size(220, 23);
			this.decorationColorButton.Click += new System.EventHandler(this.decorationColorButton_Click);
			// 
			// tagColorLabel
			// 
			this.tagColorLabel.AutoSize = true;
			this.tagColorLabel.Location = new System.Drawing.Point(12, 100);
			this.tagColorLabel.Name = "tagColorLabel";
			this.tagColorLabel.Text = "付箋の色(&B)";
			// 
			// tagColorButton
			// 
			this.tagColorButton.Location = new System.Drawing.Point(140, 96);
			this.tagColorButton.Name = "tagColorButton";
			this.tagColorButton.Size = new System.Drawing.Size(220, 23);
			this.tagColorButton.Click += new System.EventHandler(this.tagColorButton_Click);
			// 
			// decorationTypeLabel
			// 
			this.decorationTypeLabel.AutoSize = true;
			this.decorationTypeLabel.Location = new System.Drawing.Point(12, 128);
			this.decorationTypeLabel.Name = "decorationTypeLabel";
			this.decorationTypeLabel.Text = "装飾(&R)";
			// 
			// decorationTypeComboBox
			// 
			this.decorationTypeComboBox.Location = new System.Drawing.Point(140, 124);
			this.decorationTypeComboBox.Name = "decorationTypeComboBox";
			this.decorationTypeComboBox.Size = new System.Drawing.Size(220, 21);
			this.decorationTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.decorationTypeComboBox.Items.AddRange(new object[] {
            "なし",
            "影",
            "縁取り"});
			// 
			// marginWidthLabel
			// 
			this.marginWidthLabel.AutoSize = true;
			this.marginWidthLabel.Location = new System.Drawing.Point(12, 156);
			this.marginWidthLabel.Name = "marginWidthLabel";
			this.marginWidthLabel.Text = "余白の幅(&W)";
			// 
			// marginWidthNumericUpDown
			// 
			this.marginWidthNumericUpDown.Location = new System.Drawing.Point(140, 152);
			this.marginWidthNumericUpDown.Name = "marginWidthNumericUpDown";
			this.marginWidthNumericUpDown.Size = new System.Drawing.Size(220, 21);
			this.marginWidthNumericUpDown.Minimum = new decimal(new int[] {0, 0, 0, 0});
			this.marginWidthNumericUpDown.Maximum = new decimal(new int[] {1000, 0, 0, 0});
			// 
			// marginHeightLabel
			// 
			this.marginHeightLabel.AutoSize = true;
			this.marginHeightLabel.Location = new System.Drawing.Point(12, 184);
			this.marginHeightLabel.Name = "marginHeightLabel";
			this.marginHeightLabel.Text = "余白の高さ(&H)";
			// 
			// marginHeightNumericUpDown
			// 
			this.marginHeightNumericUpDown.Location = new System.Drawing.Point(140, 180);
			this.marginHeightNumericUpDown.Name = "marginHeightNumericUpDown";
			this.marginHeightNumericUpDown.Size = new System.Drawing.Size(220, 21);
			this.marginHeightNumericUpDown.Minimum = new decimal(new int[] {0, 0, 0, 0});
			this.marginHeightNumericUpDown.Maximum = new decimal(new int[] {1000, 0, 0, 0});
			// 
			// opacityLabel
			// 
			this.opacityLabel.AutoSize = true;
			this.opacityLabel.Location = new System.Drawing.Point(12, 212);
			this.opacityLabel.Name = "opacityLabel";
			this.opacityLabel.Text = "不透明度 %(&P)";
			// 
			// opacityNumericUpDown
			// 
			this.opacityNumericUpDown.Location = new System.Drawing.Point(140, 208);
			this.opacityNumericUpDown.Name = "opacityNumericUpDown";
			this.opacityNumericUpDown.Size = new System.Drawing.Size(220, 21);
			this.opacityNumericUpDown.Minimum = new decimal(new int[] {1, 0, 0, 0});
			this.opacityNumericUpDown.Maximum = new decimal(new int[] {100, 0, 0, 0});
			// 
			// editorTypeLabel
			// 
			this.editorTypeLabel.AutoSize = true;
			this.editorTypeLabel.Location = new System.Drawing.Point(12, 240);
			this.editorTypeLabel.Name = "editorTypeLabel";
			this.editorTypeLabel.Text = "エディタ(&E)";
			// 
			// editorTypeComboBox
			// 
			this.editorTypeComboBox.Location = new System.Drawing.Point(140, 236);
			this.editorTypeComboBox.Name = "editorTypeComboBox";
			this.editorTypeComboBox.Size = new System.Drawing.Size(220, 21);
			this.editorTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.editorTypeComboBox.Items.AddRange(new object[] {
            "関連付けられたエディタ",
            "簡易エディタ",
            "指定したエディタ"});
			// 
			// editorPathLabel
			// 
			this.editorPathLabel.AutoSize = true;
			this.editorPathLabel.Location = new System.Drawing.Point(12, 268);
			this.editorPathLabel.Name = "editorPathLabel";
			this.editorPathLabel.Text = "エディタのパス(&T)";
			// 
			// editorPathTextBox
			// 
			this.editorPathTextBox.Location = new System.Drawing.Point(140, 264);
			this.editorPathTextBox.Name = "editorPathTextBox";
			this.editorPathTextBox.Size = new System.Drawing.Size(220, 21);
			// 
			// doubleClickActionLabel
			// 
			this.doubleClickActionLabel.AutoSize = true;
			this.doubleClickActionLabel.Location = new System.Drawing.Point(12, 296);
			this.doubleClickActionLabel.Name = "doubleClickActionLabel";
			this.doubleClickActionLabel.Text = "ダブルクリック時(&K)";
			// 
			// doubleClickActionComboBox
			// 
			this.doubleClickActionComboBox.Location = new System.Drawing.Point(140, 292);
			this.doubleClickActionComboBox.Name = "doubleClickActionComboBox";
			this.doubleClickActionComboBox.Size = new System.Drawing.Size(220, 21);
			this.doubleClickActionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.doubleClickActionComboBox.Items.AddRange(new object[] {
            "付箋の追加",
            "最前面表示",
            "設定"});
			// 
			// antiAliasCheckBox
			// 
			this.antiAliasCheckBox.AutoSize = true;
			this.antiAliasCheckBox.Location = new System.Drawing.Point(12, 320);
			this.antiAliasCheckBox.Name = "antiAliasCheckBox";
			this.antiAliasCheckBox.Text = "アンチエイリアス(&A)";
			// 
			// snapCheckBox
			// 
			this.snapCheckBox.AutoSize = true;
			this.snapCheckBox.Location = new System.Drawing.Point(12, 344);
			this.snapCheckBox.Name = "snapCheckBox";
			this.snapCheckBox.Text = "ほかの付箋にくっつける(&S)";
			// 
			// okButton
			// 
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Location = new System.Drawing.Point(204, 376);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(75, 23);
			this.okButton.Text = "OK";
			// 
			// cancelButton
			// 
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.Location = new System.Drawing.Point(285, 376);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.Text = "キャンセル";
			// 
			// ConfigForm
			// 
			this.AcceptButton = this.okButton;
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(372, 411);
			this.Controls.Add(this.fontLabel);
			this.Controls.Add(this.fontButton);
			this.Controls.Add(this.fontColorLabel);
			this.Controls.Add(this.fontColorButton);
			this.Controls.Add(this.decorationColorLabel);
			this.Controls.Add(this.decorationColorButton);
			this.Controls.Add(this.tagColorLabel);
			this.Controls.Add(this.tagColorButton);
			this.Controls.Add(this.decorationTypeLabel);
			this.Controls.Add(this.decorationTypeComboBox);
			this.Controls.Add(this.marginWidthLabel);
			this.Controls.Add(this.marginWidthNumericUpDown);
			this.Controls.Add(this.marginHeightLabel);
			this.Controls.Add(this.marginHeightNumericUpDown);
			this.Controls.Add(this.opacityLabel);
			this.Controls.Add(this.opacityNumericUpDown);
			this.Controls.Add(this.editorTypeLabel);
			this.Controls.Add(this.editorTypeComboBox);
			this.Controls.Add(this.editorPathLabel);
			this.Controls.Add(this.editorPathTextBox);
			this.Controls.Add(this.doubleClickActionLabel);
			this.Controls.Add(this.doubleClickActionComboBox);
			this.Controls.Add(this.antiAliasCheckBox);
			this.Controls.Add(this.snapCheckBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfigForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ふせん：設定";
			((System.ComponentModel.ISupportInitialize)(this.marginWidthNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.marginHeightNumericUpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.opacityNumericUpDown)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private Config config;

		public ConfigForm(Config config)
		{
			InitializeComponent();

			// The clone is made after InitializeComponent, and the click handlers below write into
			// it. The control values that follow are read from the argument, which holds the same
			// values at this point.
			this.config = config.Clone();
			fontButton.Text = string.Format("{0}, {1}pt", config.FontFamily, config.FontSize);
			fontColorButton.BackColor = (Color)config.FontColor;
			decorationColorButton.BackColor = (Color)config.DecorationColor;
			tagColorButton.BackColor = (Color)config.TagColor;
			antiAliasCheckBox.Checked = config.AntiAlias;
			// TagDrawer draws no decoration for any value but 1 and 2, which is なし here.
			decorationTypeComboBox.SelectedIndex = config.DecorationType == 1 || config.DecorationType == 2 ? config.DecorationType : 0;
			// NumericUpDown throws ArgumentOutOfRangeException for a value outside its range, so
			// both margins must lie in 0 to 1000 and the opacity in 1 to 100.
			marginWidthNumericUpDown.Value = config.TagMargin.Width;
			marginHeightNumericUpDown.Value = config.TagMargin.Height;
			opacityNumericUpDown.Value = config.Opacity;
			snapCheckBox.Checked = config.Snap;
			// SelectedIndex throws for anything outside -1 to 2 in these three-item lists. This
			// applies here and to the double-click action, unlike the decoration index above,
			// which is clamped.
			editorTypeComboBox.SelectedIndex = config.EditorType;
			editorPathTextBox.Text = config.EditorPath;
			doubleClickActionComboBox.SelectedIndex = config.DoubleClickAction;
		}

		/// <summary>
		/// The edited copy of the config.
		/// </summary>
		public Config Config
		{
			get
			{
				// Every read copies the remaining controls into the same clone and returns it, so
				// repeated reads give one object. Font and colours are already in it from the
				// click handlers.
				config.AntiAlias = antiAliasCheckBox.Checked;
				config.DecorationType = decorationTypeComboBox.SelectedIndex;
				config.TagMargin = new Size((int)marginWidthNumericUpDown.Value, (int)marginHeightNumericUpDown.Value);
				config.Opacity = (int)opacityNumericUpDown.Value;
				config.Snap = snapCheckBox.Checked;
				config.EditorType = editorTypeComboBox.SelectedIndex;
				config.EditorPath = editorPathTextBox.Text;
				config.DoubleClickAction = doubleClickActionComboBox.SelectedIndex;
				return config;
			}
		}

		private void fontButton_Click(object sender, EventArgs e)
		{
			using (FontDialog dialog = new FontDialog())
			{
				// The dialog starts from the current family, size and style, so closing it with OK
				// and no changes keeps them.
				dialog.Font = new Font(config.FontFamily, config.FontSize, config.FontStyle);
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					config.FontFamily = dialog.Font.FontFamily.Name;
					// The size is stored in points, the unit the button text shows, for example
					// "Serif, 10.5pt".
					config.FontSize = dialog.Font.SizeInPoints;
					config.FontStyle = dialog.Font.Style;
					fontButton.Text = string.Format("{0}, {1}pt", config.FontFamily, config.FontSize);
				}
			}
		}

		private void fontColorButton_Click(object sender, EventArgs e)
		{
			config.FontColor = PickColor(fontColorButton);
		}

		private void decorationColorButton_Click(object sender, EventArgs e)
		{
			config.DecorationColor = PickColor(decorationColorButton);
		}

		private void tagColorButton_Click(object sender, EventArgs e)
		{
			config.TagColor = PickColor(tagColorButton);
		}

		/// <summary>
		/// Asks for a colour starting from the button's, and shows the answer on the button.
		/// </summary>
		private ARGB PickColor(Button button)
		{
			using (ColorDialog dialog = new ColorDialog())
			{
				dialog.Color = button.BackColor;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					button.BackColor = dialog.Color;
				}
				// The button's colour is returned whether or not OK was pressed, so on cancel the
				// config gets back the colour it already had. The button's BackColor is also the
				// starting colour for the next pick.
				return new ARGB(button.BackColor);
			}
		}
	}
}
