/*
 * A list of result rows that is itself the set shown for the current search, filled from a fixed
 * SourceList. Its activator pattern, with an optional trailing space appended, selects the list in
 * the plug-in and is also stripped from the search text before filtering. ClearTemporaryItems
 * empties the shown rows before each search.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FARRTunes.Actions;
using System.Text.RegularExpressions;

namespace FARRTunes.Lists
{
    class ActionsList : List<ActionItem>
    {
        private string m_ActivatorRegex;
        private List<ActionItem> m_SourceList;

        protected ActionsList(string ActivatorRegex)
        {
            m_ActivatorRegex = ActivatorRegex + @" {0,1}";
            m_SourceList = new List<ActionItem>();
        }

        public virtual int GetActionsCount(string KeyKeywords)
        {
            KeyKeywords = GetSearch(KeyKeywords);

            foreach (ActionItem actionItem in SourceList)
            {
                // Case-insensitive substring test on the full caption. With activator "^gcal", the
                // input "gcal lun" becomes "lun" and keeps a row captioned "Team lunch".
                if (actionItem.Caption.ToLower().Contains(KeyKeywords.ToLower()))
                    this.Add(actionItem);
            }

            return this.Count;
        }

        protected string GetSearch(string KeyKeywords)
        {
            Regex regEx = new Regex(m_ActivatorRegex);
            return regEx.Replace(KeyKeywords, "");
        }

        public ActionItem FindByCaption(string Caption)
        {
            foreach (ActionItem actionItem in this)
            {
                if (actionItem.Caption == Caption)
                {
                    return actionItem;
                }
            }
            return null;
        }

        public string ActivatorRegex
        {
            get { return m_ActivatorRegex; }
        }

        internal virtual void ClearTemporaryItems()
        {
            this.Clear();
        }

        public virtual FARRPlugin.FARRPluginBase.EResultsAvailableState ResultsType
        {
            get { return FARRPlugin.FARRPluginBase.EResultsAvailableState.ItemResults; }
        }

        public List<ActionItem> SourceList
        {
            get { return m_SourceList; }
        }
    }
}
