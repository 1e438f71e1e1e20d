using System.Collections.Generic;

using CALMETIX.ArrayManipulation;
using CALMETIX.Utilities;

namespace CALMETIX.Parsers.iTunesDB
{
	/// <summary>
	/// The playlist list (mhlp); the first playlist is the master playlist.
	/// </summary>
	public class PlaylistListElement : BaseDatabaseElement
	{
		private readonly List<Playlist> _playlists = new List<Playlist>();
		private List<Track> _trackList;

		public List<Playlist> GetPlaylists()
		{
			return _playlists;
		}

		public void SetTrackList(List<Track> trackList)
		{
			_trackList = trackList;
		}

		/// <summary>
		/// Gives each playlist item the track whose unique id it holds; an unknown id gives no track.
		/// </summary>
		public void BuildPlaylistTracks()
		{
			foreach (Playlist playlist in _playlists)
				foreach (PlaylistItem item in playlist.Items)
					item.Track = _trackList.Find(track => track.UniqueId == item.TrackId);
		}

		protected override void AddChild(string tag, int position)
		{
			if (tag == "mhyp") _playlists.Add(ReadChild(new Playlist(), position));
		}
	}

	/// <summary>
	/// A playlist (mhyp): its name mhod, then its items.
	/// </summary>
	public partial class Playlist
	{
		private readonly List<PlaylistItem> _playlistItems = new List<PlaylistItem>();

		public string Name { get; private set; }

		public ulong GetDbId()
		{
			return (ulong)_data.ReadInt64(_offset + 28);
		}

		public bool ContainsTrack(long dbId)
		{
			foreach (Track track in TrackRefs)
				if (track.DBId == dbId)
					return true;
			return false;
		}

		protected override void AddChild(string tag, int position)
		{
			if (tag == "mhip") _playlistItems.Add(ReadChild(new PlaylistItem(), position));
			else if (tag == "mhod" && _data.ReadUInt32(position + 12) == 1) Name = _data.ReadITunesDBString(position);
		}
	}

	/// <summary>
	/// A playlist item (mhip): the unique id of its track.
	/// </summary>
	public class PlaylistItem : BaseDatabaseElement
	{
		public uint TrackId
		{
			get { return ReadUInt32(24); }
		}

		public Track Track { get; set; }
	}
}
