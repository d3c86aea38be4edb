/*
 * A result row that sets the playing track's star rating, from 0 for none up to 5.
 */
using iTunesLib;

namespace FARRTunes.Actions
{
    class RateSongItem : TunesItem
    {
        int m_Rating = 0;
        /// <summary>
        /// Rating N uses icon "rtN.ico" and shortcut "rtN", so rating 3 reads "Rate 3 stars (rt3)".
        /// </summary>
        public RateSongItem(int Rating)
            : base("rt" + Rating.ToString() + ".ico", "rt" + Rating.ToString())
        {
            m_Rating = Rating;
        }

        public override void Execute(ref bool HideOnExecute)
        {
            // For example, 4 stars is stored as 80 on the iTunes 0-100 scale. With no track there is
            // nothing to rate.
            IITTrack Track = TunesHelper.GetTunesCom().CurrentTrack;
            if (Track != null)
                Track.Rating = m_Rating * 20;
        }

        public override string CaptionRaw
        {
            get
            {
                // Zero gets its own wording, and any other value is shown as a star count.
                switch (m_Rating)
                {
                    case 0:
                        return "No rating";
                    default:
                        return "Rate " + m_Rating.ToString() + " stars";
                }
            }
        }
    }
}
