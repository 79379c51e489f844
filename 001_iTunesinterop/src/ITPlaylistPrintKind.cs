/*
 * Layouts a playlist can be printed in, passed to Print.
 */
namespace iTunes.interop
{
	public enum ITPlaylistPrintKind
	{
		ITPlaylistPrintKindPlaylist = 0,
		ITPlaylistPrintKindAlbumlist = 1,
		ITPlaylistPrintKindInsert = 2
	}
}
