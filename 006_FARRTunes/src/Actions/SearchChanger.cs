/*
 * A result row that navigates rather than acts. Triggering it rewrites the search box to another
 * list's activator text and keeps the window open.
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
        public SearchChanger(string Caption, string SearchValue, string Icon, string Shortcut)
            : base(Icon, Shortcut)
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
            // The trailing space makes, say, "tns playlists " match the target list with an empty
            // query, so that list shows all its entries.
            FARRTunes.Instance.SetSearch(SearchValue + " ");
        }
        public override string CaptionRaw
        {
            get { return m_Caption; }
        }
    }
}
