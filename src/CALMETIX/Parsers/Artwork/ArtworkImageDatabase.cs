using System.Collections.Generic;

using CALMETIX.ArrayManipulation;
using CALMETIX.Utilities;

namespace CALMETIX.Parsers.Artwork
{
	/// <summary>
	/// The image list (mhli).
	/// </summary>
	public class ArtworkImageRootElement : BaseDatabaseElement
	{
		private readonly List<IPodImage> _images = new List<IPodImage>();

		public ArtworkImageDatabase GetImageLists()
		{
			return new ArtworkImageDatabase(_images);
		}

		protected override void AddChild(string tag, int position)
		{
			if (tag == "mhii") _images.Add(ReadChild(new IPodImage(), position));
		}
	}

	/// <summary>
	/// The images of an ArtworkDB.
	/// </summary>
	public class ArtworkImageDatabase
	{
		private readonly List<IPodImage> _images;

		public ArtworkImageDatabase(List<IPodImage> images)
		{
			_images = images;
		}

		public List<IPodImage> GetImages()
		{
			return _images;
		}
	}

	/// <summary>
	/// An image (mhii): its id, the track it belongs to and its formats.
	/// </summary>
	public partial class IPodImage
	{
		private readonly List<ArtworkContainerElement> _imageFormats = new List<ArtworkContainerElement>();
		private bool _saveSlotSpaceAllocation;

		public uint ImageId
		{
			get { return ReadUInt32(16); }
		}

		/// <summary>
		/// The dbid of the track that shows this image.
		/// </summary>
		public long SongDbId
		{
			get { return _data.ReadInt64(_offset + 20); }
		}

		/// <summary>
		/// Sets whether the image keeps its slot space in the .ithmb files when the database is saved.
		/// </summary>
		public void SetSaveSlotSpaceAllocation(bool allocate)
		{
			_saveSlotSpaceAllocation = allocate;
		}

		protected override void AddChild(string tag, int position)
		{
			if (tag == "mhod" && _data.ReadUInt16(position + 12) == 2) _imageFormats.Add(ReadChild(new ArtworkContainerElement(), position));
		}
	}

	/// <summary>
	/// A container mhod (type 2) that holds one image format.
	/// </summary>
	public class ArtworkContainerElement : BaseDatabaseElement
	{
		private IPodImageFormat _imageFormat;

		public IPodImageFormat GetImageFormat()
		{
			return _imageFormat;
		}

		protected override void AddChild(string tag, int position)
		{
			if (tag == "mhni") _imageFormat = ReadChild(new IPodImageFormat(), position);
		}
	}

	/// <summary>
	/// An image format (mhni) of one image: where its pixels lie in the .ithmb file and its size.
	/// </summary>
	public class IPodImageFormat : BaseDatabaseElement
	{
		public ushort Width
		{
			get { return _data.ReadUInt16(_offset + 34); }
		}
	}
}
