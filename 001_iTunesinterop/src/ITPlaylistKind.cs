/*
 * Kinds of playlist the player reports; zero means the kind is unknown.
 */
namespace iTunes.interop
{
	public enum ITPlaylistKind
	{
		ITPlaylistKindUnknown = 0,
		ITPlaylistKindLibrary = 1,
		ITPlaylistKindUser = 2,
		ITPlaylistKindCD = 3,
		ITPlaylistKindDevice = 4,
		ITPlaylistKindRadioTuner = 5
	}
}
