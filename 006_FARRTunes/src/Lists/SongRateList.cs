/*
 * Rating choices under "tns current rate", with "No rating" last. Typing a digit after the prefix
 * narrows the list to the row whose caption contains it, such as "Rate 4 stars (rt4)".
 */
namespace FARRTunes.Lists
{
    class SongRateList : ActionsList
    {
        public SongRateList()
            : base(Constants.CurrentTuneRate)
        {
            SourceList.Add(new global::FARRTunes.Actions.RateSongItem(1));
            SourceList.Add(new global::FARRTunes.Actions.RateSongItem(2));
            SourceList.Add(new global::FARRTunes.Actions.RateSongItem(3));
            SourceList.Add(new global::FARRTunes.Actions.RateSongItem(4));
            SourceList.Add(new global::FARRTunes.Actions.RateSongItem(5));
            SourceList.Add(new global::FARRTunes.Actions.RateSongItem(0));
        }
    }
}
