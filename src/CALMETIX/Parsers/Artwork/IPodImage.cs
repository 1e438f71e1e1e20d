/*
 * Lazily exposes the image's formats, skipping entries that resolve to null or to a format with
 * zero or negative width.
 */
using System.Collections.Generic;
using CALMETIX.ArrayManipulation;
using CALMETIX.Utilities;
using System.Drawing.Imaging;
using System.Collections;

namespace CALMETIX.Parsers.Artwork
{
	public partial class IPodImage : BaseDatabaseElement
	{
		public IEnumerable<IPodImageFormat> ImageFormats
		{
			get
			{
				foreach (var entry in _imageFormats)
					if (entry.GetImageFormat() != null && entry.GetImageFormat().Width > 0)
						yield return entry.GetImageFormat();
			}
		}
	}
}
