/*
 * Imports, as a dual COM interface, the status object of an operation the player runs on its own.
 * Callers poll InProgress and read Tracks for the tracks involved. The getters have no managed
 * body: the runtime forwards each one to the COM object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace iTunes.interop
{
	/// <summary>
	/// Status of a long-running operation; both members are read only.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FHidden)]
	[Guid("99B56F87-E817-425A-AF24-8EC814410465")]
	public interface IITOperationStatus
	{
		[DispId(1610743808)]
		bool InProgress
		{
			[DispId(1610743808)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(1610743809)]
		IITTrackCollection Tracks
		{
			[DispId(1610743809)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}
}
