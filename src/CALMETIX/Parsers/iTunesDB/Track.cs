using System.Collections.Generic;

using CALMETIX.ArrayManipulation;
using CALMETIX.Parsers.Artwork;
using CALMETIX.Utilities;

namespace CALMETIX.Parsers.iTunesDB
{
	/// <summary>
	/// A track (mhit) with its strings and the artwork formats stored for it.
	/// </summary>
	public class Track : BaseDatabaseElement
	{
		public Track()
		{
			Artwork = new List<IPodImageFormat>();
		}

		/// <summary>
		/// The id that playlist items refer to.
		/// </summary>
		public uint UniqueId
		{
			get { return ReadUInt32(16); }
		}

		public long DBId
		{
			get { return _data.ReadInt64(_offset + 112); }
		}

		public string Title { get; private set; }

		public string Album { get; private set; }

		public string Artist { get; private set; }

		public List<IPodImageFormat> Artwork { get; private set; }

		protected override void AddChild(string tag, int position)
		{
			if (tag != "mhod") return;
			switch (_data.ReadUInt32(position + 12))
			{
				case 1: Title = _data.ReadITunesDBString(position); break;
				case 3: Album = _data.ReadITunesDBString(position); break;
				case 4: Artist = _data.ReadITunesDBString(position); break;
			}
		}
	}

	/// <summary>
	/// The track list (mhlt).
	/// </summary>
	public class TrackListElement : BaseDatabaseElement
	{
		private readonly List<Track> _tracks = new List<Track>();

		public List<Track> GetTrackList()
		{
			return _tracks;
		}

		protected override void AddChild(string tag, int position)
		{
			if (tag == "mhit") _tracks.Add(ReadChild(new Track(), position));
		}
	}
}
