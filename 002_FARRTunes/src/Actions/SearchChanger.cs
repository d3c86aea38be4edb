/*
 * Action with a fixed caption, icon and shortcut. When run, it keeps the window open and replaces
 * the search text with its stored value followed by a space.
 */
namespace FARRTunes.Actions
{
    class SearchChanger : ActionItem
    {
        private string m_SearchValue;

        public string SearchValue
        {
            get { return m_SearchValue; }
            private set { m_SearchValue = value; }
        }

        private string m_Caption;
        public SearchChanger(string Caption, string SearchValue, string Icon, string Shortcut) : base(Icon, Shortcut)
        {
            m_Caption = Caption;
            this.SearchValue = SearchValue;
        }

        /// <summary>
        /// Group and path are left as the caller passed them.
        /// </summary>
        protected override void GetDataRaw(ref string Group, ref string PathItem)
        {
            
        }

        public override void Execute(ref bool HideOnExecute)
        {
            HideOnExecute = false;
            FARREnviormentVariables.Instance.SetSearch(SearchValue + " ");
        }

        public override string CaptionRaw
        {
            get
            {
                return m_Caption;
            }
        }

    }
}
