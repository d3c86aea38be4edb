/*
 * Tests a music-player plugin by running it in a host process, with the plugin's library setting
 * pointing at a tab-separated library file. The constructor writes that file and a cover image
 * before each test. A test sends command lines and picks of numbered entries, then checks the
 * transcript the host prints. The checks cover the listings, the current song, playing state,
 * playlists, search, rating, lyrics and the progress bar.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

/// <summary>
/// 006's music-player plugin through the bridge, driving the player library's stand-in over a
/// library file that each test writes.
/// </summary>
public class TunesTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own plugin copy and its own
    /// library folder.
    /// </summary>
    private string m_Plugin = RunningProgram.CopyPlugin("006_FARRTunes");
    private string m_Library;

    public TunesTests()
    {
        m_Library = Path.Combine(RunningProgram.NewFolder(), "library.txt");
        using (Bitmap cover = new Bitmap(64, 48))
        {
            // A 64x48 PNG next to the library; the first track names it as artwork, and the
            // current-song test expects a 32x32 copy of it.
            cover.Save(Path.Combine(Path.GetDirectoryName(m_Library), "cover.png"), ImageFormat.Png);
        }
        // Fields are kind, artist, title, length, rating, play count, last-played date, artwork
        // and lyrics. Rating 80 shows as "Rating: 4". The literal backslash-n in the lyrics
        // becomes a real line break in the lyrics output. Playlist lines list 1-based track
        // numbers, so Rock holds tracks 1 and 3.
        Library("track\tQueen\tBohemian Rhapsody\t354\t80\t12\t" + DaysAgo(12) + "\tcover.png\tIs this the real life?\\nIs this just fantasy?",
                "track\tABBA\tWaterloo\t166\t20\t3\t" + DaysAgo(23) + "\t\tMy my",
                "track\tQueen\tUnder Pressure\t2\t0\t0\t" + DaysAgo(73) + "\t\t",
                "playlist\tRock\t1,3",
                "playlist\tPop\t2");
    }

    private static string DaysAgo(int Days)
    {
        // Dates are relative to today, so "12 days ago" holds whenever the tests run.
        return DateTime.Today.AddDays(-Days).ToString("yyyy-MM-dd");
    }

    private void Library(params string[] Lines)
    {
        File.WriteAllLines(m_Library, Lines);
    }

    private RunningProgram Start()
    {
        return RunningProgram.Host(m_Plugin, "ITUNES_LIBRARY", m_Library);
    }

    private string Host(string Input)
    {
        // All input is sent at once and Finish returns the whole transcript; disposing ends the
        // host even when an assert later fails.
        using (RunningProgram host = Start())
        {
            host.Send(Input);
            return host.Finish();
        }
    }

    private string Row(int Number, string Caption, string Group, string Icon)
    {
        // Each row is wrapped in newlines, with an empty third column. Callers trim one side where
        // two rows meet, or write a row inline, so the expected text has no doubled newline.
        return "\n" + Number + ". " + Caption + " | " + Group + " |  | " + Path.Combine(m_Plugin, Icon) + "\n";
    }

    [Fact]
    public void TnsListsTheSongAndTheControlsAndFiltersThemIgnoringCase()
    {
        string output = Host("tns\ntns next\ntns NEXT\n");
        Assert.Contains("> tns\n[searchstatechanged]" + Row(1, "iTunes stopped - Play a song or a playlist (cur)", "", "tune.ico").TrimEnd('\n') + Row(2, "Play (p)", "", "play.ico") + "3. Next track (nt) |  |  | " + Path.Combine(m_Plugin, "next.ico") + Row(4, "Previous track (pt)", "", "previous.ico") + "5. Playlists (pls) |  |  | " + Path.Combine(m_Plugin, "playlist.ico") + Row(6, "Search (src)", "", "search.ico"), output);
        Assert.Contains("> tns next\n[searchstatechanged]" + Row(1, "Next track (nt)", "", "next.ico") + "[searchstatechanged]\n> tns NEXT\n[searchstatechanged]" + Row(1, "Next track (nt)", "", "next.ico"), output);
    }

    [Fact]
    public void PlayPauseNextAndPreviousMoveTheCurrentSong()
    {
        // Splitting on each "> tns" prompt puts the listing after the Nth tns at index N. Index 2
        // follows Play, 3 follows Pause, 4 follows Next and 5 follows Previous.
        string[] listings = Host("tns\n!2\ntns\n!2\ntns\n!3\ntns\n!4\ntns\n").Split(new[] { "> tns\n" }, StringSplitOptions.None);
        Assert.Contains("1. Queen - Bohemian Rhapsody (cur) |", listings[2]);
        Assert.Contains("2. Pause (p) |", listings[2]);
        Assert.Contains("1. Queen - Bohemian Rhapsody (cur) |", listings[3]);
        Assert.Contains("2. Play (p) |", listings[3]);
        Assert.Contains("1. ABBA - Waterloo (cur) |", listings[4]);
        Assert.Contains("1. Queen - Bohemian Rhapsody (cur) |", listings[5]);
    }

    [Fact]
    public void PlaylistsShowTheirSongCountsAndPlayTheirFirstTrack()
    {
        string output = Host("tns playlists\n!2\ntns\n");
        // Picking entry 2, Pop, plays its only track, track 2, so the second track becomes
        // current.
        Assert.Contains(Row(1, "Rock", "Contains 2 songs", "playlist.ico") + Row(2, "Pop", "Contains 1 songs", "playlist.ico").TrimStart('\n'), output);
        Assert.Contains("1. ABBA - Waterloo (cur) |", output);
        Assert.Contains("2. Pause (p) |", output);
    }

    [Fact]
    public void SearchListsAtMostElevenMatchesAndPlaysOne()
    {
        // Replaces the library with 13 matching tracks, so the search must cut its list off after
        // the eleventh.
        Library(Enumerable.Range(1, 13).Select(n => "track\tBand\tSong " + n + "\t100\t0\t0\t" + DaysAgo(1) + "\t\t").ToArray());
        string output = Host("tns search SONG\n!3\ntns\n");
        Assert.Contains("\n11. Band - Song 11 (cur) |", output);
        // "12. " cannot match elsewhere here because every play count in this library is zero.
        Assert.DoesNotContain("12. ", output);
        Assert.Contains("> tns\n[searchstatechanged]\n1. Band - Song 3 (cur) |", output);
    }

    [Fact]
    public void CurrentSongShowsItsStatisticsArtworkAndProgress()
    {
        string output = Host("tns\n!2\ntns current\n");
        // Play count 12 and "12 days ago" come from the first track's fields. The icon path is the
        // text after the last " | ".
        string song = output.Split('\n').Last(line => line.StartsWith("1. Queen - Bohemian Rhapsody (cur) | Rating: 4. Play count: 12. Last played: 12 days ago. |  | "));
        string icon = song.Substring(song.LastIndexOf(" | ") + 3);
        Assert.Equal(Path.Combine(m_Plugin, "Temp"), Path.GetDirectoryName(icon));
        using (Image image = Image.FromFile(icon))
        {
            Assert.Equal(new Size(32, 32), image.Size);
        }
        // Just after Play, the 354-second track shows an unfilled bar of 50 underscores as entry
        // 4.
        Assert.Contains(Row(2, "Rate song (rt)", "", "favorits.ico") + "3. Lyrics (lyr) |  |  | " + Path.Combine(m_Plugin, "lyrics.ico") + "\n4. " + new string('_', 50) + " |", output);
    }

    [Fact]
    public void LyricsAndProgressAreEmptyWithNoTrackOrNoLength()
    {
        // A single track with length 0.
        Library("track\tQueen\tSilence\t0\t0\t0\t" + DaysAgo(1) + "\t\t");
        string output = Host("tns current\ntns current lyrics\ntns search silence\n!1\ntns current\n");
        Assert.Contains("> tns current\n[searchstatechanged]\n1. iTunes stopped - Play a song or a playlist (cur) |", output);
        Assert.Contains("> tns current lyrics\n[searchstatechanged]\n[window.richeditmode] \n[statusbar] Lyrics\n1. Lyrics |", output);
        // One empty bar comes from the stopped state and one from the zero-length track after it
        // is played.
        Assert.Equal(2, output.Split('\n').Count(line => line.StartsWith("4. " + new string('_', 50) + " |")));
    }

    [Fact]
    public void RatingStoresTheStarsTimesTwenty()
    {
        // Entry 2 of the rate menu sets two stars, which the current song then shows as "Rating:
        // 2".
        string output = Host("tns\n!2\ntns current rate\n!2\ntns current\n");
        Assert.Contains(Row(2, "Rate 2 stars (rt2)", "", "rt2.ico"), output);
        Assert.Contains(Row(6, "No rating (rt0)", "", "rt0.ico"), output);
        Assert.Contains("> tns current\n[searchstatechanged]\n1. Queen - Bohemian Rhapsody (cur) | Rating: 2. Play count: 12.", output);
    }

    [Fact]
    public void LyricsGoToTheRichEditWindowAndTheStatusbar()
    {
        Assert.Contains("> tns current lyrics\n[searchstatechanged]\n[window.richeditmode] Is this the real life?\nIs this just fantasy?\n[statusbar] Lyrics\n1. Lyrics |", Host("tns\n!2\ntns current lyrics\n"));
    }

    [Fact]
    public void ListEntriesSetTheSearchToTheirPhraseAndTheLauncherRunsIt()
    {
        string output = Host("tns\n!5\n!2\ntns\n!1\n");
        // Launching an entry puts its phrase, with a trailing space, into the search box without
        // closing. The host then runs that search.
        Assert.Contains("> !5\n[setsearch] tns playlists \nhandled, close after operation: False\n> tns playlists \n[searchstatechanged]\n1. Rock |", output);
        Assert.Contains("> !1\n[setsearch] tns current \nhandled, close after operation: False\n> tns current \n[searchstatechanged]\n1. ABBA - Waterloo (cur) |", output);
    }

    [Fact]
    public void ProgressBarFillsItsFiftyCharactersAsTheSongPlays()
    {
        using (RunningProgram host = Start())
        {
            host.Send("tns search pressure\n!1\n");
            // Waiting for the play to be handled makes the delay start after playback begins.
            host.WaitFor("> !1\nhandled");
            // 2.5 seconds is longer than the track's length field of 2, so the bar should be fully
            // filled with '#'.
            Thread.Sleep(2500);
            host.Send("tns current\n");
            Assert.Contains("\n4. " + new string('#', 50) + " |", host.Finish());
        }
    }
}
