/*
 * Actions for the playing track under "tns current": the track row, rows that switch to rating or
 * lyrics, and a progress bar row.
 */
using FARRTunes.Actions;
using iTunesLib;

namespace FARRTunes.Lists
{
    class SongActionsList : ActionsList
    {
        public SongActionsList()
            : base(Constants.CurrentTune)
        {
            iTunesApp iTunes = TunesHelper.GetTunesCom();
            SourceList.Add(new global::FARRTunes.Actions.TunesSong());
            SourceList.Add(new global::FARRTunes.Actions.SearchChanger("Rate song", Constants.CurrentTuneRate, "favorits.ico", "rt"));
            SourceList.Add(new global::FARRTunes.Actions.SearchChanger("Lyrics", Constants.CurrentTuneLyrics, "lyrics.ico", "lyr"));
            SourceList.Add(new global::FARRTunes.Actions.ProgressItem());
        }
    }
}
