using System;
using System.IO;
using System.Linq;
using iTunes.interop;

namespace Example
{
	/// <summary>
	/// Shows artwork, an audio CD playlist, the browser window and a conversion through the library's
	/// interfaces, on the stand-in player from stubs/Player.
	/// </summary>
	static class Program
	{
		static void Main()
		{
			// Shared three ways: the CD playlist gets all five names, the browser's selection gets
			// the first two, and the conversion gets all five.
			string[] tracks = { "Harbour Lights", "Blue Tide", "Lantern Walk", "Bluebird Reel", "Last Ferry" };
			// TrackSeconds must line up with TrackNames. Duration sums them, 242+186+305+211+263 =
			// 1207 s, and Time shows that as 1207/60 = 20 and 1207%60 = 7, so "20:07".
			Player.AudioCDPlaylist cd = new Player.AudioCDPlaylist
			{
				Name = "Harbour Lights", Artist = "The Tidewater Trio", Composer = "Ann Marlow", Genre = "Folk", Year = 1998,
				DiscNumber = 1, DiscCount = 2, Compilation = false, Source = new Player.Source(),
				TrackNames = tracks, TrackSeconds = new[] { 242, 186, 305, 211, 263 },
			};
			Artwork(new Player.ArtworkCollection(2));
			AudioCD(cd);
			Browser(new Player.BrowserWindow { SelectedTracks = new Player.TrackCollection(tracks.Take(2)) }, cd);
			Conversion(new Player.ConvertOperationStatus(tracks));
		}

		static void Artwork(IITArtworkCollection artworks)
		{
			Console.WriteLine("1. artwork");
			// CreateDirectory does nothing if the folder already exists, so the demo can be run
			// again.
			string folder = Path.Combine(Path.GetTempPath(), "itunes-example");
			Directory.CreateDirectory(folder);
			string jpeg = Path.Combine(folder, "cover.jpg"), png = Path.Combine(folder, "back.png"), saved = Path.Combine(folder, "saved.png");
			File.WriteAllBytes(jpeg, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0x4A, 0x46, 0x49, 0x46, 0x00, 0xFF, 0xD9 });
			File.WriteAllBytes(png, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0x00, 0x00, 0x00, 0x0D, 0x49, 0x48, 0x44, 0x52 });
			// Artwork indexes start at 1, so the loop below runs from 1 through Count.
			artworks[1].SetArtworkFromFile(jpeg);
			artworks[2].SetArtworkFromFile(png);
			Console.WriteLine("   Count: {0}", artworks.Count);
			for (int i = 1; i <= artworks.Count; i++)
				Console.WriteLine("   [{0}].Format: {1}", i, artworks[i].Format);
			foreach (IITArtwork artwork in artworks)
				Console.WriteLine("   foreach Format: {0}", artwork.Format);
			artworks[2].SaveArtworkToFile(saved);
			Console.WriteLine("   saved {0}, equal to {1}: {2}", saved, png, File.ReadAllBytes(saved).SequenceEqual(File.ReadAllBytes(png)));
			// Deleting the first artwork shifts the rest down: Count drops to 1, and [1] is now
			// the PNG one.
			artworks[1].Delete();
			Console.WriteLine("   after Delete, Count: {0}, [1].Format: {1}", artworks.Count, artworks[1].Format);
		}

		static void AudioCD(IITAudioCDPlaylist cd)
		{
			Console.WriteLine("2. audio CD playlist");
			Console.WriteLine("   album: {0}, composer {1}, genre {2}, {3}, disc {4} of {5}, compilation {6}", cd.Artist, cd.Composer, cd.Genre, cd.Year, cd.DiscNumber, cd.DiscCount, cd.Compilation);
			Console.WriteLine("   playlist: \"{0}\", kind {1}, duration {2} s, time {3}, {4} tracks", cd.Name, cd.Kind, cd.Duration, cd.Time, cd.Tracks.Count);
			IITTrackCollection found = cd.Search("blue", ITPlaylistSearchField.ITPlaylistSearchFieldSongNames);
			Console.WriteLine("   Search(\"blue\"): {0} tracks: {1}", found.Count, string.Join(", ", found.Cast<string>()));
			cd.Shuffle = true;
			cd.SongRepeat = ITPlaylistRepeatMode.ITPlaylistRepeatModeAll;
			Console.WriteLine("   Shuffle: {0}, SongRepeat: {1}", cd.Shuffle, cd.SongRepeat);
			cd.PlayFirstTrack();
			cd.Print(false, ITPlaylistPrintKind.ITPlaylistPrintKindAlbumlist, "Text only");
		}

		static void Browser(IITBrowserWindow window, IITPlaylist playlist)
		{
			Console.WriteLine("3. browser window");
			window.Left = 40;
			window.Top = 30;
			window.Width = 800;
			window.Height = 600;
			Console.WriteLine("   Left {0}, Top {1}, Width {2}, Height {3}", window.Left, window.Top, window.Width, window.Height);
			window.Minimized = !window.Minimized;
			window.Maximized = !window.Maximized;
			window.MiniPlayer = !window.MiniPlayer;
			Console.WriteLine("   Minimized {0}, Maximized {1}, MiniPlayer {2}", window.Minimized, window.Maximized, window.MiniPlayer);
			Console.WriteLine("   SelectedTracks.Count: {0}", window.SelectedTracks.Count);
			// set_SelectedPlaylist takes a ref object, so the playlist has to pass through an
			// object local. The check below compares references.
			object selected = playlist;
			window.set_SelectedPlaylist(ref selected);
			Console.WriteLine("   SelectedPlaylist is the one set: {0}", window.get_SelectedPlaylist() == playlist);
		}

		static void Conversion(IITConvertOperationStatus status)
		{
			Console.WriteLine("4. conversion of {0} tracks", status.Tracks.Count);
			string trackName;
			int progress, max;
			// Trace with five tracks: the first read gives "Harbour Lights", 1 of 5. The second
			// gives "Blue Tide", 2 of 5, and stops the conversion. Then InProgress is false, so
			// two lines print, then False.
			while (status.InProgress)
			{
				status.GetConversionStatus(out trackName, out progress, out max);
				Console.WriteLine("   converting \"{0}\": {1} of {2}", trackName, progress, max);
				if (progress == 2)
					status.StopConversion();
			}
			Console.WriteLine("   after StopConversion, InProgress: {0}", status.InProgress);
		}
	}
}
