/*
 * Declares the P/Invoke entry points into the gaim library that create, connect, disconnect and
 * destroy a native account context and send it messages, files, typing state, presence, buddy
 * changes and an icon path. Context calls take a HandleRef, which keeps the managed owner alive
 * until the native call returns. Text arguments other than prpl are IntPtr, so callers pass
 * pointers they have already marshaled to native memory.
 */
using System;
using System.Runtime.InteropServices;

using IMHelper;

namespace IMHelper
{
	public class AdapterContextNativeMethods
	{
        [DllImport("gaim")]
        public static extern IntPtr adapter_context_new (IntPtr username, IntPtr password, string prpl);

        [DllImport("gaim")]
        public static extern void adapter_context_destroy (HandleRef raw);

        [DllImport("gaim")]
        public static extern void adapter_context_connect (HandleRef raw);

        [DllImport("gaim")]
        public static extern void adapter_context_disconnect (HandleRef raw);

        [DllImport("gaim")]
        public static extern void adapter_context_send_im (HandleRef raw, IntPtr who, IntPtr msg);
                
        [DllImport("gaim")]
        public static extern void adapter_context_send_file (HandleRef raw, IntPtr who, IntPtr filename);

		[DllImport("gaim")]
        public static extern void adapter_context_send_typing_notification (HandleRef raw, IntPtr who, bool state);
                
        [DllImport("gaim")]
        public static extern void adapter_context_send_local_presence (HandleRef raw, int status, IntPtr statusMessagePointer);

        
        [DllImport("gaim")]
        public static extern void adapter_context_add_buddy (HandleRef raw, IntPtr who, IntPtr group);
        
        [DllImport("gaim")]
        public static extern void adapter_context_remove_buddy (HandleRef raw, IntPtr who);
		        
        [DllImport("gaim")]
        public static extern void adapter_context_set_buddy_icon (HandleRef raw, IntPtr path);

        /// <summary>
        /// Private constructor, since the class holds only static declarations.
        /// </summary>
        private AdapterContextNativeMethods () {}
	}
}
