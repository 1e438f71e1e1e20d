using System.Collections.Generic;
using System.IO;

using CALMETIX;
using CALMETIX.Parsers.Artwork;
using CALMETIX.Parsers.iTunesDB;
using CALMETIX.Utilities;

/// <summary>
/// A task that reads one database file of the device.
/// </summary>
internal abstract class DeviceTaskBase
{
	protected readonly IPod m_ipod;

	protected DeviceTaskBase(IPod ipod, string filePath, string databaseName)
	{
		m_ipod = ipod;
		FilePath = filePath;
		DatabaseName = databaseName;
	}

	/// <summary>
	/// The database's path on the device.
	/// </summary>
	protected string FilePath { get; private set; }

	protected string DatabaseName { get; private set; }

	public abstract void LoadDatabase();

	/// <summary>
	/// Reads the database file from the device and parses it into the element.
	/// </summary>
	protected void RebuildElement(BaseDatabaseElement element)
	{
		string localPath = Path.GetTempFileName();
		try
		{
			m_ipod.FileSystem.CopyFileFromDevice(FilePath, localPath);
			element.Read(File.ReadAllBytes(localPath), 0);
		}
		finally
		{
			File.Delete(localPath);
		}
	}
}

internal sealed partial class ITunesDatabaseLoader
{
	private iTunesDBRoot m_root;
	private List<Track> m_trackDataset;
	private PlaylistListElement m_playlistDataset;

	/// <summary>
	/// Loads the device's iTunesCDB when it has one, else its iTunesDB.
	/// </summary>
	public ITunesDatabaseLoader(IPod ipod)
		: base(ipod, ipod.FileSystem.ITunesFolderPath + (ipod.FileSystem.FileExists(ipod.FileSystem.ITunesFolderPath + "/iTunesCDB") ? "/iTunesCDB" : "/iTunesDB"), "iTunesDB")
	{
	}

	public List<Track> Tracks
	{
		get { return m_trackDataset; }
	}

	public List<Playlist> Playlists
	{
		get { return m_playlistDataset.GetPlaylists(); }
	}
}

internal sealed partial class ArtworkDatabaseWriter
{
	private ArtworkDBRoot m_artdbRoot;
	private ArtworkImageDatabase m_imagesMhsd;
	private List<ArtworkFileElement> m_filesMhsd;

	public ArtworkDatabaseWriter(IPod ipod) : base(ipod, ipod.FileSystem.ArtworkFolderPath + "/ArtworkDB", "ArtworkDB")
	{
	}

	/// <summary>
	/// The image whose song dbid is the track's dbid, or null.
	/// </summary>
	private IPodImage FindImageForTrack(Track track)
	{
		return m_imagesMhsd.GetImages().Find(image => image.SongDbId == track.DBId);
	}
}

internal sealed partial class ArtworkDatabaseLoader
{
	private ArtworkDBRoot m_artdbRoot;
	private PlaylistIndexElement m_albumList;

	public ArtworkDatabaseLoader(IPod ipod) : base(ipod, ipod.FileSystem.ArtworkFolderPath + "/ArtworkDB", "ArtworkDB")
	{
	}

	/// <summary>
	/// The ArtworkDB's albums; none when it was not loaded.
	/// </summary>
	public List<ImageAlbum> Albums
	{
		get { return m_albumList == null ? new List<ImageAlbum>() : m_albumList.GetAlbums(); }
	}
}
