/*
 * Base for a family of actions tied to a search prefix. SourceList holds every candidate, and the
 * list itself holds the ones matched by the latest search until ClearTemporaryItems empties it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace FARRTunes.Lists
{
    class ActionsList : List<Actions.ActionItem>
    {
        private string m_ActivatorRegex;
        private List<Actions.ActionItem> m_SourceList;

        protected ActionsList(string ActivatorRegex)
        {
            // Appending " {0,1}" lets one optional space follow the prefix, so "^%" matches both
            // "%te" and "% te", and GetSearch strips either one.
            m_ActivatorRegex =  ActivatorRegex + " {0,1}";
            m_SourceList = new List<Actions.ActionItem>();
        }

        public virtual int GetActionsCount(string KeyKeywords)
        {
            KeyKeywords = GetSearch(KeyKeywords);
            foreach (Actions.ActionItem item in SourceList)
            {
                // A case-insensitive substring test on the full caption, shortcut suffix included.
                // An empty remainder matches every item.
                if (item.Caption.ToLower().Contains(KeyKeywords.ToLower()))
                    Add(item);
            }
            return Count;
        }

        protected string GetSearch(string KeyKeywords)
        {
            Regex regex = new Regex(m_ActivatorRegex);
            return  regex.Replace(KeyKeywords, "");
        }



        /// <summary>
        /// Compares exact captions, shortcut suffix included, and returns null when no matched item
        /// has that caption.
        /// </summary>
        public Actions.ActionItem FindByCaption(string Caption)
        {
            foreach (Actions.ActionItem item in this)
            {
                if (item.Caption == Caption)
                    return item;
            }
            return null;
        }

        public string ActivatorRegex
        {
            get
            {
                return m_ActivatorRegex;
            }
        }

        internal virtual void ClearTemporaryItems()
        {
            Clear();
        }

        public List<Actions.ActionItem> SourceList
        {
            get
            {
                return m_SourceList;
            }
        }

        public virtual FARRPlugin.FARRPluginBase.EResultsAvailableState ResultsType
        {
            get
            {
                return FARRPlugin.FARRPluginBase.EResultsAvailableState.ItemResults;
            }
        }
    }
}
