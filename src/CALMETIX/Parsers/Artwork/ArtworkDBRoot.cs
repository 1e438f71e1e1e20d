using System;
using System.Collections.Generic;
using System.Text;

using CALMETIX.Utilities;

namespace CALMETIX.Parsers.Artwork
{
	/// <summary>
	/// The kinds of the ArtworkDB's datasets.
	/// </summary>
	public enum ArtworkTableKind
	{
		Images = 1,
		Albums = 2,
		Files = 3
	}

	/// <summary>
	/// The root (mhfd) of an ArtworkDB.
	/// </summary>
	public class ArtworkDBRoot : DatabaseRoot
	{
		public DatasetElement GetDatasetOfType(ArtworkTableKind kind)
		{
			return FindDataset((int)kind);
		}
	}

	/// <summary>
	/// The file list (mhlf): the .ithmb files by format.
	/// </summary>
	public class ArtworkTableElement : BaseDatabaseElement
	{
		private readonly List<ArtworkFileElement> _files = new List<ArtworkFileElement>();

		public List<ArtworkFileElement> GetFileLists()
		{
			return _files;
		}

		protected override void AddChild(string tag, int position)
		{
			if (tag == "mhif") _files.Add(ReadChild(new ArtworkFileElement(), position));
		}
	}

	/// <summary>
	/// A file entry (mhif): the format id and the image size of one .ithmb file.
	/// </summary>
	public class ArtworkFileElement : BaseDatabaseElement
	{
	}

	/// <summary>
	/// The ArtworkDB that is written to a device which has none.
	/// </summary>
	public static class DefaultArtworkData
	{
		/// <summary>
		/// An empty ArtworkDB: the mhfd with its image, album and file datasets, each with an empty list.
		/// </summary>
		public static byte[] GetEmptyDatabase()
		{
			byte[] data = new byte[0x84 + 3 * (0x60 + 0x5C)];
			WriteHeader(data, 0, "mhfd", 0x84, data.Length);
			BitConverter.GetBytes(2).CopyTo(data, 16);
			BitConverter.GetBytes(3).CopyTo(data, 20);
			BitConverter.GetBytes(100).CopyTo(data, 28);
			string[] lists = { "mhli", "mhla", "mhlf" };
			for (int index = 0; index < 3; index++)
			{
				int position = 0x84 + index * (0x60 + 0x5C);
				WriteHeader(data, position, "mhsd", 0x60, 0x60 + 0x5C);
				BitConverter.GetBytes((short)(index + 1)).CopyTo(data, position + 12);
				WriteHeader(data, position + 0x60, lists[index], 0x5C, 0);
			}
			return data;
		}

		private static void WriteHeader(byte[] data, int position, string tag, int headerLength, int lengthOrCount)
		{
			Encoding.ASCII.GetBytes(tag).CopyTo(data, position);
			BitConverter.GetBytes(headerLength).CopyTo(data, position + 4);
			BitConverter.GetBytes(lengthOrCount).CopyTo(data, position + 8);
		}
	}
}
