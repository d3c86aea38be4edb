using iTunesLib;

namespace FARRTunes.Actions
{
    /// <summary>
    /// Pushes the current track's lyrics into the launcher's rich-edit view when the row is drawn,
    /// not when it is run.
    /// </summary>
    class LyricsItem : TunesItem
    {
        protected override void GetDataRaw(ref string Group, ref string PathItem)
        {
            iTunesApp iTunes = TunesHelper.GetTunesCom();
            // The cast gives access to the Lyrics property. With no track, or a track that is not a
            // file, there are no lyrics to show.
            IITFileOrCDTrack Track = iTunes.CurrentTrack as IITFileOrCDTrack;

            FARRTunes.Instance.ExecuteFARRCommand("window.richeditmode", Track != null ? Track.Lyrics : "");
            FARRTunes.Instance.ExecuteFARRCommand("statusbar", "Lyrics");
        }

        public override string CaptionRaw
        {
            get
            {
                return "Lyrics";
            }
        }
    }
}
