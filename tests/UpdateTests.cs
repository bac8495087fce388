/*
 * Tests network update against a local HTTP proxy. The program's Proxy setting points at Server,
 * which answers by URL path from a table of canned bodies. Update queues an OK answer for the
 * UpdateForm, to be given once the dialog shows a message, and then clicks the menu. The tests
 * cover saving the proxy, installing a changed file, recording its version and closing the
 * program, leaving the file alone when its version has not changed, and installing nothing when
 * any download fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Toolkit.Updater;
using Toolkit.Updater.Data;
using Xunit;
using ふせん;

namespace Fusen.Tests
{
	public class UpdateTests
	{
		/// <summary>
		/// A proxy on 127.0.0.1 that answers each request with the file of that URL's path, or 404.
		/// </summary>
		class Server : IDisposable
		{
			/// <summary>
			/// Port 0 lets the system pick a free port, which Proxy reads back after Start.
			/// </summary>
			readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
			public string Proxy { get { return "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port; } }

			public Server()
			{
				listener.Start();
				new Thread(() =>
				{
					// Dispose stops the listener, which makes the blocking AcceptTcpClient throw
					// SocketException and ends this thread quietly.
					try
					{
						for (;;)
						{
							using (TcpClient client = listener.AcceptTcpClient())
							using (var reader = new StreamReader(client.GetStream()))
							{
								// A request through a proxy carries the absolute URL, so only its
								// path is used and the host is ignored.
								string path = new Uri(reader.ReadLine().Split(' ')[1]).AbsolutePath;
								while (reader.ReadLine() != "") { }
								string body;
								// A path that is not in the table leaves body null, which gives a
								// 404 with an empty body.
								byte[] content = Encoding.UTF8.GetBytes(Files.TryGetValue(path, out body) ? body : "");
								string head = (body != null ? "200 OK" : "404 Not Found");
								// Content-Length, together with closing the connection, marks
								// where the body ends.
								byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 " + head + "\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
								client.GetStream().Write(header, 0, header.Length);
								client.GetStream().Write(content, 0, content.Length);
							}
						}
					}
					catch (SocketException)
					{
					}
				}) { IsBackground = true }.Start();
			}

			public void Dispose()
			{
				listener.Stop();
			}
		}

		static string Message(Form f)
		{
			return Harness.Get<TextBox>(f, "messageTextBox").Text;
		}

		static void Update(DummyForm form)
		{
			// The answer waits for message text so it comes only after the dialog has something to
			// report.
			Harness.Answer("UpdateForm", f => f.DialogResult = DialogResult.OK, f => Message(f) != "");
			Harness.Click(form, "ネットワーク更新NToolStripMenuItem_Click");
		}

		[Fact]
		public void UpdateConfig_OkSavesTheProxy()
		{
			Harness.Reset();
			Harness.Run(form =>
			{
				Harness.Answer("UpdateConfigForm", f =>
				{
					Harness.Get<TextBox>(f, "proxyTextBox").Text = "127.0.0.1:8080";
					f.DialogResult = DialogResult.OK;
				});
				Harness.Click(form, "ネットワーク更新設定OToolStripMenuItem_Click");
			});
			Assert.Equal("127.0.0.1:8080", Config.Deserialize().UpdateConfig.Proxy);
		}

		[Fact]
		public void Update_InstallsWhatChanged_KeepsTheRecord_AndCloses()
		{
			Harness.Reset("一");
			string file = Path.Combine(Harness.Dir, "update-test.txt");
			File.Delete(file);
			using (var server = new Server())
			{
				// Each line of the list gives a file name, a tab and a version.
				server.Files["/stickynotes/fs.cfg"] = "update-test.txt\t2\n";
				server.Files["/stickynotes/update-test.txt"] = "新しい版";
				new Config { UpdateConfig = new UpdateConfig { Proxy = server.Proxy } }.Serialize();
				Harness.Run(form =>
				{
					Update(form);
					Assert.True(form.IsDisposed);
				});
				Assert.Equal("新しい版", File.ReadAllText(file));
				Assert.Equal("2", Data.Deserialize().UpdateRecord.GetVersion("update-test.txt"));

				// The content changed but the listed version did not, so nothing is installed and
				// the program stays open.
				server.Files["/stickynotes/update-test.txt"] = "同じ版";
				Harness.Run(form =>
				{
					Update(form);
					Assert.False(form.IsDisposed);
				});
				Assert.Equal("新しい版", File.ReadAllText(file));
			}
		}

		[Fact]
		public void FailedDownload_InstallsNothing_AndSaysWhy()
		{
			using (var server = new Server())
			{
				server.Files["/fs.cfg"] = "a.txt\t1\nmissing.txt\t1\n";
				server.Files["/a.txt"] = "a";
				var record = new UpdateRecord();
				// The host name does not need to resolve, since every request goes to the proxy.
				using (var form = new UpdateForm("http://downloads.example/fs.cfg", new UpdateConfig { Proxy = server.Proxy }, record))
				{
					Harness.Answer("UpdateForm", f => f.DialogResult = DialogResult.OK, f => Message(f) != "");
					form.ShowDialog();
					// missing.txt gets a 404, so the update is not finished, the record passed in
					// comes back unchanged, and not even a.txt, which did download, is installed.
					Assert.False(form.Finished);
					Assert.Same(record, form.UpdateRecord);
					Assert.Contains("404", Message(form));
				}
				Assert.False(File.Exists(Path.Combine(Harness.Dir, "a.txt")));
				Assert.False(File.Exists(Path.Combine(Harness.Dir, "a.txt.new")));
			}
		}
	}
}
