/*
 * Checks the helper process and its in-process adapter by driving accounts through HelperProcess
 * and reading the lines they write to Log. Log.WaitFor returns the position of a matching line,
 * and its second argument starts the search at an earlier position, so chained waits prove that
 * events came in order. Log.Holds checks for a line from a given position on. Other tests call the
 * adapter, account and marshalling code directly, with no helper process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using IMHelper;
using IMHelper.IMImplementation;
using IMInterop;
using Xunit;

namespace Tests
{
	public class IMHelperTests
	{
		[Fact]
		public void HelperStartsConnectsAndDisconnectsAnAccount()
		{
			using (HelperProcess helper = new HelperProcess())
			{
				// A nonzero port shows the helper started and is listening.
				Assert.NotEqual(0, helper.Port);
				IIMAccount alice = helper.Login("alice", "secret");

				int progress = Log.WaitFor("alice progress 1/3");
				int connected = Log.WaitFor("alice connected");
				int loaded = Log.WaitFor("alice loaded");
				// Progress must come before connecting, and connecting before the account finishes
				// loading.
				Assert.True(progress < connected && connected < loaded);
				// The search starts at the first progress line, so the third step has to be logged
				// after it.
				Assert.True(Log.Holds("alice progress 3/3", progress));
				alice.Disconnect();
				// Searching from the loaded line keeps an earlier line from satisfying the wait.
				Log.WaitFor("alice disconnected", loaded);
			}
		}

		[Fact]
		public void HelperReportsPortZeroAndExitsWhenThePluginFolderIsMissing()
		{
			using (HelperProcess helper = new HelperProcess(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())))
			{
				// With a plugin folder that does not exist, the helper reports port 0, and the
				// test then allows it 20 seconds to exit.
				Assert.Equal(0, helper.Port);
				Assert.True(helper.Process.WaitForExit(20000));
			}
		}

		[Fact]
		public void EmptyPasswordIsAskedForAndItsAnswerConnectsOrCancels()
		{
			using (HelperProcess helper = new HelperProcess())
			{
				// An empty password makes the account ask for input rather than connect.
				helper.Login("bob", "");
				string request = Log.Line(Log.WaitFor("request"));
				Assert.EndsWith("input masked True", request);
				// The second space-separated field of a request line is the handle that the answer
				// must carry back.
				helper.Factory.HandleInputResponse(long.Parse(request.Split(' ')[1]), true, "bobpw");
				Log.WaitFor("bob connected");

				helper.Login("carol", "");
				// Carol's request is searched for only after her third progress step, so Bob's
				// earlier request cannot match.
				int asked = Log.WaitFor("request", Log.WaitFor("carol progress 3/3"));
				// Answering false cancels the prompt, so the account logs a reason and
				// disconnects.
				helper.Factory.HandleInputResponse(long.Parse(Log.Line(asked).Split(' ')[1]), false, null);
				Log.WaitFor("carol disconnected", Log.WaitFor("carol reason", asked));
				// Searching from position 0 covers the whole log, so Carol must never have
				// connected.
				Assert.False(Log.Holds("carol connected", 0));
			}
		}

		[Fact]
		public void ContextDisposedTwiceIsDestroyedOnce()
		{
			Assert.True(Adapter.Init(AppDomain.CurrentDomain.BaseDirectory));
			AdapterContext twice = new AdapterContext("dave", "d", "prpl-jabber", new IMHelperAccount("dave", AccountType.Jabber));
			AdapterContext after = new AdapterContext("erin", "e", "prpl-jabber", new IMHelperAccount("erin", AccountType.Jabber));
			twice.Dispose();
			twice.Dispose();
			after.Dispose();

			// The loop thread destroys in order; a second native destroy of the same context would crash.
			DateTime end = DateTime.Now.AddSeconds(20);
			// Once the later context can no longer be found, every destroy queued before it has
			// run; the loop polls every 50 milliseconds until the deadline.
			while (Record.Exception(() => AdapterContext.GetFromAdapterContext(after)) == null)
			{
				Assert.True(DateTime.Now < end, "the queued destroys did not run");
				System.Threading.Thread.Sleep(50);
			}
			// The context disposed twice is gone as well, and the test process did not crash.
			Assert.Throws<KeyNotFoundException>(() => AdapterContext.GetFromAdapterContext(twice));
		}

		[Fact]
		public void AccountTypesMapToProtocolIds()
		{
			Assert.Equal("prpl-oscar", IMHelperAccount.AccountTypeToGaimProtocol(AccountType.AIM));
			Assert.Equal("prpl-jabber", IMHelperAccount.AccountTypeToGaimProtocol(AccountType.Jabber));
			Assert.Equal("prpl-msn", IMHelperAccount.AccountTypeToGaimProtocol(AccountType.MSN));
			Assert.Equal("prpl-yahoo", IMHelperAccount.AccountTypeToGaimProtocol(AccountType.Yahoo));
			// A value outside the mapped types is rejected instead of mapped to a default.
			Assert.Throws<ArgumentException>(() => IMHelperAccount.AccountTypeToGaimProtocol((AccountType)9));
		}

		[Fact]
		public void DriverMarshalsUtf8AndNullTerminatedStringArrays()
		{
			// Non-ASCII text has to survive the UTF-8 round trip without being changed.
			IntPtr text = Driver.UTF8StringToPtr("Grüße, 世界");
			Assert.Equal("Grüße, 世界", Driver.Utf8PtrToString(text));
			Marshal.FreeCoTaskMem(text);

			// The zero pointer ends the array, so only the two strings before it come back.
			IntPtr[] strings = { Marshal.StringToHGlobalAnsi("Accept"), Marshal.StringToHGlobalAnsi("Cancel"), IntPtr.Zero };
			IntPtr array = Marshal.AllocHGlobal(IntPtr.Size * strings.Length);
			Marshal.Copy(strings, 0, array, strings.Length);
			Assert.Equal(new[] { "Accept", "Cancel" }, Driver.PtrToStringArray(array));
			Marshal.FreeHGlobal(array);
			foreach (IntPtr s in strings)
				Marshal.FreeHGlobal(s);
		}

		[Fact]
		public void BuddyUpdateRaisesOnlyTheChanges()
		{
			IMHelperAccount account = new IMHelperAccount("alice", AccountType.Jabber);
			List<string> raised = new List<string>();
			account.BuddyPresenceChanged += (a, name, status, idle) => raised.Add("presence " + status);
			account.BuddyAliasChanged += (a, name, alias) => raised.Add("alias " + alias);
			account.BuddyGroupChanged += (a, name, group) => raised.Add("group " + group);
			account.BuddyStatusMessageChanged += (a, name, message) => raised.Add("status " + message);
			account.BuddyIconChanged += (a, name, icon) => raised.Add("icon " + icon.Length);

			// The first update raises every event: status 1 gives Online, and the alias, group and
			// message are all new.
			account.BuddyUpdate("bob", "bob", "Friends", "hi", 1, 0, null);
			// Only the status (2 gives Away) and the group differ, so only those two are raised.
			account.BuddyUpdate("bob", "bob", "Work", "hi", 2, 0, null);
			account.BuddyUpdate("bob", "bob", "Work", "hi", 2, 0, new byte[] { 1, 2, 3 });
			// A repeat of the same icon bytes raises nothing.
			account.BuddyUpdate("bob", "bob", "Work", "hi", 2, 0, new byte[] { 1, 2, 3 });
			// A null icon raises nothing either, and the expected list below contains just one
			// icon event.
			account.BuddyUpdate("bob", "bob", "Work", "hi", 2, 0, null);

			Assert.Equal(new[] { "presence Online", "alias bob", "group Friends", "status hi", "presence Away", "group Work", "icon 3" }, raised);
		}
	}
}
