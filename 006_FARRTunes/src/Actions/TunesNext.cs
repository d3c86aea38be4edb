/*
 * A result row that skips iTunes to the next track, captioned "Next track (nt)" with no extra
 * Group or PathItem text.
 */
using iTunesLib;

namespace FARRTunes.Actions
{
    class TunesNext : TunesItem
    {
        public TunesNext()
            : base("next.ico", "nt")
        {
        }
        
        protected override void GetDataRaw(ref string Group, ref string PathItem)
        {
        }

        /// <summary>
        /// HideOnExecute is not touched, so the caller's preset value decides whether the window
        /// closes.
        /// </summary>
        public override void Execute(ref bool HideOnExecute)
        {
            iTunesApp iTunes = TunesHelper.GetTunesCom();
            iTunes.NextTrack();
        }

        public override string CaptionRaw
        {
            get
            {
                return "Next track";
            }
        }
    }
}
