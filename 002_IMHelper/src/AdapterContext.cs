/*
 * Wraps a native adapter context, and registers each one in two static maps so the wrapper and its
 * account can be found from the raw pointer. Every operation comes in two forms. A Queue method
 * hands the request to Adapter. A direct method checks the disposed flag, marshals string
 * arguments to UTF-8 buffers, calls the native function and frees the buffers. Disposal also only
 * queues a destroy. RealDispose then destroys the native context, unregisters it and clears the
 * handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using IMHelper.IMImplementation;

namespace IMHelper
{
	public class AdapterContext : IDisposable
	{
		/// <summary>
		/// HandleRef keeps this wrapper reachable for the length of each native call; RealDispose
		/// replaces it with one holding IntPtr.Zero.
		/// </summary>
		HandleRef handle;
		bool disposed = false;

		/// <summary>
		/// Lets code that holds only the raw native pointer get back to the managed wrapper through
		/// GetFromPtr.
		/// </summary>
		static Dictionary<IntPtr, AdapterContext> rawPtrToAdapterContext = new Dictionary<IntPtr, AdapterContext>();
		static Dictionary<AdapterContext, IMHelperAccount> ctxToIMHelperAccount = new Dictionary<AdapterContext, IMHelperAccount>();
		// Guards both maps: contexts are made on the caller's thread and destroyed on the loop thread.
		static object mapsLock = new object ();

		/// <summary>
		/// Uses the indexer, so a pointer that was never registered or was already removed by
		/// RealDispose throws KeyNotFoundException.
		/// </summary>
		public static AdapterContext GetFromPtr (IntPtr raw)
		{
			lock (mapsLock)
				return rawPtrToAdapterContext [raw];
		}

		public static IMHelperAccount GetFromAdapterContext (AdapterContext ctx)
		{
			lock (mapsLock)
				return ctxToIMHelperAccount [ctx];
		}

		public AdapterContext (string username, string password, string prpl,
				       IMHelperAccount account)
		{
			IntPtr username_raw = Driver.UTF8StringToPtr (username);
			IntPtr password_raw = Driver.UTF8StringToPtr (password);
			IntPtr raw = AdapterContextNativeMethods.adapter_context_new (username_raw, password_raw, prpl);
			Marshal.FreeCoTaskMem (username_raw);
			Marshal.FreeCoTaskMem (password_raw);
			// Registration happens even if adapter_context_new returned IntPtr.Zero, in which case
			// the entry is keyed by IntPtr.Zero.
			lock (mapsLock) {
				rawPtrToAdapterContext[raw] = this;
				ctxToIMHelperAccount[this] = account;
			}
			handle = new HandleRef (this, raw);
		}

		public void QueueConnect ()
		{
			Adapter.AddQueuedConnect (this);
		}

		public void Connect ()
		{
			if (disposed) {
				throw new ObjectDisposedException ("AdapterContext");
			}

			// Disposal sets disposed as well as zeroing the handle, so this is reached only when
			// native creation returned IntPtr.Zero. The connect is then skipped silently.
			if (handle.Handle == IntPtr.Zero) {
				return;
			}

			AdapterContextNativeMethods.adapter_context_connect (handle);
		}

		public void QueueDisconnect ()
		{
			Adapter.AddQueuedDisconnect (this);
		}

		public void Disconnect ()
		{
			if (disposed) {
				throw new ObjectDisposedException ("AdapterContext");
			}

			if (handle.Handle == IntPtr.Zero) {
				return;
			}

			AdapterContextNativeMethods.adapter_context_disconnect (handle);
		}

		public void QueueSendIm (string who, string msg)
		{
			Adapter.AddQueuedSendIm (this, who, msg);
		}

		public void SendIm (string who, string msg)
		{
			if (disposed) {
				throw new ObjectDisposedException ("AdapterContext");
			}

			IntPtr who_raw = Driver.UTF8StringToPtr (who);
			IntPtr msg_raw = Driver.UTF8StringToPtr (msg);
			// The UTF-8 buffers are released with FreeCoTaskMem only after the native call has
			// returned.
			AdapterContextNativeMethods.adapter_context_send_im (handle, who_raw, msg_raw);
			Marshal.FreeCoTaskMem (who_raw);
			Marshal.FreeCoTaskMem (msg_raw);
		}

		public void QueueSendFile (string who, string filename)
		{
			Adapter.AddQueuedSendFile (this, who, filename);
		}

		public void SendFile (string who, string filename)
		{
			if (disposed) {
				throw new ObjectDisposedException ("AdapterContext");
			}

			IntPtr who_raw = Driver.UTF8StringToPtr (who);
			IntPtr filename_raw = Driver.UTF8StringToPtr (filename);
			AdapterContextNativeMethods.adapter_context_send_file (handle, who_raw, filename_raw);
			Marshal.FreeCoTaskMem (who_raw);
			Marshal.FreeCoTaskMem (filename_raw);
		}

		public void QueueSendTypingNotification (string who, bool typing)
		{
			Adapter.AddQueuedSendTypingNotification (this, who, typing);
		}

		public void SendTypingNotification (string who, bool typing)
		{
			if (disposed) {
				throw new ObjectDisposedException ("AdapterContext");
			}

			IntPtr who_raw = Driver.UTF8StringToPtr (who);
			AdapterContextNativeMethods.adapter_context_send_typing_notification (handle, who_raw, typing);
			Marshal.FreeCoTaskMem (who_raw);
		}

		public void QueueSendLocalPresence (int status, string statusMessage)
		{
			Adapter.AddQueuedSendLocalPresence (this, status, statusMessage);
		}

		public void SendLocalPresence (int status, string statusMessage)
		{
			if (disposed) {
				throw new ObjectDisposedException ("AdapterContext");
			}

			IntPtr statusMessage_raw = Driver.UTF8StringToPtr (statusMessage);
			AdapterContextNativeMethods.adapter_context_send_local_presence (handle, status, statusMessage_raw);
			Marshal.FreeCoTaskMem (statusMessage_raw);
		}

		public void QueueAddBuddy (string who, string group)
		{
			Adapter.AddQueuedAddBuddy (this, who, group);
		}

		public void AddBuddy (string who, string group)
		{
			if (disposed) {
				throw new ObjectDisposedException ("AdapterContext");
			}

			IntPtr who_raw = Driver.UTF8StringToPtr (who);
			IntPtr group_raw = Driver.UTF8StringToPtr (group);
			AdapterContextNativeMethods.adapter_context_add_buddy (handle, who_raw, group_raw);
			Marshal.FreeCoTaskMem (who_raw);
			Marshal.FreeCoTaskMem (group_raw);
		}

		public void QueueRemoveBuddy (string who)
		{
			Adapter.AddQueuedRemoveBuddy (this, who);
		}

		public void RemoveBuddy (string who)
		{
			if (disposed) {
				throw new ObjectDisposedException ("AdapterContext");
			}

			IntPtr who_raw = Driver.UTF8StringToPtr (who);
			AdapterContextNativeMethods.adapter_context_remove_buddy (handle, who_raw);
			Marshal.FreeCoTaskMem (who_raw);
		}

		public void QueueSetIcon (string path)
		{
			Adapter.AddQueuedSetIcon (this, path);
		}

		public void SetIcon (string path)
		{
			if (disposed) {
				throw new ObjectDisposedException ("AdapterContext");
			}

			IntPtr path_raw = Driver.UTF8StringToPtr (path);
			AdapterContextNativeMethods.adapter_context_set_buddy_icon (handle, path_raw);
			Marshal.FreeCoTaskMem (path_raw);
		}

		public static void DisconnectAllContexts ()
		{
			AdapterContext[] contexts;
			// Takes a snapshot under the lock and queues outside it. The loop thread may remove
			// entries in RealDispose meanwhile, which would break enumeration of the live
			// collection.
			lock (mapsLock) {
				contexts = new AdapterContext[rawPtrToAdapterContext.Values.Count];
				rawPtrToAdapterContext.Values.CopyTo (contexts, 0);
			}
			foreach (AdapterContext ctx in contexts) {
				ctx.QueueDisconnect ();
			}
		}

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		/// <summary>
		/// The disposing argument is not used, so an explicit Dispose and the finalizer take the
		/// same path.
		/// </summary>
		public void Dispose (bool disposing)
		{
			if (!disposed) {
				// Destruction is only queued here. The disposed flag is set later, when the worker
				// runs RealDispose, so a second Dispose before then queues a destroy that does nothing.
				Adapter.AddQueuedDestroy (this);
			}
		}

		/// <summary>
		/// The static maps hold a strong reference to each registered context. The finalizer can
		/// therefore run only after RealDispose has unregistered it, and by then disposed is true,
		/// so nothing is queued.
		/// </summary>
		~AdapterContext ()
		{
			Dispose (false);
		}

		/// <summary>
		/// Returns early if already disposed, so queued duplicate destroys do nothing.
		/// </summary>
		internal void RealDispose ()
		{
			if (disposed)
				return;
			AdapterContextNativeMethods.adapter_context_destroy (handle);
			lock (mapsLock) {
				// Must run before the handle is replaced on the next line, because handle.Handle
				// is the key into the pointer map.
				rawPtrToAdapterContext.Remove (handle.Handle);
				ctxToIMHelperAccount.Remove (this);
			}
			handle = new HandleRef (this, IntPtr.Zero);
			// Set last, so from here on every direct operation throws ObjectDisposedException.
			disposed = true;
		}
	}
}
