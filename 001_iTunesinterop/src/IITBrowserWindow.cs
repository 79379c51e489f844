/*
 * Declares the COM interface for a browser window, deriving from IITWindow. The first DispId block
 * covers the window's name, kind and visibility, its minimize, maximize and zoom states with their
 * read-only capability flags, and its four edges plus width and height. The second block adds
 * mini-player state, the selected tracks and the selected playlist. Calls go through vtable slots,
 * so member order must match the COM interface exactly. Any failing HRESULT surfaces as an
 * exception.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace iTunes.interop
{
	[ComImport]
	[Guid("C999F455-C4D5-4AA4-8277-F99753699974")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FHidden)]
	public interface IITBrowserWindow : IITWindow
	{
		[DispId(1610743808)]
		string Name
		{
			[DispId(1610743808)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(1610743809)]
		[ComAliasName("iTunes.interop.ITWindowKind")]
		ITWindowKind Kind
		{
			[DispId(1610743809)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: ComAliasName("iTunes.interop.ITWindowKind")]
			get;
		}

		[DispId(1610743810)]
		bool Visible
		{
			[DispId(1610743810)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[DispId(1610743810)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			set;
		}

		/// <summary>
		/// Resizable, Maximizable and Zoomable have getters only, while Minimized, Maximized and
		/// Zoomed can also be set; any refusal of a set comes back from the COM object as an
		/// exception.
		/// </summary>
		[DispId(1610743812)]
		bool Resizable
		{
			[DispId(1610743812)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(1610743813)]
		bool Minimized
		{
			[DispId(1610743813)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[DispId(1610743813)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			set;
		}

		[DispId(1610743815)]
		bool Maximizable
		{
			[DispId(1610743815)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(1610743816)]
		bool Maximized
		{
			[DispId(1610743816)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[DispId(1610743816)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			set;
		}

		[DispId(1610743818)]
		bool Zoomable
		{
			[DispId(1610743818)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(1610743819)]
		bool Zoomed
		{
			[DispId(1610743819)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[DispId(1610743819)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			set;
		}

		/// <summary>
		/// Top, Left, Bottom, Right, Width and Height are read-write ints. Each setter is a
		/// separate COM call, so moving and resizing takes several calls, applied in whatever order
		/// the caller issues them.
		/// </summary>
		[DispId(1610743821)]
		int Top
		{
			[DispId(1610743821)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[DispId(1610743821)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			set;
		}

		[DispId(1610743823)]
		int Left
		{
			[DispId(1610743823)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[DispId(1610743823)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			set;
		}

		[DispId(1610743825)]
		int Bottom
		{
			[DispId(1610743825)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[DispId(1610743825)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			set;
		}

		[DispId(1610743827)]
		int Right
		{
			[DispId(1610743827)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[DispId(1610743827)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			set;
		}

		[DispId(1610743829)]
		int Width
		{
			[DispId(1610743829)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[DispId(1610743829)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			set;
		}

		[DispId(1610743831)]
		int Height
		{
			[DispId(1610743831)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[DispId(1610743831)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			set;
		}

		/// <summary>
		/// MiniPlayer opens the second DispId block at 1610809344; as with every read-write
		/// property here, the next id goes unused.
		/// </summary>
		[DispId(1610809344)]
		bool MiniPlayer
		{
			[DispId(1610809344)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[DispId(1610809344)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			set;
		}

		/// <summary>
		/// Each read of SelectedTracks makes a new COM call and returns the collection as an
		/// IITTrackCollection interface.
		/// </summary>
		[DispId(1610809346)]
		IITTrackCollection SelectedTracks
		{
			[DispId(1610809346)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// The selected playlist is split into two SpecialName methods sharing DispId 1610809347,
		/// because the getter returns an IITPlaylist interface while the setter takes a VARIANT. A
		/// C# property's accessors must share one type.
		/// </summary>
		[SpecialName]
		[DispId(1610809347)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IITPlaylist get_SelectedPlaylist();

		/// <summary>
		/// UnmanagedType.Struct marshals the object as a VARIANT passed by reference, so the caller
		/// must hold the playlist in an object variable, e.g. object p = playlist;
		/// set_SelectedPlaylist(ref p).
		/// </summary>
		[SpecialName]
		[DispId(1610809347)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void set_SelectedPlaylist([In][MarshalAs(UnmanagedType.Struct)] ref object iPlaylist);
	}
}
