/*
 * Repeat modes for a playlist: off, one song, or all songs.
 */
namespace iTunes.interop
{
	public enum ITPlaylistRepeatMode
	{
		ITPlaylistRepeatModeOff = 0,
		ITPlaylistRepeatModeOne = 1,
		ITPlaylistRepeatModeAll = 2
	}
}
