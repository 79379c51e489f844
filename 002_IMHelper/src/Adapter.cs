/*
 * Wraps a native adapter layer. Init initializes it and starts a background thread that runs a
 * GLib main loop, and the static setters pass event handlers on to that layer while keeping them
 * referenced. Callers do not run outgoing requests directly. Each AddQueued method wraps a context
 * method or Quit in a typed delegate and pushes it onto a lock-protected queue. A GLib timeout on
 * the loop thread drains that queue every 100 ms, so queued work runs in enqueue order on that one
 * thread, and nothing queued runs until Init has started it.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using IMHelper.IMImplementation;

namespace IMHelper
{
	public class Adapter
	{
        /// <summary>
        /// GLib entry points. A null context passed to g_main_loop_new selects the default main
        /// context, and g_timeout_add also attaches to the default context, so the loop created
        /// here services the queue timer.
        /// </summary>
        [DllImport("libglib-2.0-0.dll")]
        static extern IntPtr g_main_loop_new(IntPtr context, bool isRunning);
        [DllImport("libglib-2.0-0.dll")]
        static extern void g_main_loop_run(IntPtr handle);
        [DllImport("libglib-2.0-0.dll")]
        static extern int g_timeout_add(int interval, GSourceFunc function, IntPtr data);
 
        /// <summary>
        /// Each handler passed to a setter is stored in its static field as well as passed on, so a
        /// managed reference outlives the setter call. If the receiving side keeps it as a native
        /// function pointer, this stops the garbage collector from collecting the delegate while
        /// native code may still call it.
        /// </summary>
        static AccountRequestAddDelegate account_request_add_delegate = null;
        static ConnectionConnectedDelegate connection_connected_delegate = null;
        static StatusChangedDelegate status_changed_delegate = null;
        static ImReceivedDelegate im_received_delegate = null;
        static BlistUpdatedDelegate blist_updated_delegate = null;
        static TypingNotificationDelegate typing_notification_delegate = null;
        static BlistFinishedLoadingDelegate blist_finished_loading_delegate = null;
        static ConnectionReportDisconnectDelegate connection_report_disconnect_delegate = null;
        static ConnectionDisconnectedDelegate connection_disconnected_delegate = null;
        static ConnectionProgressDelegate connection_progress_delegate = null;
        static RequestActionDelegate request_action_delegate = null;
        static RequestFileDelegate request_file_delegate = null;
        static RequestInputDelegate request_input_delegate = null;
        static AddBuddyDelegate add_buddy_delegate = null;
        static NotifyEmailDelegate notify_email_delegate = null;
        static NotifyEmailsDelegate notify_emails_delegate = null;

        /// <summary>
        /// Signature of a GLib source callback: returning true keeps the timeout source installed,
        /// false removes it.
        /// </summary>
        delegate bool GSourceFunc(IntPtr data);
        
        /// <summary>
        /// Holds the delegate given to g_timeout_add for the life of the process, since GLib keeps
        /// only the function pointer and the delegate would otherwise become collectable once
        /// GLibMainLoopThread moves on.
        /// </summary>
        static GSourceFunc timeout_func = null;
        
         /// <summary>
         /// Private so the class is used only through its static members.
         /// </summary>
         private Adapter ()
        {
        }

        /// <summary>
        /// Returns the result of adapter_init but starts the main loop thread regardless, so a
        /// false result still leaves a loop thread running.
        /// </summary>
        public static bool Init (string pluginPath)
        {
            bool ret = AdapterNativeMethods.adapter_init ( pluginPath );
            StartGLibMainLoopThread ();
            
            return ret;
        }

 
        // Setter Functions
        
       	public static void SetAccountRequestAddDelegate (AccountRequestAddDelegate account_request_add)
       	{
       		account_request_add_delegate = account_request_add;
            AdapterNativeMethods.adapter_set_account_request_add_delegate ( account_request_add_delegate );
       	}

       	public static void SetConnectionConnectedDelegate(ConnectionConnectedDelegate connection_connected)
       	{
       		connection_connected_delegate = connection_connected;
       		AdapterNativeMethods.adapter_set_connection_connected_delegate ( connection_connected_delegate );
       	}

       	public static void SetStatusChangedDelegate(StatusChangedDelegate status_changed)
       	{
       		status_changed_delegate = status_changed;
       		AdapterNativeMethods.adapter_set_status_changed_delegate ( status_changed_delegate );
       	}

       	public static void SetImReceivedDelegate(ImReceivedDelegate im_received)
       	{
       		im_received_delegate = im_received;
       		AdapterNativeMethods.adapter_set_im_received_delegate ( im_received_delegate );
       	}

       	public static void SetBlistUpdatedDelegate(BlistUpdatedDelegate blist_updated)
       	{
       		blist_updated_delegate = blist_updated;
       		AdapterNativeMethods.adapter_set_blist_updated_delegate ( blist_updated_delegate );
       	}

       	public static void SetTypingNotificationDelegate(TypingNotificationDelegate typing_notification)
       	{
       		typing_notification_delegate = typing_notification;
       		AdapterNativeMethods.adapter_set_typing_notification_delegate ( typing_notification_delegate );
       	}

       	public static void SetBlistFinishedLoadingDelegate(BlistFinishedLoadingDelegate del)
       	{
       		blist_finished_loading_delegate = del;
       		AdapterNativeMethods.adapter_set_blist_finished_loading_delegate(  blist_finished_loading_delegate );
       	}		       	
       	
       	public static void SetConnectionReportDisconnectDelegate(ConnectionReportDisconnectDelegate del)
       	{
       		connection_report_disconnect_delegate = del;
       		AdapterNativeMethods.adapter_set_connection_report_disconnect_delegate(  connection_report_disconnect_delegate );
       	}       	       	
       	
       	public static void SetConnectionDisconnectedDelegate(ConnectionDisconnectedDelegate del)
       	{
       		connection_disconnected_delegate = del;
       		AdapterNativeMethods.adapter_set_connection_disconnected_delegate (  connection_disconnected_delegate );
       	}       	       	
       	
       	public static void SetConnectionProgressDelegate(ConnectionProgressDelegate del)
       	{
       		connection_progress_delegate = del;
       		AdapterNativeMethods.adapter_set_connection_progress_delegate (  connection_progress_delegate );
       	}

       	public static void SetRequestActionDelegate (RequestActionDelegate del)
       	{
       		request_action_delegate = del;
       		AdapterNativeMethods.adapter_set_request_action_delegate (  request_action_delegate );
       	}
       	
       	public static void SetRequestFileDelegate (RequestFileDelegate del)
       	{
       		request_file_delegate = del;
       		AdapterNativeMethods.adapter_set_request_file_delegate (  request_file_delegate );
       	}       	

       	public static void SetRequestInputDelegate (RequestInputDelegate del)
       	{
       		request_input_delegate = del;
       		AdapterNativeMethods.adapter_set_request_input_delegate (  request_input_delegate );
       	} 

       	public static void SetAddBuddyDelegate (AddBuddyDelegate del)
       	{
       		add_buddy_delegate = del;
       		AdapterNativeMethods.adapter_set_add_buddy_delegate (  add_buddy_delegate );
       	}

       	public static void SetNotifyEmailDelegate (NotifyEmailDelegate del)
       	{
       		notify_email_delegate = del;
       		AdapterNativeMethods.adapter_set_notify_email_delegate (  notify_email_delegate );
       	}

       	public static void SetNotifyEmailsDelegate (NotifyEmailsDelegate del)
       	{
       		notify_emails_delegate = del;
       		AdapterNativeMethods.adapter_set_notify_emails_delegate( notify_emails_delegate );
       	}

       	// Queueing Functions
       	static Queue queuedOperations = new Queue ();
       	/// <summary>
       	/// Guards queuedOperations, which callers on any thread fill while the loop thread drains
       	/// it; the non-generic Queue does no locking of its own.
       	/// </summary>
       	static object lock_obj = new object ();
       	       	
       	/// <summary>
       	/// Each AddQueued method binds the given context into the delegate now, so the call later
       	/// runs against that ctx with the arguments captured here.
       	/// </summary>
       	public static void AddQueuedDestroy (AdapterContext ctx)
       	{
			AddQueuedOperation( new VoidOperation (ctx.RealDispose));
		}

		public static void AddQueuedConnect (AdapterContext ctx)
		{
			AddQueuedOperation( new VoidOperation (ctx.Connect));
		}
		
		public static void AddQueuedDisconnect (AdapterContext ctx)
		{
			AddQueuedOperation( new VoidOperation (ctx.Disconnect));
		}
		
		public static void AddQueuedSendIm (AdapterContext ctx, string who, string msg)
		{
			AddQueuedOperation(  new StringStringOperation(ctx.SendIm),  who, msg);
		}

		public static void AddQueuedSendFile (AdapterContext ctx, string who, string filename)
		{
			AddQueuedOperation(  new StringStringOperation(ctx.SendFile),  who, filename);
		}
       	
       	public static void AddQueuedAddBuddy (AdapterContext ctx, string who, string group)
       	{	       		
       		AddQueuedOperation( new StringStringOperation(ctx.AddBuddy), who, group);
       	}

       	public static void AddQueuedRemoveBuddy (AdapterContext ctx, string who)
       	{
       		AddQueuedOperation( new StringOperation(ctx.RemoveBuddy), who);
       	}
       	
       	public static void AddQueuedSendTypingNotification (AdapterContext ctx, string who, bool typing)
       	{
       		AddQueuedOperation( new StringBoolOperation(ctx.SendTypingNotification), who, typing);
       	}
       	
       	public static void AddQueuedSendLocalPresence(AdapterContext ctx, int status, string statusMessage)
       	{
       		AddQueuedOperation(  new IntStringOperation (ctx.SendLocalPresence), status, statusMessage);
       	}
       	
       	public static void AddQueuedSetIcon (AdapterContext ctx, string path)
       	{
       		AddQueuedOperation(  new StringOperation (ctx.SetIcon),  path);
       	}
       	
       	// Non-context operations
       	public static void AddQueuedExit ()
       	{
			// Queued rather than called directly, so the process is killed only after the
			// operations queued before it have been run.
			AddQueuedOperation(  new VoidOperation(Quit));
		}	       	
       	
		/// <summary>
		/// args are stored as given and later passed positionally to the delegate's method, so
		/// their count and types must match its parameters; the typed delegates at the bottom of
		/// the class fix that for every caller here.
		/// </summary>
		private static void AddQueuedOperation(Delegate operation, params object[] args)
		{			
			QueuedOperation op;
            lock (lock_obj)
            {
				op = new QueuedOperation(operation, args);
                queuedOperations.Enqueue(op);
			}
		}
		
		/// <summary>
		/// Ends the process at once, without running any further queued operations or shutdown
		/// code.
		/// </summary>
		public static void Quit()
		{		
			System.Diagnostics.Process.GetCurrentProcess().Kill();
		}
		
		
        /// <summary>
        /// Body of the loop thread: it creates a loop on the default context, installs the 100 ms
        /// queue timer, then runs the loop. If g_main_loop_run returns or throws, the exception is
        /// discarded and the loop is entered again, so the thread never exits on its own.
        /// </summary>
        private static void GLibMainLoopThread()
        {
            IntPtr loop = g_main_loop_new (IntPtr.Zero, false);
            
            timeout_func = new GSourceFunc (PerformQueuedOperations);
        	// The interval is in milliseconds, and the timer stays installed because
        	// PerformQueuedOperations always returns true.
        	g_timeout_add(100, timeout_func, IntPtr.Zero);

            while (true) {
                try {
                    g_main_loop_run (loop);
                } catch (Exception) { 
                }
            }
        }

        /// <summary>
        /// Runs on the loop thread at each tick and empties the queue. Each item is dequeued under
        /// the lock but run outside it, so other threads can keep enqueueing while an operation
        /// executes, and items they add meanwhile run in the same pass. Example: with three items
        /// queued, they run in insertion order, then Count is 0, thisOp is null and the loop stops.
        /// </summary>
        private static bool PerformQueuedOperations (IntPtr data)
        {
            while (true) {
 				QueuedOperation thisOp;
                lock (lock_obj)
                {
					thisOp = queuedOperations.Count > 0 ? queuedOperations.Dequeue() as QueuedOperation : null;
				}
                if (thisOp == null) {
                    break;
                }
				thisOp.Run();
            }
            // Returning true keeps the GLib timeout repeating.
            return true;
        }
		
		/// <summary>
		/// Pairs a delegate with the argument array it will later be invoked with.
		/// </summary>
		private class QueuedOperation
		{
			Delegate operation;
			object[] args;
			public QueuedOperation(Delegate d, params object[] argArray)
			{
				operation = d;
				args = argArray;
			}
			public void Run()
			{
				// Calls the bound method by reflection on the delegate's target; for the static
				// Quit the target is null, which Invoke accepts for static methods.
				operation.Method.Invoke(operation.Target, args); 
			}
		}
		
		internal static void StartGLibMainLoopThread ()
        {            
            System.Threading.Thread mainloopThread 
			    = new System.Threading.Thread ( new System.Threading.ThreadStart (GLibMainLoopThread) );
            // A background thread does not keep the process alive after the foreground threads
            // end.
            mainloopThread.IsBackground = true;
            mainloopThread.Name = "GlibMainLoop";
            mainloopThread.Start ();
        }
		// Definitions for delegates sent/received from this class
        private delegate void VoidOperation();
        private delegate void StringOperation(string s);
        private delegate void StringStringOperation(string s, string t);
        private delegate void StringBoolOperation(string s, bool b);
        private delegate void IntStringOperation(int i, string s);

	}
}
