/*
 * Declares a COM interface through which the runtime forwards calls to an artwork object: delete
 * it, load it from or save it to a file path, and read its format enum. Members are reached
 * through vtable slots, so their declared order must stay as it is.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace iTunes.interop
{
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FHidden)]
	[Guid("D0A6C1F8-BF3D-4CD8-AC47-FE32BDD17257")]
	public interface IITArtwork
	{
		[DispId(1610743808)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Delete();

		/// <summary>
		/// The path crosses as a BSTR, and since no member sets PreserveSig, a failing HRESULT from
		/// the COM object surfaces as an exception.
		/// </summary>
		[DispId(1610743809)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void SetArtworkFromFile([In][MarshalAs(UnmanagedType.BStr)] string filePath);

		[DispId(1610743810)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void SaveArtworkToFile([In][MarshalAs(UnmanagedType.BStr)] string filePath);

		[DispId(1610743811)]
		[ComAliasName("iTunes.interop.ITArtworkFormat")]
		ITArtworkFormat Format
		{
			[DispId(1610743811)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: ComAliasName("iTunes.interop.ITArtworkFormat")]
			get;
		}
	}
}
