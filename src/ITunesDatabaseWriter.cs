/*
 * Keeps working copies of the device's three SQLite databases in the session's working folder and
 * writes track and playlist changes into them. The constructor copies the files from the device
 * when no library copy exists yet, then opens one connection per file. CloseAndPushToDevice closes
 * the connections and copies the changed files back, so it belongs after the writes. WriteTracks
 * and WritePlaylists each diff the given objects against stored rows inside a transaction on the
 * library connection. Deleting tracks sets locationsChanged, which controls both pushing the
 * locations file and WriteChecksumFile.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

using CALMETIX;
using CALMETIX.Parsers.iTunesDB;

/// <summary>
/// Writes tracks and playlists to the SQLite databases of the device.
/// </summary>
internal partial class ITunesDatabaseWriter
{
	/// <summary>
	/// The next free ids start at 1 and the name index starts empty; the derived reader's
	/// LoadFromDatabase replaces them with values read from the databases.
	/// </summary>
	protected Dictionary<string, int> nameIndex = new Dictionary<string, int>();
	protected int nextTrackIndex = 1;
	protected int nextStringIndex = 1;
	protected int nextAlbumIndex = 1;
	protected long nextTrackDbId = 1L;
	protected long nextPlaylistDbId = 1L;

	/// <summary>
	/// Copies the databases from the device (if no local copy exists) and opens them.
	/// </summary>
	/// <param name="ipod">The device to write to.</param>
	public ITunesDatabaseWriter(IPod ipod)
	{
		device = ipod;
		Trace.WriteLine(t.he(-1842961830));
		Initialize();
		libraryPath = Path.Combine(ipod.GetSession().GetWorkingFolder(), t.he(-1842961902));
		locationsPath = Path.Combine(ipod.GetSession().GetWorkingFolder(), t.he(-1842961919));
		extrasPath = Path.Combine(ipod.GetSession().GetWorkingFolder(), t.he(-1842961862));

		// Only the library copy is checked; if it exists, none of the three files is copied again.
		if (!File.Exists(libraryPath))
		{
			device.FileSystem.CopyFileFromDevice(device.FileSystem.ITunesFolderPath + t.he(-1842961879), libraryPath);
			device.FileSystem.CopyFileFromDevice(device.FileSystem.ITunesFolderPath + t.he(-1842961679), locationsPath);
			device.FileSystem.CopyFileFromDevice(device.FileSystem.ITunesFolderPath + t.he(-1842961761), extrasPath);
		}

		// All three connections stay open until CloseAndPushToDevice.
		libraryConnection = new SQLiteConnection(t.he(-1842961753) + libraryPath + t.he(-1842962086));
		libraryConnection.Open();
		locationsConnection = new SQLiteConnection(t.he(-1842961753) + locationsPath + t.he(-1842962086));
		locationsConnection.Open();
		extrasConnection = new SQLiteConnection(t.he(-1842961753) + extrasPath + t.he(-1842962086));
		extrasConnection.Open();
		Trace.WriteLine(t.he(-1842962104));
	}

	/// <summary>
	/// Closes the databases and copies the changed ones back to the device.
	/// </summary>
	public void CloseAndPushToDevice()
	{
		Trace.WriteLine(t.he(-1842962124));
		// The connections are closed and disposed before copying, so the database files are no
		// longer held open.
		libraryConnection.Close();
		locationsConnection.Close();
		extrasConnection.Close();
		libraryConnection.Dispose();
		locationsConnection.Dispose();
		extrasConnection.Dispose();
		Thread.Sleep(200);

		// The library file is copied back unconditionally; locations and extras are copied only
		// when their flags are set.
		device.FileSystem.CopyFileToDevice(libraryPath, device.FileSystem.ITunesFolderPath + t.he(-1842961879));
		Trace.WriteLine(t.he(-1842961960));
		if (locationsChanged)
		{
			device.FileSystem.CopyFileToDevice(locationsPath, device.FileSystem.ITunesFolderPath + t.he(-1842961679));
			Trace.WriteLine(t.he(-1842961949));
		}
		if (extrasChanged)
		{
			device.FileSystem.CopyFileToDevice(extrasPath, device.FileSystem.ITunesFolderPath + t.he(-1842961761));
			Trace.WriteLine(t.he(-1842962040));
		}
		Trace.WriteLine(t.he(-1842962349));
	}

	/// <summary>
	/// Inserts new tracks, updates existing ones and deletes removed ones.
	/// </summary>
	/// <param name="tracks">The tracks to write.</param>
	public void WriteTracks(List<Track> tracks)
	{
		Trace.WriteLine(t.he(-1842956617));
		// Existing ids and names are reloaded first, so new rows get ids after those already
		// stored.
		LoadFromDatabase();

		// One update command with its parameters is built once and refilled for each existing
		// track.
		SQLiteCommand updateCommand = CreateUpdateTrackCommand();
		updateCommand.Parameters.AddRange(CreateTrackParameters().ToArray());
		updateCommand.Connection = libraryConnection;

		using (SQLiteTransaction transaction = libraryConnection.BeginTransaction())
		{
			SQLiteCommand existsCommand = new SQLiteCommand(t.he(-1842956992), libraryConnection);
			existsCommand.Parameters.Add(new SQLiteParameter(t.he(-1842960372)));

			foreach (Track track in tracks)
			{
				existsCommand.Parameters[t.he(-1842960372)].Value = track.DBId;
				// SQLite returns integer scalars as Int64, hence the cast to long. Zero means the
				// DBId is not stored yet, so the track is inserted.
				if ((long)existsCommand.ExecuteScalar() <= 0)
				{
					InsertTrack(track);
				}
				else
				{
					SetTrackParameters(updateCommand, track);
					updateCommand.ExecuteNonQuery();
				}
			}
			existsCommand.Dispose();

			// Deletions and related-table updates run before Commit. If anything throws, the using
			// block disposes the uncommitted transaction and the library changes are rolled back.
			DeleteRemovedTracks();
			UpdateRelatedTables();
			transaction.Commit();
		}
		updateCommand.Dispose();

		// Only trackInsertCommand is tested. The album and artist insert commands are disposed
		// with it, and all three are reset to null.
		if (trackInsertCommand != null)
		{
			trackInsertCommand.Dispose();
			trackInsertCommand = null;
			albumInsertCommand.Dispose();
			albumInsertCommand = null;
			artistInsertCommand.Dispose();
			artistInsertCommand = null;
		}
		Trace.WriteLine(t.he(-1842957039));
	}

	/// <summary>
	/// Deletes the tracks that were removed from the device.
	/// </summary>
	private void DeleteRemovedTracks()
	{
		Trace.WriteLine(t.he(-1842957721));
		// The locations command runs on its own connection, outside the library transaction opened
		// by WriteTracks.
		SQLiteCommand locationsCommand = new SQLiteCommand(t.he(-1842957770), locationsConnection);
		SQLiteCommand libraryCommand = new SQLiteCommand(t.he(-1842957631), libraryConnection);
		locationsCommand.Parameters.Add(new SQLiteParameter(t.he(-1842960372)));
		libraryCommand.Parameters.Add(new SQLiteParameter(t.he(-1842960372)));

		// Each deleted track is removed from both databases by DBId and marks locations as
		// changed. That flag later triggers the file push and the checksum.
		foreach (Track track in device.GetSession().GetDeletedTracks())
		{
			libraryCommand.Parameters[t.he(-1842960372)].Value = track.DBId;
			locationsCommand.Parameters[t.he(-1842960372)].Value = track.DBId;
			libraryCommand.ExecuteNonQuery();
			locationsCommand.ExecuteNonQuery();
			Trace.WriteLine(t.he(-1842958036) + track.Title + t.he(-1842957857));
			locationsChanged = true;
		}

		libraryCommand.Dispose();
		locationsCommand.Dispose();
		Trace.WriteLine(t.he(-1842957829));
	}

	/// <summary>
	/// Inserts or renames the playlists, updates their track lists and deletes removed playlists.
	/// </summary>
	/// <param name="playlists">The playlists to write.</param>
	public void WritePlaylists(List<Playlist> playlists)
	{
		Trace.WriteLine(t.he(-1842954621));
		SQLiteCommand selectTracksCommand = new SQLiteCommand(t.he(-1842954925), libraryConnection);
		selectTracksCommand.Parameters.Add(new SQLiteParameter(t.he(-1842960372)));

		SQLiteCommand addTrackCommand = new SQLiteCommand(t.he(-1842954987), libraryConnection);
		addTrackCommand.Parameters.Add(new SQLiteParameter(t.he(-1842957283)));
		addTrackCommand.Parameters.Add(new SQLiteParameter(t.he(-1842954758)));

		SQLiteCommand removeTrackCommand = new SQLiteCommand(t.he(-1842954769), libraryConnection);
		removeTrackCommand.Parameters.Add(new SQLiteParameter(t.he(-1842957283)));
		removeTrackCommand.Parameters.Add(new SQLiteParameter(t.he(-1842954758)));

		using (SQLiteTransaction transaction = libraryConnection.BeginTransaction())
		{
			foreach (Playlist playlist in playlists)
			{
				long count = 0L;
				using (SQLiteCommand countCommand = new SQLiteCommand(t.he(-1842955187), libraryConnection))
				{
					// A count of zero means the playlist id is not stored yet, so it is inserted;
					// otherwise only its name is updated.
					countCommand.Parameters.AddWithValue(t.he(-1842960372), (long)playlist.GetDbId());
					count = (long)countCommand.ExecuteScalar();
				}

				if (count == 0L)
				{
					InsertPlaylist(playlist);
				}
				else
				{
					using (SQLiteCommand renameCommand = new SQLiteCommand(t.he(-1842955257), libraryConnection))
					{
						renameCommand.Parameters.AddWithValue(t.he(-1842960372), (long)playlist.GetDbId());
						renameCommand.Parameters.AddWithValue(t.he(-1842954641), playlist.Name);
						renameCommand.ExecuteNonQuery();
					}
				}

				List<long> storedTrackIds = new List<long>();
				selectTracksCommand.Parameters[t.he(-1842960372)].Value = (long)playlist.GetDbId();
				using (SQLiteDataReader reader = selectTracksCommand.ExecuteReader())
				{
					while (reader.Read())
					{
						storedTrackIds.Add(reader.GetInt64(0));
					}
				}

				// Track lists are diffed against the stored rows. For example, stored 1, 2, 3
				// against TrackRefs 2, 3, 4 adds 4 and removes 1, leaving 2 and 3 untouched.
				List<long> changedTrackIds = new List<long>();
				foreach (Track track in playlist.TrackRefs)
				{
					if (!storedTrackIds.Contains(track.DBId))
					{
						changedTrackIds.Add(track.DBId);
					}
				}
				if (changedTrackIds.Count > 0)
				{
					addTrackCommand.Parameters[t.he(-1842954758)].Value = (long)playlist.GetDbId();
					foreach (long trackId in changedTrackIds)
					{
						addTrackCommand.Parameters[t.he(-1842957283)].Value = trackId;
						addTrackCommand.ExecuteNonQuery();
					}
				}

				changedTrackIds.Clear();
				foreach (long trackId in storedTrackIds)
				{
					if (!playlist.ContainsTrack(trackId))
					{
						changedTrackIds.Add(trackId);
					}
				}
				if (changedTrackIds.Count > 0)
				{
					removeTrackCommand.Parameters[t.he(-1842954758)].Value = (long)playlist.GetDbId();
					foreach (long trackId in changedTrackIds)
					{
						removeTrackCommand.Parameters[t.he(-1842957283)].Value = trackId;
						removeTrackCommand.ExecuteNonQuery();
					}
				}
			}

			selectTracksCommand.Dispose();
			addTrackCommand.Dispose();
			removeTrackCommand.Dispose();

			SQLiteCommand deletePlaylistCommand = new SQLiteCommand(t.he(-1842955048), libraryConnection);
			deletePlaylistCommand.Parameters.Add(new SQLiteParameter(t.he(-1842954758)));
			// Playlists deleted in the session are removed last, within the same transaction as
			// the updates.
			foreach (Playlist playlist in device.GetSession().GetDeletedPlaylists())
			{
				deletePlaylistCommand.Parameters[t.he(-1842954758)].Value = (long)playlist.GetDbId();
				deletePlaylistCommand.ExecuteNonQuery();
			}
			deletePlaylistCommand.Dispose();

			transaction.Commit();
		}
		Trace.WriteLine(t.he(-1842955437));
	}

	/// <summary>
	/// Writes the checksum file for the changed locations database to the device.
	/// </summary>
	public void WriteChecksumFile()
	{
		// When no locations rows were deleted, no checksum file is written.
		if (!locationsChanged)
		{
			return;
		}
		Trace.WriteLine(t.he(-1842955345));

		SHA1 sha1 = SHA1.Create();
		BinaryReader reader = new BinaryReader(File.Open(locationsPath, FileMode.Open));
		// The buffer holds one 20-byte SHA-1 per full 1024-byte block; a 4096-byte file gives 4
		// blocks and an 80-byte array.
		byte[] blockHashes = new byte[reader.BaseStream.Length / 1024L * 20L];
		int hashOffset = 0;
		byte[] block, blockHash;
		// Each pass hashes one block, and the loop continues only while another full 1024-byte
		// block remains unread.
		do
		{
			block = reader.ReadBytes(1024);
			blockHash = sha1.ComputeHash(block);
			Array.Copy(blockHash, 0, blockHashes, hashOffset, 20);
			hashOffset += 20;
		} while (reader.BaseStream.Position + 1024L <= reader.BaseStream.Length);

		// The file hash is the SHA-1 of the concatenated block hashes.
		byte[] fileHash = sha1.ComputeHash(blockHashes);
		reader.Close();

		// The signature combines that hash with the serial number parsed from the device info XML.
		byte[] signature = ChecksumCalculator.CalculateSignature(fileHash, device.DeviceInfo.SerialNumberForHashing);

		string tempFile = Path.GetTempFileName();
		// The output is written in this order: the signature, then the 20-byte file hash, then all
		// block hashes.
		BinaryWriter writer = new BinaryWriter(File.Open(tempFile, FileMode.Create));
		writer.Write(signature);
		writer.Write(fileHash);
		writer.Write(blockHashes);
		writer.Close();

		device.FileSystem.CopyFileToDevice(tempFile, device.FileSystem.ITunesFolderPath + t.he(-1842955664));
		File.Delete(tempFile);
		Trace.WriteLine(t.he(-1842955747));
	}
}
