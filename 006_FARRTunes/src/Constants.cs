/*
 * Search prefixes for each list. Every longer prefix starts with a shorter one; for example, "tns
 * current lyrics" begins with both "tns current" and "tns".
 */
namespace FARRTunes
{
    static class Constants
    {
        public const string Tunes = "tns";
        public const string Playlists = Tunes + " playlists";
        public const string Search = Tunes + " search";
        public const string CurrentTune = Tunes + " current";
        public const string CurrentTuneLyrics = CurrentTune + " lyrics";
        public const string CurrentTuneRate = CurrentTune + " rate";
    }
}
