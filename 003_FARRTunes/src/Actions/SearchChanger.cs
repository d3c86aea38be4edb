/*
 * Result row that does not run an action when triggered. Instead it rewrites the host's search box
 * to SearchValue plus a space, and sets HideOnExecute to false so the window stays open.
 */
namespace FARRTunes.Actions
{
    class SearchChanger : ActionItem
    {
        private string m_SearchValue;
        private string m_Caption;

        public string SearchValue
        {
            get { return m_SearchValue; }
            private set { m_SearchValue = value; }
        }

        public SearchChanger(string Caption, string SearchValue, string Icon, string Shortcut) :
            base(Icon, Shortcut)
        {
            m_Caption = Caption;
            this.SearchValue = SearchValue;
        }

        protected override void GetDataRaw(ref string Group, ref string PathItem)
        {
        }

        public override void Execute(ref bool HideOnExecute)
        {
            HideOnExecute = false;
            // The trailing space matches the optional space that every activator pattern accepts
            // after its prefix.
            FARRGoogleCalendar.Instance.SetSearch(SearchValue + " ");


        }

        public override string CaptionRaw
        {
            get { return m_Caption; }
        }
    }
}
