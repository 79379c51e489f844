/*
 * Declares the COM interface for an audio CD playlist, deriving from IITPlaylist. A COM vtable
 * does not follow .NET interface inheritance, so the interface lists its whole slot sequence here.
 * Inserting, removing or reordering any member shifts every slot after it and sends calls to the
 * wrong method. The DispIds form three blocks, starting at 1610743808, 1610809344 and 1610874880,
 * kept in that order. Within a block, no member uses the number right after a read-write property.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace iTunes.interop
{
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual | TypeLibTypeFlags.FHidden)]
	[Guid("CF496DF3-0FED-4D7D-9BD8-529B6E8A082E")]
	public interface IITAudioCDPlaylist : IITPlaylist
	{
		/// <summary>
		/// Fills four integer ids through out parameters in a single COM call; the read-only
		/// properties that follow each return one id per call.
		/// </summary>
		[DispId(1610743808)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void GetITObjectIDs(out int sourceID, out int playlistID, out int trackID, out int databaseID);

		/// <summary>
		/// Read-write: the getter converts the returned BSTR to a string, and the setter marshals
		/// the assigned string back as a BSTR.
		/// </summary>
		[DispId(1610743809)]
		string Name
		{
			[DispId(1610743809)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(1610743809)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}

		[DispId(1610743811)]
		int Index
		{
			[DispId(1610743811)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(1610743812)]
		int sourceID
		{
			[DispId(1610743812)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(1610743813)]
		int playlistID
		{
			[DispId(1610743813)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(1610743814)]
		int trackID
		{
			[DispId(1610743814)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(1610743815)]
		int TrackDatabaseID
		{
			[DispId(1610743815)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		/// <summary>
		/// The second DispId block starts here. A failing HRESULT from any of these calls is raised
		/// as an exception rather than returned, since no member sets PreserveSig.
		/// </summary>
		[DispId(1610809344)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Delete();

		[DispId(1610809345)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void PlayFirstTrack();

		/// <summary>
		/// printKind passes as the ITPlaylistPrintKind enum value and theme as a BSTR; the meaning
		/// of each kind is defined by the COM object.
		/// </summary>
		[DispId(1610809346)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Print([In] bool showPrintDialog, [In][ComAliasName("iTunes.interop.ITPlaylistPrintKind")] ITPlaylistPrintKind printKind, [In][MarshalAs(UnmanagedType.BStr)] string theme);

		/// <summary>
		/// The result comes back as an IITTrackCollection interface reference; which fields
		/// searchFields selects is decided by the COM object.
		/// </summary>
		[DispId(1610809347)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IITTrackCollection Search([In][MarshalAs(UnmanagedType.BStr)] string searchText, [In][ComAliasName("iTunes.interop.ITPlaylistSearchField")] ITPlaylistSearchField searchFields);

		[DispId(1610809348)]
		[ComAliasName("iTunes.interop.ITPlaylistKind")]
		ITPlaylistKind Kind
		{
			[DispId(1610809348)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: ComAliasName("iTunes.interop.ITPlaylistKind")]
			get;
		}

		[DispId(1610809349)]
		IITSource Source
		{
			[DispId(1610809349)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(1610809350)]
		int Duration
		{
			[DispId(1610809350)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		/// <summary>
		/// Shuffle and SongRepeat are the only read-write properties in this block; every other
		/// property here has a getter only.
		/// </summary>
		[DispId(1610809351)]
		bool Shuffle
		{
			[DispId(1610809351)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[DispId(1610809351)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			set;
		}

		/// <summary>
		/// Size comes back as a double, unlike the int Duration above; the unit of either value is
		/// set by the COM object.
		/// </summary>
		[DispId(1610809353)]
		double Size
		{
			[DispId(1610809353)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(1610809354)]
		[ComAliasName("iTunes.interop.ITPlaylistRepeatMode")]
		ITPlaylistRepeatMode SongRepeat
		{
			[DispId(1610809354)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: ComAliasName("iTunes.interop.ITPlaylistRepeatMode")]
			get;
			[DispId(1610809354)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			[param: ComAliasName("iTunes.interop.ITPlaylistRepeatMode")]
			set;
		}

		[DispId(1610809356)]
		string Time
		{
			[DispId(1610809356)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(1610809357)]
		bool Visible
		{
			[DispId(1610809357)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		/// <summary>
		/// Each read of Tracks is a fresh COM call; no managed code here caches the collection
		/// between reads.
		/// </summary>
		[DispId(1610809358)]
		IITTrackCollection Tracks
		{
			[DispId(1610809358)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		/// <summary>
		/// The last block is read-only throughout, so each of its members is a single getter call.
		/// A new member belongs after Year so that earlier slots keep their positions.
		/// </summary>
		[DispId(1610874880)]
		string Artist
		{
			[DispId(1610874880)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(1610874881)]
		bool Compilation
		{
			[DispId(1610874881)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(1610874882)]
		string Composer
		{
			[DispId(1610874882)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(1610874883)]
		int DiscCount
		{
			[DispId(1610874883)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(1610874884)]
		int DiscNumber
		{
			[DispId(1610874884)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(1610874885)]
		string Genre
		{
			[DispId(1610874885)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(1610874886)]
		int Year
		{
			[DispId(1610874886)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}
	}
}
