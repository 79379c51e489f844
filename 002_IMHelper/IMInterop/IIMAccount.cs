/*
 * Sets the contract for one account between the messaging client and the helper. It covers what
 * the client sets on the account, the requests it makes, and the types through which results come
 * back. The first group of delegates goes to Connect and reports how the connection proceeds. The
 * second group types the events for buddies, messages and mail. In the shown callers these
 * handlers live in MarshalByRefObject classes, so the helper calls them back across remoting.
 */
using System;

namespace IMInterop
{
	/// <summary>
	/// Declared without values, so they number 0 to 3 in this order. The client takes them by name
	/// through Enum.TryParse.
	/// </summary>
	public enum AccountType
	{
		AIM,
		Jabber,
		MSN,
		Yahoo
	}

	/// <summary>
	/// Values are fixed explicitly, so reordering the members keeps their numbers.
	/// </summary>
	public enum PresenceStatus
	{
		Offline = 0,
		Online = 1,
		Away = 2
	}

	/// <summary>
	/// step counts toward stepCount; the shown handlers print it as "step of stepCount" or
	/// "step/stepCount".
	/// </summary>
	public delegate void IMConnectionProgress(IIMAccount account, string text, int step, int stepCount);
	public delegate void IMConnectionConnected(IIMAccount account);
	public delegate void IMConnectionDisconnected(IIMAccount account);
	public delegate void IMBuddyListLoaded(IIMAccount account);
	public delegate void IMConnectionReportDisconnect(IIMAccount account, string text);
	public delegate void IMAccountRequestAdd(IIMAccount account, string remoteUser, string id, string alias, string message);

	public delegate void IMBuddyPresenceChanged(IIMAccount account, string name, PresenceStatus status, int idle);
	public delegate void IMBuddyAliasChanged(IIMAccount account, string name, string serverAlias);
	public delegate void IMGroupChanged(IIMAccount account, string name, string group);
	public delegate void IMMessageReceived(IIMAccount account, string name, string message);
	/// <summary>
	/// status is a plain int; the shown client reads 1 as typing and any other value as not typing.
	/// </summary>
	public delegate void IMTypingNotification(IIMAccount account, string name, int status);
	public delegate void IMStatusMessageChanged(IIMAccount account, string name, string statusMessage);
	public delegate void IMBuddyIconChanged(IIMAccount account, string name, byte[] iconData);
	public delegate void IMBuddyAdded(IIMAccount account, string name);
	public delegate void IMNotifyEmail(IIMAccount account, string subject, string from, string to, string url);
	public delegate void IMNotifyEmails(IIMAccount account, int count, bool detailed, string to, string url);

	/// <summary>
	/// One account in the helper. Connect must come first; the requests only queue their work,
	/// whose outcome comes back through the callbacks given to Connect and the events.
	/// </summary>
	public interface IIMAccount
	{
		string Username { get; set; }
		string Password { get; set; }
		AccountType Type { get; set; }
		/// <summary>
		/// Write-only. The icon is given as a file path, which the shown client makes absolute
		/// before setting it.
		/// </summary>
		string IconFilename { set; }

		/// <summary>
		/// The shown callers set Password and attach every event handler before making this call.
		/// </summary>
		void Connect(IMConnectionProgress progress, IMConnectionConnected connected, IMConnectionDisconnected disconnected,
			IMBuddyListLoaded buddyListLoaded, IMConnectionReportDisconnect connectionReportDisconnect, IMAccountRequestAdd accountRequestAdd);
		void Disconnect();
		void SendMessage(string name, string message);
		void SendFile(string name, string filename);
		void SendTypingMessage(string name, bool typing);
		void SendLocalPresence(PresenceStatus status, string statusMessage);
		void RemoveBuddy(string name);
		void AddBuddy(string name, string group);

		event IMBuddyPresenceChanged BuddyPresenceChanged;
		event IMBuddyAliasChanged BuddyAliasChanged;
		event IMGroupChanged BuddyGroupChanged;
		event IMMessageReceived MessageReceived;
		event IMTypingNotification TypingNotification;
		event IMStatusMessageChanged BuddyStatusMessageChanged;
		event IMBuddyIconChanged BuddyIconChanged;
		event IMBuddyAdded BuddyAdded;
		event IMNotifyEmail NotifyEmail;
		event IMNotifyEmails NotifyEmails;
	}
}
