/*
 * Runs as a helper process. It opens a TCP remoting channel on a port the OS picks, publishes an
 * IMHelperFactory on it, initializes the native adapter with a plugin directory and registers
 * static handlers for its events. It then reports its port to a controller listening on the
 * loopback port given in args[0] and pings that controller every 100 ms. Native events are
 * resolved from a context pointer to an account object and forwarded after string decoding.
 * Prompts go to the controller, which returns a handle; the native callbacks are stored under that
 * handle until the factory delivers the user's answer to the Handle methods.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections;

namespace IMHelper
{
	class Driver
	{
		/// <summary>
		/// Remoting proxy to the controller. It is set in Main and used both by the ping loop and
		/// by the request handlers; it is null after a failed connection, and Main then exits.
		/// </summary>
		static IMInterop.IRemoteProcessController controller;
		
		/// <summary>
		/// Loop condition for the ping loop at the end of Main.
		/// </summary>
		static bool running = true;
		/// <summary>
		/// Set when a ping throws. From then on the loop stops pinging, and the connection, buddy,
		/// message, typing and add-request handlers return at once. Events raised while contexts
		/// are torn down therefore never reach accounts.
		/// </summary>
		static bool massDisconnect = false;

		[STAThread]
		static void Main(string[] args)
		{
			// args[0] is the controller's port; without it there is nowhere to report, so the
			// process ends silently.
			if(args.Length < 1)
				return;

			string pluginPath;
			// An optional second argument overrides the plugin directory, which otherwise is a
			// plugins folder under the current directory.
			if (args.Length > 1) 
				pluginPath = args[1];
			else
				pluginPath = Path.Combine(Environment.CurrentDirectory, "plugins");

			// Setup .NET remoting.
			// We want to allow objects to be sent over the channel.
			BinaryServerFormatterSinkProvider serverSinkProvider = new BinaryServerFormatterSinkProvider();
			serverSinkProvider.TypeFilterLevel = TypeFilterLevel.Full;
			
			BinaryClientFormatterSinkProvider clientSinkProvider = new BinaryClientFormatterSinkProvider();
			Hashtable tbl = new Hashtable();
			/* anonymous port */
			tbl["port"] = 0;
			// useIpAddress makes the channel's published URIs carry an IP address rather than a
			// machine name. rejectRemoteRequests makes the channel accept calls only from the
			// local machine.
			tbl["name"] = "IMInterop";
			tbl["useIpAddress"] = true;
			tbl["rejectRemoteRequests"] = true;
			TcpChannel channel = new TcpChannel(tbl, clientSinkProvider, serverSinkProvider);
			ChannelServices.RegisterChannel(channel);

			// Figure out the port number that was chosen
			ChannelDataStore channelData = channel.ChannelData as ChannelDataStore;
			// With port 0 the OS picks the port; parsing the first channel URI with Uri recovers
			// the port actually bound.
			string channelUri = channelData.ChannelUris[0];
			Uri uri = new Uri(channelUri);

			int port = uri.Port;
			
			/* Start accepting remote connections. */
			IMHelper.IMImplementation.IMHelperFactory factory = new IMHelper.IMImplementation.IMHelperFactory();
			// Publishing under this object name lets the controller reach the factory on the port
			// reported below.
			RemotingServices.Marshal(factory, "IMHelperFactory.rem");

			try
			{
				// A failed init is turned into an exception so it lands in the same catch as other
				// errors. That catch zeroes port as the failure signal, and if init fails no
				// handlers are registered.
				if (!Adapter.Init(pluginPath))
					throw new Exception();
			
				/* Initialize libpurple handlers. */
				Adapter.SetBlistFinishedLoadingDelegate(new BlistFinishedLoadingDelegate(OnBuddyListFinished));
				Adapter.SetConnectionProgressDelegate(new ConnectionProgressDelegate(OnConnectionProgress));
				Adapter.SetConnectionConnectedDelegate(new ConnectionConnectedDelegate(OnConnectionConnected));
				Adapter.SetConnectionDisconnectedDelegate(new ConnectionDisconnectedDelegate(OnConnectionDisconnected));
				Adapter.SetBlistUpdatedDelegate(new BlistUpdatedDelegate(OnBuddyListUpdate));
				Adapter.SetImReceivedDelegate(new ImReceivedDelegate(OnImReceived));
				Adapter.SetTypingNotificationDelegate(new TypingNotificationDelegate(OnTypingNotificationReceived));
				Adapter.SetConnectionReportDisconnectDelegate(new ConnectionReportDisconnectDelegate(OnConnectionReportDisconnect));
				Adapter.SetRequestActionDelegate(new RequestActionDelegate(OnRequestAction));
				Adapter.SetRequestFileDelegate(new RequestFileDelegate(OnRequestFile));
				Adapter.SetRequestInputDelegate(new RequestInputDelegate(OnRequestInput));
				Adapter.SetAddBuddyDelegate(new AddBuddyDelegate(OnBuddyAdded));
				Adapter.SetAccountRequestAddDelegate(new AccountRequestAddDelegate(OnAccountRequestAdd));
				Adapter.SetNotifyEmailDelegate(new NotifyEmailDelegate(OnNotifyEmail));
				Adapter.SetNotifyEmailsDelegate(new NotifyEmailsDelegate(OnNotifyEmails));
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Exception caugth: " + e);
				Console.Error.WriteLine("Stack trace:");
				Console.Error.WriteLine(e.StackTrace);
				// Port 0 is still reported to the controller below, then makes the process exit.
				port = 0;
			}

			/* Get processController and process-id */
			try
			{
				// GetObject only builds a proxy without contacting the controller. A missing
				// controller therefore shows up as an exception from RemoteProcessReady on the
				// next line.
				controller = Activator.GetObject(typeof(IMInterop.IRemoteProcessController), "tcp://127.0.0.1:" + args[0] + "/RemoteProcessController.rem") as IMInterop.IRemoteProcessController;
				controller.RemoteProcessReady(port);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("Exception caugth: " + e);
				Console.Error.WriteLine("Stack trace:");
				Console.Error.WriteLine(e.StackTrace);
				controller = null;
			}		

			// Exits after reporting if init failed or the controller could not be reached.
			if (port == 0 || controller == null)
				Environment.Exit(0);

			while (running)
			{
				// Polling every 100 ms. The first ping that throws triggers a single teardown,
				// because massDisconnect then stops further pings.
				Thread.Sleep(100);
				try
				{
					if(!massDisconnect)
						controller.Ping();
				}
				catch
				{
					massDisconnect = true;
					// massDisconnect is already set before contexts are disconnected, so the
					// disconnect events this raises are dropped by the handlers. An exit is then
					// queued with the adapter.
					AdapterContext.DisconnectAllContexts();
					Adapter.AddQueuedExit();
				}
			}
		}

		/// <summary>
		/// Most handlers below share one pattern: return if massDisconnect is set, map the native
		/// pointer raw to its AdapterContext and then to its IMHelperAccount, decode the UTF-8
		/// string arguments (null becomes empty), and forward to the account.
		/// </summary>
		private static void OnConnectionProgress(IntPtr raw, IntPtr textPtr, int step, int stepCount)
		{
			if (massDisconnect)
				return;

			AdapterContext context = AdapterContext.GetFromPtr(raw);
			IMHelper.IMImplementation.IMHelperAccount account = AdapterContext.GetFromAdapterContext(context);
			string text = Utf8PtrToString(textPtr);
			account.OnProgressCallback(text, step, stepCount);
		}
		
		private static void OnConnectionConnected(IntPtr raw)
		{
			if (massDisconnect)
				return;

			AdapterContext context = AdapterContext.GetFromPtr(raw);
			IMHelper.IMImplementation.IMHelperAccount account = AdapterContext.GetFromAdapterContext(context);
			
			account.OnConnectionCallback();
		}

		private static void OnConnectionDisconnected(IntPtr raw)
		{
			if (massDisconnect)
				return;

			AdapterContext context = AdapterContext.GetFromPtr(raw);
			IMHelper.IMImplementation.IMHelperAccount account = AdapterContext.GetFromAdapterContext(context);
			
			account.OnDisconnectedCallback();
		}

		private static void OnBuddyAdded(IntPtr raw, IntPtr whoPtr)
		{
			if (massDisconnect)
				return;

			AdapterContext context = AdapterContext.GetFromPtr(raw);
			IMHelper.IMImplementation.IMHelperAccount account = AdapterContext.GetFromAdapterContext(context);

			string who = Utf8PtrToString(whoPtr);

			// Events about the account's own username are dropped. The same check guards the
			// buddy-list, message, typing and add-request handlers.
			if (account.Username == who)
				return;
			
			account.EmitBuddyAdded(who);
		}

		private static void OnBuddyListUpdate(IntPtr raw, IntPtr namePtr, IntPtr server_aliasPtr, IntPtr groupPtr, IntPtr status_messagePtr, IntPtr present, IntPtr idle, IntPtr icon_data, int icon_data_length)
		{
			if (massDisconnect)
				return;

			AdapterContext context = AdapterContext.GetFromPtr(raw);
			IMHelper.IMImplementation.IMHelperAccount account = AdapterContext.GetFromAdapterContext(context);

			string name = Utf8PtrToString(namePtr);
			string group = Utf8PtrToString(groupPtr);
			string server_alias = Utf8PtrToString(server_aliasPtr);
			string status_message = Utf8PtrToString(status_messagePtr);
			
			// The self check runs only after all four strings are decoded.
			if (account.Username == name)
				return;

			byte[] arrDest = null;

			// Icon bytes are copied only when the length is not -1 and is below 65536; otherwise
			// arrDest stays null and BuddyUpdate receives no icon. For example, length 1200 copies
			// 1200 bytes, while length 70000 gives null.
			if (icon_data_length != -1 && icon_data_length < 65536)
			{
				arrDest = new byte[icon_data_length];
				System.Runtime.InteropServices.Marshal.Copy(icon_data, arrDest, 0, icon_data_length);
			}

			// present and idle arrive as pointer-sized values and are cast to int here.
			account.BuddyUpdate(name, server_alias, group, status_message, (int)present, (int)idle, arrDest);
		}

		private static void OnImReceived(IntPtr raw, IntPtr whoPtr, IntPtr textPtr)
		{
			if (massDisconnect)
				return;

			AdapterContext context = AdapterContext.GetFromPtr(raw);
			IMHelper.IMImplementation.IMHelperAccount account = AdapterContext.GetFromAdapterContext(context);
			
			string who = Utf8PtrToString(whoPtr);
			string text = Utf8PtrToString(textPtr);

			if (account.Username == who)
				return;

			account.OnMessageReceived(who, text);
		}

		private static void OnTypingNotificationReceived(IntPtr raw, IntPtr whoPtr, int type)
		{
			if (massDisconnect)
				return;

			AdapterContext context = AdapterContext.GetFromPtr(raw);
			IMHelper.IMImplementation.IMHelperAccount account = AdapterContext.GetFromAdapterContext(context);
			
			string who = Utf8PtrToString(whoPtr);

			if (account.Username == who)
				return;

			account.OnTypingNotificationReceived(who, type);
		}

		private static void OnAccountRequestAdd(IntPtr raw, IntPtr remoteUserPtr, IntPtr idPtr, IntPtr aliasPtr, IntPtr messagePtr)
		{
			if (massDisconnect)
				return;

			AdapterContext context = AdapterContext.GetFromPtr(raw);
			IMHelper.IMImplementation.IMHelperAccount account = AdapterContext.GetFromAdapterContext(context);
			
			string remoteUser = Utf8PtrToString(remoteUserPtr);
			string id = Utf8PtrToString(idPtr);
			string alias = Utf8PtrToString(aliasPtr);
			string message = Utf8PtrToString(messagePtr);

			if (account.Username == remoteUser)
				return;
			
			account.OnAccountAddRequest(remoteUser, id, alias, message);
		}

		/// <summary>
		/// Only the first entry of the tos and urls arrays is read and decoded with PtrToString, so
		/// a null entry gives a null line. subjects and froms are not read.
		/// </summary>
		private static void OnNotifyEmails(IntPtr raw, int count, bool detailed, IntPtr subjects, IntPtr froms, IntPtr tos, IntPtr urls)
		{
			AdapterContext context = AdapterContext.GetFromPtr(raw);
			IMHelper.IMImplementation.IMHelperAccount account = AdapterContext.GetFromAdapterContext(context);

			IntPtr tosPtr = Marshal.ReadIntPtr(tos);
			string toLine = PtrToString(tosPtr);
			IntPtr urlsPtr = Marshal.ReadIntPtr(urls);
			string urlLine = PtrToString(urlsPtr);

			account.OnNotifyEmails(count, detailed, toLine, urlLine);
		}

		private static void OnNotifyEmail(IntPtr raw, IntPtr subject, IntPtr from, IntPtr to, IntPtr url)
		{
			AdapterContext context = AdapterContext.GetFromPtr(raw);
			IMHelper.IMImplementation.IMHelperAccount account = AdapterContext.GetFromAdapterContext(context);

			string subj = Utf8PtrToString(subject);
			string fromS = Utf8PtrToString(from);
			string toS = Utf8PtrToString(to);
			string urlS = Utf8PtrToString(url);

			account.OnNotifyEmail(subj, fromS, toS, urlS);
		}

		public static void OnBuddyListFinished(IntPtr raw)
		{
			if (massDisconnect)
				return;

			AdapterContext context = AdapterContext.GetFromPtr(raw);
			IMHelper.IMImplementation.IMHelperAccount account = AdapterContext.GetFromAdapterContext(context);
			account.OnBuddyListFinished();
		}

		public static void OnConnectionReportDisconnect(IntPtr raw, IntPtr textPtr)
		{
			if (massDisconnect)
				return;

			AdapterContext context = AdapterContext.GetFromPtr(raw);
			IMHelper.IMImplementation.IMHelperAccount account = AdapterContext.GetFromAdapterContext(context);
			string text = Utf8PtrToString(textPtr);
			account.OnConnectionReportDisconnect(text);
		}

		/// <summary>
		/// These three classes hold state between a native request and the user's answer: the
		/// native callbacks to invoke and the user data to hand back to them.
		/// </summary>
		class ActionResponseInformation
		{
			public string[] actions;
			/// <summary>
			/// delegates[i] is the native callback for action i, parallel to actions[i].
			/// </summary>
			public IntPtr[] delegates;
			public IntPtr userData;
		}

		class FileResponseInformation
		{
			public IntPtr okDelegate;
			public IntPtr cancelDelegate;
			public IntPtr userData;
		}

		class InputResponseInformation
		{
			public IntPtr okDelegate;
			public IntPtr cancelDelegate;
			public IntPtr userData;
		}

		/// <summary>
		/// Maps each controller handle (a long) to one of the info classes. The Handle methods look
		/// a handle up and check its type with as, so unknown handles, and handles of another
		/// request kind, are ignored.
		/// </summary>
		static Hashtable responseContainer = new Hashtable();

		/// <summary>
		/// Both native arrays are zero-terminated and sized by CountItems, so action_count is not
		/// read. The controller's handle is stored with the callbacks and also returned to native
		/// code as a pointer-sized value.
		/// </summary>
		public static IntPtr OnRequestAction(IntPtr titlePtr, IntPtr primaryPtr, IntPtr secondaryPtr, uint default_action, IntPtr user_data, IntPtr action_count, IntPtr actions, IntPtr delegates)
		{
			string[] acts = PtrToStringArray(actions);
			IntPtr[] dele = PtrToPtrArray(delegates);

			ActionResponseInformation info = new ActionResponseInformation();
			info.actions = acts;
			info.userData = user_data;
			info.delegates = dele;
			
			string title = Utf8PtrToString(titlePtr);
			string primary = Utf8PtrToString(primaryPtr);
			string secondary = Utf8PtrToString(secondaryPtr);

			// A synchronous remoting call; the answer comes back later through
			// IMHelperFactory.HandleActionResponse and then HandleActionResponse below.
			long handle = controller.RequestAction(title, primary, secondary, default_action, acts);
			responseContainer[handle] = info;
			return new IntPtr(handle);
		}

		/// <summary>
		/// Only the title and suggested filename reach the controller; savedialog is not passed on.
		/// </summary>
		public static IntPtr OnRequestFile(IntPtr titlePtr, IntPtr filenamePtr, int savedialog, IntPtr ok_cb, IntPtr cancel_cb, IntPtr user_data)
		{
			FileResponseInformation info = new FileResponseInformation();
			info.okDelegate = ok_cb;
			info.cancelDelegate = cancel_cb;
			info.userData = user_data;
			
			string title = Utf8PtrToString(titlePtr);
			string filename = Utf8PtrToString(filenamePtr);

			long handle = controller.RequestFile(title, filename);
			responseContainer[handle] = info;
			return new IntPtr(handle);
		}

		/// <summary>
		/// Null text pointers become empty strings here, while multiline and masked pass through
		/// unchanged.
		/// </summary>
		public static IntPtr OnRequestInput(IntPtr titlePtr, IntPtr primaryPtr, IntPtr secondaryPtr, IntPtr default_valuePtr, bool multiline, bool masked, IntPtr hintPtr, IntPtr ok_textPtr, IntPtr ok_cb, IntPtr cancel_textPtr, IntPtr cancel_cb, IntPtr user_data)
		{
			InputResponseInformation info = new InputResponseInformation();
			info.okDelegate = ok_cb;
			info.cancelDelegate = cancel_cb;
			info.userData = user_data;
			
			string title = Utf8PtrToString(titlePtr);
			string primary = Utf8PtrToString(primaryPtr);
			string secondary = Utf8PtrToString(secondaryPtr);
			string default_value = Utf8PtrToString(default_valuePtr);
			string hint = Utf8PtrToString(hintPtr);
			string ok_text = Utf8PtrToString(ok_textPtr);
			string cancel_text = Utf8PtrToString(cancel_textPtr);
			
			long handle = controller.RequestInput(title, primary, secondary, default_value, multiline, masked, hint, ok_text, cancel_text);
			responseContainer[handle] = info;
			return new IntPtr(handle);
		}

		public static void HandleActionResponse(long handle, int button)
		{
			ActionResponseInformation info = responseContainer[handle] as ActionResponseInformation;
			if (info == null)
				return;
			// button serves both as the index into delegates and as the id given to the callback.
			// For example, button 1 calls delegates[1] with id 1.
			IntPtr pButtonCB = info.delegates[button];
			AdapterNativeMethods.adapter_invoke_request_action_callback(pButtonCB, info.userData, button);
		}

		public static void HandleFileResponse(long handle, bool success, string filename)
		{
			FileResponseInformation info = responseContainer[handle] as FileResponseInformation;
			if (info == null)
				return;
			// success selects the ok callback, otherwise the cancel callback; either one receives
			// the same filename.
			IntPtr cb = (success ? info.okDelegate : info.cancelDelegate);
			AdapterNativeMethods.adapter_invoke_request_file_callback(cb, info.userData, filename);
		}

		public static void HandleInputResponse(long handle, bool success, string message)
		{
			InputResponseInformation info = responseContainer[handle] as InputResponseInformation;
			if (info == null)
				return;
			IntPtr cb = (success ? info.okDelegate : info.cancelDelegate);
			// An empty message reaches native code as null, so an empty answer and no text look
			// the same there.
			AdapterNativeMethods.adapter_invoke_request_input_callback(cb, info.userData, message != String.Empty ? message : null);
		}

		/// <summary>
		/// Null gives null here, unlike Utf8PtrToString, which gives an empty string. It is used
		/// for array entries and the email lines.
		/// </summary>
		public static string PtrToString(IntPtr p)
		{
			if (p == IntPtr.Zero)
				return null;

			/* marshal as an ANSI string because of UTF-8 issues */
			return Marshal.PtrToStringAnsi(p);
		}

		public static string[] PtrToStringArray(IntPtr stringArray)
		{
			if (stringArray == IntPtr.Zero)
				return new string[0];

			// Only for zero-terminated arrays: for example, pointers {a, b, 0} give count 2.
			int count = CountItems(stringArray);

			return PtrToStringArray(count, stringArray);
		}

		private static int CountItems(IntPtr stringArray)
		{
			int items = 0;
			// Steps through pointer-sized slots until the first zero slot; with 8-byte pointers it
			// reads offsets 0, 8, 16 and so on. The array must be terminated.
			while (Marshal.ReadIntPtr(stringArray, items * IntPtr.Size) != IntPtr.Zero)
				items++;
			return items;
		}

		/// <summary>
		/// Copies the pointers ahead of the terminator, not the terminator itself.
		/// </summary>
		public static IntPtr[] PtrToPtrArray(IntPtr intptrArray)
		{
			int count = CountItems(intptrArray);

			IntPtr[] iparr = new IntPtr[count];
			for (int i = 0; i < count; i++)
				iparr[i] = Marshal.ReadIntPtr(intptrArray, i * IntPtr.Size);
			
			return iparr;
		}

		public static string[] PtrToStringArray(int count, IntPtr stringArray)
		{
			if (count < 0)
				throw new ArgumentOutOfRangeException("count", "< 0");

			// A null array yields count null entries rather than an empty array.
			if (stringArray == IntPtr.Zero)
				return new string[count];
				
			string[] strArr = new string[count];
			for (int i = 0; i < count; ++i)
			{
				IntPtr pStr = Marshal.ReadIntPtr(stringArray, i * IntPtr.Size);
				strArr[i] = PtrToString(pStr);
			}
			return strArr;
		}

		/*
		 * Returns an IntPtr to an unmanaged memory space with the UTF-8 encoded bytes
		 * for the input string. Remember to free it using Marshal.FreeCoTaskMem
		 * when you're done.
		 */
		public static IntPtr UTF8StringToPtr(string text)
		{
			// The buffer holds the UTF-8 byte count plus one terminating zero byte. For example,
			// "é" encodes to 2 bytes, so 3 are allocated.
			int numBytes = System.Text.Encoding.UTF8.GetByteCount(text);
			int srcLen = numBytes + 1;
			IntPtr src = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(srcLen);
			byte[] buf = new byte[srcLen];
			Array.Copy(System.Text.Encoding.UTF8.GetBytes(text), buf, numBytes);
			buf[numBytes] = 0;
			System.Runtime.InteropServices.Marshal.Copy(buf, 0, src, srcLen);
			return src;
		}

		/*
		 * Assumes a UTF-8 encoded, zero terminated string
		 */
		public static string Utf8PtrToString(IntPtr p)
		{
			if (p == IntPtr.Zero)
				return string.Empty;

			// len ends one past the terminator because it is incremented after the zero is read.
			// For example, bytes 'h', 'i', 0 give len 3, and 2 bytes are decoded.
			int len = 0;
			byte b;
			do {
				b = Marshal.ReadByte(p, len++);
			} while (b != 0);

			if (len == 0)
				return string.Empty;

			byte[] arr = new byte[len - 1];
			Marshal.Copy(p, arr, 0, len - 1);

			return System.Text.Encoding.UTF8.GetString(arr);
		}
	}
}
