// Stand-in for the messaging client that starts IMHelper and drives it over .NET remoting. It
// serves IRemoteProcessController on 127.0.0.1, starts the helper from its own folder, then reads
// commands on standard input, one a line, and prints every callback, event and request it gets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using IMInterop;

namespace IMClient
{
	class Program : MarshalByRefObject, IRemoteProcessController
	{
		const string Usage = "usage: login <user> <password|-> [AIM|Jabber|MSN|Yahoo] | logout <user> | answer <handle> <button number|text|cancel>"
			+ " | send <user> <to> <text...> | typing <user> <to> on|off | status <user> Online|Away [message...]"
			+ " | add <user> <who> <group> | remove <user> <who> | icon <user> <file> | file <user> <to> <file> | quit";

		readonly ManualResetEvent ready = new ManualResetEvent(false);
		readonly Dictionary<long, string> requestKinds = new Dictionary<long, string>();
		readonly Dictionary<string, IIMAccount> accounts = new Dictionary<string, IIMAccount>();
		int helperPort;
		IIMInteropFactory factory;

		// IMClient.exe [plugin folder, by default this program's folder]
		static void Main(string[] args)
		{
			BinaryServerFormatterSinkProvider serverSinkProvider = new BinaryServerFormatterSinkProvider();
			serverSinkProvider.TypeFilterLevel = TypeFilterLevel.Full;
			Hashtable properties = new Hashtable();
			properties["port"] = 0;
			properties["rejectRemoteRequests"] = true;
			TcpChannel channel = new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), serverSinkProvider);
			ChannelServices.RegisterChannel(channel, false);
			Program client = new Program();
			RemotingServices.Marshal(client, "RemoteProcessController.rem");
			int port = new Uri(((ChannelDataStore)channel.ChannelData).ChannelUris[0]).Port;

			string folder = AppDomain.CurrentDomain.BaseDirectory;
			string plugins = args.Length > 0 ? args[0] : folder;
			ProcessStartInfo helper = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "IMHelper.exe") + "\" " + port + " \"" + plugins + "\"");
			helper.UseShellExecute = false;
			Process.Start(helper);
			client.ready.WaitOne();
			Console.WriteLine("helper ready on port {0}", client.helperPort);
			if (client.helperPort == 0)
				return;
			client.factory = (IIMInteropFactory)Activator.GetObject(typeof(IIMInteropFactory), "tcp://127.0.0.1:" + client.helperPort + "/IMHelperFactory.rem");

			string line;
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				try
				{
					if (!client.Run(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)))
						Console.WriteLine(Usage);
				}
				catch (Exception e)
				{
					Console.WriteLine("error: {0}", e.Message);
				}
			}
		}

		/// <summary>Runs one command; false when it is not one or names an unknown user.</summary>
		bool Run(string[] words)
		{
			if (words.Length == 0)
				return false;
			string command = words[0];
			if (command == "login" && (words.Length == 3 || words.Length == 4))
			{
				AccountType type = AccountType.Jabber;
				if (words.Length == 4 && !Enum.TryParse(words[3], out type))
					return false;
				IIMAccount account = factory.GetAccount(words[1], type);
				account.Password = words[2] == "-" ? "" : words[2];
				Printer printer = new Printer(words[1]);
				account.BuddyPresenceChanged += printer.PresenceChanged;
				account.BuddyAliasChanged += printer.AliasChanged;
				account.BuddyGroupChanged += printer.GroupChanged;
				account.MessageReceived += printer.MessageReceived;
				account.TypingNotification += printer.Typing;
				account.BuddyStatusMessageChanged += printer.StatusMessageChanged;
				account.BuddyIconChanged += printer.IconChanged;
				account.BuddyAdded += printer.BuddyAdded;
				account.NotifyEmail += printer.Email;
				account.NotifyEmails += printer.Emails;
				account.Connect(printer.Progress, printer.Connected, printer.Disconnected, printer.BuddyListLoaded, printer.ReportDisconnect, printer.RequestAdd);
				accounts[words[1]] = account;
				return true;
			}
			if (command == "answer" && words.Length >= 3)
				return Answer(long.Parse(words[1]), string.Join(" ", words.Skip(2)));

			IIMAccount user;
			if (words.Length < 2 || !accounts.TryGetValue(words[1], out user))
				return false;
			string rest = string.Join(" ", words.Skip(3));
			if (command == "logout" && words.Length == 2)
				user.Disconnect();
			else if (command == "send" && words.Length >= 4)
				user.SendMessage(words[2], rest);
			else if (command == "typing" && words.Length == 4 && (words[3] == "on" || words[3] == "off"))
				user.SendTypingMessage(words[2], words[3] == "on");
			else if (command == "status" && words.Length >= 3 && (words[2] == "Online" || words[2] == "Away"))
				user.SendLocalPresence((PresenceStatus)Enum.Parse(typeof(PresenceStatus), words[2]), rest);
			else if (command == "add" && words.Length == 4)
				user.AddBuddy(words[2], words[3]);
			else if (command == "remove" && words.Length == 3)
				user.RemoveBuddy(words[2]);
			else if (command == "icon" && words.Length == 3)
				user.IconFilename = Path.GetFullPath(words[2]);
			else if (command == "file" && words.Length == 4)
				user.SendFile(words[2], Path.GetFullPath(words[3]));
			else
				return false;
			return true;
		}

		bool Answer(long handle, string answer)
		{
			string kind;
			lock (requestKinds)
				if (!requestKinds.TryGetValue(handle, out kind))
					return false;
			bool cancel = answer == "cancel";
			int button;
			if (kind == "action" && int.TryParse(answer, out button))
				factory.HandleActionResponse(handle, button);
			else if (kind == "file")
				factory.HandleFileResponse(handle, !cancel, cancel ? null : Path.GetFullPath(answer));
			else if (kind == "input")
				factory.HandleInputResponse(handle, !cancel, cancel ? null : answer);
			else
				return false;
			return true;
		}

		long NewRequest(string kind, string text)
		{
			lock (requestKinds)
			{
				long handle = requestKinds.Count + 1;
				requestKinds[handle] = kind;
				Console.WriteLine("request {0} ({1}): {2}", handle, kind, text);
				return handle;
			}
		}

		public void RemoteProcessReady(int port)
		{
			helperPort = port;
			ready.Set();
		}

		public void Ping()
		{
		}

		public long RequestAction(string title, string primary, string secondary, uint defaultAction, string[] actions)
		{
			return NewRequest("action", title + ": " + primary + "; answer with " + string.Join(", ", actions.Select((action, i) => i + " " + action)));
		}

		public long RequestFile(string title, string filename)
		{
			return NewRequest("file", title + ": " + filename + "; answer with a file name or cancel");
		}

		public long RequestInput(string title, string primary, string secondary, string defaultValue, bool multiline, bool masked, string hint, string okText, string cancelText)
		{
			return NewRequest("input", title + ": " + primary + (masked ? " (masked)" : "") + "; answer with the text or cancel");
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}

	/// <summary>Prints what the helper reports for one account; it stays here and is called back.</summary>
	class Printer : MarshalByRefObject
	{
		readonly string user;

		public Printer(string user)
		{
			this.user = user;
		}

		void Print(string format, params object[] args)
		{
			Console.WriteLine("[" + user + "] " + format, args);
		}

		public void Progress(IIMAccount account, string text, int step, int stepCount) { Print("progress: {0} ({1} of {2})", text, step, stepCount); }
		public void Connected(IIMAccount account) { Print("connected"); }
		public void Disconnected(IIMAccount account) { Print("disconnected"); }
		public void BuddyListLoaded(IIMAccount account) { Print("buddy list loaded"); }
		public void ReportDisconnect(IIMAccount account, string text) { Print("disconnect reason: {0}", text); }
		public void RequestAdd(IIMAccount account, string remoteUser, string id, string alias, string message) { Print("{0} added {1} (alias {2}) {3}", remoteUser, id, alias, message); }
		public void PresenceChanged(IIMAccount account, string name, PresenceStatus status, int idle) { Print("{0} is {1}, idle {2}", name, status, idle); }
		public void AliasChanged(IIMAccount account, string name, string serverAlias) { Print("{0}'s alias: {1}", name, serverAlias); }
		public void GroupChanged(IIMAccount account, string name, string group) { Print("{0}'s group: {1}", name, group); }
		public void MessageReceived(IIMAccount account, string name, string message) { Print("message from {0}: {1}", name, message); }
		public void Typing(IIMAccount account, string name, int status) { Print("{0} typing: {1}", name, status == 1 ? "on" : "off"); }
		public void StatusMessageChanged(IIMAccount account, string name, string statusMessage) { Print("{0}'s status message: {1}", name, statusMessage); }
		public void IconChanged(IIMAccount account, string name, byte[] iconData) { Print("{0}'s icon: {1} bytes", name, iconData.Length); }
		public void BuddyAdded(IIMAccount account, string name) { Print("buddy added: {0}", name); }
		public void Email(IIMAccount account, string subject, string from, string to, string url) { Print("mail from {0} to {1}: {2}", from, to, subject); }
		public void Emails(IIMAccount account, int count, bool detailed, string to, string url) { Print("{0} mails to {1}", count, to); }

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
