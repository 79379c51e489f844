/*
 * Extends the operation-status interface with one call that reports a conversion's progress
 * through three out parameters and another that stops the conversion.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace iTunes.interop
{
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FHidden)]
	[Guid("7063AAF6-ABA0-493B-B4FC-920A9F105875")]
	public interface IITConvertOperationStatus : IITOperationStatus
	{
		/// <summary>
		/// Both counts come back as ints, so a caller computing a fraction must cast before
		/// dividing and check for a zero maximum: 30 of 120 gives 0.25 as double but 0 in integer
		/// math.
		/// </summary>
		[DispId(1610809344)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void GetConversionStatus([MarshalAs(UnmanagedType.BStr)] out string trackName, out int progressValue, out int maxProgressValue);

		[DispId(1610809345)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void StopConversion();
	}
}
