/*
 * The root list under "tns": the playing song, play or pause, next, previous, and two rows that
 * switch the search to the playlists list or the song search list.
 */
namespace FARRTunes.Lists
{
    class MainActionsList : ActionsList
    {
        public MainActionsList()
            : base(Constants.Tunes)
        {
            SourceList.Add(new global::FARRTunes.Actions.TunesSong());
            SourceList.Add(new global::FARRTunes.Actions.TunesPlayPause());
            SourceList.Add(new global::FARRTunes.Actions.TunesNext());
            SourceList.Add(new global::FARRTunes.Actions.TunesPrevious());
            SourceList.Add(new global::FARRTunes.Actions.SearchChanger("Playlists", Constants.Playlists, "playlist.ico", "pls"));
            SourceList.Add(new global::FARRTunes.Actions.SearchChanger("Search", Constants.Search, "search.ico", "src"));
        }
    }
}
