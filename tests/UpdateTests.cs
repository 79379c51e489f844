/*
 * Runs the update program under mono against a download server and checks what happens to the
 * client executable in a temporary work folder. Each test gets a fresh folder and server, started
 * on a port that was free when the test looked, and both are removed in Dispose. The updater
 * reaches the server through the http_proxy variable. It reads the NEW.php file that is served,
 * downloads the file that file names, and either replaces the client or leaves it as it was.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Tests
{
	public class UpdateTests : IDisposable
	{
		/// <summary>
		/// Holds the client executable the updater works on, plus a site folder the server serves
		/// files from.
		/// </summary>
		readonly string work = Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid().ToString("N"));
		readonly string site;
		readonly Process server;
		readonly string proxy;
		readonly byte[] oldClient = { 1, 2, 3 };

		public UpdateTests()
		{
			site = Path.Combine(work, "site");
			Directory.CreateDirectory(site);
			File.WriteAllBytes(Path.Combine(work, "AdiIRC.exe"), oldClient);
			// Binding to port 0 makes the system pick a free port, which is released so the server
			// can bind it.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			server = Process.Start(MonoStartInfo("DownloadServer.exe", port + " " + site, null));
			proxy = "http://127.0.0.1:" + port;
		}

		public void Dispose()
		{
			server.Kill();
			Directory.Delete(work, true);
		}

		/// <summary>A program built beside the tests, run by mono.</summary>
		internal static ProcessStartInfo MonoStartInfo(string exe, string args, string workingDirectory)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe) + "\" " + args);
			info.UseShellExecute = false;
			info.WorkingDirectory = workingDirectory ?? AppDomain.CurrentDomain.BaseDirectory;
			return info;
		}

		Process StartUpdater(string webProxy)
		{
			ProcessStartInfo info = MonoStartInfo("Update.exe", "", work);
			info.EnvironmentVariables["http_proxy"] = webProxy;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			return Process.Start(info);
		}

		void RunUpdater()
		{
			Process updater = StartUpdater(proxy);
			// Waits at most 60 seconds, and the updater must also exit with code 0.
			Assert.True(updater.WaitForExit(60000), "the updater's window did not close by itself");
			Assert.Equal(0, updater.ExitCode);
		}

		[Fact]
		public void UpdaterEndsTheRunningClientAndReplacesItWithTheServedFile()
		{
			byte[] served = new byte[5000];
			new Random(7).NextBytes(served);
			// Four fields separated by bars; the third names the file to download.
			File.WriteAllText(Path.Combine(site, "NEW.php"), "2.0|2026-12-14|AdiIRC-2.0.exe|notes");
			File.WriteAllBytes(Path.Combine(site, "AdiIRC-2.0.exe"), served);
			string client = Path.Combine(work, "adiirc-running");
			File.Copy("/bin/sleep", client);
			// A copy of sleep runs for 300 seconds, and the test passes only if the updater ends
			// it.
			Process running = Process.Start(new ProcessStartInfo(client, "300") { UseShellExecute = false });

			RunUpdater();

			Assert.True(running.WaitForExit(1000), "the running client was not ended");
			Assert.Equal(served, File.ReadAllBytes(Path.Combine(work, "AdiIRC.exe")));
		}

		[Fact]
		public void UpdaterDownloadsNothingWhenNewPhpDoesNotHoldFourFields()
		{
			// With only three fields, the updater must leave the old client in place.
			File.WriteAllText(Path.Combine(site, "NEW.php"), "2.0|AdiIRC-2.0.exe|notes");
			File.WriteAllBytes(Path.Combine(site, "AdiIRC-2.0.exe"), new byte[] { 9 });

			RunUpdater();

			Assert.Equal(oldClient, File.ReadAllBytes(Path.Combine(work, "AdiIRC.exe")));
		}

		[Fact]
		public void UpdaterKeepsTheOldClientWhenTheDownloadBreaksOff()
		{
			TcpListener breaking = new TcpListener(IPAddress.Loopback, 0);
			breaking.Start();
			Process updater = StartUpdater("http://127.0.0.1:" + ((IPEndPoint)breaking.LocalEndpoint).Port);
			foreach (string body in new[] { "2.0|2026-12-14|AdiIRC-2.0.exe|notes", "MZ, the start of the new client" })
			{
				// Waits up to 20 seconds (20000000 microseconds) for each of the two requests: the
				// NEW.php file, then the download.
				Assert.True(breaking.Server.Poll(20000000, SelectMode.SelectRead), "the updater made no request");
				using (TcpClient client = breaking.AcceptTcpClient())
				{
					StreamReader reader = new StreamReader(client.GetStream());
					// Reads the request headers up to the blank line that ends them.
					while (reader.ReadLine() != "") { }
					// For the download, the reply promises 5000 bytes but sends only the short
					// body before closing, so the transfer is cut off.
					byte[] reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " +
						(body.StartsWith("MZ") ? 5000 : body.Length) + "\r\nConnection: close\r\n\r\n" + body);
					client.GetStream().Write(reply, 0, reply.Length);
				}
			}
			breaking.Stop();

			// It tells of the failure in a message box that stays open.
			if (!updater.WaitForExit(3000))
				updater.Kill();
			// A download that breaks off must leave the old client unchanged.
			Assert.Equal(oldClient, File.ReadAllBytes(Path.Combine(work, "AdiIRC.exe")));
		}
	}
}
