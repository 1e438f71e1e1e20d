using System;

namespace CALMETIX.Exceptions
{
	/// <summary>
	/// Thrown when the device holds no usable iTunesDB.
	/// </summary>
	public class InvalidIPodDriveException : Exception
	{
		public InvalidIPodDriveException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// Thrown when the iTunes lock file on the device cannot be removed.
	/// </summary>
	public class ITunesLockException : Exception
	{
		public ITunesLockException(string message) : base(message)
		{
		}
	}
}
