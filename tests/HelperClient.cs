/*
 * Lets the xunit tests drive IMHelper.exe the way the messaging client would. Controller publishes
 * a remoting server once, when its static Port is first read. It takes the helper's ready report
 * on a blocking queue and turns each request into a numbered Log line. HelperProcess starts a
 * helper against that port, waits for the report and opens the helper's factory; Login then wires
 * a Recorder to every callback and event of an account. Everything lands in the static Log, which
 * tests search with WaitFor.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using System.Threading.Tasks;
using IMInterop;
using Xunit;

// Tests run one at a time: the helper tests share one controller.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Plays the messaging client for the helper tests: serves IRemoteProcessController, starts
	/// IMHelper.exe as the client does, and keeps every callback, event and request in Log, in order.
	/// </summary>
	public class Controller : MarshalByRefObject, IRemoteProcessController
	{
		/// <summary>
		/// Ports reported by helpers. HelperProcess drains stale ones before it starts a helper,
		/// then waits up to 20 seconds for the next one.
		/// </summary>
		internal static readonly BlockingCollection<int> Ready = new BlockingCollection<int>();
		/// <summary>
		/// Static initializer: the first use of Controller registers the channel and publishes it,
		/// once per test run.
		/// </summary>
		internal static readonly int Port = Serve();

		static int Serve()
		{
			BinaryServerFormatterSinkProvider serverSinkProvider = new BinaryServerFormatterSinkProvider();
			// Full level lets calls from the helper carry object references, such as the account
			// passed to each Recorder callback.
			serverSinkProvider.TypeFilterLevel = TypeFilterLevel.Full;
			Hashtable properties = new Hashtable();
			// Port 0 lets the system pick a free port, which is read back from the channel's URI
			// below.
			properties["port"] = 0;
			// Accept connections from this machine only.
			properties["rejectRemoteRequests"] = true;
			TcpChannel channel = new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), serverSinkProvider);
			ChannelServices.RegisterChannel(channel, false);
			// Every call to this URI reaches the one Controller published here.
			RemotingServices.Marshal(new Controller(), "RemoteProcessController.rem");
			return new Uri(((ChannelDataStore)channel.ChannelData).ChannelUris[0]).Port;
		}

		/// <summary>
		/// Hands the port to the HelperProcess waiting on Ready.
		/// </summary>
		public void RemoteProcessReady(int port) { Ready.Add(port); }
		public void Ping() { }
		public long RequestAction(string title, string primary, string secondary, uint defaultAction, string[] actions) { return Log.Request("action " + primary + " " + string.Join(",", actions)); }
		public long RequestFile(string title, string filename) { return Log.Request("file " + filename); }
		public long RequestInput(string title, string primary, string secondary, string defaultValue, bool multiline, bool masked, string hint, string okText, string cancelText) { return Log.Request("input masked " + masked); }
		/// <summary>
		/// A null lease keeps remoting from ever disconnecting the published controller during the
		/// run.
		/// </summary>
		public override object InitializeLifetimeService() { return null; }
	}

	public static class Log
	{
		/// <summary>
		/// Also used as the monitor: Add pulses it and WaitFor waits on it.
		/// </summary>
		static readonly List<string> lines = new List<string>();
		/// <summary>
		/// Handle counter shared by all helpers. Clear leaves it alone, so handles keep rising
		/// across a test run: 1, 2, 3 and so on.
		/// </summary>
		static long requests;

		public static void Clear() { lock (lines) lines.Clear(); }

		public static void Add(string line)
		{
			lock (lines)
			{
				lines.Add(line);
				// Wakes every WaitFor so it can search again.
				Monitor.PulseAll(lines);
			}
		}

		/// <summary>
		/// The helper files a request under its handle only once the request call has returned, so the
		/// request shows in the log, to be answered, a moment after.
		/// </summary>
		public static long Request(string text)
		{
			// Interlocked keeps handles unique if requests arrive on different remoting threads.
			long handle = Interlocked.Increment(ref requests);
			// The line is added 300 ms later on a pool thread. A test that answers as soon as it
			// sees the line therefore answers after this call has returned its handle.
			Task.Delay(300).ContinueWith(delay => Add("request " + handle + " " + text));
			return handle;
		}

		/// <summary>Waits for the line that starts with text, at or after index from, and gives its index.</summary>
		public static int WaitFor(string text, int from = 0)
		{
			// One deadline for the whole wait, not reset on each wakeup.
			DateTime end = DateTime.Now.AddSeconds(20);
			lock (lines)
			{
				while (true)
				{
					// from is a line index, so a test can pass an earlier match plus one. With
					// lines "a x", "b", "a y": WaitFor("a") gives 0, and WaitFor("a", 1) gives 2.
					int index = Find(text, from);
					if (index >= 0)
						return index;
					TimeSpan left = end - DateTime.Now;
					// Once the deadline passes, the test fails with the whole log in the message.
					Assert.True(left > TimeSpan.Zero, "no \"" + text + "\" in:\n" + string.Join("\n", lines));
					// Releases the lock so Add can append. It returns on a pulse or when the time
					// left runs out, then the loop searches again.
					Monitor.Wait(lines, left);
				}
			}
		}

		public static string Line(int index) { lock (lines) return lines[index]; }
		public static int Count { get { lock (lines) return lines.Count; } }
		public static bool Holds(string text, int from) { lock (lines) return Find(text, from) >= 0; }
		/// <summary>
		/// Prefix match, ordinal. from may equal Count, which finds nothing; beyond that, FindIndex
		/// throws.
		/// </summary>
		static int Find(string text, int from) { return lines.FindIndex(from, line => line.StartsWith(text, StringComparison.Ordinal)); }
	}

	/// <summary>Records what the helper reports for one account, with the account's name.</summary>
	public class Recorder : MarshalByRefObject
	{
		readonly string user;
		public Recorder(string user) { this.user = user; }
		/// <summary>
		/// Prefixes each line with the account's name, so a test can tell accounts apart, e.g. "u1
		/// connected".
		/// </summary>
		void Add(string text) { Log.Add(user + " " + text); }

		public void Progress(IIMAccount account, string text, int step, int stepCount) { Add("progress " + step + "/" + stepCount); }
		public void Connected(IIMAccount account) { Add("connected"); }
		public void Disconnected(IIMAccount account) { Add("disconnected"); }
		public void Loaded(IIMAccount account) { Add("loaded"); }
		public void Reason(IIMAccount account, string text) { Add("reason " + text); }
		public void RequestAdd(IIMAccount account, string remoteUser, string id, string alias, string message) { Add("request-add " + remoteUser); }
		public void Presence(IIMAccount account, string name, PresenceStatus status, int idle) { Add("presence " + name + " " + status); }
		public void Alias(IIMAccount account, string name, string serverAlias) { Add("alias " + name + " " + serverAlias); }
		public void Group(IIMAccount account, string name, string group) { Add("group " + name + " " + group); }
		public void Message(IIMAccount account, string name, string message) { Add("message " + name + " " + message); }
		public void Typing(IIMAccount account, string name, int status) { Add("typing " + name + " " + status); }
		public void StatusMessage(IIMAccount account, string name, string statusMessage) { Add("status " + name + " " + statusMessage); }
		/// <summary>
		/// Base64 puts the icon bytes on one line, where a test can compare them as text.
		/// </summary>
		public void Icon(IIMAccount account, string name, byte[] iconData) { Add("icon " + name + " " + Convert.ToBase64String(iconData)); }
		public void BuddyAdded(IIMAccount account, string name) { Add("added " + name); }
		public void Email(IIMAccount account, string subject, string from, string to, string url) { Add("mail " + from + " " + to + " " + subject); }
		public void Emails(IIMAccount account, int count, bool detailed, string to, string url) { Add("mails " + count + " " + to); }
		public override object InitializeLifetimeService() { return null; }
	}

	/// <summary>IMHelper.exe started as the client starts it: mono, the controller's port, the plugin folder.</summary>
	public sealed class HelperProcess : IDisposable
	{
		public readonly Process Process;
		public readonly int Port;
		public readonly IIMInteropFactory Factory;

		public HelperProcess(string plugins = null)
		{
			int stale;
			// Drops ports from earlier helpers, so the take below gets only this helper's.
			while (Controller.Ready.TryTake(out stale)) { }
			// Clears the log so WaitFor indexes start with this helper.
			Log.Clear();
			// Arguments are the controller's port and, quoted, the plugin folder, which defaults
			// to the test folder.
			Process = Process.Start(UpdateTests.MonoStartInfo("IMHelper.exe", Controller.Port + " \"" + (plugins ?? AppDomain.CurrentDomain.BaseDirectory) + "\"", null));
			// Fills Port through out; fails the test if no report comes within 20000 ms.
			Assert.True(Controller.Ready.TryTake(out Port, 20000), "the helper did not report its port");
			// GetObject only builds a proxy; the helper is contacted on the first call.
			Factory = (IIMInteropFactory)Activator.GetObject(typeof(IIMInteropFactory), "tcp://127.0.0.1:" + Port + "/IMHelperFactory.rem");
		}

		public IIMAccount Login(string user, string password)
		{
			// Tests always log in as Jabber.
			IIMAccount account = Factory.GetAccount(user, AccountType.Jabber);
			account.Password = password;
			// Recorder is a MarshalByRefObject, so the helper's callbacks run here and land in
			// Log.
			Recorder r = new Recorder(user);
			account.BuddyPresenceChanged += r.Presence;
			account.BuddyAliasChanged += r.Alias;
			account.BuddyGroupChanged += r.Group;
			account.MessageReceived += r.Message;
			account.TypingNotification += r.Typing;
			account.BuddyStatusMessageChanged += r.StatusMessage;
			account.BuddyIconChanged += r.Icon;
			account.BuddyAdded += r.BuddyAdded;
			account.NotifyEmail += r.Email;
			account.NotifyEmails += r.Emails;
			// Handlers are attached before Connect, so events fired while connecting already find
			// them.
			account.Connect(r.Progress, r.Connected, r.Disconnected, r.Loaded, r.Reason, r.RequestAdd);
			return account;
		}

		public void Dispose()
		{
			// Kill only if the helper is still running. WaitForExit makes sure it has ended before
			// the next test starts a new one.
			if (!Process.HasExited)
				Process.Kill();
			Process.WaitForExit();
		}
	}
}
