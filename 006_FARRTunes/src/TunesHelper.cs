/*
 * Every call creates a new iTunes COM application object for the caller.
 */
using iTunesLib;

namespace FARRTunes
{
    class TunesHelper
    {
        public static iTunesAppClass GetTunesCom()
        {
            return new iTunesAppClass() ;
        }
    }
}
