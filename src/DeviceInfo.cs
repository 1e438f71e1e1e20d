using System;
using System.Collections.Generic;
using System.IO;

using CALMETIX;
using CALMETIX.IPodDevice.FileSystems;
using CALMETIX.Parsers.Artwork;

internal sealed partial class ArtworkFormatConfigReader
{
	private readonly DeviceFileSystem m_fileSystem;
	private string deviceInfoString;
	private Exception lastDeviceInfoLoadingException;
	private string m_serialNumberForHashing;
	private string m_fwVersion;
	private int m_visualByteDepth;
	private readonly List<SupportedArtworkFormat> _supportedArtworkFormats = new List<SupportedArtworkFormat>();
	internal readonly List<SupportedArtworkFormat> _chapterImageFormats = new List<SupportedArtworkFormat>();

	public ArtworkFormatConfigReader(DeviceFileSystem fileSystem)
	{
		m_fileSystem = fileSystem;
	}

	public List<SupportedArtworkFormat> SupportedArtworkFormats
	{
		get { return _supportedArtworkFormats; }
	}

	public string SerialNumberForHashing
	{
		get { return m_serialNumberForHashing; }
	}

	/// <summary>
	/// Why the device info could not be read from the device, or null.
	/// </summary>
	public Exception LastDeviceInfoLoadingException
	{
		get { return lastDeviceInfoLoadingException; }
	}

	/// <summary>
	/// Copies the device's SysInfoExtended plist into the folder and returns its bytes; null when the
	/// device has none.
	/// </summary>
	private byte[] DownloadDeviceInfo(string folder)
	{
		const string devicePath = "/iTunes_Control/Device/SysInfoExtended";
		if (!m_fileSystem.FileExists(devicePath)) return null;
		Helpers.EnsureDirectoryExists(new DirectoryInfo(folder));
		string localPath = Path.Combine(folder, "SysInfoExtended");
		m_fileSystem.CopyFileFromDevice(devicePath, localPath);
		return File.ReadAllBytes(localPath);
	}
}
