using System;
using System.Runtime.InteropServices;

namespace iTunes.interop
{
	/// <summary>
	/// Base of the playlist interfaces. It declares no members: each derived interface redeclares the
	/// inherited ones itself, in vtable order.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FHidden)]
	[Guid("2E247A50-7354-46A3-95FC-F13E4A2B2F4E")]
	public interface IITPlaylist
	{
	}
}
