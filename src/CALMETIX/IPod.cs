using System.Collections.Generic;
using System.IO;

using CALMETIX.IPodDevice.FileSystems;
using CALMETIX.Parsers.iTunesDB;

namespace CALMETIX
{
	/// <summary>
	/// A connected device: its file system, its device info and its library.
	/// </summary>
	internal class IPod
	{
		private readonly Session m_session = new Session();

		public IPod(DeviceFileSystem fileSystem)
		{
			FileSystem = fileSystem;
			Tracks = new List<Track>();
			Playlists = new List<Playlist>();
		}

		public DeviceFileSystem FileSystem { get; private set; }

		public IDeviceInfo DeviceInfo { get; set; }

		public List<Track> Tracks { get; set; }

		public List<Playlist> Playlists { get; set; }

		public Session GetSession()
		{
			return m_session;
		}
	}

	/// <summary>
	/// The changes of one run that the device's databases must follow.
	/// </summary>
	internal class Session
	{
		private readonly List<Track> m_deletedTracks = new List<Track>();
		private readonly List<Playlist> m_deletedPlaylists = new List<Playlist>();

		/// <summary>
		/// The local folder that holds the copies of the device's databases.
		/// </summary>
		public string GetWorkingFolder()
		{
			return Path.Combine(ConfigPaths.GetConfigFolder(), "Session");
		}

		public List<Track> GetDeletedTracks()
		{
			return m_deletedTracks;
		}

		public List<Playlist> GetDeletedPlaylists()
		{
			return m_deletedPlaylists;
		}
	}
}
