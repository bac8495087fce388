/*
 * Tests the settings dialog two ways: through the tray form's menu handler, and by building
 * ConfigForm directly. In the first test each dialog answer is queued with Harness.Answer before
 * the click, because the handler blocks in the modal dialog and the answering timer only ticks
 * inside that dialog's loop. The test then checks the saved file, every note's opacity and the
 * note size. The second test compares XML to check that each field comes back unchanged, then
 * edits controls and checks that the Config passed in stays as it was.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;
using ふせん;

namespace Fusen.Tests
{
	public class ConfigFormTests
	{
		/// <summary>
		/// Comparing two serializations checks every serialized field at once, so Config needs no
		/// Equals of its own.
		/// </summary>
		static string Xml(Config config)
		{
			var writer = new StringWriter();
			new XmlSerializer(typeof(Config)).Serialize(writer, config);
			return writer.ToString();
		}

		[Fact]
		public void Settings_OkSavesAndRedrawsEveryNote_CancelChangesNothing()
		{
			Harness.Reset("一", "二");
			Harness.Run(form =>
			{
				Harness.Answer("ConfigForm", f =>
				{
					Harness.Get<NumericUpDown>(f, "opacityNumericUpDown").Value = 50;
					Harness.Get<NumericUpDown>(f, "marginWidthNumericUpDown").Value = 0;
					f.DialogResult = DialogResult.OK;
				});
				// The width is taken before the dialog runs so the shrink caused by a zero margin
				// width can be measured.
				Size before = Harness.Notes(form)[0].ClientSize;
				Harness.Click(form, "設定CToolStripMenuItem_Click");
				Assert.Equal(50, Config.Deserialize().Opacity);
				// An Opacity of 50 becomes Form.Opacity 0.5 on each note, compared to two decimal
				// places.
				Assert.All(Harness.Notes(form), n => Assert.Equal(0.5, n.Opacity, 2));
				Assert.Equal(before.Width - 64, Harness.Notes(form)[0].ClientSize.Width);

				Harness.Answer("ConfigForm", f =>
				{
					Harness.Get<NumericUpDown>(f, "opacityNumericUpDown").Value = 80;
					f.DialogResult = DialogResult.Cancel;
				});
				Harness.Click(form, "設定CToolStripMenuItem_Click");
				// After Cancel, the form's own config and the file both keep 50, so the 80 typed
				// in is thrown away.
				Assert.Equal(50, Harness.Get<Config>(form, "config").Opacity);
				Assert.Equal(50, Config.Deserialize().Opacity);
			});
		}

		[Fact]
		public void ConfigForm_ShowsAndReturnsEveryField_OnACopy()
		{
			var config = new Config
			{
				AntiAlias = false, DecorationType = 1, TagMargin = new Size(5, 6), Opacity = 40, Snap = false,
				EditorType = 2, EditorPath = "/bin/ed", DoubleClickAction = DoubleClickActions.Config,
			};
			using (var form = new ConfigForm(config))
			{
				Assert.Equal(Xml(config), Xml(form.Config));
				Harness.Get<ComboBox>(form, "decorationTypeComboBox").SelectedIndex = 2;
				Harness.Get<ComboBox>(form, "editorTypeComboBox").SelectedIndex = 0;
				// The assertion below expects index 0 of this list to be AddTag.
				Harness.Get<ComboBox>(form, "doubleClickActionComboBox").SelectedIndex = 0;
				Harness.Get<CheckBox>(form, "snapCheckBox").Checked = true;
				Config edited = form.Config;
				Assert.Equal(2, edited.DecorationType);
				Assert.Equal(0, edited.EditorType);
				Assert.Equal(DoubleClickActions.AddTag, edited.DoubleClickAction);
				Assert.True(edited.Snap);
				// The original keeps its values, so the dialog's edits go to a copy.
				Assert.Equal(1, config.DecorationType);
				Assert.False(config.Snap);
			}
			// A decoration that TagDrawer does not draw shows as なし.
			using (var form = new ConfigForm(new Config { DecorationType = 7 }))
				Assert.Equal(0, form.Config.DecorationType);
		}
	}
}
