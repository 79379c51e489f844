/*
 * Exercises two accounts logged in to the same helper: messages, typing, buddies, icons, file
 * transfers and offline mail pass from one to the other. xUnit builds a new instance for each
 * test, so each test gets its own helper process and temporary folder, and Dispose tears both
 * down. Tests find each prompt in Log and answer it through helper.Factory with the handle taken
 * from that log line.
 */
using System;
using System.IO;
using IMInterop;
using Xunit;

namespace Tests
{
	/// <summary>What passes between two accounts connected in one helper, through the helper process.</summary>
	public sealed class IMHelperTwoAccountTests : IDisposable
	{
		readonly HelperProcess helper = new HelperProcess();
		readonly string folder = Path.Combine(Path.GetTempPath(), "imhelper-" + Guid.NewGuid().ToString("N"));
		IIMAccount alice, bob;

		public IMHelperTwoAccountTests()
		{
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			helper.Dispose();
			Directory.Delete(folder, true);
		}

		void LoginBoth()
		{
			alice = helper.Login("alice", "a");
			bob = helper.Login("bob", "b");
			// Both accounts must finish loading before a test sends anything between them.
			Log.WaitFor("alice loaded");
			Log.WaitFor("bob loaded");
		}

		/// <summary>
		/// Reads the handle from the second space-separated field of the log line at the given
		/// position.
		/// </summary>
		static long Handle(int line) { return long.Parse(Log.Line(line).Split(' ')[1]); }

		[Fact]
		public void MessageAndTypingReachTheOtherAccount()
		{
			LoginBoth();
			alice.SendMessage("bob", "hi, Grüße");
			// The non-ASCII text has to arrive unchanged.
			Log.WaitFor("bob message alice hi, Grüße");
			bob.SendTypingMessage("alice", true);
			bob.SendTypingMessage("alice", false);
			// Typing on must be logged before typing off.
			Log.WaitFor("alice typing bob 0", Log.WaitFor("alice typing bob 1"));
		}

		[Fact]
		public void AddedBuddyIsAskedAndItsPresenceArrivesUntilItIsRemoved()
		{
			LoginBoth();
			alice.AddBuddy("bob", "Friends");
			Log.WaitFor("alice added bob");
			// Adding a buddy asks the other account to accept the request.
			Log.WaitFor("bob request-add alice");
			Log.WaitFor("alice group bob Friends");
			bob.SendLocalPresence(PresenceStatus.Away, "lunch");
			// Presence is logged before the status message.
			Log.WaitFor("alice status bob lunch", Log.WaitFor("alice presence bob Away"));

			alice.RemoveBuddy("bob");
			// Marks the end of the log, so the checks below see only what happened after removal.
			int removed = Log.Count;
			bob.SendLocalPresence(PresenceStatus.Online, "back");
			bob.SendMessage("alice", "after");
			// Messages still arrive after removal; only presence and status updates stop.
			Log.WaitFor("alice message bob after", removed);
			Assert.False(Log.Holds("alice presence", removed) || Log.Holds("alice status", removed));
		}

		[Fact]
		public void IconReachesABuddyWithTheSameBytes()
		{
			LoginBoth();
			alice.AddBuddy("bob", "Friends");
			byte[] icon = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 1, 2, 0xFF };
			File.WriteAllBytes(Path.Combine(folder, "icon.png"), icon);
			bob.IconFilename = Path.Combine(folder, "icon.png");
			// The buddy receives exactly the bytes written to the icon file, logged in Base64.
			Log.WaitFor("alice icon bob " + Convert.ToBase64String(icon));
		}

		[Fact]
		public void FileAcceptedIsWrittenAndCancelledIsNot()
		{
			LoginBoth();
			byte[] bytes = new byte[20000];
			new Random(3).NextBytes(bytes);
			string sent = Path.Combine(folder, "report.bin");
			File.WriteAllBytes(sent, bytes);

			alice.SendFile("bob", sent);
			int offer = Log.WaitFor("request");
			Assert.EndsWith("action alice wants to send you report.bin (20000 bytes) Accept,Cancel", Log.Line(offer));
			// Choice 0 is the first action offered, Accept, which leads to a request for where to
			// save the file.
			helper.Factory.HandleActionResponse(Handle(offer), 0);
			int save = Log.WaitFor("request", offer + 1);
			Assert.EndsWith("file report.bin", Log.Line(save));
			helper.Factory.HandleFileResponse(Handle(save), true, Path.Combine(folder, "accepted.bin"));
			// The accepted file must match the 20000 bytes that were sent.
			Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, "accepted.bin")));

			alice.SendFile("bob", sent);
			offer = Log.WaitFor("request", save + 1);
			helper.Factory.HandleActionResponse(Handle(offer), 0);
			save = Log.WaitFor("request", offer + 1);
			// Accepting the offer but cancelling the save.
			helper.Factory.HandleFileResponse(Handle(save), false, null);
			alice.SendFile("bob", sent);
			offer = Log.WaitFor("request", save + 1);
			// Choice 1 is Cancel, which declines the offer itself.
			helper.Factory.HandleActionResponse(Handle(offer), 1);
			string[] written = Array.ConvertAll(Directory.GetFiles(folder), Path.GetFileName);
			Array.Sort(written);
			// Only the sent file and the accepted copy exist, so neither cancelled transfer wrote
			// anything.
			Assert.Equal(new[] { "accepted.bin", "report.bin" }, written);
		}

		[Fact]
		public void MessagesToAnOfflineAccountComeAsMailAtItsConnect()
		{
			alice = helper.Login("alice", "a");
			alice.SendMessage("bob", "one");
			// Bob connects only after the first message was sent, receives it as mail, then
			// disconnects.
			helper.Login("bob", "b").Disconnect();
			int first = Log.WaitFor("bob mail alice bob one", Log.WaitFor("bob loaded"));
			Log.WaitFor("bob disconnected", first);
			alice.SendMessage("bob", "two");
			alice.SendMessage("bob", "three");
			helper.Login("bob", "b");
			// The two messages sent while Bob was offline arrive together, counted as 2, after the
			// first mail.
			Log.WaitFor("bob mails 2 bob", first + 1);
		}
	}
}
