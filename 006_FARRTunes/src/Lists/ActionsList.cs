/*
 * Base for each searchable list. It is a List of the entries matching the current search, filled
 * from a fixed SourceList of candidates. Its activator pattern is the prefix text plus an optional
 * space, which both selects the list in SearchBegins and is stripped from the search text before
 * filtering.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using iTunesLib;

namespace FARRTunes.Lists
{
    class ActionsList : List<global::FARRTunes.Actions.ActionItem>
    {
        private string m_ActivatorRegex;
        private List<global::FARRTunes.Actions.ActionItem> m_SourceList;
        public string ActivatorRegex
        {
            get { return m_ActivatorRegex; }
        }
        protected ActionsList(string ActivatorRegex)
        {
            // For "tns current" this gives "tns current {0,1}", which matches the prefix with or
            // without one trailing space.
            m_ActivatorRegex = ActivatorRegex + " {0,1}";
            m_SourceList = new List<global::FARRTunes.Actions.ActionItem>();
        }

        internal virtual void ClearTemporaryItems()
        {
            this.Clear();
        }

        public virtual int GetActionsCount(string KeyKeywords)
        {
            KeyKeywords = GetSearch(KeyKeywords);
            // Filtering is a case-insensitive substring test on the full caption, including the
            // shortcut hint. An empty query matches every entry, so "tns " lists the whole source
            // list.
            foreach (global::FARRTunes.Actions.ActionItem action in SourceList)
                if (action.Caption.ToLower().Contains(KeyKeywords.ToLower()))
                    this.Add(action);

            return this.Count;
        }

        protected string GetSearch(string KeyKeywords)
        {
            Regex regex = new Regex(m_ActivatorRegex);
            // Every match of the pattern is removed, so "tns search rock" becomes "rock".
            return regex.Replace(KeyKeywords, "");
        }

        public global::FARRTunes.Actions.ActionItem FindByCaption(string Caption)
        {
            foreach (global::FARRTunes.Actions.ActionItem action in this)
                if (action.Caption == Caption)
                    return action;

            return null;
        }
        public virtual FARRPlugin.FARRPluginBase.EResultsAvailableState ResultsType
        {
            get { return FARRPlugin.FARRPluginBase.EResultsAvailableState.ItemResults ; }
        }

        public List<global::FARRTunes.Actions.ActionItem> SourceList
        {
            get { return m_SourceList; }
        }
    }
}
