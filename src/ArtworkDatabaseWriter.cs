using System.Diagnostics;
using System.IO;

using CALMETIX.Parsers.iTunesDB;
using CALMETIX.Parsers.Artwork;

/// <summary>
/// Represents an object that loads the ArtworkDB and assigns its artwork to the tracks.
/// </summary>
internal sealed partial class ArtworkDatabaseWriter : DeviceTaskBase
{
	/// <summary>
	/// Overridden.  Creates the ArtworkDB if it is missing, loads it and adds the stored artwork to the tracks.
	/// </summary>
	public override void LoadDatabase()
	{
		string tempPath;
		if (!m_ipod.FileSystem.FileExists(FilePath))
		{
			// A device with no supported artwork formats gets no ArtworkDB created, and loading
			// stops without touching tracks.
			if (m_ipod.DeviceInfo.SupportedArtworkFormats.Count > 0)
			{
				Trace.WriteLine(t.he(-1842969991));
				// The empty database is staged in a local temp file because the device is written
				// only through CopyFileToDevice.
				tempPath = Path.GetTempFileName();
				File.WriteAllBytes(tempPath, DefaultArtworkData.GetEmptyDatabase());
				// The artwork folder must exist before the copy, since a fresh device may lack it.
				try
				{
					m_ipod.FileSystem.CreateDirectory(m_ipod.FileSystem.ArtworkFolderPath);
					m_ipod.FileSystem.CopyFileToDevice(tempPath, FilePath);
				}
				finally
				{
					File.Delete(tempPath);
				}
			}
			else
			{
				return;
			}
		}

		m_artdbRoot = new ArtworkDBRoot();

		RebuildElement(m_artdbRoot);
		Trace.WriteLine(t.he(-1842970061) + DatabaseName);

		// Get a reference to the image list
		m_imagesMhsd = ((ArtworkImageRootElement)m_artdbRoot.GetDatasetOfType(ArtworkTableKind.Images).GetElement()).GetImageLists();
		// Get a reference to the file list
		m_filesMhsd = ((ArtworkTableElement)m_artdbRoot.GetDatasetOfType(ArtworkTableKind.Files).GetElement()).GetFileLists();

		// Add the stored artwork formats to the tracks
		IPodImage image;
		// Tracks without a matching image keep their current artwork list; formats are appended,
		// not replaced, so calling this twice would add duplicates.
		foreach (Track track in m_ipod.Tracks)
		{
			image = FindImageForTrack(track);
			if (image != null)
			{
				foreach (IPodImageFormat format in image.ImageFormats)
				{
					track.Artwork.Add(format);
				}
			}
		}
	}
}
