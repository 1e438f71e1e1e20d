/*
 * Reads what the device's SQLite databases already hold before new rows are written. Six queries
 * run: one on the locations connection and five on the library connection. Together they fill the
 * album, track, playlist, extra and track-parent record lists and the name-to-id index. Each query
 * also sets the next free id for its table. The connections are opened by the base writer's
 * constructor, and WriteTracks calls this load before any insert.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;

using CALMETIX;

/// <summary>
/// Reads the existing records and next free ids from the SQLite databases of the device.
/// </summary>
internal sealed class ITunesDatabaseReader : ITunesDatabaseWriter
{
	/// <summary>
	/// Opening the databases is left to the base constructor; records are loaded later, in
	/// LoadFromDatabase.
	/// </summary>
	public ITunesDatabaseReader(IPod ipod) : base(ipod)
	{
	}

	/// <summary>
	/// Loads the existing records and the next free ids.
	/// </summary>
	protected override void LoadFromDatabase()
	{
		// The record lists are recreated on each load, but nameIndex is kept and only added to.
		albumRecords = new List<IdNameRecord>();
		trackRecords = new List<IdNameRecord>();
		trackParentRecords = new List<IdNameParentRecord>();
		playlistRecords = new List<IdNameRecord>();
		extraRecords = new List<IdNameRecord>();

		Trace.WriteLine(t.he(-1842955560));
		using (SQLiteCommand command = new SQLiteCommand(t.he(-1842962315), locationsConnection))
		{
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					// Column 0 is the id and column 1 the name. Rows with a null name are left out
					// of the list but still advance the next id.
					int id = reader.GetInt32(0);
					if (!reader.IsDBNull(1))
					{
						IdNameRecord record = new IdNameRecord();
						record.SetId(id);
						record.SetName(reader.GetString(1));
						albumRecords.Add(record);
					}
					// The next id is one past the last row read; for example, rows 3, 7, 5 give 6.
					// It is one past the highest id only when rows arrive in ascending order. With
					// no rows, the previous value stays.
					nextAlbumIndex = id + 1;
				}
			}
		}

		Trace.WriteLine(t.he(-1842955532));
		using (SQLiteCommand command = new SQLiteCommand(t.he(-1842962418), libraryConnection))
		{
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = reader.GetInt32(0);
					if (!reader.IsDBNull(1))
					{
						IdNameRecord record = new IdNameRecord();
						record.SetId(id);
						record.SetName(reader.GetString(1));
						trackRecords.Add(record);
					}
					nextTrackIndex = id + 1;
				}
			}
		}

		Trace.WriteLine(t.he(-1842955543));
		using (SQLiteCommand command = new SQLiteCommand(t.he(-1842955641), libraryConnection))
		{
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					// Playlist ids are read as 64-bit values, unlike the 32-bit album and track
					// ids above.
					long id = reader.GetInt64(0);
					if (!reader.IsDBNull(1))
					{
						IdNameRecord record = new IdNameRecord();
						record.SetId(id);
						record.SetName(reader.GetString(1));
						playlistRecords.Add(record);
					}
					nextPlaylistDbId = id + 1L;
				}
			}
		}

		Trace.WriteLine(t.he(-1842955944));
		using (SQLiteCommand command = new SQLiteCommand(t.he(-1842955913), libraryConnection))
		{
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					long id = reader.GetInt64(0);
					if (!reader.IsDBNull(1))
					{
						IdNameRecord record = new IdNameRecord();
						record.SetId(id);
						record.SetName(reader.GetString(1));
						extraRecords.Add(record);
					}
					nextExtraId = id + 1L;
				}
			}
		}

		Trace.WriteLine(t.he(-1842956023));
		using (SQLiteCommand command = new SQLiteCommand(t.he(-1842962196), libraryConnection))
		{
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					long id = reader.GetInt64(0);
					// Here the name is column 2, and column 1 holds the parent id.
					if (!reader.IsDBNull(2))
					{
						IdNameParentRecord record = new IdNameParentRecord();
						record.SetId(id);
						record.SetParentId(reader.GetInt64(1));
						record.SetName(reader.GetString(2));
						trackParentRecords.Add(record);
					}
					nextTrackDbId = id + 1L;
				}
			}
		}

		Trace.WriteLine(t.he(-1842955971));
		using (SQLiteCommand command = new SQLiteCommand(t.he(-1842962261), libraryConnection))
		{
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = reader.GetInt32(0);
					if (!reader.IsDBNull(1))
					{
						// Dictionary.Add throws on a name already present in the index.
						nameIndex.Add(reader.GetString(1), id);
					}
					nextStringIndex = id + 1;
				}
			}
		}
	}
}
