// Stand-in for the media player, a COM server on Windows that can't be had here: plain managed
// classes that implement the iTunes.interop interfaces, keep what is set through them and give it
// back. Read-only details are set on the classes themselves; a track is its name. Collections count
// from 1, as COM collections do. Playing and printing are told on the console.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTunes.interop;

namespace Player
{
	public class Artwork : IITArtwork
	{
		readonly ArtworkCollection owner;
		byte[] data = new byte[0];

		public Artwork(ArtworkCollection owner)
		{
			this.owner = owner;
		}

		public void Delete()
		{
			owner.Items.Remove(this);
		}

		public void SetArtworkFromFile(string filePath)
		{
			data = File.ReadAllBytes(filePath);
		}

		public void SaveArtworkToFile(string filePath)
		{
			File.WriteAllBytes(filePath, data);
		}

		public ITArtworkFormat Format
		{
			get
			{
				if (StartsWith(0xFF, 0xD8, 0xFF))
					return ITArtworkFormat.ITArtworkFormatJPEG;
				if (StartsWith(0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A))
					return ITArtworkFormat.ITArtworkFormatPNG;
				if (StartsWith(0x42, 0x4D))
					return ITArtworkFormat.ITArtworkFormatBMP;
				return ITArtworkFormat.ITArtworkFormatUnknown;
			}
		}

		bool StartsWith(params byte[] signature)
		{
			return data.Length >= signature.Length && data.Take(signature.Length).SequenceEqual(signature);
		}
	}

	public class ArtworkCollection : IITArtworkCollection
	{
		internal readonly List<IITArtwork> Items = new List<IITArtwork>();

		/// <summary>Holds the given number of artworks, each empty until it is set from a file.</summary>
		public ArtworkCollection(int count)
		{
			for (int i = 0; i < count; i++)
				Items.Add(new Artwork(this));
		}

		public int Count { get { return Items.Count; } }
		public IITArtwork this[int Index] { get { return Items[Index - 1]; } }
		public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
	}

	public class TrackCollection : IITTrackCollection
	{
		readonly List<string> names;

		public TrackCollection(IEnumerable<string> names)
		{
			this.names = names.ToList();
		}

		public int Count { get { return names.Count; } }
		public IEnumerator GetEnumerator() { return names.GetEnumerator(); }
	}

	public class Source : IITSource
	{
	}

	public class AudioCDPlaylist : IITAudioCDPlaylist
	{
		/// <summary>Track names and their lengths in seconds, in playing order.</summary>
		public string[] TrackNames = new string[0];
		public int[] TrackSeconds = new int[0];

		public void GetITObjectIDs(out int sourceID, out int playlistID, out int trackID, out int databaseID)
		{
			sourceID = this.sourceID;
			playlistID = this.playlistID;
			trackID = this.trackID;
			databaseID = TrackDatabaseID;
		}

		public string Name { get; set; }
		public int Index { get; set; }
		public int sourceID { get; set; }
		public int playlistID { get; set; }
		public int trackID { get; set; }
		public int TrackDatabaseID { get; set; }

		public void Delete()
		{
			TrackNames = new string[0];
			TrackSeconds = new int[0];
		}

		public void PlayFirstTrack()
		{
			Console.WriteLine("player: playing \"{0}\"", TrackNames.FirstOrDefault());
		}

		public void Print(bool showPrintDialog, ITPlaylistPrintKind printKind, string theme)
		{
			Console.WriteLine("player: printing {0} of \"{1}\" ({2} tracks), theme \"{3}\"{4}", printKind, Name, TrackNames.Length, theme, showPrintDialog ? ", after the print dialog" : "");
		}

		public IITTrackCollection Search(string searchText, ITPlaylistSearchField searchFields)
		{
			// searchFields is ignored here: the text is matched case-insensitively against every
			// track name. The player's own Search looks only in the fields named.
			return new TrackCollection(TrackNames.Where(name => name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0));
		}

		public ITPlaylistKind Kind { get { return ITPlaylistKind.ITPlaylistKindCD; } }
		public IITSource Source { get; set; }
		public int Duration { get { return TrackSeconds.Sum(); } }
		public bool Shuffle { get; set; }
		/// <summary>Audio CD data: 44100 samples a second, 2 channels of 2 bytes.</summary>
		public double Size { get { return Duration * 176400.0; } }
		public ITPlaylistRepeatMode SongRepeat { get; set; }
		public string Time { get { return string.Format("{0}:{1:00}", Duration / 60, Duration % 60); } }
		public bool Visible { get { return true; } }
		public IITTrackCollection Tracks { get { return new TrackCollection(TrackNames); } }

		public string Artist { get; set; }
		public bool Compilation { get; set; }
		public string Composer { get; set; }
		public int DiscCount { get; set; }
		public int DiscNumber { get; set; }
		public string Genre { get; set; }
		public int Year { get; set; }
	}

	public class BrowserWindow : IITBrowserWindow
	{
		IITPlaylist selectedPlaylist;

		public string Name { get { return "Browser"; } }
		public ITWindowKind Kind { get { return ITWindowKind.ITWindowKindBrowser; } }
		public bool Visible { get; set; }
		public bool Resizable { get { return true; } }
		public bool Minimized { get; set; }
		public bool Maximizable { get { return true; } }
		public bool Maximized { get; set; }
		public bool Zoomable { get { return true; } }
		public bool Zoomed { get; set; }
		public int Top { get; set; }
		public int Left { get; set; }
		public int Bottom { get { return Top + Height; } set { Height = value - Top; } }
		public int Right { get { return Left + Width; } set { Width = value - Left; } }
		public int Width { get; set; }
		public int Height { get; set; }
		public bool MiniPlayer { get; set; }
		public IITTrackCollection SelectedTracks { get; set; }

		public IITPlaylist get_SelectedPlaylist()
		{
			return selectedPlaylist;
		}

		public void set_SelectedPlaylist(ref object iPlaylist)
		{
			selectedPlaylist = (IITPlaylist)iPlaylist;
		}
	}

	/// <summary>
	/// Converts the given tracks; each read of the status advances the conversion one track.
	/// </summary>
	public class ConvertOperationStatus : IITConvertOperationStatus
	{
		readonly string[] trackNames;
		int converted;
		bool stopped;

		public ConvertOperationStatus(string[] trackNames)
		{
			this.trackNames = trackNames;
		}

		public bool InProgress { get { return !stopped && converted < trackNames.Length; } }
		public IITTrackCollection Tracks { get { return new TrackCollection(trackNames); } }

		public void GetConversionStatus(out string trackName, out int progressValue, out int maxProgressValue)
		{
			if (InProgress)
				converted++;
			trackName = converted > 0 ? trackNames[converted - 1] : null;
			progressValue = converted;
			maxProgressValue = trackNames.Length;
		}

		public void StopConversion()
		{
			stopped = true;
		}
	}
}
