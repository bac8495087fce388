/*
 * Checks that double-clicking a note hands that note's file to an outside editor. EditorType 0
 * uses the desktop's text/plain association, and EditorType 2 uses the chosen path, falling back
 * to xdg-open when that path does not exist. Fake programs first on PATH write their arguments to
 * a log, which the tests read back.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using ふせん;

namespace Fusen.Tests
{
	public class EditorTests
	{
		static void Edit(Config config)
		{
			config.Serialize();
			// The config is saved before Run so that the tray form started there picks it up.
			Harness.Run(form => Harness.Click(Harness.Notes(form)[0], "TagForm_DoubleClick"));
		}

		[Fact]
		public void AssociatedEditor_GetsTheNotesFile()
		{
			Harness.Reset("一");
			string xdg = Path.Combine(Harness.Dir, "xdg");
			Directory.CreateDirectory(Path.Combine(xdg, "data/applications"));
			Directory.CreateDirectory(Path.Combine(xdg, "config"));
			// Pointing the XDG folders into the test folder gives xdg-mime a private association
			// store.
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(xdg, "data"));
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(xdg, "config"));
			Harness.FakeProgram("fake-editor");
			File.WriteAllText(Path.Combine(xdg, "data/applications/fake-editor.desktop"),
				"[Desktop Entry]\nType=Application\nName=Fake\nExec=fake-editor %f\nMimeType=text/plain;\n");
			Process.Start("xdg-mime", "default fake-editor.desktop text/plain").WaitForExit();
			Edit(new Config { EditorType = 0 });
			Assert.Equal(Harness.Note(0), Harness.Log("fake-editor"));
		}

		[Fact]
		public void ChosenEditor_GetsTheNotesFile_OrTheDesktopDoes()
		{
			Harness.Reset("一");
			Edit(new Config { EditorType = 2, EditorPath = Harness.FakeProgram("chosen-editor") });
			Assert.Equal(Harness.Note(0), Harness.Log("chosen-editor"));
			Harness.FakeProgram("xdg-open");
			Edit(new Config { EditorType = 2, EditorPath = "/nonexistent/editor" });
			Assert.Equal(Harness.Note(0), Harness.Log("xdg-open"));
		}
	}
}
