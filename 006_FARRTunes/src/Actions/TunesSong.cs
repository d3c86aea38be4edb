/*
 * A result row for one track, working in one of two modes: following whatever iTunes is playing
 * now, or holding a fixed track found by a search. The caption getter loads the track and sets
 * m_IsDisplayingSong, and GetDataRaw and Execute then read it, so Caption must be read before
 * either of them. For the playing track, the first artwork is saved to a temporary folder and
 * shrunk into a 32 by 32 icon file.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using iTunesLib;

namespace FARRTunes.Actions
{
    class TunesSong : TunesItem
    {
        private IITTrack m_Track = null;
        /// <summary>
        /// True for the constructor with no track. In that mode CaptionRaw reloads the current
        /// track on every read.
        /// </summary>
        private bool m_IsCurrentSongMode = false;
        /// <summary>
        /// Set by CaptionRaw to whether a track was found. It stays false until the caption has
        /// been read once.
        /// </summary>
        private bool m_IsDisplayingSong = false;
        private const string m_Shortcut = "cur";
        private static readonly string m_TempPath;
        /// <summary>
        /// Runs once, on first use of the type. It creates the Temp folder beside the plug-in
        /// assembly and deletes any files already in it.
        /// </summary>
        static TunesSong()
        {
            m_TempPath = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), "Temp");
            Directory.CreateDirectory(m_TempPath);

            string[] Files = Directory.GetFiles(m_TempPath);
            foreach (string FileName in Files)
                File.Delete(FileName);
        }

        public TunesSong()
            : base("tune.ico", m_Shortcut)
        {
            m_IsCurrentSongMode = true;
        }

        public TunesSong(IITTrack Track)
            : base("tune.ico", m_Shortcut)
        {
            m_Track = Track;
            m_IsCurrentSongMode = false;
        }

        protected override void GetDataRaw(ref string Group, ref string PathItem)
        {
            if (m_IsDisplayingSong)
            {
                // Ratings are stored on a 0-100 scale, so 80 shows as 4. The days value counts
                // whole days since the last play.
                Group = string.Format("Rating: {0}. Play count: {1}. Last played: {2} days ago.", m_Track.Rating / 20, m_Track.PlayedCount, DateTime.Now.Subtract(m_Track.PlayedDate).Days);

                // Only the playing-track row gets artwork; search results keep tune.ico.
                if (m_IsCurrentSongMode && m_Track.Artwork.Count > 0)
                    Icon = GetTuneIcon(m_Track);
            }
        }

        private string GetTuneIcon(IITTrack Track)
        {
            string BitmapExtension = "";
            // The artwork collection is indexed from 1, and the caller has checked Count > 0. A
            // format outside the three cases leaves the extension empty.
            switch (Track.Artwork[1].Format)
            {
                case ITArtworkFormat.ITArtworkFormatBMP:
                    BitmapExtension = "bmp";
                    break;
                case ITArtworkFormat.ITArtworkFormatJPEG:
                    BitmapExtension = "jpg";
                    break;
                case ITArtworkFormat.ITArtworkFormatPNG:
                    BitmapExtension = "png";
                    break;
            }
            string TempName = Path.Combine(m_TempPath, Path.GetRandomFileName() + BitmapExtension);
            string Iconfile = TempName + ".ico";
            DeleteFile(TempName);
            DeleteFile(Iconfile);
            Track.Artwork[1].SaveArtworkToFile(TempName);

            // Both bitmaps are disposed so the saved artwork file is not held open.
            using (Bitmap b = new Bitmap(TempName))
            using (Bitmap Resized = ResizeBitmap(b, 32, 32))
                Resized.Save(Iconfile, ImageFormat.Bmp);

            return Iconfile;
        }

        public override void Execute(ref bool HideOnExecute)
        {
            HideOnExecute = false;
            if (m_IsDisplayingSong)
            {
                // The playing-track row opens the per-song list by changing the search, while a
                // search result plays its track and closes the window. With no track, nothing
                // happens and the window stays open.
                if (m_IsCurrentSongMode)
                    FARRTunes.Instance.SetSearch(Constants.CurrentTune + " ");
                else
                {
                    HideOnExecute = true;
                    m_Track.Play();
                }
            }
        }
        private static void DeleteFile(string FileName)
        {
            if (File.Exists(FileName))
                File.Delete(FileName);
        }

        private Bitmap ResizeBitmap(Bitmap b, int nWidth, int nHeight)
        {
            Bitmap newsize = new Bitmap(nWidth, nHeight);
            using (Graphics temp = Graphics.FromImage(newsize))
            {
                temp.DrawImage(b, 0, 0, nWidth, nHeight);
            }

            return newsize;
        }

        public override string CaptionRaw
        {
            get
            {
                if (m_IsCurrentSongMode)
                {
                    iTunesApp iTunes = TunesHelper.GetTunesCom();
                    m_Track = iTunes.CurrentTrack;
                }

                if (m_Track != null)
                {
                    m_IsDisplayingSong = true;
                    return m_Track.Artist + " - " + m_Track.Name;
                }

                m_IsDisplayingSong = false;
                return "iTunes stopped - Play a song or a playlist";
            }
        }
    }
}
