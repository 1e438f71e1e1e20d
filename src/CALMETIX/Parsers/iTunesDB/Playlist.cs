/*
 * Offers two lazy views of the same playlist item list: the referenced tracks and the raw items.
 */
using System.Collections;
using System.Collections.Generic;
using CALMETIX.ArrayManipulation;
using CALMETIX.Utilities;

namespace CALMETIX.Parsers.iTunesDB
{
	public partial class Playlist : BaseDatabaseElement
	{
		public IEnumerable<Track> TrackRefs
		{
			get
			{
				// Items without a track are skipped, so this can yield fewer elements than Items.
				foreach (PlaylistItem item in _playlistItems)
					if (item.Track != null)
						yield return item.Track;
			}
		}
		public IEnumerable<PlaylistItem> Items
		{
			get
			{
				foreach (PlaylistItem item in _playlistItems)
					yield return item;
			}
		}
	}
}
