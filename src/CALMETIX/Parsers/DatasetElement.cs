using System.Collections.Generic;

using CALMETIX.ArrayManipulation;
using CALMETIX.Parsers.Artwork;
using CALMETIX.Parsers.iTunesDB;
using CALMETIX.Utilities;

namespace CALMETIX.Parsers
{
	/// <summary>
	/// A dataset (mhsd) of the iTunesDB or the ArtworkDB: its kind and the list it holds.
	/// </summary>
	public class DatasetElement : BaseDatabaseElement
	{
		private BaseDatabaseElement _element;

		public int Kind
		{
			get { return _data.ReadUInt16(_offset + 12); }
		}

		public BaseDatabaseElement GetElement()
		{
			return _element;
		}

		protected override void AddChild(string tag, int position)
		{
			switch (tag)
			{
				case "mhlt": _element = ReadChild(new TrackListElement(), position); break;
				case "mhlp": _element = ReadChild(new PlaylistListElement(), position); break;
				case "mhli": _element = ReadChild(new ArtworkImageRootElement(), position); break;
				case "mhla": _element = ReadChild(new PlaylistIndexElement(), position); break;
				case "mhlf": _element = ReadChild(new ArtworkTableElement(), position); break;
			}
		}
	}

	/// <summary>
	/// The root of a database file (mhbd, mhfd): its datasets.
	/// </summary>
	public abstract class DatabaseRoot : BaseDatabaseElement
	{
		private readonly List<DatasetElement> _datasets = new List<DatasetElement>();

		protected DatasetElement FindDataset(int kind)
		{
			return _datasets.Find(dataset => dataset.Kind == kind);
		}

		protected override void AddChild(string tag, int position)
		{
			if (tag == "mhsd") _datasets.Add(ReadChild(new DatasetElement(), position));
		}
	}
}
