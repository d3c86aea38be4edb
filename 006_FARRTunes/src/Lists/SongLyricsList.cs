/*
 * Single-entry list under "tns current lyrics" that shows the playing track's lyrics.
 */
using iTunesLib;

namespace FARRTunes.Lists
{
    class SongLyricsList : ActionsList
    {
        public SongLyricsList()
            : base(Constants.CurrentTuneLyrics)
        {
            SourceList.Add(new global::FARRTunes.Actions.LyricsItem());
        }
    }
}
