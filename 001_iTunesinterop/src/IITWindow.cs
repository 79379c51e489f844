using System;
using System.Runtime.InteropServices;

namespace iTunes.interop
{
	/// <summary>
	/// Base of the window interfaces. It declares no members: each derived interface redeclares the
	/// inherited ones itself, in vtable order.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FHidden)]
	[Guid("20DEC1A8-287F-44BD-ABEC-6D383F683E91")]
	public interface IITWindow
	{
	}
}
