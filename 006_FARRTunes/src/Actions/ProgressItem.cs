using System;
using iTunesLib;

namespace FARRTunes.Actions
{
    /// <summary>
    /// A caption-only row that draws playback progress as a 50-character bar.
    /// </summary>
    class ProgressItem : TunesItem 
    {
        public override string CaptionRaw
        {
            get
            {
                IITTrack Track = TunesHelper.GetTunesCom().CurrentTrack;
                // For position 90 s of a 180 s track, the percentage is 50, which halves to 25 '#'
                // followed by 25 '_'. With no track, or one without a length, the bar is empty.
                int percent = Track == null || Track.Duration == 0 ? 0 : Convert.ToInt32(TunesHelper.GetTunesCom().PlayerPosition / (double)Track.Duration * 100);
                int Length = 50;
                percent /= 2;
                return new string('#', percent) + new string('_', Length - percent);
            }
        }
    }
}
