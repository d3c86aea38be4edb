/*
 * A single result row that toggles playback. Its caption and icon are chosen from the player state
 * each time the row is drawn, and triggering it pauses a playing player or starts a stopped one.
 */
using iTunesLib;
using System.IO;

namespace FARRTunes.Actions
{
    class TunesPlayPause : TunesItem
    {
        public TunesPlayPause()
            : base("", "p")
        {
        }

        /// <summary>
        /// The icon is set here rather than in the constructor because it depends on the live
        /// state. GetData resolves it afterwards, and Path.Combine returns the already full path
        /// unchanged.
        /// </summary>
        protected override void GetDataRaw(ref string Group, ref string PathItem)
        {
            iTunesApp iTunes = TunesHelper.GetTunesCom();
            if (iTunes.PlayerState == ITPlayerState.ITPlayerStatePlaying)
                Icon = GetFilePluginPath("pause.ico");
            else if (iTunes.PlayerState == ITPlayerState.ITPlayerStateStopped)
                Icon = GetFilePluginPath("play.ico");
        }

        public override void Execute(ref bool HideOnExecute)
        {
            iTunesApp iTunes = TunesHelper.GetTunesCom();
            if (iTunes.PlayerState == ITPlayerState.ITPlayerStatePlaying)
                iTunes.Pause();

            else if (iTunes.PlayerState == ITPlayerState.ITPlayerStateStopped)
                iTunes.Play();
        }

        public override string CaptionRaw
        {
            get
            {
                iTunesApp iTunes = TunesHelper.GetTunesCom();
                // Any state other than playing or stopped throws, and the general exception
                // handlers in SearchBegins and GetItemResultByIndex report it.
                if (iTunes.PlayerState == ITPlayerState.ITPlayerStatePlaying)
                    return "Pause";

                else if (iTunes.PlayerState == ITPlayerState.ITPlayerStateStopped)
                    return "Play";

                else
                    throw new InvalidDataException("Expected status is 'Playing' or 'Stopped'. Received: " + iTunes.PlayerState.ToString());
            }
        }
    }
}
