/*
 * Gives each test its own copy of the sample device and a private config folder, then runs the
 * loaders, writers and Program.Main against that copy. The constructor copies the sample tree from
 * the test output folder into a fresh temporary folder and points ICL_IPHONE_FOLDER and
 * XDG_CONFIG_HOME there, and Dispose deletes it all. Both variables are process-wide, so each test
 * relies on its own constructor having set them just before it runs.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

using CALMETIX;
using CALMETIX.Exceptions;
using Xunit;

/// <summary>
/// Runs the jobs on a copy of the sample device in stubs/iPhone.
/// </summary>
public class DeviceTests : IDisposable
{
	/// <summary>
	/// A new Guid per instance keeps one test's edits to the device copy from reaching another.
	/// </summary>
	private readonly string m_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
	private readonly string m_device;

	public DeviceTests()
	{
		m_device = Path.Combine(m_folder, "iPhone");
		string sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iPhone");
		foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
		{
			// Swaps the sample root for the copy's root, so
			// "<sample>/iTunes_Control/iTunes/iTunesDB" becomes
			// "<m_device>/iTunes_Control/iTunes/iTunesDB".
			string target = m_device + file.Substring(sample.Length);
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target);
		}
		// IPhoneConnectionListener takes the device folder from this variable, and the config
		// variable keeps the DeviceInfo.xml cache inside the temporary folder.
		Environment.SetEnvironmentVariable("ICL_IPHONE_FOLDER", m_device);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(m_folder, "config"));
	}

	public void Dispose()
	{
		Directory.Delete(m_folder, true);
	}

	private string DeviceFile(string path)
	{
		return Path.Combine(m_device, "iTunes_Control", path);
	}

	private IPod Connect()
	{
		return new IPod(new IPhoneFileSystem().Connect());
	}

	[Fact]
	public void StartPrintsTheLibraryWithArtworkAndAlbums()
	{
		// Console output is captured around Main and restored before asserting, so assertion
		// failures print normally.
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		int result = Program.Main(new string[0]);
		Console.SetOut(console);

		Assert.Equal(0, result);
		// Blank lines are dropped, and the rest must match Main's listing line by line, in order.
		string[] lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
		Assert.Equal(new[]
		{
			"Track 728224406569967617: First Light / Dawn Chorus / Morning, 2 artwork formats",
			"Track 728224406569967618: River Song / Dawn Chorus / Morning, 0 artwork formats",
			"Track 728224406569967619: Night Drive / Neon Roads / Midnight, 0 artwork formats",
			"Playlist Sample iPhone:", "  First Light", "  River Song", "  Night Drive",
			"Playlist Favourites:", "  First Light",
			"Album Covers: 2 images"
		}, lines);
	}

	[Fact]
	public void ConnectNeedsTheITunesFolder()
	{
		Assert.NotNull(new IPhoneFileSystem().Connect());
		// Removing iTunes_Control/iTunes alone makes Connect return null.
		Directory.Delete(DeviceFile("iTunes"), true);
		Assert.Null(new IPhoneFileSystem().Connect());
	}

	[Fact]
	public void LoadReadsAnITunesCDB()
	{
		byte[] database = File.ReadAllBytes(DeviceFile("iTunes/iTunesDB"));
		// Builds an iTunesCDB. The header, whose length is the Int32 at byte offset 4, stays
		// uncompressed, and the rest is deflated behind two header bytes that DeflateStream does
		// not write itself.
		int headerLength = BitConverter.ToInt32(database, 4);
		using (FileStream file = File.Create(DeviceFile("iTunes/iTunesCDB")))
		{
			file.Write(database, 0, headerLength);
			file.Write(new byte[] { 0x78, 0x9C }, 0, 2);
			using (DeflateStream deflater = new DeflateStream(file, CompressionMode.Compress))
				deflater.Write(database, headerLength, database.Length - headerLength);
		}
		// With iTunesDB gone, the loader can only read the library from iTunesCDB.
		File.Delete(DeviceFile("iTunes/iTunesDB"));

		ITunesDatabaseLoader loader = new ITunesDatabaseLoader(Connect());
		loader.LoadDatabase();

		Assert.Equal(new[] { "First Light", "River Song", "Night Drive" }, loader.Tracks.ConvertAll(track => track.Title));
		Assert.Equal("Neon Roads", loader.Tracks[2].Artist);
		Assert.Equal("Favourites", loader.Playlists[1].Name);
		// Favourites lists two items, but only one of them resolves to a track reference.
		Assert.Equal(2, loader.Playlists[1].Items.Count());
		Assert.Single(loader.Playlists[1].TrackRefs);
		Assert.True(loader.Playlists[1].ContainsTrack(loader.Tracks[0].DBId));
	}

	[Fact]
	public void LoadRejectsAMissingOrEmptyITunesDBAndRemovesTheLock()
	{
		// A successful load must remove an empty iTunesLock.
		File.WriteAllText(DeviceFile("iTunes/iTunesLock"), "");
		new ITunesDatabaseLoader(Connect()).LoadDatabase();
		Assert.False(File.Exists(DeviceFile("iTunes/iTunesLock")));

		File.WriteAllBytes(DeviceFile("iTunes/iTunesDB"), new byte[0]);
		// A zero-length iTunesDB and a missing one both fail with InvalidIPodDriveException.
		Assert.Throws<InvalidIPodDriveException>(() => new ITunesDatabaseLoader(Connect()).LoadDatabase());
		File.Delete(DeviceFile("iTunes/iTunesDB"));
		Assert.Throws<InvalidIPodDriveException>(() => new ITunesDatabaseLoader(Connect()).LoadDatabase());
	}

	[Fact]
	public void ArtworkDBIsCreatedOnlyWhenTheDeviceHasFormats()
	{
		File.Delete(DeviceFile("Artwork/ArtworkDB"));
		IPod ipod = Connect();
		// LoadConfig was never called on this reader, so it carries no formats and the writer
		// creates no ArtworkDB.
		ipod.DeviceInfo = new ArtworkFormatConfigReader(ipod.FileSystem);
		new ArtworkDatabaseWriter(ipod).LoadDatabase();
		Assert.False(File.Exists(DeviceFile("Artwork/ArtworkDB")));

		ArtworkFormatConfigReader deviceInfo = new ArtworkFormatConfigReader(ipod.FileSystem);
		deviceInfo.LoadConfig();
		ipod.DeviceInfo = deviceInfo;
		new ArtworkDatabaseWriter(ipod).LoadDatabase();
		ArtworkDatabaseLoader loader = new ArtworkDatabaseLoader(ipod);
		loader.LoadDatabase();
		Assert.True(File.Exists(DeviceFile("Artwork/ArtworkDB")));
		// The newly written ArtworkDB holds no albums.
		Assert.Empty(loader.Albums);
	}

	[Fact]
	public void DeviceInfoIsReadFromThePlistAndCached()
	{
		ArtworkFormatConfigReader deviceInfo = new ArtworkFormatConfigReader(Connect().FileSystem);
		deviceInfo.LoadConfig();

		Assert.Equal("SAMPLE0SERIAL1", deviceInfo.SerialNumberForHashing);
		Assert.Equal(3005u, Assert.Single(deviceInfo.SupportedArtworkFormats).Id);
		Assert.Equal(320u, Assert.Single(deviceInfo._chapterImageFormats).Width);
		// Loading writes the device info to CALMETIX/DeviceInfo.xml under XDG_CONFIG_HOME.
		Assert.True(File.Exists(Path.Combine(m_folder, "config/CALMETIX/DeviceInfo.xml")));
	}

	[Fact]
	public void CachedDeviceInfoWithSixteenBitDepthGivesTheFixedFormats()
	{
		// Without SysInfoExtended the reader uses the cached XML, where a VisualByteDepth of 16
		// yields four artwork formats and three chapter formats instead of the sample's one each.
		File.Delete(DeviceFile("Device/SysInfoExtended"));
		Directory.CreateDirectory(Path.Combine(m_folder, "config/CALMETIX"));
		File.WriteAllText(Path.Combine(m_folder, "config/CALMETIX/DeviceInfo.xml"),
			"<plist><dict><key>SerialNumber</key><string>S</string><key>fw-version</key><string>1</string>" +
			"<key>VisualByteDepth</key><integer>16</integer></dict></plist>");
		ArtworkFormatConfigReader deviceInfo = new ArtworkFormatConfigReader(Connect().FileSystem);
		deviceInfo.LoadConfig();

		Assert.Equal(4, deviceInfo.SupportedArtworkFormats.Count);
		Assert.Equal(3, deviceInfo._chapterImageFormats.Count);
	}
}
