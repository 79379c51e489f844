/*
 * Remote factory that the controller fetches from the published channel. It creates account
 * objects by username and type, and forwards answers to action, file and input prompts straight to
 * Driver's static handlers.
 */
using System;
using IMInterop;

namespace IMHelper.IMImplementation
{
	public class IMHelperFactory : MarshalByRefObject, IIMInteropFactory
	{
		// Implement IIMInteropFactory
		public IIMAccount GetAccount(string username, AccountType type)
		{
			return new IMHelperAccount(username, type);
		}

		public void HandleActionResponse(long handle, int button)
		{
			Driver.HandleActionResponse(handle, button);
		}

		public void HandleFileResponse(long handle, bool success, string filename)
		{
			Driver.HandleFileResponse(handle, success, filename);
		}

		public void HandleInputResponse(long handle, bool success, string message)
		{
			Driver.HandleInputResponse(handle, success, message);
		}

		// Make sure that the .NET remoting doesn't kick us out after 5 minutes
		public override object InitializeLifetimeService()
		{
			// A null lease gives an infinite lifetime.
			return null;
		}
	}
}
