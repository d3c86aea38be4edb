/*
 * A result row for one library playlist, captioned by its name alone since it has no shortcut.
 */
using System;
using iTunesLib;

namespace FARRTunes.Actions
{
    class TunesPlaylist : TunesItem
    {
        private IITPlaylist m_Playlist = null;

        public TunesPlaylist(IITPlaylist Playlist)
            : base("playlist.ico", "")
        {
            m_Playlist = Playlist;
        }

        protected override void GetDataRaw(ref string Group, ref string PathItem)
        {
            // Group shows the track count, for example "Contains 12 songs".
            Group = string.Format("Contains {0} songs", m_Playlist.Tracks.Count);
        }

        public override void Execute(ref bool HideOnExecute)
        {
            // Starts playback from the first track and leaves the window state to the caller.
            m_Playlist.PlayFirstTrack();
        }

        public override string CaptionRaw
        {
            get
            {
                return m_Playlist.Name;
            }
        }
    }
}
