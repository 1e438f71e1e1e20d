using System;
using System.Diagnostics;
using System.Windows.Forms;

using CALMETIX.Parsers.iTunesDB;

/// <summary>
/// Loads an iPod iTunesDB file
/// </summary>
internal sealed partial class ITunesDatabaseLoader : DeviceTaskBase
{
	/// <summary>
	/// Loads the iTunesDB and gets its track and playlist lists
	/// </summary>
	/// <exception cref="CALMETIX.Exceptions.InvalidIPodDriveException">Thrown when the iTunesDB is missing or empty</exception>
	/// <exception cref="CALMETIX.Exceptions.ITunesLockException">Thrown when there is a thread holding a lock on iTunesDB</exception>
	public override void LoadDatabase()
	{
		if (!m_ipod.FileSystem.FileExists(FilePath))
		{
			throw new CALMETIX.Exceptions.InvalidIPodDriveException("iTunesDB doesn't exist in " + FilePath);
		}

		// An empty iTunesDB is rejected like a missing one, since there is nothing to parse.
		if (m_ipod.FileSystem.GetFileLength(FilePath) == 0)
		{
			throw new CALMETIX.Exceptions.InvalidIPodDriveException(FilePath + " is empty");
		}

		// A leftover lock file is removed before loading; if it cannot be deleted, loading stops
		// with ITunesLockException.
		if (m_ipod.FileSystem.FileExists(m_ipod.FileSystem.ITunesLockPath))
		{
			//try to delete
			try
			{
				m_ipod.FileSystem.DeleteFile(m_ipod.FileSystem.ITunesLockPath);
			}
			catch (System.Exception)
			{
				throw new CALMETIX.Exceptions.ITunesLockException(m_ipod.FileSystem.ITunesLockPath);
			}
		}

		// Show a progress window while loading
		ProgressWindow splash = null;
		if (!CALMETIX.CALMETIX.IsWaitFormSuppressed())
		{
			splash = new ProgressWindow();
			splash.Show();
			// DoEvents lets the progress window paint before the synchronous parse blocks the UI
			// thread.
			Application.DoEvents();
		}
		try
		{
			// Files ending in iTunesCDB are read with a different root type; the choice is by name
			// only.
			if (FilePath.EndsWith("iTunesCDB"))
			{
				m_root = new PlainDatabaseRoot();
			}
			else
			{
				m_root = new iTunesDBRoot();
			}
			RebuildElement(m_root);
			Trace.WriteLine(t.he(-1842942759) + DatabaseName + t.he(-1842942733) + m_root.VersionNumber);

			// Get first child
			TrackListElement trackList = (TrackListElement)m_root.GetDatasetOfType(PlaylistKind.TrackList).GetElement();
			m_trackDataset = trackList.GetTrackList();

			m_playlistDataset = m_root.GetPlaylistList();
			// Playlist tracks are resolved after the track list is loaded, so this order must stay.
			m_playlistDataset.BuildPlaylistTracks();
		}
		finally
		{
			if (splash != null) splash.CloseWindow();
		}
	}
}
