/*
 * Library search under "tns search". Instead of filtering SourceList, it asks iTunes for tracks
 * matching the remaining text in any field and wraps each one as a playable song row.
 */
using System.Windows.Forms;
using iTunesLib;
using FARRTunes.Actions;

namespace FARRTunes.Lists
{
    class SongSearchList : ActionsList
    {
        public SongSearchList()
            : base(Constants.Search)
        {
        }

        public override int GetActionsCount(string KeyKeywords)
        {
            KeyKeywords = GetSearch(KeyKeywords);
            // An empty query gives no results and makes no iTunes call.
            if (KeyKeywords != "")
            {
                iTunesApp iTunes = TunesHelper.GetTunesCom();
                IITTrackCollection Tracks = iTunes.LibraryPlaylist.Search(KeyKeywords, ITPlaylistSearchField.ITPlaylistSearchFieldAll);
                if (Tracks != null)
                    foreach (IITTrack Track in Tracks) {
                        this.Add(new TunesSong(Track));
                        // The check follows the add, so at most 11 tracks are listed.
                        if (Count > 10)
                            break;
                    }

                return this.Count;
            }

            return 0;
        }
    }
}
