/*
 * Declares the P/Invoke entry points into the native library named by dll. One call initializes it
 * with a plugin path, and one tears it down. A set of setters hands managed delegates to native
 * code as event and request callbacks. Three invokers call back into native code with a function
 * pointer and user data captured earlier, plus the user's answer. The class only holds static
 * externs.
 */
using System;
using System.Runtime.InteropServices;

namespace IMHelper
{
	public class AdapterNativeMethods
	{
		/// <summary>
		/// Library name shared by every DllImport below; the runtime adds the platform's file
		/// extension when it resolves it.
		/// </summary>
		private const string dll = "gaim";

		[DllImport(dll)]
		public static extern bool adapter_init(string path);
		
		[DllImport(dll)]
		public static extern void adapter_set_account_request_add_delegate(AccountRequestAddDelegate del);

		[DllImport(dll)]
		public static extern void adapter_set_connection_connected_delegate(ConnectionConnectedDelegate del);

		[DllImport(dll)]
		public static extern void adapter_set_status_changed_delegate(StatusChangedDelegate del);

		[DllImport(dll)]
		public static extern void adapter_set_im_received_delegate(ImReceivedDelegate del);

		[DllImport(dll)]
		public static extern void adapter_set_blist_updated_delegate(BlistUpdatedDelegate del);

		[DllImport(dll)]
		public static extern void adapter_set_typing_notification_delegate(TypingNotificationDelegate del);

		[DllImport(dll)]
		public static extern void adapter_set_blist_finished_loading_delegate(BlistFinishedLoadingDelegate del);

		[DllImport(dll)]
		public static extern void adapter_set_connection_report_disconnect_delegate(ConnectionReportDisconnectDelegate del);

		[DllImport(dll)]
		public static extern void adapter_set_connection_disconnected_delegate(ConnectionDisconnectedDelegate del);

		[DllImport(dll)]
		public static extern void adapter_set_connection_progress_delegate(ConnectionProgressDelegate del);

		[DllImport(dll)]
		public static extern void adapter_set_request_action_delegate(RequestActionDelegate del);

		[DllImport(dll)]
		public static extern void adapter_set_request_file_delegate(RequestFileDelegate del);

		[DllImport(dll)]
		public static extern void adapter_set_request_input_delegate(RequestInputDelegate del);

		[DllImport(dll)]
		public static extern void adapter_set_add_buddy_delegate(AddBuddyDelegate del);

		[DllImport(dll)]
		public static extern void adapter_set_notify_email_delegate(NotifyEmailDelegate del);

		[DllImport(dll)]
		public static extern void adapter_set_notify_emails_delegate(NotifyEmailsDelegate del);

		[DllImport(dll)]
		public static extern void wgaim_cleanup();

		/// <summary>
		/// Each invoker takes a native callback pointer and its user data, both stored by Driver
		/// when a request arrived. It then passes the chosen button id, file name or input text to
		/// that callback.
		/// </summary>
		[DllImport(dll)]
		public static extern void adapter_invoke_request_action_callback(IntPtr del, IntPtr data, int id);

		[DllImport(dll)]
		public static extern void adapter_invoke_request_file_callback(IntPtr del, IntPtr data, string filename);

		[DllImport(dll)]
		public static extern void adapter_invoke_request_input_callback(IntPtr del, IntPtr data, string message);

		/// <summary>
		/// A private constructor stops instances; all members are static.
		/// </summary>
		private AdapterNativeMethods() {}
	}
}
