/*
 * Image formats an artwork can report; zero means the format is unknown.
 */
namespace iTunes.interop
{
	public enum ITArtworkFormat
	{
		ITArtworkFormatUnknown = 0,
		ITArtworkFormatJPEG = 1,
		ITArtworkFormatPNG = 2,
		ITArtworkFormatBMP = 3
	}
}
