using System.Text;

namespace CALMETIX.ArrayManipulation
{
	/// <summary>
	/// Reads the little-endian fields and the strings of the device's database files.
	/// </summary>
	public static class LittleEndian
	{
		public static ushort ReadUInt16(this byte[] data, int offset)
		{
			return (ushort)(data[offset] | data[offset + 1] << 8);
		}

		public static uint ReadUInt32(this byte[] data, int offset)
		{
			return (uint)(data.ReadUInt16(offset) | data.ReadUInt16(offset + 2) << 16);
		}

		public static long ReadInt64(this byte[] data, int offset)
		{
			return data.ReadUInt32(offset) | (long)data.ReadUInt32(offset + 4) << 32;
		}

		public static string ReadTag(this byte[] data, int offset)
		{
			return Encoding.ASCII.GetString(data, offset, 4);
		}

		/// <summary>
		/// Reads the string of an iTunesDB string mhod: encoding 2 is UTF-8, any other UTF-16.
		/// </summary>
		public static string ReadITunesDBString(this byte[] data, int mhod)
		{
			Encoding encoding = data.ReadUInt32(mhod + 24) == 2 ? Encoding.UTF8 : Encoding.Unicode;
			return encoding.GetString(data, mhod + 40, (int)data.ReadUInt32(mhod + 28));
		}

		/// <summary>
		/// Reads the string of an ArtworkDB string mhod: encoding 2 is UTF-16, any other UTF-8.
		/// </summary>
		public static string ReadArtworkString(this byte[] data, int mhod)
		{
			Encoding encoding = data[mhod + 28] == 2 ? Encoding.Unicode : Encoding.UTF8;
			return encoding.GetString(data, mhod + 36, (int)data.ReadUInt32(mhod + 24));
		}
	}
}
