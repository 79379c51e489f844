using System;

namespace IMHelper {
  ///////////////////////////////////////////////////////////////////////////
  // INTERFACE ACCOUNTS
  ///////////////////////////////////////////////////////////////////////////
  
  // void (*request_add)(PurpleAccount *account, const char *remote_user, const char *id, const char *alias, const char *message)
  public delegate void AccountRequestAddDelegate (IntPtr raw, IntPtr remote_user, IntPtr id, IntPtr alias, IntPtr message);

  
  ///////////////////////////////////////////////////////////////////////////
  // INTERFACE BLIST
  ///////////////////////////////////////////////////////////////////////////
  
  // void (*update)(PurpleBuddyList *list, PurpleBlistNode *node)
  public delegate void BlistUpdatedDelegate (IntPtr raw, IntPtr name, IntPtr server_alias, IntPtr group, IntPtr status_message, IntPtr present, IntPtr idle, IntPtr icon_data, Int32 icon_data_length);
    
  /// <summary>
  /// Callback for a single added contact: raw is the native handle for the engine object and who
  /// points to the contact's native string. Both stay as IntPtr so the handler decides when and how
  /// to marshal them, and a zero pointer reaches managed code unchanged.
  /// </summary>
  public delegate void AddBuddyDelegate (IntPtr raw, IntPtr who);
  
  /// <summary>
  /// Carries only the native handle, so the handler gets no contact data and must treat it purely
  /// as an end-of-load signal. Per-contact data arrives through BlistUpdatedDelegate before this
  /// fires; code that waits for the full list should key off this event.
  /// </summary>
  public delegate void BlistFinishedLoadingDelegate (IntPtr raw);
  
  
  ///////////////////////////////////////////////////////////////////////////
  // INTERFACE CONNECTION
  ///////////////////////////////////////////////////////////////////////////
  
  // void (*connected)    (PurpleConnection *gc)
  public delegate void ConnectionConnectedDelegate (IntPtr raw);
    
  // void (*disconnected) (PurpleConnection *gc)
  public delegate void ConnectionDisconnectedDelegate (IntPtr raw);
  
  // void (*report_disconnect_reason) (PurpleConnection *gc, PurpleConnectionError reason, const char *text)
  public delegate void ConnectionReportDisconnectDelegate (IntPtr raw, IntPtr text);
  
  // void (*connect_progress) (PurpleConnection *gc, const char *text, size_t step, size_t step_count)
  public delegate void ConnectionProgressDelegate (IntPtr raw, IntPtr text, int step, int stepCount);
  
  
  ///////////////////////////////////////////////////////////////////////////
  // INTERFACE NOTIFY
  ///////////////////////////////////////////////////////////////////////////
  
  // void *(*notify_email_cb) (PurpleConnection *gc, const char *subject, const char *from, const char *to, const char *url);
  public delegate void NotifyEmailDelegate (IntPtr raw, IntPtr subject, IntPtr from, IntPtr to, IntPtr url);
  
  // void *(*notify_emails_cb) (PurpleConnection *gc, size_t count, gboolean detailed, const char **subjects, const char **froms, const char **tos, const char **urls);
  public delegate void NotifyEmailsDelegate (IntPtr raw, Int32 count, bool detailed, IntPtr subjects, IntPtr froms, IntPtr tos, IntPtr urls);
  
  
  ///////////////////////////////////////////////////////////////////////////
  // INTERFACE PUSHED IN THE REQUEST HANDLER
  ///////////////////////////////////////////////////////////////////////////
  
  // void* (*request_input) (const char *title, const char *primary, const char *secondary, const char *default_value, gboolean multiline, gboolean masked, gchar *hint, const char *ok_text, GCallback ok_cb, const char *cancel_text, GCallback cancel_cb, gpointer user_data);
  public delegate IntPtr RequestInputDelegate (IntPtr title, IntPtr primary, IntPtr secondary, IntPtr default_value, Boolean multiline, Boolean masked, IntPtr hint, IntPtr ok_text, IntPtr ok_cb, IntPtr cancel_text, IntPtr cancel_cb, IntPtr user_data);
  
  // void* (*request_file) (const char *title, const char *filename, gboolean savedialog, GCallback ok_cb, GCallback cancel_cb, gpointer user_data);
  public delegate IntPtr RequestFileDelegate (IntPtr title, IntPtr filename, Int32 savedialog, IntPtr ok_cb, IntPtr cancel_cb, IntPtr user_data);
  
  // void* (*request_action) (const char *title, const char *primary, const char *secondary, guint default_action, gpointer user_data, size_t action_count, va_list actions);
  public delegate IntPtr RequestActionDelegate (IntPtr title, IntPtr primary, IntPtr secondary, UInt32 default_action, IntPtr user_data, IntPtr action_count, IntPtr actions, IntPtr delegates);
  

  ///////////////////////////////////////////////////////////////////////////
  // INTERFACE SERVE
  // Handles all incoming data
  ///////////////////////////////////////////////////////////////////////////
  
  // void (*typing_state_changed) (PurpleConversation *conv, PurpleTypingState state)
  public delegate void TypingNotificationDelegate (IntPtr raw, IntPtr who, Int32 state);
  
  // void (*got_im_text) (PurpleConnection *gc, const char *who, const char *msg, PurpleMessageFlags flags, time_t mtime)
  public delegate void ImReceivedDelegate (IntPtr raw, IntPtr who, IntPtr msg);
  
  
  
  ///////////////////////////////////////////////////////////////////////////
  // INTERFACE STATUS
  ///////////////////////////////////////////////////////////////////////////
  
  public delegate void StatusChangedDelegate (IntPtr raw, Int32 status, IntPtr msg);
}
