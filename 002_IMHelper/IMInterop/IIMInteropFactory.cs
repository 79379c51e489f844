using System;

namespace IMInterop
{
	/// <summary>
	/// The helper's entry object, reached by the client at IMHelperFactory.rem: it hands out accounts
	/// and takes the client's answers to the helper's requests, by the handle the client gave.
	/// </summary>
	public interface IIMInteropFactory
	{
		IIMAccount GetAccount(string username, AccountType type);
		void HandleActionResponse(long handle, int button);
		void HandleFileResponse(long handle, bool success, string filename);
		void HandleInputResponse(long handle, bool success, string message);
	}
}
