// Stand-in for the iPhone connection library: a folder stands for the device's media partition, named
// by the environment variable ICL_IPHONE_FOLDER. The device is connected while that folder exists.
using System;
using System.IO;
using System.Threading;

namespace ICL
{
	internal enum FileSystemAccess
	{
		None
	}

	/// <summary>
	/// A connected device: the folder that holds its media partition.
	/// </summary>
	internal sealed class IPhoneInfo
	{
		internal IPhoneInfo(string mediaFolder)
		{
			MediaFolder = mediaFolder;
		}

		internal string MediaFolder { get; private set; }
	}

	internal static class IPhoneConnectionListener
	{
		private static string s_deviceFolder;

		/// <summary>
		/// Starts listening: reads the setting that names the device's folder.
		/// </summary>
		internal static void ListenForEvents(FileSystemAccess access)
		{
			s_deviceFolder = Environment.GetEnvironmentVariable("ICL_IPHONE_FOLDER");
		}

		/// <summary>
		/// Waits up to the given seconds for the device's folder; null when none appears.
		/// </summary>
		internal static IPhoneInfo WaitForSingleConnection(int seconds)
		{
			DateTime deadline = DateTime.Now.AddSeconds(seconds);
			while (string.IsNullOrEmpty(s_deviceFolder) || !Directory.Exists(s_deviceFolder))
			{
				if (DateTime.Now >= deadline) return null;
				Thread.Sleep(250);
			}
			return new IPhoneInfo(Path.GetFullPath(s_deviceFolder));
		}
	}
}
