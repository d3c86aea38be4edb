/*
 * Quick-add mode with exactly one row. Each search hands the text after "gcal add" to the single
 * GoogleCalendarQuickAdd item, and the list always reports one result.
 */
using FARRTunes.Actions;

namespace FARRTunes.Lists
{
    class GoogleCalendarQuickAddList : ActionsList
    {
        public GoogleCalendarQuickAddList() :
            base(Constants.AddRegEx)
        {
            SourceList.Add(new GoogleCalendarQuickAdd());
        }

        public override int GetActionsCount(string KeyKeywords)
        {
            ((SourceList[0] as GoogleCalendarQuickAdd)).SetEventData(GetSearch(KeyKeywords));
            Add(SourceList[0]);

            return 1;
        }

    }
}
