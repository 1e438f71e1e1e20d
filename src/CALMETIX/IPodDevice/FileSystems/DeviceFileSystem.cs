/*
 * Maps device paths such as "/iTunes_Control/iTunes" onto a local folder that each subclass
 * supplies, and wraps System.IO file calls on the mapped paths. Every member except Connect and
 * the path properties goes through GetLocalPath, so DeviceFolder has to be available before any
 * file call.
 */
using System.IO;

namespace CALMETIX.IPodDevice.FileSystems
{
	/// <summary>
	/// The file system of a device; device paths ("/iTunes_Control/...") are mapped under the device's folder.
	/// </summary>
	internal abstract class DeviceFileSystem
	{
		internal abstract DeviceFileSystem Connect();

		/// <summary>
		/// The local folder that holds the device's files.
		/// </summary>
		protected abstract string DeviceFolder { get; }

		public string ITunesFolderPath
		{
			get { return "/iTunes_Control/iTunes"; }
		}

		public string ArtworkFolderPath
		{
			get { return "/iTunes_Control/Artwork"; }
		}

		/// <summary>
		/// Built on ITunesFolderPath, giving "/iTunes_Control/iTunes/iTunesLock".
		/// </summary>
		public string ITunesLockPath
		{
			get { return ITunesFolderPath + "/iTunesLock"; }
		}

		/// <summary>
		/// Plain concatenation, not Path.Combine: a folder "E:" and "/iTunes_Control/Artwork" give
		/// "E:/iTunes_Control/Artwork", so device paths keep their leading slash.
		/// </summary>
		private string GetLocalPath(string devicePath)
		{
			return DeviceFolder + devicePath;
		}

		public bool FileExists(string path)
		{
			return File.Exists(GetLocalPath(path));
		}

		public bool DirectoryExists(string path)
		{
			return Directory.Exists(GetLocalPath(path));
		}

		public long GetFileLength(string path)
		{
			return new FileInfo(GetLocalPath(path)).Length;
		}

		public void DeleteFile(string path)
		{
			File.Delete(GetLocalPath(path));
		}

		public void CreateDirectory(string path)
		{
			Directory.CreateDirectory(GetLocalPath(path));
		}

		/// <summary>
		/// Overwrites an existing destination file, as CopyFileFromDevice does.
		/// </summary>
		public void CopyFileToDevice(string localPath, string devicePath)
		{
			File.Copy(localPath, GetLocalPath(devicePath), true);
		}

		public void CopyFileFromDevice(string devicePath, string localPath)
		{
			File.Copy(GetLocalPath(devicePath), localPath, true);
		}
	}
}
