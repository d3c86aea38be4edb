/*
 * Stand-in for the music player's automation library (iTunesLib), which 006's plugin drives; it
 * has only the members the plugin calls. The player is a host program and is not rebuilt: every
 * iTunesAppClass is a new handle on one shared player that plays nothing aloud. Its library is
 * read from the plain file that the ITUNES_LIBRARY setting names, one entry a line, fields
 * separated by tabs (README.md):
 *   track    artist  name  duration (s)  rating (0-100)  play count  last played (yyyy-MM-dd)  artwork image  lyrics ("\n" breaks a line)
 *   playlist name    track numbers (1 for the first track line), separated by commas
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace iTunesLib
{
    public enum ITPlayerState
    {
        ITPlayerStateStopped,
        ITPlayerStatePlaying
    }

    public enum ITPlaylistSearchField
    {
        ITPlaylistSearchFieldAll
    }

    public enum ITArtworkFormat
    {
        ITArtworkFormatJPEG,
        ITArtworkFormatPNG,
        ITArtworkFormatBMP
    }

    public interface IITTrack
    {
        string Artist { get; }
        string Name { get; }
        int Rating { get; set; }
        int PlayedCount { get; }
        DateTime PlayedDate { get; }
        int Duration { get; }
        ArtworkCollection Artwork { get; }
        void Play();
    }

    public interface IITFileOrCDTrack : IITTrack
    {
        string Lyrics { get; }
    }

    public interface IITTrackCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface IITPlaylistCollection : IEnumerable
    {
    }

    public interface IITPlaylist
    {
        string Name { get; }
        IITTrackCollection Tracks { get; }
        void PlayFirstTrack();
        IITTrackCollection Search(string Text, ITPlaylistSearchField Field);
    }

    public interface iTunesApp
    {
        IITTrack CurrentTrack { get; }
        int PlayerPosition { get; }
        ITPlayerState PlayerState { get; }
        SourceCollection Sources { get; }
        IITPlaylist LibraryPlaylist { get; }
        void Play();
        void Pause();
        void NextTrack();
        void PreviousTrack();
    }

    public class Artwork
    {
        private string m_File;

        internal Artwork(string File)
        {
            m_File = File;
        }

        public ITArtworkFormat Format
        {
            get
            {
                string extension = Path.GetExtension(m_File).ToLowerInvariant();
                return extension == ".png" ? ITArtworkFormat.ITArtworkFormatPNG : (extension == ".bmp" ? ITArtworkFormat.ITArtworkFormatBMP : ITArtworkFormat.ITArtworkFormatJPEG);
            }
        }

        public void SaveArtworkToFile(string FileName)
        {
            File.Copy(m_File, FileName, true);
        }
    }

    /// <summary>
    /// Indexed from 1, as the player's collections are.
    /// </summary>
    public class ArtworkCollection
    {
        internal List<Artwork> m_Items = new List<Artwork>();

        public int Count
        {
            get { return m_Items.Count; }
        }

        public Artwork this[int Index]
        {
            get { return m_Items[Index - 1]; }
        }
    }

    class Track : IITFileOrCDTrack
    {
        public string Artist { get; internal set; }
        public string Name { get; internal set; }
        public int Rating { get; set; }
        public int PlayedCount { get; internal set; }
        public DateTime PlayedDate { get; internal set; }
        public int Duration { get; internal set; }
        public ArtworkCollection Artwork { get; } = new ArtworkCollection();
        public string Lyrics { get; internal set; }

        public void Play()
        {
            Player.Shared.Start(this);
        }
    }

    class TrackCollection : List<Track>, IITTrackCollection
    {
    }

    class PlaylistCollection : List<Playlist>, IITPlaylistCollection
    {
    }

    class Playlist : IITPlaylist
    {
        public string Name { get; internal set; }
        public IITTrackCollection Tracks { get { return m_Tracks; } }
        internal TrackCollection m_Tracks = new TrackCollection();

        public void PlayFirstTrack()
        {
            Player.Shared.Start(m_Tracks[0]);
        }

        /// <summary>
        /// The tracks whose artist or name holds the text, ignoring case.
        /// </summary>
        public IITTrackCollection Search(string Text, ITPlaylistSearchField Field)
        {
            TrackCollection found = new TrackCollection();
            found.AddRange(m_Tracks.Where(t => (t.Artist + "\n" + t.Name).IndexOf(Text, StringComparison.OrdinalIgnoreCase) >= 0));
            return found;
        }
    }

    public class Source
    {
        public IITPlaylistCollection Playlists { get; internal set; }
    }

    public class SourceCollection
    {
        public Source get_ItemByName(string Name)
        {
            return Name == "Library" ? Player.Shared.m_Library : null;
        }
    }

    /// <summary>
    /// The one player that every handle drives.
    /// </summary>
    class Player
    {
        internal static readonly Player Shared = new Player(Environment.GetEnvironmentVariable("ITUNES_LIBRARY"));
        internal Playlist m_All = new Playlist();
        internal Source m_Library = new Source();
        internal Track m_Current;
        internal ITPlayerState m_State = ITPlayerState.ITPlayerStateStopped;
        // Seconds played before the player last started, and when it did.
        private double m_Played;
        private DateTime m_Started;

        private Player(string LibraryFile)
        {
            PlaylistCollection playlists = new PlaylistCollection();
            foreach (string line in File.ReadAllLines(LibraryFile))
            {
                string[] fields = line.Split('\t');
                if (fields[0] == "track" && fields.Length >= 9)
                {
                    Track track = new Track { Artist = fields[1], Name = fields[2], Duration = int.Parse(fields[3]), Rating = int.Parse(fields[4]), PlayedCount = int.Parse(fields[5]), PlayedDate = DateTime.Parse(fields[6], CultureInfo.InvariantCulture), Lyrics = fields[8].Replace("\\n", Environment.NewLine) };
                    if (fields[7] != "")
                    {
                        track.Artwork.m_Items.Add(new Artwork(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(LibraryFile)), fields[7])));
                    }
                    m_All.m_Tracks.Add(track);
                }
                else if (fields[0] == "playlist" && fields.Length >= 3)
                {
                    Playlist playlist = new Playlist { Name = fields[1] };
                    playlist.m_Tracks.AddRange(fields[2].Split(',').Select(n => m_All.m_Tracks[int.Parse(n) - 1]));
                    playlists.Add(playlist);
                }
            }
            m_Library.Playlists = playlists;
        }

        internal int Position
        {
            get
            {
                double played = m_Played + (m_State == ITPlayerState.ITPlayerStatePlaying ? (DateTime.Now - m_Started).TotalSeconds : 0);
                return m_Current == null ? 0 : (int)Math.Min(played, m_Current.Duration);
            }
        }

        internal void Start(Track Track)
        {
            m_Current = Track;
            m_Played = 0;
            Resume();
        }

        internal void Resume()
        {
            m_Started = DateTime.Now;
            m_State = ITPlayerState.ITPlayerStatePlaying;
        }

        internal void Stop()
        {
            m_Played = Position;
            m_State = ITPlayerState.ITPlayerStateStopped;
        }

        /// <summary>
        /// Moves the current track through the library by Step, wrapping at either end.
        /// </summary>
        internal void Move(int Step)
        {
            int count = m_All.m_Tracks.Count;
            m_Current = m_All.m_Tracks[((m_All.m_Tracks.IndexOf(m_Current) + Step) % count + count) % count];
            m_Played = 0;
            m_Started = DateTime.Now;
        }
    }

    public class iTunesAppClass : iTunesApp
    {
        public IITTrack CurrentTrack
        {
            get { return Player.Shared.m_Current; }
        }

        /// <summary>
        /// Seconds played of the current track.
        /// </summary>
        public int PlayerPosition
        {
            get { return Player.Shared.Position; }
        }

        public ITPlayerState PlayerState
        {
            get { return Player.Shared.m_State; }
        }

        public SourceCollection Sources
        {
            get { return new SourceCollection(); }
        }

        public IITPlaylist LibraryPlaylist
        {
            get { return Player.Shared.m_All; }
        }

        /// <summary>
        /// Plays the current track, or the library's first where none is current.
        /// </summary>
        public void Play()
        {
            if (Player.Shared.m_Current == null)
            {
                Player.Shared.Start(Player.Shared.m_All.m_Tracks[0]);
            }
            else
            {
                Player.Shared.Resume();
            }
        }

        public void Pause()
        {
            Player.Shared.Stop();
        }

        public void NextTrack()
        {
            Player.Shared.Move(1);
        }

        public void PreviousTrack()
        {
            Player.Shared.Move(-1);
        }
    }
}
