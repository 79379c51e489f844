/*
 * Kinds of player window; zero stands for an unknown kind.
 */
namespace iTunes.interop
{
	public enum ITWindowKind
	{
		ITWindowKindUnknown = 0,
		ITWindowKindBrowser = 1,
		ITWindowKindPlaylist = 2,
		ITWindowKindEQ = 3,
		ITWindowKindArtwork = 4,
		ITWindowKindNowPlaying = 5
	}
}
