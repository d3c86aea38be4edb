/*
 * Lists every playlist of the iTunes source named "Library". The playlists are read once when the
 * list is built, and again only when the lists are reloaded.
 */
using FARRTunes.Actions;
using iTunesLib;

namespace FARRTunes.Lists
{
    class PlaylistsList : ActionsList
    {
        public PlaylistsList()
            : base(Constants.Playlists)
        {
            iTunesApp iTunes = TunesHelper.GetTunesCom();
            IITPlaylistCollection Playlists = iTunes.Sources.get_ItemByName("Library").Playlists;
            foreach (IITPlaylist Playlist in Playlists)
                SourceList.Add(new global::FARRTunes.Actions.TunesPlaylist(Playlist));
        }
    }
}
