/*
 * Connects to the device, loads its artwork formats, track and playlist library and artwork
 * database, and prints each track, playlist and album. A first argument of "sync" then deletes the
 * requested items and writes the databases back. Main returns 0 when every step succeeds, or
 * prints only the exception's message and returns 1.
 */
using System;
using System.Linq;

using CALMETIX;
using CALMETIX.IPodDevice.FileSystems;
using CALMETIX.Parsers.Artwork;
using CALMETIX.Parsers.iTunesDB;

/// <summary>
/// Connects to the iPhone, loads its library and prints it; "sync" then writes its SQLite databases.
/// </summary>
internal static class Program
{
	[STAThread]
	internal static int Main(string[] args)
	{
		try
		{
			DeviceFileSystem fileSystem = new IPhoneFileSystem().Connect();
			if (fileSystem == null) throw new Exception("No iPhone is connected.");
			IPod ipod = new IPod(fileSystem);

			ArtworkFormatConfigReader deviceInfo = new ArtworkFormatConfigReader(fileSystem);
			deviceInfo.LoadConfig();
			// A failed device-info read is reported but not fatal, and loading goes on with
			// whatever the reader holds.
			if (deviceInfo.LastDeviceInfoLoadingException != null)
				Console.WriteLine("Device info not read: " + deviceInfo.LastDeviceInfoLoadingException.Message);
			// DeviceInfo is set before the artwork writer runs, because the tests show that no
			// ArtworkDB is created without loaded formats.
			ipod.DeviceInfo = deviceInfo;

			ITunesDatabaseLoader library = new ITunesDatabaseLoader(ipod);
			library.LoadDatabase();
			ipod.Tracks = library.Tracks;
			ipod.Playlists = library.Playlists;
			new ArtworkDatabaseWriter(ipod).LoadDatabase();
			ArtworkDatabaseLoader artwork = new ArtworkDatabaseLoader(ipod);
			artwork.LoadDatabase();

			foreach (Track track in ipod.Tracks)
				Console.WriteLine("Track {0}: {1} / {2} / {3}, {4} artwork formats", track.DBId, track.Title, track.Artist, track.Album, track.Artwork.Count);
			foreach (Playlist playlist in ipod.Playlists)
			{
				Console.WriteLine("Playlist {0}:", playlist.Name);
				foreach (Track track in playlist.TrackRefs)
					Console.WriteLine("  {0}", track.Title);
			}
			foreach (ImageAlbum album in artwork.Albums)
				Console.WriteLine("Album {0}: {1} images", album.Name, album.Images.Count());

			if (args.Length > 0 && args[0] == "sync") Sync(ipod, args);
			return 0;
		}
		catch (Exception exception)
		{
			Console.WriteLine(exception.Message);
			return 1;
		}
	}

	/// <summary>
	/// Moves the tracks and playlists named by "delete-track ID" / "delete-playlist ID" into the session's
	/// deleted lists, then writes the device's SQLite databases.
	/// </summary>
	private static void Sync(IPod ipod, string[] args)
	{
		// Walks the arguments in pairs from index 1. For "sync delete-track 5 delete-playlist 7"
		// (length 5) it visits i = 1 and i = 3, and an unpaired last token or an unknown keyword
		// is skipped.
		for (int i = 1; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "delete-track")
			{
				// A non-numeric ID throws from Parse, and Main catches it and returns exit code 1.
				Track track = ipod.Tracks.Find(candidate => candidate.DBId == long.Parse(args[i + 1]));
				ipod.Tracks.Remove(track);
				ipod.GetSession().GetDeletedTracks().Add(track);
			}
			else if (args[i] == "delete-playlist")
			{
				Playlist playlist = ipod.Playlists.Find(candidate => candidate.GetDbId() == ulong.Parse(args[i + 1]));
				ipod.Playlists.Remove(playlist);
				ipod.GetSession().GetDeletedPlaylists().Add(playlist);
			}
		}

		// Tracks and playlists are written before the checksum file, and the push to the device
		// comes last.
		ITunesDatabaseReader writer = new ITunesDatabaseReader(ipod);
		writer.WriteTracks(ipod.Tracks);
		writer.WritePlaylists(ipod.Playlists);
		writer.WriteChecksumFile();
		writer.CloseAndPushToDevice();
		Console.WriteLine("Synced.");
	}
}
