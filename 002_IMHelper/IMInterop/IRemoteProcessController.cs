using System;

namespace IMInterop
{
	/// <summary>
	/// Implemented by the client at RemoteProcessController.rem: the helper reports its port, is
	/// pinged while the client lives, and passes on requests, each answered later through
	/// IIMInteropFactory by the handle returned here.
	/// </summary>
	public interface IRemoteProcessController
	{
		void RemoteProcessReady(int port);
		void Ping();
		long RequestAction(string title, string primary, string secondary, uint defaultAction, string[] actions);
		long RequestFile(string title, string filename);
		long RequestInput(string title, string primary, string secondary, string defaultValue, bool multiline, bool masked, string hint, string okText, string cancelText);
	}
}
