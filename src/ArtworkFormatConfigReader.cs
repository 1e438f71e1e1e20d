/*
 * Fills the device info and its artwork format lists from a property-list XML document kept in the
 * local config folder. LoadConfig reads the cached DeviceInfo.xml. When that file is missing,
 * LoadAndSaveDeviceInfo downloads the text, strips its newlines and caches it. The text is then
 * handed to Parse, which reads the hashing serial number, the firmware version and the visual byte
 * depth. Parse fills the supported and chapter format lists either from a fixed table or from the
 * format arrays in the XML. Any exception thrown while parsing is logged in LoadConfig, and the
 * fields assigned before it keep their values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Drawing.Imaging;

using CALMETIX;
using CALMETIX.Parsers;
using CALMETIX.Parsers.Artwork;
using CALMETIX.IPodDevice.FileSystems;

/// <summary>
/// Provides information about the iPod
/// </summary>
internal sealed partial class ArtworkFormatConfigReader : IDeviceInfo
{
	/// <summary>
	/// Loads device info from a file (retrieving it if it's not present)
	/// </summary>
	internal void LoadConfig()
	{
		#region Load device info
		// A cached copy is always used when it exists, even if it is empty; in that case the
		// length check below stops loading.
		if (File.Exists(ConfigPaths.GetConfigFolder() + "/DeviceInfo.xml"))
		{
			Trace.WriteLine("DeviceInfo.xml exists in the iPod file system.");
			deviceInfoString = File.ReadAllText(ConfigPaths.GetConfigFolder() + "/DeviceInfo.xml");
		}
		else
		{
			// On a failed or empty download nothing is parsed, and the format lists stay as they
			// were.
			if (!LoadAndSaveDeviceInfo())
			{
				return;
			}
		}

		if (deviceInfoString.Length == 0)
		{
			Trace.WriteLine("Loaded string is empty.");
			return;
		}
		#endregion

		#region Parse
		try
		{
			XmlDocument xDoc = new XmlDocument();
			// With no resolver, external DTDs and entities referenced by the document are not
			// fetched while it loads.
			xDoc.XmlResolver = null;
			xDoc.LoadXml(deviceInfoString);
			Parse(xDoc);
		}
		catch (Exception e)
		{
			DebugLogger.LogException(e);
		}
		#endregion
	}

	/// <summary>
	/// Loads the device info file and saves it to disk
	/// </summary>
	/// <returns></returns>
	private bool LoadAndSaveDeviceInfo()
	{
		Trace.WriteLine("Doesn't exist, loading from Apple and saving...");

		// Download the file and load it into var deviceInfoString:
		byte[] buffer = null;
		try
		{
			buffer = DownloadDeviceInfo(ConfigPaths.GetConfigFolder());
			// A null result is treated like an empty download, so the method returns false below.
			if (buffer == null)
				buffer = new byte[] { };
		}
		catch (Exception exception)
		{
			// The download error is kept in a field rather than logged, and nothing is written to
			// disk.
			lastDeviceInfoLoadingException = exception;
			return false;
		}

		Trace.WriteLine(t.he(-1842970478) + buffer.Length.ToString());
		deviceInfoString = System.Text.Encoding.UTF8.GetString(buffer);

		// Newlines are removed before caching, so the saved file and later reads of it hold the
		// same text as this run.
		deviceInfoString = deviceInfoString.Replace("\n", String.Empty);

		// Save the file to local disk:
		try
		{
			Helpers.EnsureDirectoryExists(new DirectoryInfo(ConfigPaths.GetConfigFolder() + "\\Device"));
			File.WriteAllText(ConfigPaths.GetConfigFolder() + "/DeviceInfo.xml", deviceInfoString);
		}
		catch (Exception exception)
		{
			// A failed save is only logged; the downloaded text is still used for this run.
			DebugLogger.LogException(exception);
			Trace.WriteLine(deviceInfoString);
		}

		// Returns true for any non-empty text, even when saving failed.
		return deviceInfoString != String.Empty;
	}

	/// <summary>
	/// Gets deviceinfo from string.
	/// </summary>
	/// <param name="xDoc"></param>
	private void Parse(XmlDocument xDoc)
	{
		// Each value is the element right after the matching key element, as in a property list. A
		// missing key gives a null node, and the resulting exception is caught in LoadConfig.
		XmlNode node = xDoc.SelectSingleNode("//key[.='SerialNumber']/following-sibling::*[1]");
		m_serialNumberForHashing = node.InnerText;

		node = xDoc.SelectSingleNode("//key[.='fw-version']/following-sibling::*[1]");
		m_fwVersion = node.InnerText;
		Trace.WriteLine("iPod's firmware version is: " + m_fwVersion);

		node = xDoc.SelectSingleNode("//key[.='VisualByteDepth']/following-sibling::*[1]");
		m_visualByteDepth = int.Parse(node.InnerText);
		Trace.WriteLine("VisualByteDepth: " + m_visualByteDepth);

		// At 16-bit depth the format arrays in the XML are ignored and a fixed set of RGB565
		// formats is used; only two of these entries get explicit sizes.
		if (m_visualByteDepth == 16)
		{
			_supportedArtworkFormats.Add(new SupportedArtworkFormat(1056, PixelFormat.Format16bppRgb565, 128, 128));  //Album Art
			_supportedArtworkFormats.Add(new SupportedArtworkFormat(1078, PixelFormat.Format16bppRgb565));   //Videos (same format as Album Art?)
			_supportedArtworkFormats.Add(new SupportedArtworkFormat(1073, PixelFormat.Format16bppRgb565, 240, 240));  //Full Screen "Cover Art"
			_supportedArtworkFormats.Add(new SupportedArtworkFormat(1074, PixelFormat.Format16bppRgb565));   //Different "Cover Art" formats?
			_chapterImageFormats.Add(new SupportedArtworkFormat(1087, PixelFormat.Format16bppRgb565));  //Probably Media Browser
			_chapterImageFormats.Add(new SupportedArtworkFormat(1079, PixelFormat.Format16bppRgb565));   //Little Play Icon on Filelist
			_chapterImageFormats.Add(new SupportedArtworkFormat(1066, PixelFormat.Format16bppRgb565));   //Play Icon on Filelist, cover art on Artlist/Albumlist
		}
		else
		{
			node = xDoc.SelectSingleNode("//key[.='AppleProRes']/following-sibling::array[1]");
			// AppleProRes entries are stored by id and pixel format only, while CoverArtFormats
			// entries also keep their render width and height.
			ParseArtworkFormatContainer(node, _supportedArtworkFormats, false);
			node = xDoc.SelectSingleNode("//key[.='CoverArtFormats']/following-sibling::array[1]");
			ParseArtworkFormatContainer(node, _chapterImageFormats, true);
		}
	}

	/// <summary>
	/// Parses container (a child node of AppleProRes or CoverArtFormats)
	/// </summary>
	/// <param name="container"></param>
	private void ParseArtworkFormatContainer(XmlNode container, List<SupportedArtworkFormat> formatList, bool needsFullFormat)
	{
		// A missing array leaves the list unchanged.
		if (container == null) { return; }

		XmlNodeList nodeList = container.SelectNodes("dict");

		foreach (XmlNode node in nodeList)
		{
			string format;
			FormatMatcher matcher = new FormatMatcher();

			// Each field is read from the element that follows its key. A missing key throws here,
			// outside the inner try, and aborts all remaining entries.
			format = node.SelectSingleNode("key[.='FormatId']").NextSibling.InnerText;
			matcher.Width = uint.Parse(node.SelectSingleNode("key[.='RenderWidth']").NextSibling.InnerText);
			matcher.Height = uint.Parse(node.SelectSingleNode("key[.='RenderHeight']").NextSibling.InnerText);

			string animationFormat = node.SelectSingleNode("key[.='AnimationFormat']").NextSibling.InnerText;

			// Only entries whose animation value is exactly "none" are added; the others are
			// traced and skipped.
			if (animationFormat == "none")
			{
				Trace.WriteLine(string.Format("Adding support for format id {0}, {1}x{2}, animation: {3}",
					format, matcher.Width, matcher.Height, animationFormat));
				try
				{
					// An entry is skipped when an existing list item satisfies the matcher built
					// from this entry's width and height.
					if (formatList.Exists(matcher.MatchesFormat))
					{
						Trace.WriteLine("Duplicate Format found... Doing nothing!");
					}
					else
					{
						if (needsFullFormat)
							formatList.Add(new SupportedArtworkFormat(uint.Parse(format), PixelFormat.Format16bppRgb565, matcher.Width, matcher.Height));
						else
							formatList.Add(new SupportedArtworkFormat(uint.Parse(format), PixelFormat.Format16bppRgb565));
					}
				}
				catch (System.Exception exception)
				{
					// A non-numeric format id is logged and only that entry is lost; the loop goes
					// on to the next dict.
					DebugLogger.LogException(exception);
				}
			}
			else
			{
				Trace.WriteLine(string.Format("Not adding support for format id {0}, {1}x{2}, animation: {3}"
					, format, matcher.Width, matcher.Height, animationFormat));
			}

		}
	}
}
