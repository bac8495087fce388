using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ふせん;

namespace Fusen.Tests
{
	/// <summary>
	/// Runs the program's forms in the test process, whose exe (the runner) lies beside the
	/// program, so tags/, the .cfg and the .dat are the test folder's.
	/// </summary>
	static class Harness
	{
		public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
		public static readonly string Tags = Path.Combine(Dir, "tags");

		/// <summary>
		/// Clears what the program keeps, then writes the notes 000.txt, 001.txt, ...
		/// </summary>
		public static void Reset(params string[] notes)
		{
			if (Directory.Exists(Tags))
				Directory.Delete(Tags, true);
			foreach (string ext in new[] { "*.cfg", "*.dat", "*.log" })
				foreach (string file in Directory.GetFiles(Dir, ext))
					File.Delete(file);
			Directory.CreateDirectory(Tags);
			for (int i = 0; i < notes.Length; i++)
				File.WriteAllText(Note(i), notes[i]);
		}

		public static string Note(int n)
		{
			return Path.Combine(Tags, n.ToString("d3") + ".txt");
		}

		/// <summary>
		/// Starts the tray form as Program does, runs the body, and always closes it.
		/// </summary>
		public static void Run(Action<DummyForm> body)
		{
			var form = new DummyForm();
			try
			{
				form.Show();
				Application.DoEvents();
				body(form);
			}
			finally
			{
				if (!form.IsDisposed)
					form.Close();
				form.Dispose();
				foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
					f.Dispose();
			}
		}

		public static List<TagForm> Notes(DummyForm form)
		{
			return Get<List<TagForm>>(form, "tagForms");
		}

		public static T Find<T>() where T : Form
		{
			foreach (Form f in Application.OpenForms)
				if (f is T && !f.IsDisposed)
					return (T)f;
			return null;
		}

		/// <summary>
		/// Pumps the message loop until the condition holds; fails after ten seconds.
		/// </summary>
		public static void Pump(Func<bool> until)
		{
			var watch = Stopwatch.StartNew();
			while (!until())
			{
				if (watch.ElapsedMilliseconds > 10000)
					throw new TimeoutException();
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		/// <summary>
		/// Calls a menu or event handler, as a click would.
		/// </summary>
		public static void Click(object target, string handler)
		{
			target.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(target, new object[] { target, EventArgs.Empty });
		}

		public static T Get<T>(object target, string field)
		{
			return (T)target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
		}

		/// <summary>
		/// Answers the next modal window whose type name is given, once it is ready, while the
		/// caller's dialog runs.
		/// </summary>
		public static void Answer(string typeName, Action<Form> answer, Func<Form, bool> ready = null)
		{
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
				{
					if (f.GetType().Name == typeName && f.Visible && (ready == null || ready(f)))
					{
						timer.Dispose();
						answer(f);
						return;
					}
				}
			};
			timer.Start();
		}

		/// <summary>
		/// Puts a program of this name first on PATH that writes its arguments to Dir/name.log.
		/// </summary>
		public static string FakeProgram(string name)
		{
			string bin = Path.Combine(Dir, "fakebin");
			Directory.CreateDirectory(bin);
			string path = Path.Combine(bin, name);
			File.WriteAllText(path, "#!/bin/sh\necho \"$@\" > \"" + Path.Combine(Dir, name + ".log") + "\"\n");
			Process.Start("chmod", "+x " + path).WaitForExit();
			string old = Environment.GetEnvironmentVariable("PATH");
			if (!old.StartsWith(bin))
				Environment.SetEnvironmentVariable("PATH", bin + ":" + old);
			return path;
		}

		public static string Log(string name)
		{
			string path = Path.Combine(Dir, name + ".log");
			Pump(() => File.Exists(path) && new FileInfo(path).Length > 0);
			return File.ReadAllText(path).Trim();
		}
	}
}
