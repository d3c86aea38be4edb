/*
 * Result row for the "gcal add" mode, which previews and creates an event from Google Calendar
 * quick-add text. The list calls SetEventData on each search. Once the text ends with the
 * finalizer character, it inserts a real event to learn how the service parses it, shows the title
 * and times, and then deletes that event. Execute inserts the event again and keeps it.
 */
using System;
using Google.GData.Calendar;
using Google.GData.Client;
using FARRGoogleCalendar;
using FARRTunes;
using System.Windows.Forms;

namespace FARRTunes.Actions
{
    class GoogleCalendarQuickAdd : ActionItem
    {
        string m_EventData = "";
        string m_EventDataRaw = "";

        public GoogleCalendarQuickAdd()
            : base("icon.ico", "")
        {
        }

        protected override void GetDataRaw(ref string Group, ref string PathItem)
        {
            PathItem = "Create new event";
        }

        public override void Execute(ref bool HideOnExecute)
        {
            CreateQuickEvent(m_EventDataRaw);
            MessageBox.Show("Event created");
        }

        public override string CaptionRaw
        {
            get { return m_EventData; }
        }

        public void SetEventData(string EventData)
        {
            m_EventDataRaw = EventData;

            // Without the trailing ']' no server call is made, and the caption only prompts for
            // it.
            if (EventData.EndsWith(Constants.EventFinalizer.ToString()))
            {
                EventEntry TestEvent = CreateQuickEvent(EventData);
                // Only the first time span of the inserted entry is shown.
                m_EventData = "\"" + TestEvent.Title.Text + "\" occurs from " +
                              TestEvent.Times[0].StartTime.ToString() + " to " +
                              TestEvent.Times[0].EndTime.ToString() + " [doubleclick to confirm]";

                TestEvent.Delete();
            }
            else
            {
                m_EventData = "Finish your quick event with " + Constants.EventFinalizer + " to try to submit it";
            }
        }

        private static EventEntry CreateQuickEvent(string EventData)
        {
            EventEntry entry = new EventEntry();

            entry.QuickAdd = true;
            // The finalizer is trimmed, so "Lunch tomorrow 1pm]" is sent as "Lunch tomorrow 1pm".
            // TrimEnd removes every trailing ']'.
            entry.Content.Content = EventData.TrimEnd(FARRTunes.Constants.EventFinalizer);

            CalendarService calendarService = new CalendarService(Constants.GoogleServiceName);
            calendarService.setUserCredentials(CalendarHelper.Options.Username, CalendarHelper.Options.Password);
            Uri url = new Uri(CalendarHelper.Options.CurrentURI);
            EventEntry insertedEntry = (EventEntry)calendarService.Insert(url, entry);

            return insertedEntry;
        }
    }
}
