/*
 * Plugin half that owns the action lists: the constructor stores the shared instance and builds
 * one of each concrete ActionsList subclass found in this assembly. Each search empties every
 * list's matched items, picks the matching list whose activator pattern text is longest, and has
 * that list collect its matches. The host then reads results by index, and a trigger runs the
 * matched item whose caption equals the chosen one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;


namespace FARRTunes
{
    public partial class FARREnviormentVariables : FARRPlugin.FARRPluginBase
    {
        /// <summary>
        /// Set by the constructor and read through Instance, so actions can change the search box.
        /// </summary>
        private static FARREnviormentVariables m_Instance = null;

        private List<Lists.ActionsList> m_ActionLists = new List<Lists.ActionsList>();

        /// <summary>
        /// The list chosen by the latest search, which GetItemResultByIndex and ProcessTrigger
        /// read.
        /// </summary>
        private Lists.ActionsList m_CurrentList = null;

        public FARREnviormentVariables()
        {
            m_Instance = this;
            ReloadActionLists();
        }

        private void ReloadActionLists()
        {
            m_ActionLists.Clear();
            System.Reflection.Assembly asm = this.GetType().Assembly;

            foreach (Type type in asm.GetTypes())
            {
                if (type.IsSubclassOf(typeof(Lists.ActionsList)) && !type.IsAbstract)
                {
                    // Activator.CreateInstance needs a public parameterless constructor on each
                    // subclass.
                    m_ActionLists.Add((FARRTunes.Lists.ActionsList)Activator.CreateInstance(type));
                }
            }
        }

        public override bool RegexSearchMatch(string SearchStringRaw, string SearchStringKeyKeywords, int RegexGroupsCount, string[] RegexGroups)
        {
            // Regex groups are ignored, and the whole raw search is handled as a non-explicit
            // search.
            return SearchBegins(SearchStringRaw, SearchStringKeyKeywords, false);
        }

        public override bool SearchBegins(string SearchStringRaw, string SearchStringKeyKeywords, bool ExplicitInvocation)
        {
            try
            {
                // Matched items from the previous search are dropped first, so the counts start
                // from zero.
                ClearTemporaryItems();

                m_CurrentList = null;

                m_ResultsAvailableState = FARRPlugin.FARRPluginBase.EResultsAvailableState.ItemResults;
                foreach (FARRTunes.Lists.ActionsList action in m_ActionLists)
                {

                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(action.ActivatorRegex);
                    if (regex.IsMatch(SearchStringRaw))
                    {
                        // The longest matching pattern text wins: with patterns "^% {0,1}" and
                        // "^%x {0,1}", the search "%xy" picks the second. On equal lengths the
                        // earlier list stays.
                        if (m_CurrentList == null || m_CurrentList.ActivatorRegex.Length < action.ActivatorRegex.Length)
                        {
                            m_CurrentList = action;
                        }
                    }
                }
                // With no matching list the state stays ItemResults and no change is announced.
                if (m_CurrentList != null)
                {
                    // This call fills the list that GetItemResultByIndex later indexes into.
                    m_ResultsAmount = m_CurrentList.GetActionsCount(SearchStringRaw);
                    if (m_ResultsAmount > 0)
                    {
                        m_ResultsAvailableState = m_CurrentList.ResultsType;
                    }
                    else
                    {
                        m_ResultsAvailableState = EResultsAvailableState.None;
                    }
                    SearchStateChanged();
                }
                return true;
            }
            catch (Exception e)
            {
                OnUnhandledException(e);
                return false;
            }
        }

        public override void GetItemResultByIndex(int ResultIndex, ref string PathItem, ref string Caption, ref string Group, ref string IconFile, ref FARRPlugin.FARRPluginBase.EResultPostProcessing ResultPostProcessing, ref int ScoreChange, ref FARRPlugin.FARRPluginBase.EEntryType EntryType)
        {
            try
            {
                // ResultIndex counts into the items collected by the last GetActionsCount.
                m_CurrentList[ResultIndex].GetData(ref Caption, ref Group, ref PathItem, ref IconFile);
                ResultPostProcessing = default(FARRPlugin.FARRPluginBase.EResultPostProcessing);
                EntryType = FARRPlugin.FARRPluginBase.EEntryType.Plugin;
            }
            catch (Exception e)
            {
                OnUnhandledException(e);
            }
        }

        private static void OnUnhandledException(Exception e)
        {
            // Shows the full exception text in a modal message box, after which callers return
            // their failure value or nothing.
            System.Windows.Forms.MessageBox.Show("Unhandled exception, please alert the author of the following information \r\n\r\n" + e.ToString(), "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        public override bool ProcessTrigger(string Path, string Caption, string Group, int PluginId, int ThisPlugId, int Score, FARRPlugin.FARRPluginBase.EEntryType EntryType, out bool CloseAfterOperation)
        {
            // Triggers from other plugins are declined, so the host handles them.
            if (PluginId == ThisPlugId)
            {
                // Starts as true, and an action may set it to false to keep the window open for
                // the new search text.
                CloseAfterOperation = true;
                m_CurrentList.FindByCaption(Caption).Execute(ref CloseAfterOperation);
                return true;
            }
            else
            {
                CloseAfterOperation = true;
                return false;
            }
        }

        private void ClearTemporaryItems()
        {
            foreach (FARRTunes.Lists.ActionsList list in m_ActionLists)
            {
                list.ClearTemporaryItems();
            }
        }
    }
}
