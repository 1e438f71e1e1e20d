using System.Drawing.Imaging;

namespace CALMETIX.Parsers.Artwork
{
	/// <summary>
	/// An artwork format the device shows: its id, pixel format and, where known, its size.
	/// </summary>
	public class SupportedArtworkFormat
	{
		public SupportedArtworkFormat(uint id, PixelFormat pixelFormat) : this(id, pixelFormat, 0, 0)
		{
		}

		public SupportedArtworkFormat(uint id, PixelFormat pixelFormat, uint width, uint height)
		{
			Id = id;
			PixelFormat = pixelFormat;
			Width = width;
			Height = height;
		}

		public uint Id { get; private set; }

		public PixelFormat PixelFormat { get; private set; }

		public uint Width { get; private set; }

		public uint Height { get; private set; }
	}

	/// <summary>
	/// Finds a format of a given size.
	/// </summary>
	public class FormatMatcher
	{
		public uint Width { get; set; }

		public uint Height { get; set; }

		public bool MatchesFormat(SupportedArtworkFormat format)
		{
			return format.Width == Width && format.Height == Height;
		}
	}
}
