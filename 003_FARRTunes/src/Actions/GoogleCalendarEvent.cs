/*
 * Result row for one calendar event. Its caption is the quoted title followed by the start and end
 * times, and its path holds the event's URL. Executing the row hands that URL to Process.Start, so
 * the shell opens it.
 */
using FARRTunes.Lists;
using System.Diagnostics;

namespace FARRTunes.Actions
{
    class GoogleCalendarEvent : ActionItem
    {
        string m_EventData;
        string m_Url;

        public GoogleCalendarEvent(EventStruct Event) :
            base("icon.ico", "")
        {
            m_EventData = "\"" + Event.Title +
                                  "\" occurs from " +
                                  Event.StartTime.ToString() +
                                  " to " +
                                  Event.EndTime.ToString();
            m_Url = Event.URL;
        }

        public override string CaptionRaw
        {
            get { return m_EventData; }
        }

        protected override void GetDataRaw(ref string Group, ref string PathItem)
        {
            PathItem = m_Url;
        }

        public override void Execute(ref bool HideOnExecute)
        {
            Process.Start(m_Url);
        }
    }
}
