/*
 * Exposes a COM collection of artwork objects through a count, an indexer that returns each item
 * as an IITArtwork, and an enumerator so foreach works over it.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace iTunes.interop
{
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[Guid("BF2742D7-418C-4858-9AF9-2981B062D23E")]
	public interface IITArtworkCollection : IEnumerable
	{
		[DispId(1610743808)]
		int Count
		{
			[DispId(1610743808)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		/// <summary>
		/// DispId 0 makes the indexer the default member, so late-bound callers reach it without
		/// naming it; the valid index range is set by the COM object.
		/// </summary>
		[DispId(0)]
		IITArtwork this[[In] int Index]
		{
			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// DispId -4 is the standard new-enum id, and the custom marshaler wraps the returned COM
		/// enumerator as an IEnumerator; the new modifier hides IEnumerable's method behind this
		/// COM-backed one.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(-4)]
		[TypeLibFunc(TypeLibFuncFlags.FRestricted)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new IEnumerator GetEnumerator();
	}
}
