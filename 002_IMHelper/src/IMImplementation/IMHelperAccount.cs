/*
 * Implements an IM account object that can be used across a remoting boundary. It stores
 * credentials and protocol type, and forwards each command to the Queue methods of an
 * AdapterContext created in Connect. Callbacks coming back from the context either call the
 * delegates supplied to Connect or raise the account's events. BuddyUpdate turns full buddy
 * snapshots into events only for the attributes that changed. After a connection succeeds, a lease
 * sponsor keeps the remote object alive until disconnection.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Lifetime;

using IMInterop;

using IMHelper;

namespace IMHelper.IMImplementation
{
	public class IMHelperAccount : MarshalByRefObject, IIMAccount
	{
		private string username;
		private string password;
		private AccountType accountType;
		
		private IMAccountRequestAdd accountRequestAddCallback;
		private IMConnectionProgress progressCallback; 
		private IMConnectionConnected connectedCallback;
		private IMConnectionDisconnected disconnectedCallback;
		private IMBuddyListLoaded buddyListFinished;
		private IMConnectionReportDisconnect connectionReportDisconnectCallback;
		
        private AccountSponsor sponsorObject;

		public event IMBuddyPresenceChanged BuddyPresenceChanged;
		public event IMBuddyAliasChanged BuddyAliasChanged;
		public event IMGroupChanged BuddyGroupChanged; 
		public event IMMessageReceived MessageReceived;
		public event IMTypingNotification TypingNotification;
		public event IMStatusMessageChanged BuddyStatusMessageChanged;
		public event IMBuddyIconChanged BuddyIconChanged;
		public event IMBuddyAdded BuddyAdded;
		public event IMNotifyEmail NotifyEmail;
		public event IMNotifyEmails NotifyEmails;
		
		/// <summary>
		/// Per-buddy cache keyed by buddy name, holding the last values BuddyUpdate has seen.
		/// </summary>
		Hashtable buddyStatus = new Hashtable ();
		/// <summary>
		/// Null until Connect runs, so the command methods and the IconFilename setter need a prior
		/// Connect.
		/// </summary>
		AdapterContext realContext;

		public IMHelperAccount (string username, AccountType accountType)
		{
			this.username = username;
			this.accountType = accountType;
		}
		
		#region Properties
		public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public AccountType Type
        {
            get { return accountType; }
            set { accountType = value; }
        }
        
        public string IconFilename
        {
        	set { realContext.QueueSetIcon (value); }
        }
		#endregion
		
		/// <summary>
		/// Stores the callbacks before creating the context, so they are in place when the context
		/// reports back. The protocol id is resolved first, so an unsupported AccountType throws
		/// ArgumentException before any context exists. A second call replaces realContext with a
		/// new context.
		/// </summary>
		public void Connect (IMConnectionProgress progress,
		                       IMConnectionConnected connected,
		                       IMConnectionDisconnected disconnected,
		                       IMBuddyListLoaded buddyListLoaded,
		                       IMConnectionReportDisconnect connectionReportDisconnect,
		                       IMAccountRequestAdd accountRequestAdd
		                     )
		{

		accountRequestAddCallback = accountRequestAdd;
		                     	
		progressCallback = progress;
		connectedCallback = connected;
		disconnectedCallback = disconnected;
		buddyListFinished = buddyListLoaded;
		connectionReportDisconnectCallback = connectionReportDisconnect;
		
		realContext = new AdapterContext (username, password, AccountTypeToGaimProtocol (accountType), this);
		
		    realContext.QueueConnect ();
		}
		
		public void Disconnect ()
		{
		    realContext.QueueDisconnect ();
		}

		public void SendMessage (string name, string message)
		{
		    realContext.QueueSendIm (name, message);
		}

		public void SendFile (string name, string filename)
		{
		    realContext.QueueSendFile (name, filename);
		}

		public void SendTypingMessage (string name, bool typing)
		{
			realContext.QueueSendTypingNotification (name, typing);
		}

		public void SendLocalPresence (PresenceStatus status, string statusMessage)
		{
			// The PresenceStatus value crosses as its underlying int.
			realContext.QueueSendLocalPresence ((int)status, statusMessage);
		}
		
		public void RemoveBuddy (string name)
		{
			realContext.QueueRemoveBuddy (name);
		}
		
		public void AddBuddy (string name, string group)
		{					
			realContext.QueueAddBuddy (name, group);
		}
		
				
		public void OnProgressCallback (string text, int step, int stepCount)
		{
			// The callbacks supplied to Connect are invoked without a null check, so each must be
			// non-null for its notification to run.
			progressCallback (this, text, step, stepCount);
		}
		
		/// <summary>
		/// Registers a sponsor with this object's remoting lease so the lease keeps being renewed
		/// while connected. Any exception from fetching or registering the lease is written to
		/// standard error, and the connected callback still runs.
		/// </summary>
		public void OnConnectionCallback ()
		{
		    try
		    {
		    sponsorObject = new AccountSponsor();
		    ((ILease)GetLifetimeService()).Register(sponsorObject);
		    }
		    catch (Exception e)
		    {
				Console.Error.WriteLine ("Exception caught: {0}", e);
				Console.Error.WriteLine ("\t{0}", e.StackTrace);
			}
		    
			connectedCallback (this);
		}
		
		public void OnDisconnectedCallback ()
		{			
			// The callback runs before the sponsor is told to stop. After ExpireLease this sponsor
			// no longer extends the lease, so it can lapse.
			disconnectedCallback (this);
			
			if (sponsorObject != null)
			{
			    sponsorObject.ExpireLease ();
			}
		}
		
		public void OnBuddyListFinished ()
		{
			buddyListFinished (this);		
		}
		
		public void OnAccountAddRequest (string remoteUser, string id, string alias, string message)
		{
			accountRequestAddCallback (this, remoteUser, id, alias, message);
		}
		
		internal void OnTypingNotificationReceived (string name, int status) { EmitTypingNotification (name, status); }
		/// <summary>
		/// Maps the account type to the protocol plugin id given to the context; only the four
		/// listed types are accepted.
		/// </summary>
		public static string AccountTypeToGaimProtocol (AccountType type)
		{
			switch (type)
			{
			  	case AccountType.AIM:
			  		return "prpl-oscar";
			  	case AccountType.Jabber:
			  		return "prpl-jabber";
			  	case AccountType.MSN:
			  		return "prpl-msn";
			  	case AccountType.Yahoo:
			  		return "prpl-yahoo";
				default:
					throw new ArgumentException ("AccountType was an unknown type");
			}
		}
		
		internal void OnMessageReceived (string who, string message) { EmitMessageReceived (who, message); }
		internal void OnConnectionReportDisconnect (string text) {connectionReportDisconnectCallback (this, text);}
		internal void OnNotifyEmail (string subject, string from, string to, string url) 
		{ EmitNotifyEmail (subject, from, to, url); }
		internal void OnNotifyEmails (int count, bool detailed, string to, string url) 
		{ EmitNotifyEmails (count, detailed, to, url); }
		
		// Class acting as cache from buddy update events
		// to buddy changed events (meaning one or more attributes has changed)
		class CachedBuddyStatus
		{
			public PresenceStatus Presence;
			public string ServerAlias;
			public string Group;
			public string StatusMessage;
			public string BuddyIconHash;
			public int Idle;
		}	
		
		
		/// <summary>
		/// Compares each incoming attribute with the cached copy and raises an event only on
		/// change. A buddy seen for the first time starts from defaults (presence 0, idle 0, null
		/// strings, null icon hash). So a first update with a non-null alias raises
		/// BuddyAliasChanged, while presence 0 with idle 0 raises nothing.
		/// </summary>
		internal void BuddyUpdate (string name, string serverAlias, string group, 
		                           string statusMessage, int presence, int idle, byte[] iconData)
		{
		    if (! buddyStatus.Contains (name))
			buddyStatus [name] = new CachedBuddyStatus ();
			
		    CachedBuddyStatus cached = buddyStatus [name] as CachedBuddyStatus;
	        PresenceStatus newPresence = (PresenceStatus)presence;
			// Presence and idle are reported together, so a change in either raises one
			// BuddyPresenceChanged carrying both. Example: cached idle 0, new idle 120 with the
			// same presence raises one event with idle 120.
			if (cached.Idle != idle || cached.Presence != newPresence)
			{
				cached.Idle = idle;
				cached.Presence = newPresence;
				EmitBuddyPresenceChanged (name, newPresence, idle);
			}

			if (cached.ServerAlias != serverAlias)
			{
				cached.ServerAlias = serverAlias;
				EmitBuddyAliasChanged( name, serverAlias);
			}
			
			if (cached.Group != group)
			{
				cached.Group = group;
				EmitBuddyGroupChanged( name, group);
			}
			
			if (cached.StatusMessage != statusMessage)
			{
				cached.StatusMessage = statusMessage;
				EmitBuddyStatusMessageChanged(name, statusMessage);
			}
			
			// The icon is tracked by an MD5 hash that BitConverter renders as dash-separated hex
			// pairs, so the icon bytes themselves are not cached.
			string iconHash = String.Empty;
			if (iconData != null)
			{
				using (MD5CryptoServiceProvider md5 
				    = new MD5CryptoServiceProvider ())
				{
					byte[] hashBytes = md5.ComputeHash (iconData);
					iconHash = BitConverter.ToString (hashBytes);
				}
			}
			
			// A null iconData never raises an event and leaves the cached hash unchanged. So an
			// icon, then an update without icon data, then the same icon again raises only the
			// first event.
			if (cached.BuddyIconHash != iconHash
			    && iconData != null)
			{
				cached.BuddyIconHash = iconHash;
				EmitBuddyIconChanged(name, iconData);
			}	
			
			buddyStatus [name] = cached;
		}

		/// <summary>
		/// Each Emit method raises its event only when there are subscribers; with none, the
		/// notification is dropped.
		/// </summary>
		private void EmitBuddyPresenceChanged (string name, PresenceStatus status, int idle )
		{
			if (BuddyPresenceChanged != null)
				BuddyPresenceChanged (this, name, status, idle);
		}
		
		private void EmitBuddyAliasChanged (string name, string serverAlias )
		{
			if (BuddyAliasChanged != null)
				BuddyAliasChanged (this, name, serverAlias);
		}
		private void EmitMessageReceived (string name, string message)
		{
			if (MessageReceived != null)
				MessageReceived (this, name, message);
		}
		
		private void EmitBuddyGroupChanged (string name, string group)
		{
			if (BuddyGroupChanged != null)
				BuddyGroupChanged (this, name, group);
		}
		
		private void EmitTypingNotification (string name, int status)
		{
			if (TypingNotification != null)
				TypingNotification (this, name, status);
		}
		
		private void EmitBuddyStatusMessageChanged (string name, string statusMessage)
		{
			if (BuddyStatusMessageChanged != null)
				BuddyStatusMessageChanged (this, name, statusMessage);
		}
		
		private void EmitBuddyIconChanged (string name, byte[] iconData)
		{
			if (BuddyIconChanged != null)
			    BuddyIconChanged (this, name, iconData);
		}
		
		internal void EmitBuddyAdded (string who)
		{
		    if (BuddyAdded != null)
			BuddyAdded (this, who);
		}
		
		internal void EmitNotifyEmail (string subject, string from, string to, string url)
		{
		    if (NotifyEmail != null)
			NotifyEmail (this, subject, from, to, url);
		}
		
		internal void EmitNotifyEmails (int count, bool detailed, string to, string url)
		{
		    if (NotifyEmails != null)
			NotifyEmails (this, count, detailed, to, url);
		}
		/// <summary>
		/// Lease sponsor that grants five more minutes at each renewal request until ExpireLease is
		/// called. After that it returns zero and renewal stops.
		/// </summary>
		class AccountSponsor : MarshalByRefObject, ISponsor
		{
		    private bool renew = true;
		    public void ExpireLease ()
		    {
			renew = false;
		    }
		    public TimeSpan Renewal (ILease lease)
		    {
			if (renew)
			    return TimeSpan.FromMinutes (5);
			else
			    return TimeSpan.Zero;
		    }
		}	
	}
}
