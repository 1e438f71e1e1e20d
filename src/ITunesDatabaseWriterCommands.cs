/*
 * Writes tracks, albums, artists and playlists into three SQLite databases (library, locations,
 * extras) and keeps in-memory records of the rows it inserts. Initialize has to run first, because
 * InsertTrack searches and adds to the record lists it creates. InsertTrack reuses its insert
 * commands and looks albums and artists up by name, so each name gets one row and one id per run.
 * The changed flags tell later steps whether the locations and extras databases were modified.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

using CALMETIX;
using CALMETIX.Parsers.iTunesDB;

internal abstract partial class ITunesDatabaseWriter
{
	protected readonly IPod device;
	protected readonly string libraryPath;
	protected readonly string locationsPath;
	protected readonly string extrasPath;
	protected readonly SQLiteConnection libraryConnection;
	protected readonly SQLiteConnection locationsConnection;
	protected readonly SQLiteConnection extrasConnection;
	/// <summary>
	/// Set when InsertTrack adds an album row to the locations database.
	/// </summary>
	protected bool locationsChanged;
	/// <summary>
	/// Set only when UpdateRelatedTables actually deletes a row.
	/// </summary>
	protected bool extrasChanged;
	/// <summary>
	/// albumRecords is searched by name in InsertTrack, so each album name is inserted at most
	/// once.
	/// </summary>
	protected List<IdNameRecord> albumRecords;
	protected List<IdNameRecord> trackRecords;
	protected List<IdNameParentRecord> trackParentRecords;
	protected List<IdNameRecord> playlistRecords;
	protected List<IdNameRecord> extraRecords;
	protected long nextExtraId = 1L;
	/// <summary>
	/// These three commands are created together on the first InsertTrack and reused afterwards;
	/// only their parameter values change.
	/// </summary>
	private SQLiteCommand trackInsertCommand;
	private SQLiteCommand albumInsertCommand;
	private SQLiteCommand artistInsertCommand;

	/// <summary>
	/// Reads the existing records and the next free ids from the databases.
	/// </summary>
	protected abstract void LoadFromDatabase();

	/// <summary>
	/// Creates the record lists and the working folder that holds the local copies of the databases.
	/// </summary>
	private void Initialize()
	{
		// Each call replaces the lists with empty ones, which drops records from an earlier
		// Initialize.
		albumRecords = new List<IdNameRecord>();
		trackRecords = new List<IdNameRecord>();
		trackParentRecords = new List<IdNameParentRecord>();
		playlistRecords = new List<IdNameRecord>();
		extraRecords = new List<IdNameRecord>();
		Helpers.EnsureDirectoryExists(new DirectoryInfo(device.GetSession().GetWorkingFolder()));
	}

	private SQLiteCommand CreateUpdateTrackCommand()
	{
		// The command has no connection attached. Its parameters match CreateTrackParameters, so
		// SetTrackParameters can fill it.
		return new SQLiteCommand("UPDATE item SET title = @title WHERE pid = @pid");
	}

	private List<SQLiteParameter> CreateTrackParameters()
	{
		// Only @pid and @title. InsertTrack adds @id, @album_id and @artist_id itself.
		return new List<SQLiteParameter> { new SQLiteParameter("@pid"), new SQLiteParameter("@title") };
	}

	private void SetTrackParameters(SQLiteCommand command, Track track)
	{
		// The pid column holds the track's dbid. The row's own id comes from nextTrackIndex.
		command.Parameters["@pid"].Value = track.DBId;
		command.Parameters["@title"].Value = track.Title;
	}

	/// <summary>
	/// Inserts the track with its album (in the locations database) and its artist, each found by name
	/// or inserted with the next free id.
	/// </summary>
	private void InsertTrack(Track track)
	{
		if (trackInsertCommand == null)
		{
			trackInsertCommand = new SQLiteCommand("INSERT INTO item (id, pid, title, album_id, artist_id) VALUES (@id, @pid, @title, @album_id, @artist_id)", libraryConnection);
			trackInsertCommand.Parameters.AddRange(CreateTrackParameters().ToArray());
			trackInsertCommand.Parameters.Add(new SQLiteParameter("@id"));
			trackInsertCommand.Parameters.Add(new SQLiteParameter("@album_id"));
			trackInsertCommand.Parameters.Add(new SQLiteParameter("@artist_id"));
			// Albums go to the "album" table of the locations database, and artists to the
			// "string" table of the library database.
			albumInsertCommand = CreateNameInsertCommand("album", locationsConnection);
			artistInsertCommand = CreateNameInsertCommand("string", libraryConnection);
		}

		// The match is by exact name. If two tracks have album "X" and nextAlbumIndex is 5, the
		// first inserts id 5 and moves the counter to 6, and the second reuses 5.
		IdNameRecord album = albumRecords.Find(record => record.GetName() == track.Album);
		if (album == null)
		{
			album = new IdNameRecord();
			album.SetId(nextAlbumIndex++);
			album.SetName(track.Album);
			InsertName(albumInsertCommand, album.GetId(), track.Album);
			albumRecords.Add(album);
			locationsChanged = true;
		}

		// A null artist becomes "", because a dictionary key cannot be null and TryGetValue would
		// throw.
		string artist = track.Artist ?? string.Empty;
		int artistId;
		if (!nameIndex.TryGetValue(artist, out artistId))
		{
			artistId = nextStringIndex++;
			InsertName(artistInsertCommand, artistId, artist);
			nameIndex.Add(artist, artistId);
		}

		IdNameRecord trackRecord = new IdNameRecord();
		trackRecord.SetId(nextTrackIndex++);
		trackRecord.SetName(track.Title);
		SetTrackParameters(trackInsertCommand, track);
		trackInsertCommand.Parameters["@id"].Value = trackRecord.GetId();
		trackInsertCommand.Parameters["@album_id"].Value = album.GetId();
		trackInsertCommand.Parameters["@artist_id"].Value = artistId;
		trackInsertCommand.ExecuteNonQuery();
		trackRecords.Add(trackRecord);
	}

	private static SQLiteCommand CreateNameInsertCommand(string table, SQLiteConnection connection)
	{
		// The table name is concatenated into the SQL because a parameter cannot name a table.
		// Here it is called only with literal names.
		SQLiteCommand command = new SQLiteCommand("INSERT INTO " + table + " (id, name) VALUES (@id, @name)", connection);
		command.Parameters.Add(new SQLiteParameter("@id"));
		command.Parameters.Add(new SQLiteParameter("@name"));
		return command;
	}

	private static void InsertName(SQLiteCommand command, long id, string name)
	{
		command.Parameters["@id"].Value = id;
		command.Parameters["@name"].Value = name;
		command.ExecuteNonQuery();
	}

	/// <summary>
	/// Removes the extras of the deleted tracks from the extras database.
	/// </summary>
	private void UpdateRelatedTables()
	{
		// One command is reused for every deleted track. ExecuteNonQuery returns the number of
		// affected rows, so a track with no extras leaves extrasChanged unchanged.
		using (SQLiteCommand command = new SQLiteCommand("DELETE FROM extra WHERE pid = @pid", extrasConnection))
		{
			command.Parameters.Add(new SQLiteParameter("@pid"));
			foreach (Track track in device.GetSession().GetDeletedTracks())
			{
				command.Parameters["@pid"].Value = track.DBId;
				if (command.ExecuteNonQuery() > 0) extrasChanged = true;
			}
		}
	}

	private void InsertPlaylist(Playlist playlist)
	{
		using (SQLiteCommand command = new SQLiteCommand("INSERT INTO container (pid, name) VALUES (@pid, @name)", libraryConnection))
		{
			// The ulong dbid is cast to long, which keeps its bits, so values above long.MaxValue
			// are stored as negative numbers.
			command.Parameters.AddWithValue("@pid", (long)playlist.GetDbId());
			command.Parameters.AddWithValue("@name", playlist.Name);
			command.ExecuteNonQuery();
		}
		IdNameRecord record = new IdNameRecord();
		// Unlike track records, a playlist record's id is its dbid and not a counter value.
		record.SetId((long)playlist.GetDbId());
		record.SetName(playlist.Name);
		playlistRecords.Add(record);
	}
}

/// <summary>
/// A row of the device's databases: its id and name.
/// </summary>
internal class IdNameRecord
{
	private long m_id;
	private string m_name;

	public long GetId()
	{
		return m_id;
	}

	public void SetId(long id)
	{
		m_id = id;
	}

	public string GetName()
	{
		return m_name;
	}

	public void SetName(string name)
	{
		m_name = name;
	}
}

/// <summary>
/// A row with its id, name and the id of its parent row.
/// </summary>
internal class IdNameParentRecord : IdNameRecord
{
	private long m_parentId;

	public void SetParentId(long parentId)
	{
		m_parentId = parentId;
	}
}
