using System;
using System.Runtime.InteropServices;

namespace iTunes.interop
{
	/// <summary>
	/// The source a playlist belongs to; no members are used here.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FHidden)]
	[Guid("AE32DDF5-D318-4FA6-A451-1B8A97EDFF9C")]
	public interface IITSource
	{
	}
}
