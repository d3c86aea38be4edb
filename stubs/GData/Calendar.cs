/*
 * Stand-in for the calendar client library (Google.GData.Client and Google.GData.Calendar) and its
 * service, which 003's plugin uses; it has only the members the plugin calls. The calendar that a
 * URI names is a local file (a file: URI) with one event a line: start, end, title and link,
 * separated by tabs, times as yyyy-MM-dd HH:mm. Sign-in is not rebuilt: the service keeps the
 * credentials it is given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Google.GData.Client;

namespace Google.GData.Client
{
    public class EventContent
    {
        public string Content = "";
    }

    public class EventTitle
    {
        public string Text = "";
    }

    public class LinkTarget
    {
        public string Content = "";
    }

    public class EventLink
    {
        public LinkTarget HRef = new LinkTarget();
    }
}

namespace Google.GData.Calendar
{
    public enum CalendarSortOrder
    {
        ascending
    }

    public class EventQuery
    {
        public Uri Uri;
        public DateTime StartTime;
        public DateTime EndTime;
        public CalendarSortOrder SortOrder;
    }

    public class EventTime
    {
        public DateTime StartTime;
        public DateTime EndTime;
    }

    public class EventFeed
    {
        public List<EventEntry> Entries = new List<EventEntry>();
    }

    public class EventEntry
    {
        const string TimeFormat = "yyyy-MM-dd HH:mm";
        public bool QuickAdd;
        public EventContent Content = new EventContent();
        public EventTitle Title = new EventTitle();
        public List<EventTime> Times = new List<EventTime>();
        public List<EventLink> Links = new List<EventLink>();
        internal string m_CalendarFile;

        internal static EventEntry FromLine(string Line, string CalendarFile)
        {
            string[] parts = Line.Split('\t');
            EventEntry entry = new EventEntry();
            entry.Times.Add(new EventTime { StartTime = DateTime.Parse(parts[0], CultureInfo.InvariantCulture), EndTime = DateTime.Parse(parts[1], CultureInfo.InvariantCulture) });
            entry.Title.Text = parts[2];
            entry.Links.Add(new EventLink());
            entry.Links[0].HRef.Content = parts[3];
            entry.m_CalendarFile = CalendarFile;
            return entry;
        }

        internal string ToLine()
        {
            return Times[0].StartTime.ToString(TimeFormat, CultureInfo.InvariantCulture) + "\t" + Times[0].EndTime.ToString(TimeFormat, CultureInfo.InvariantCulture) + "\t" + Title.Text + "\t" + Links[0].HRef.Content;
        }

        /// <summary>
        /// Removes the event, found by its link, from its calendar file.
        /// </summary>
        public void Delete()
        {
            File.WriteAllLines(m_CalendarFile, File.ReadAllLines(m_CalendarFile).Where(line => line.Split('\t').Length < 4 || line.Split('\t')[3] != Links[0].HRef.Content).ToArray());
        }
    }

    public class CalendarService
    {
        string m_ApplicationName;
        string m_Username;
        string m_Password;

        public CalendarService(string ApplicationName)
        {
            m_ApplicationName = ApplicationName;
        }

        public void setUserCredentials(string Username, string Password)
        {
            m_Username = Username;
            m_Password = Password;
        }

        /// <summary>
        /// The events of the calendar whose start lies between the query's StartTime and EndTime,
        /// in start order.
        /// </summary>
        public EventFeed Query(EventQuery Query)
        {
            EventFeed feed = new EventFeed();
            foreach (string line in File.ReadAllLines(Query.Uri.LocalPath))
            {
                if (line.Split('\t').Length >= 4)
                {
                    EventEntry entry = EventEntry.FromLine(line, Query.Uri.LocalPath);
                    if (entry.Times[0].StartTime >= Query.StartTime && entry.Times[0].StartTime <= Query.EndTime)
                    {
                        feed.Entries.Add(entry);
                    }
                }
            }
            feed.Entries.Sort((x, y) => x.Times[0].StartTime.CompareTo(y.Times[0].StartTime));
            return feed;
        }

        /// <summary>
        /// Stores the event in the calendar with a link of its own and returns it. A quick-add
        /// event is made from its text: the longest trailing run of words that DateTime parses is
        /// its start (the next full hour where none does), the words before it its title, and it
        /// lasts one hour.
        /// </summary>
        public EventEntry Insert(Uri Calendar, EventEntry Entry)
        {
            if (Entry.QuickAdd)
            {
                string[] words = Entry.Content.Content.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                DateTime start = DateTime.Today.AddHours(DateTime.Now.Hour + 1);
                DateTime parsed;
                int titlewords = words.Length;
                for (int i = 0; i < words.Length; i++)
                {
                    if (DateTime.TryParse(string.Join(" ", words, i, words.Length - i), CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                    {
                        start = parsed;
                        titlewords = i;
                        break;
                    }
                }
                Entry.Title.Text = string.Join(" ", words, 0, titlewords);
                Entry.Times.Add(new EventTime { StartTime = start, EndTime = start.AddHours(1) });
            }
            Entry.Links.Add(new EventLink());
            Entry.Links[0].HRef.Content = Calendar.AbsoluteUri + "#" + Guid.NewGuid().ToString("N");
            Entry.m_CalendarFile = Calendar.LocalPath;
            File.AppendAllText(Entry.m_CalendarFile, Entry.ToLine() + Environment.NewLine);
            return Entry;
        }
    }
}
