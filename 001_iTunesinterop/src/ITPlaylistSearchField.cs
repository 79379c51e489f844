/*
 * Which fields a playlist Search matches its text against; zero selects all fields.
 */
namespace iTunes.interop
{
	public enum ITPlaylistSearchField
	{
		ITPlaylistSearchFieldAll = 0,
		ITPlaylistSearchFieldVisible = 1,
		ITPlaylistSearchFieldArtists = 2,
		ITPlaylistSearchFieldAlbums = 3,
		ITPlaylistSearchFieldComposers = 4,
		ITPlaylistSearchFieldSongNames = 5
	}
}
