/*
 * Exercises the tray program in two ways. One runs it in-process through Harness, calling handlers
 * by reflection and reading private fields; the other starts Fusen.exe as separate mono processes.
 * The separate processes coordinate through the window handle saved in the .dat file: StartRunning
 * waits until an instance has written a non-zero handle, and the single-instance and /close tests
 * build on that. The rest covers loading notes, the built-in editor, following file changes,
 * drawing sizes, menu toggles, restart and exit.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;
using ふせん;

namespace Fusen.Tests
{
	public class ProgramTests
	{
		/// <summary>
		/// The exe lies beside the test runner, so its .dat is the same file that Harness.Reset
		/// clears.
		/// </summary>
		static readonly string Exe = Path.Combine(Harness.Dir, "Fusen.exe");

		static Process Start(string args = "")
		{
			var info = new ProcessStartInfo("mono", "\"" + Exe + "\" " + args) { UseShellExecute = false };
			// MONO_IOMAP=all makes Mono resolve file paths without regard to letter case or
			// separator style.
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			return Process.Start(info);
		}

		static Data ReadData()
		{
			using (var stream = File.OpenRead(Path.ChangeExtension(Exe, ".dat")))
				return (Data)new XmlSerializer(typeof(Data)).Deserialize(stream);
		}

		static void WriteData(Data data)
		{
			using (var stream = File.Create(Path.ChangeExtension(Exe, ".dat")))
				new XmlSerializer(typeof(Data)).Serialize(stream, data);
		}

		static Process StartRunning()
		{
			Process p = Start();
			// While being polled, the .dat may be missing or half-written; XmlSerializer reports
			// bad XML as InvalidOperationException, so that and IOException both count as not yet.
			Harness.Pump(() => { try { return ReadData().WindowHandle != 0; } catch (IOException) { return false; } catch (InvalidOperationException) { return false; } });
			return p;
		}

		[Fact]
		public void Start_ShowsEveryNoteAtItsPlace_DropsStaleEntries_SavesHandle()
		{
			Harness.Reset("一", "二");
			// With tags/ removed, a start must create it again.
			Directory.Delete(Harness.Tags, true);
			Harness.Run(form => Assert.True(Directory.Exists(Harness.Tags)));
			Harness.Reset("一", "二");
			var data = new Data();
			data.TagDataList.Add(new TagData { FileName = "001.txt", Location = new Point(40, 50) });
			// An entry whose file is gone must be dropped from the saved data, while 000.txt has
			// no entry yet still gets a note.
			data.TagDataList.Add(new TagData { FileName = "gone.txt" });
			data.Serialize();
			Harness.Run(form =>
			{
				Assert.Equal(new[] { "000.txt", "001.txt" }, Harness.Notes(form).Select(n => n.TagData.FileName).OrderBy(n => n));
				Assert.Equal(new Point(40, 50), Harness.Notes(form).Single(n => n.TagData.FileName == "001.txt").Location);
				Assert.All(Harness.Notes(form), n => Assert.True(n.Visible));
				Data saved = Data.Deserialize();
				Assert.Equal((long)form.Handle, saved.WindowHandle);
				Assert.DoesNotContain(saved.TagDataList, t => t.FileName == "gone.txt");
			});
		}

		[Fact]
		public void SecondStart_ExitsAtOnce()
		{
			Harness.Reset("一");
			Process first = StartRunning(), second = null;
			try
			{
				second = Start();
				// The second instance must exit within ten seconds while the first keeps running.
				Assert.True(second.WaitForExit(10000));
				Assert.False(first.HasExited);
			}
			finally
			{
				// Killing both in finally keeps a failing assertion from leaving a mono process
				// behind.
				foreach (Process p in new[] { first, second })
					if (p != null && !p.HasExited)
						p.Kill();
			}
		}

		[Fact]
		public void Close_EndsTheRunningInstance_AndExitsWithNone()
		{
			Harness.Reset("一");
			Process running = StartRunning();
			Assert.True(Start("/close").WaitForExit(10000));
			Assert.True(running.WaitForExit(10000));
			// The instance that was closed writes a handle of 0 as it exits.
			Assert.Equal(0, ReadData().WindowHandle);
			// A stale handle, and no data at all, are ignored.
			Data data = ReadData();
			data.WindowHandle = 0x7ffff;
			WriteData(data);
			Process stale = Start("/close");
			Assert.True(stale.WaitForExit(10000));
			Assert.Equal(0, stale.ExitCode);
			// With no .dat at all, /close must still exit.
			File.Delete(Path.ChangeExtension(Exe, ".dat"));
			Assert.True(Start("/close").WaitForExit(10000));
		}

		[Fact]
		public void AddTag_WritesNextFreeFile_AndOpensItsNote()
		{
			Harness.Reset("一");
			Harness.Run(form =>
			{
				Harness.Click(form, "付箋の追加AToolStripMenuItem_Click");
				// The next free number after 000 is 001, and the new file holds only the
				// three-byte UTF-8 byte order mark.
				Assert.Equal(new byte[] { 0xef, 0xbb, 0xbf }, File.ReadAllBytes(Harness.Note(1)));
				// The note and its editor may come after the handler returns, so the loop is
				// pumped until both exist.
				Harness.Pump(() => Harness.Notes(form).Count == 2 && Harness.Find<EditorForm>() != null);
				Assert.Equal("ふせん：簡易エディタ / 001.txt", Harness.Find<EditorForm>().Text);
			});
		}

		[Fact]
		public void BuiltInEditor_SavesWithBom_MarksChanges_AndAsksOnClose()
		{
			Harness.Reset("古い");
			Harness.Run(form =>
			{
				TagForm note = Harness.Notes(form)[0];
				Harness.Click(note, "TagForm_DoubleClick");
				EditorForm editor = Harness.Find<EditorForm>();
				TextBox box = Harness.Get<TextBox>(editor, "textBox1");
				Assert.Equal("古い", box.Text);
				box.Text = "新しい";
				// Setting TextBox.Text clears Modified, so Modified is set by hand to stand in for
				// typing.
				box.Modified = true;
				Assert.EndsWith(" *", editor.Text);
				Harness.Click(editor, "上書き保存SToolStripMenuItem_Click");
				// The saved bytes are the UTF-8 preamble followed by the text.
				Assert.Equal(Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes("新しい")), File.ReadAllBytes(Harness.Note(0)));
				Assert.False(editor.Text.EndsWith(" *"));
				// The note follows the saved file.
				Harness.Pump(() => Harness.Get<string>(note, "text") == "新しい");

				box.Text = "捨てる";
				box.Modified = true;
				// Cancel keeps the editor open; No then closes it without saving, so the file
				// keeps 新しい.
				Harness.Answer("MessageBoxForm", f => f.DialogResult = DialogResult.Cancel);
				editor.Close();
				Assert.False(editor.IsDisposed);
				Harness.Answer("MessageBoxForm", f => f.DialogResult = DialogResult.No);
				editor.Close();
				Assert.True(editor.IsDisposed);
				Assert.Equal("新しい", File.ReadAllText(Harness.Note(0)));
			});
		}

		[Fact]
		public void Note_FollowsItsFile()
		{
			Harness.Reset("一");
			Harness.Run(form =>
			{
				TagForm note = Harness.Notes(form)[0];
				Size before = note.ClientSize;
				File.WriteAllText(Harness.Note(0), "もっと長い一行です");
				// The change reaches the note through the message loop, hence the pump; the longer
				// line must widen the note.
				Harness.Pump(() => Harness.Get<string>(note, "text") == "もっと長い一行です");
				Assert.True(note.ClientSize.Width > before.Width);

				// A shell rename: Mono's File.Move links and unlinks.
				Process.Start("mv", Harness.Note(0) + " " + Harness.Note(5)).WaitForExit();
				// After the rename the same note takes the new file name.
				Harness.Pump(() => note.TagData.FileName == "005.txt");

				// A new file in tags/ brings a second note and opens the editor.
				File.WriteAllText(Harness.Note(1), "新");
				Harness.Pump(() => Harness.Notes(form).Count == 2 && Harness.Find<EditorForm>() != null);

				File.Delete(Harness.Note(5));
				// Deleting the file disposes its note and removes its entry from the form's data.
				Harness.Pump(() => Harness.Notes(form).Count == 1 && note.IsDisposed);
				Assert.DoesNotContain(Harness.Get<Data>(form, "data").TagDataList, t => t.FileName == "005.txt");
			});

			// A reload that keeps failing, the file being held open, stops retrying when the
			// program closes: a retry on the closed form would end the process.
			FileStream held = null;
			Harness.Run(form =>
			{
				// FileShare.None keeps the program from reading the file, and the write gives it a
				// change to react to.
				held = new FileStream(Harness.Note(1), FileMode.Open, FileAccess.Write, FileShare.None);
				held.WriteByte((byte)'!');
				held.Flush();
				DateTime until = DateTime.Now.AddSeconds(1);
				Harness.Pump(() => DateTime.Now > until);
			});
			// Sleeping past the pump lets any pending retry come due after the form has closed,
			// before the file is released.
			System.Threading.Thread.Sleep(1500);
			held.Dispose();
		}

		[Fact]
		public void Delete_AsksThenDeletesTheFileAndTheNote()
		{
			Harness.Reset("一");
			Harness.Run(form =>
			{
				TagForm note = Harness.Notes(form)[0];
				Harness.Answer("MessageBoxForm", f => f.DialogResult = DialogResult.No);
				Harness.Click(note, "削除DToolStripMenuItem_Click");
				Assert.True(File.Exists(Harness.Note(0)));
				Harness.Answer("MessageBoxForm", f => f.DialogResult = DialogResult.Yes);
				Harness.Click(note, "削除DToolStripMenuItem_Click");
				Assert.False(File.Exists(Harness.Note(0)));
				Harness.Pump(() => Harness.Notes(form).Count == 0);
			});
		}

		[Fact]
		public void Drawing_FollowsTextAndConfig()
		{
			Harness.Reset("一");
			var config = new Config { TagColor = new ARGB(Color.Red), Opacity = 60, DecorationType = 0 };
			config.Serialize();
			Harness.Run(form =>
			{
				TagForm note = Harness.Notes(form)[0];
				Assert.Equal(0.6, note.Opacity, 2);
				// The test expects the bitmap's pixel at (1, 1) to be in the note color.
				Assert.Equal(Color.Red.ToArgb(), Harness.Get<Bitmap>(note, "bufferBmp").GetPixel(1, 1).ToArgb());
				Size small = note.ClientSize;
				config.TagMargin = new Size(42, 34);
				note.ReloadTagFile(config, new TagDrawer(config), true);
				Assert.Equal(new Size(small.Width + 20, small.Height + 20), note.ClientSize);
				// The buffer bitmap is resized along with the client area.
				Assert.Equal(note.ClientSize, Harness.Get<Bitmap>(note, "bufferBmp").Size);
			});
		}

		[Fact]
		public void Drawing_DecorationAddsItsGap_AndSizeIsAtLeast8()
		{
			// The 1x1 bitmap only supplies a Graphics to measure text with.
			using (var bmp = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(bmp))
			{
				var config = new Config { FontSize = 20, DecorationType = 0 };
				Size plain = new TagDrawer(config).GetSize(g, "あ");
				config.DecorationType = 1;
				Size shadow = new TagDrawer(config).GetSize(g, "あ");
				config.DecorationType = 2;
				Size outline = new TagDrawer(config).GetSize(g, "あ");
				Assert.True(shadow.Width > plain.Width);
				// The shadow adds the same amount to width and height.
				Assert.Equal(shadow.Width - plain.Width, shadow.Height - plain.Height);
				Assert.True(outline.Width > plain.Width);
				config.TagMargin = Size.Empty;
				config.DecorationType = 0;
				// Empty text with no margin gives the minimum size of 8 by 8.
				Assert.Equal(new Size(8, 8), new TagDrawer(config).GetSize(g, ""));
			}
		}

		[Fact]
		public void TopMost_TogglesAllNotes()
		{
			Harness.Reset("一", "二");
			Harness.Run(form =>
			{
				Harness.Click(form, "最前面表示TToolStripMenuItem_Click");
				Assert.True(Harness.Get<ToolStripMenuItem>(form, "最前面表示TToolStripMenuItem").Checked);
				Assert.All(Harness.Notes(form), n => Assert.True(n.TopMost));
				// A second click turns TopMost off on every note again.
				Harness.Click(form, "最前面表示TToolStripMenuItem_Click");
				Assert.All(Harness.Notes(form), n => Assert.False(n.TopMost));
			});
		}

		[Fact]
		public void HideAndShow_AllNotes()
		{
			Harness.Reset("一", "二");
			Harness.Run(form =>
			{
				var hide = Harness.Get<ToolStripMenuItem>(form, "一時的に隠すSToolStripMenuItem");
				var show = Harness.Get<ToolStripMenuItem>(form, "再表示TToolStripMenuItem");
				Harness.Click(form, "一時的に隠すSToolStripMenuItem_Click");
				Assert.All(Harness.Notes(form), n => Assert.False(n.Visible));
				// Each of the two items is enabled only while the other is not.
				Assert.False(hide.Enabled);
				Assert.True(show.Enabled);
				Harness.Click(form, "再表示TToolStripMenuItem_Click");
				Assert.All(Harness.Notes(form), n => Assert.True(n.Visible));
				Assert.True(hide.Enabled);
				Assert.False(show.Enabled);
			});
		}

		[Fact]
		public void OpenFolder_HandsTheFolderToTheDesktop()
		{
			Harness.Reset();
			Harness.FakeProgram("xdg-open");
			Harness.Run(form => Harness.Click(form, "実行ファイルのあるフォルダを開くMToolStripMenuItem_Click"));
			// The slash is trimmed on both sides because BaseDirectory ends with one and the
			// argument passed may not.
			Assert.Equal(Harness.Dir.TrimEnd('/'), Harness.Log("xdg-open").TrimEnd('/'));
		}

		[Fact]
		public void Restart_ClosesAndStartsTheExeAgain()
		{
			Harness.Reset("一");
			int before = Children().Length;
			using (new Toolkit.App.App.Initializer())
			{
				Harness.Run(form =>
				{
					Harness.Click(form, "再起動RToolStripMenuItem_Click");
					// A restart closes the tray form first.
					Assert.True(form.IsDisposed);
				});
			}
			// Some child process's command line must end with the test runner's own exe path.
			Assert.Contains(Children(), cmd => cmd.EndsWith(Application.ExecutablePath));
		}

		/// <summary>
		/// The command lines of this process's children.
		/// </summary>
		static string[] Children()
		{
			string me = Process.GetCurrentProcess().Id.ToString();
			// A /proc entry named by digits is a process. Its stat file puts the command name in
			// parentheses, and that name may hold spaces, so fields are split after the last ')':
			// field 0 is the state and field 1 the parent pid.
			return Directory.GetDirectories("/proc").Where(d => char.IsDigit(Path.GetFileName(d)[0])).Select(d =>
			{
				try
				{
					// Reading is done per process because a process may end between listing and
					// reading.
					string stat = File.ReadAllText(Path.Combine(d, "stat"));
					return stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1] == me
						? File.ReadAllText(Path.Combine(d, "cmdline")).Replace('\0', ' ').Trim() : null;
				}
				catch (IOException)
				{
					// FileNotFoundException and DirectoryNotFoundException are IOExceptions, so a
					// process that has vanished is skipped.
					return null;
				}
			}).Where(c => c != null).ToArray();
		}

		[Fact]
		public void Exit_KeepsThePlacesForTheNextStart()
		{
			Harness.Reset("一");
			Harness.Run(form =>
			{
				Harness.Notes(form)[0].Location = new Point(123, 77);
				Harness.Click(form, "終了XToolStripMenuItem_Click");
				Assert.True(form.IsDisposed);
			});
			// Exit clears the saved handle but keeps the note's place for the next start.
			Assert.Equal(0, Data.Deserialize().WindowHandle);
			Harness.Run(form => Assert.Equal(new Point(123, 77), Harness.Notes(form)[0].Location));
		}

		[Fact]
		public void TrayDoubleClick_RunsTheChosenAction()
		{
			Harness.Reset();
			// The config is saved before Run so that the tray form reads the chosen action.
			new Config { DoubleClickAction = DoubleClickActions.AddTag }.Serialize();
			Harness.Run(form =>
			{
				Harness.Click(form, "notifyIcon1_DoubleClick");
				Assert.True(File.Exists(Harness.Note(0)));
			});
			new Config { DoubleClickAction = DoubleClickActions.TopMost }.Serialize();
			Harness.Run(form =>
			{
				Harness.Click(form, "notifyIcon1_DoubleClick");
				Assert.True(Harness.Get<bool>(form, "topMost"));
			});
		}
	}
}
