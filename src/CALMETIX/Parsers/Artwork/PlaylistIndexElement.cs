using System.Collections.Generic;

using CALMETIX.ArrayManipulation;
using CALMETIX.Utilities;

namespace CALMETIX.Parsers.Artwork
{
	/// <summary>
	/// The album list (mhla).
	/// </summary>
	public class PlaylistIndexElement : BaseDatabaseElement
	{
		private readonly List<ImageAlbum> _albums = new List<ImageAlbum>();

		/// <summary>
		/// The album list: this record itself, which holds the albums.
		/// </summary>
		public PlaylistIndexElement GetAlbumLists()
		{
			return this;
		}

		public List<ImageAlbum> GetAlbums()
		{
			return _albums;
		}

		/// <summary>
		/// Gives each album item the image whose id it holds.
		/// </summary>
		public void AssignImages(ArtworkImageDatabase images)
		{
			foreach (ImageAlbum album in _albums)
				foreach (ImageAlbumItem item in album._images)
					item.SetImage(images.GetImages().Find(image => image.ImageId == item.ImageId));
		}

		protected override void AddChild(string tag, int position)
		{
			if (tag == "mhba") _albums.Add(ReadChild(new ImageAlbum(), position));
		}
	}

	/// <summary>
	/// An album (mhba): its name mhod, then its items.
	/// </summary>
	public partial class ImageAlbum
	{
		internal readonly List<ImageAlbumItem> _images = new List<ImageAlbumItem>();

		public string Name { get; private set; }

		protected override void AddChild(string tag, int position)
		{
			if (tag == "mhia") _images.Add(ReadChild(new ImageAlbumItem(), position));
			else if (tag == "mhod" && _data.ReadUInt16(position + 12) == 1) Name = _data.ReadArtworkString(position);
		}
	}

	/// <summary>
	/// An album item (mhia): the id of its image.
	/// </summary>
	public class ImageAlbumItem : BaseDatabaseElement
	{
		private IPodImage _image;

		public uint ImageId
		{
			get { return ReadUInt32(16); }
		}

		public IPodImage GetImage()
		{
			return _image;
		}

		internal void SetImage(IPodImage image)
		{
			_image = image;
		}
	}
}
