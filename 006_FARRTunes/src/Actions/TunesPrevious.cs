/*
 * A result row that sends iTunes back to the previous track, captioned "Previous track (pt)" with
 * no Group or PathItem text.
 */
using iTunesLib;

namespace FARRTunes.Actions
{
    class TunesPrevious : TunesItem
    {
        public TunesPrevious()
            : base("previous.ico", "pt")
        {
        }

        protected override void GetDataRaw(ref string Group, ref string PathItem)
        {
        }

        /// <summary>
        /// Leaves HideOnExecute untouched, so the caller's preset decides whether the window
        /// closes.
        /// </summary>
        public override void Execute(ref bool HideOnExecute)
        {
            iTunesApp iTunes = TunesHelper.GetTunesCom();
            iTunes.PreviousTrack();
        }

        public override string CaptionRaw
        {
            get
            {
                return "Previous track";
            }
        }
    }
}
