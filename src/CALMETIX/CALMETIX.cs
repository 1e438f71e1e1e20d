using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;

using CALMETIX.Parsers.Artwork;

namespace CALMETIX
{
	/// <summary>
	/// The program's settings.
	/// </summary>
	internal static class CALMETIX
	{
		/// <summary>
		/// True when the App.config setting SuppressWaitForm is "true": no progress window is shown.
		/// </summary>
		internal static bool IsWaitFormSuppressed()
		{
			return ConfigurationManager.AppSettings["SuppressWaitForm"] == "true";
		}
	}

	/// <summary>
	/// What the program knows of the connected device.
	/// </summary>
	internal interface IDeviceInfo
	{
		List<SupportedArtworkFormat> SupportedArtworkFormats { get; }

		string SerialNumberForHashing { get; }
	}

	internal static class DebugLogger
	{
		internal static void LogException(Exception exception)
		{
			Trace.WriteLine(exception.ToString());
		}
	}

	internal static class Helpers
	{
		internal static void EnsureDirectoryExists(DirectoryInfo directory)
		{
			if (!directory.Exists) directory.Create();
		}
	}

	internal static class ConfigPaths
	{
		/// <summary>
		/// The per-user folder that holds the program's cached files.
		/// </summary>
		internal static string GetConfigFolder()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CALMETIX");
		}
	}
}
