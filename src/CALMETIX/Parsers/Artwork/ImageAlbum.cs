/*
 * Lazily enumerates the album's images, resolving each stored entry and skipping those that
 * resolve to null.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using CALMETIX.ArrayManipulation;
using CALMETIX.Utilities;

namespace CALMETIX.Parsers.Artwork
{
	public partial class ImageAlbum : BaseDatabaseElement
	{
		public IEnumerable<IPodImage> Images
		{
			get
			{
				foreach (var item in _images)
					if (item.GetImage() != null)
						yield return item.GetImage();
			}
		}
	}
}
