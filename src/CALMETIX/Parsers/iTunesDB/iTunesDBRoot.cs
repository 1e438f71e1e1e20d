using System;
using System.IO;
using System.IO.Compression;

using CALMETIX.Utilities;

namespace CALMETIX.Parsers.iTunesDB
{
	/// <summary>
	/// The kinds of the iTunesDB's datasets.
	/// </summary>
	public enum PlaylistKind
	{
		TrackList = 1,
		Playlists = 2
	}

	/// <summary>
	/// The root (mhbd) of an iTunesDB.
	/// </summary>
	public class iTunesDBRoot : DatabaseRoot
	{
		public uint VersionNumber
		{
			get { return ReadUInt32(16); }
		}

		public DatasetElement GetDatasetOfType(PlaylistKind kind)
		{
			return FindDataset((int)kind);
		}

		/// <summary>
		/// The playlists, which resolve their tracks in the track list.
		/// </summary>
		public PlaylistListElement GetPlaylistList()
		{
			PlaylistListElement playlists = (PlaylistListElement)GetDatasetOfType(PlaylistKind.Playlists).GetElement();
			playlists.SetTrackList(((TrackListElement)GetDatasetOfType(PlaylistKind.TrackList).GetElement()).GetTrackList());
			return playlists;
		}
	}

	/// <summary>
	/// The root of an iTunesCDB: a plain mhbd header followed by the zlib stream of its datasets.
	/// </summary>
	public class PlainDatabaseRoot : iTunesDBRoot
	{
		public override void Read(byte[] data, int offset)
		{
			int headerLength = BitConverter.ToInt32(data, offset + 4);
			using (MemoryStream plain = new MemoryStream())
			{
				plain.Write(data, offset, headerLength);
				// The two bytes of the zlib header come before the deflate data.
				using (DeflateStream inflater = new DeflateStream(new MemoryStream(data, offset + headerLength + 2, data.Length - offset - headerLength - 2), CompressionMode.Decompress))
				{
					inflater.CopyTo(plain);
				}
				byte[] database = plain.ToArray();
				BitConverter.GetBytes(database.Length).CopyTo(database, 8);
				base.Read(database, 0);
			}
		}
	}
}
