/*
 * Drives the calendar plugin through RunningProgram.Host and checks what it prints, the options
 * and cache files it writes, and the links its trigger opens. Calendar and Options write the
 * plugin's input into the test's own plugin copy before the host starts. Host then waits for the
 * first refresh to produce the cache file. Caption rebuilds the text the host is expected to print
 * for one event.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// 003's calendar plugin through the bridge, over calendar files of the calendar library's
/// stand-in; each test has a copy of the plugin folder, where the plugin keeps its options and
/// its cache.
/// </summary>
public class CalendarTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own fresh copy and its own
    /// options and cache files.
    /// </summary>
    private string m_Plugin = RunningProgram.CopyPlugin("003_FARRTunes");

    private string Cache
    {
        // Tests poll for this file to learn that a refresh ran, and delete it to wait for a fresh
        // one.
        get { return Path.Combine(m_Plugin, "CalendarEvents.dat"); }
    }

    /// <summary>
    /// Counts from today at midnight. For example Start(1, 12) is tomorrow at 12:00, and a negative
    /// Days gives a past event.
    /// </summary>
    private static DateTime Start(int Days, int Hour)
    {
        return DateTime.Today.AddDays(Days).AddHours(Hour);
    }

    /// <summary>
    /// A calendar file with events of "days from today|hour|title|link".
    /// </summary>
    private string Calendar(string Name, params string[] Events)
    {
        string path = Path.Combine(m_Plugin, Name);
        File.WriteAllLines(path, Events.Select(e => e.Split('|')).Select(e => Start(int.Parse(e[0]), int.Parse(e[1])).ToString("yyyy-MM-dd HH:mm") + "\t" + Start(int.Parse(e[0]), int.Parse(e[1]) + 1).ToString("yyyy-MM-dd HH:mm") + "\t" + e[2] + "\t" + e[3]).ToArray());
        return path;
    }

    private void Options(string Current, params string[] Calendars)
    {
        File.WriteAllText(Path.Combine(m_Plugin, "CalendarOptions.dat"), "<OptionsData><CalendarURIs>" + string.Concat(Calendars.Select(c => "<CalendarURL><Url>" + new Uri(c).AbsoluteUri + "</Url></CalendarURL>")) + "</CalendarURIs><CurrentURI>" + new Uri(Current).AbsoluteUri + "</CurrentURI></OptionsData>");
    }

    /// <summary>
    /// FARRHost once the plugin's first refresh has written the cache file.
    /// </summary>
    private RunningProgram Host()
    {
        RunningProgram host = RunningProgram.Host(m_Plugin);
        // Until polls 300 times every 100 ms, so a refresh that writes nothing fails the test
        // after about 30 seconds.
        RunningProgram.Until(() => File.Exists(Cache), "the cache file");
        return host;
    }

    private static string Caption(string Title, int Days, int Hour)
    {
        // The times use DateTime's default ToString, and the end is one hour after the start,
        // matching what Calendar writes.
        return "\"" + Title + "\" occurs from " + Start(Days, Hour) + " to " + Start(Days, Hour + 1);
    }

    [Fact]
    public void ConfigSavesTheOptionsAndTheNextStartReadsThem()
    {
        string home = Calendar("home.txt", "1|12|Lunch with Bob|http://example.com/lunch");
        using (RunningProgram host = RunningProgram.Host(m_Plugin))
        {
            host.Send(":config\n");
            // Waits for the visible options window and takes the first window id found.
            string dialog = RunningProgram.Tool("xdotool", "search --sync --onlyvisible --name options").Split('\n')[0];
            RunningProgram.Tool("xdotool", "windowfocus --sync " + dialog);
            // Types four values, moving on with Tab after each, and Return confirms the dialog.
            foreach (string text in new[] { "ann", "secret", new Uri(home).AbsoluteUri, new Uri(home).AbsoluteUri })
            {
                RunningProgram.Tool("xdotool", "type " + text);
                RunningProgram.Tool("xdotool", "key Tab");
            }
            RunningProgram.Tool("xdotool", "key Return");
            // Closing the input lets the host exit, so the options file is complete before it is
            // read.
            host.Finish();
        }
        string options = File.ReadAllText(Path.Combine(m_Plugin, "CalendarOptions.dat"));
        Assert.Contains("<Username>ann</Username>", options);
        Assert.Contains("<ProtectedPassword>", options);
        // The typed password may appear only in protected form, never as plain text.
        Assert.DoesNotContain("secret", options);
        Assert.Contains("<Url>" + new Uri(home).AbsoluteUri + "</Url>", options);
        Assert.Contains("<CurrentURI>" + new Uri(home).AbsoluteUri + "</CurrentURI>", options);

        // Without this delete, Host could return at once on the cache left by the first run
        // instead of waiting for a refresh from the saved options.
        File.Delete(Cache);
        using (RunningProgram host = Host())
        {
            host.Send("gcal\n");
            Assert.Contains("1. " + Caption("Lunch with Bob", 1, 12) + " |", host.Finish());
        }
    }

    [Fact]
    public void GcalListsTheNext14DaysOfEveryCalendarInStartOrderAndOpensTheLink()
    {
        string opened = Path.Combine(m_Plugin, "opened");
        string open = Path.Combine(m_Plugin, "open.sh");
        // The script creates a marker file, so using it as an event's link lets the test see that
        // the link was opened.
        File.WriteAllText(open, "#!/bin/sh\ntouch " + opened + "\n");
        RunningProgram.Tool("chmod", "+x " + open);
        // Only the event three days out falls in the listing; the one twenty days ahead and the
        // one two days back must stay out.
        string work = Calendar("work.txt", "3|9|Dentist|" + open, "20|9|Far away|http://example.com/far", "-2|9|Past|http://example.com/past");
        string home = Calendar("home.txt", "1|12|Lunch with Bob|http://example.com/lunch");
        Options(home, work, home);
        using (RunningProgram host = Host())
        {
            // Sends a full listing, a filter typed in upper case, and "!1", which triggers the
            // first result of the last listing, Dentist.
            host.Send("gcal\ngcal DENTIST\n!1\n");
            string output = host.Finish();
            // Each result prints as number, caption, an empty column, link, and then the icon
            // path.
            Assert.Contains("> gcal\n[searchstatechanged]\n1. " + Caption("Lunch with Bob", 1, 12) + " |  | http://example.com/lunch | " + Path.Combine(m_Plugin, "icon.ico") + "\n2. " + Caption("Dentist", 3, 9) + " |  | " + open + " | ", output);
            Assert.DoesNotContain("3. ", output);
            Assert.Contains("> gcal DENTIST\n[searchstatechanged]\n1. " + Caption("Dentist", 3, 9) + " |", output);
            Assert.Contains("> !1\nhandled, close after operation: True\n", output);
        }
        // The link opens after the host has answered, so the marker is polled for.
        RunningProgram.Until(() => File.Exists(opened), "the link to be opened");
        string cache = File.ReadAllText(Cache);
        // The cache keeps events in start order and leaves out the event beyond the listed days.
        Assert.True(cache.IndexOf("Lunch with Bob") < cache.IndexOf("Dentist"));
        Assert.DoesNotContain("Far away", cache);
    }

    [Fact]
    public void CalendarThatCannotBeReadEndsOnlyTheRefresh()
    {
        string missing = Path.Combine(m_Plugin, "missing.txt");
        Options(missing, missing);
        using (RunningProgram host = RunningProgram.Host(m_Plugin))
        {
            host.Send("gcal\n");
            // The unreadable calendar yields no results, yet the host still answers the search and
            // exits within Finish's limit.
            Assert.Equal("> gcal\n[searchstatechanged]\n", host.Finish());
        }
    }

    [Fact]
    public void QuickAddPreviewsTheEventOnceFinishedAndCreatesItOnTrigger()
    {
        // With no events, WriteAllLines leaves the file empty.
        string home = Calendar("home.txt");
        Options(home, home);
        string text = "gcal add Lunch with Ann " + Start(2, 13).ToString("yyyy-MM-dd HH:mm");
        using (RunningProgram host = Host())
        {
            host.Send(text + "\n");
            // Until the text ends with ']', the only result is the hint.
            host.WaitFor("1. Finish your quick event with ] to try to submit it |  | Create new event |");
            host.Send(text + "]\n");
            host.WaitFor("1. " + Caption("Lunch with Ann", 2, 13) + " [doubleclick to confirm] |  | Create new event |");
            // The preview alone writes nothing to the calendar.
            Assert.Equal("", File.ReadAllText(home));
            host.Send("!1\n");
            Assert.Contains("\nEvent created\n", RunningProgram.CloseMessageBox());
            host.Send("gcal\n");
            // The cache is polled until a refresh has taken in the new event; the second search
            // then lists from it.
            RunningProgram.Until(() => File.ReadAllText(Cache).Contains("Lunch with Ann"), "the cache to hold the new event");
            host.Send("gcal\n");
            string output = host.Finish();
            // The output is cut after its last '#', so the link is compared only up to the '#'
            // that follows the calendar's URI.
            Assert.EndsWith("> gcal\n[searchstatechanged]\n1. " + Caption("Lunch with Ann", 2, 13) + " |  | " + new Uri(home).AbsoluteUri + "#", output.Substring(0, output.LastIndexOf('#') + 1));
        }
        // Triggering once added exactly one line.
        Assert.Single(File.ReadAllLines(home));
    }

    [Fact]
    public void GcalWithoutCalendarsShowsTheFirstTimeNotice()
    {
        using (RunningProgram host = RunningProgram.Host(m_Plugin))
        {
            // With no Options call, the plugin shows the first-time message box; it must be closed
            // before the host can finish.
            host.Send("gcal\n");
            Assert.Contains("It looks like it is the first time you're using FARRGoogleCalendar.", RunningProgram.CloseMessageBox());
            host.Finish();
        }
    }
}
