/*
 * Plug-in entry point for the FARR host. The constructor stores itself as the static Instance and
 * creates one object of every concrete ActionsList subclass found by reflection. On each search it
 * empties all lists and picks the matching list with the longest pattern. It then asks that list
 * to fill itself and reports the count and state to the host. GetItemResultByIndex reads rows from
 * the chosen list, and ProcessTrigger executes the row found by caption, so both rely on the
 * latest search having set m_CurrentList.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Reflection;

using FARRPlugin;
using FARRTunes.Actions;
using FARRTunes.Lists;

namespace FARRTunes
{
    public class FARRGoogleCalendar : FARRPluginBase
    {
        /// <summary>
        /// Set by the constructor so that actions such as SearchChanger can reach the live plug-in.
        /// It is null until then, and the last constructed object wins.
        /// </summary>
        private static FARRGoogleCalendar m_Instance = null;

        protected override void SetGeneralInfoParameters(ref string DisplayName, ref string VersionString, ref string ReleaseDateString, ref string Author,
                    ref string HomepageURL, ref string UpdateURL, ref string ShortDescription, ref string LongDescription,
                    ref string AdvConfigString, ref string ReadMeString, ref string IconFilename)
        {

            DisplayName = "FARR Google Calendar";
            VersionString = base.GetValueFromDCUpdate(FARRPluginBase.EDCUpdateValues.Version);
            ReleaseDateString = "Dec 25rd, 2007";
            Author = "Galmeno Ralnoza (Icons by: FastIcon.com)";
            HomepageURL = base.GetValueFromDCUpdate(FARRPluginBase.EDCUpdateValues.WebPage);
            UpdateURL = base.GetValueFromDCUpdate(FARRPluginBase.EDCUpdateValues.UpdateFile);
            ShortDescription = "Lets you use Google calendar in FARR";
            LongDescription = "Lets you use Google calendar in FARR";
            IconFilename = "icon.ico";
            AdvConfigString = "true";
        }

        protected override void SetSearchParameters(ref string DefaultAlias, ref string DefaultRegex, ref string DefaultRegexFilter,
                    ref string DefaultKeyword, ref string DefaultScore)
        {
            // Only searches that start with "gcal" reach RegexSearchMatch. The score is passed as
            // text.
            DefaultRegex = Constants.BaseRegEx;
            DefaultScore = "300";
        }

        protected override void SetFeatureParamaters(Dictionary<FARRPluginBase.EWantFeatures, bool> FeatureDictionary)
        {
            // Searches matching DefaultRegex, explicit searches and this plug-in's triggers are wanted.
            FeatureDictionary[FARRPluginBase.EWantFeatures.SearchInputRegex] = true;
            FeatureDictionary[FARRPluginBase.EWantFeatures.SearchInputExplicit] = true;
            FeatureDictionary[FARRPluginBase.EWantFeatures.TryHandleTrigger] = true;
        }

        public override void SearchEnds()
        {
            ClearResults();
        }

        public override bool LockResults()
        {
            return true;
        }

        public override bool UnlockResults()
        {
            ClearResults();
            SearchStateChanged();
            return true;
        }

        public static FARRGoogleCalendar Instance
        {
            get { return m_Instance; }
        }

        /// <summary>
        /// Holds one object per concrete ActionsList subclass. m_CurrentList points into it for the
        /// current search only.
        /// </summary>
        private List<ActionsList> m_ActionLists = new List<ActionsList>();
        private ActionsList m_CurrentList = null;

        public FARRGoogleCalendar()
        {
            m_Instance = this;

            ReloadActionLists();
        }

        private void ReloadActionLists()
        {
            m_ActionLists.Clear();

            // Any non-abstract subclass of ActionsList in this assembly is picked up without
            // registration. Each one needs a public parameterless constructor for
            // Activator.CreateInstance.
            Type[] Types = this.GetType().Assembly.GetTypes();

            foreach (Type type in Types)
            {
                if ((type.IsSubclassOf(typeof(ActionsList)) == true) &&
                    (type.IsAbstract == false))
                {
                    m_ActionLists.Add((ActionsList)Activator.CreateInstance(type));
                }
            }
        }

        public override bool RegexSearchMatch(string SearchStringRaw, string SearchStringKeyKeywords,
                                              int RegexGroupsCount, string[] RegexGroups)
        {
            // Regex matches take the same path as explicit searches, with ExplicitInvocation
            // false.
            return SearchBegins(SearchStringRaw, SearchStringKeyKeywords, false);
        }

        public override bool SearchBegins(string SearchStringRaw, string SearchStringKeyKeywords, bool ExplicitInvocation)
        {
            try
            {
                // Rows added by the previous search are dropped first, so the lists don't pile up
                // items across keystrokes.
                ClearTemporaryItems();
                m_CurrentList = null;

                m_ResultsAvailableState = EResultsAvailableState.ItemResults;

                foreach (ActionsList actionsList in m_ActionLists)
                {
                    Regex regex = new Regex(actionsList.ActivatorRegex);

                    if (regex.IsMatch(SearchStringRaw))
                    {
                        // The length of the pattern text stands for how specific it is. For "gcal
                        // add lunch", "^gcal add {0,1}" (15 chars) wins over a shorter match such
                        // as "^gcal {0,1}" (11 chars). When lengths are equal, the first list
                        // found is kept.
                        if ((m_CurrentList == null) ||
                            (m_CurrentList.ActivatorRegex.Length < actionsList.ActivatorRegex.Length))
                        {
                            m_CurrentList = actionsList;
                        }
                    }
                }

                if (m_CurrentList != null)
                {
                    // The raw search text is passed, and each list strips its own activator before
                    // matching.
                    m_ResultsAmount = m_CurrentList.GetActionsCount(SearchStringRaw);
                    if (m_ResultsAmount > 0)
                    {
                        m_ResultsAvailableState = m_CurrentList.ResultsType;
                    }
                    else
                    {
                        m_ResultsAvailableState = EResultsAvailableState.None;
                    }

                    // Only reported when a list matched; otherwise the state stays ItemResults with
                    // no items.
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


        public override void GetItemResultByIndex(int ResultIndex, ref string PathItem, ref string Caption,
                                                  ref string Group, ref string IconFile, ref EResultPostProcessing ResultPostProcessing,
                                                  ref int ScoreChange, ref EEntryType EntryType)
        {
            try
            {
                // If the last search chose no list, this indexer call throws, and the message box
                // is shown instead of the host getting the exception.
                m_CurrentList[ResultIndex].GetData(ref Caption, ref Group,
                                               ref PathItem, ref IconFile);

                ResultPostProcessing = EResultPostProcessing.ImmediateDisplay;
                EntryType = EEntryType.Plugin;
            }
            catch (Exception e)
            {
                OnUnhandledException(e);
            }
        }


        /// <summary>
        /// Every failure caught in this class is shown in a modal box with the full exception text.
        /// </summary>
        private static void OnUnhandledException(Exception e)
        {
            MessageBox.Show("Unhandled exception, please alert the author of the following information " +
                            "\r\n\r\n" + e.ToString(),
                            "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public override bool ProcessTrigger(string Path, string Caption, string Group, int PluginId, int ThisPlugId,
                                            int Score, EEntryType EntryType, out bool CloseAfterOperation)
        {
            // Only rows this plug-in produced are handled here. For any other row it returns false
            // so the host handles it.
            if (PluginId == ThisPlugId)
            {
                // Defaults to closing. An action may clear the flag, as SearchChanger does to keep
                // the window open while the search text changes.
                CloseAfterOperation = true;
                // The row is found by its full caption, including the shortcut, so of two rows
                // with identical captions the first one is used.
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
            foreach (ActionsList actionsLists in m_ActionLists)
            {
                actionsLists.ClearTemporaryItems();
            }
        }

        public override bool AdvConfig()
        {
            // The options dialog lives in the FARRGoogleCalendar namespace. It needs global::
            // because this class has the same name.
            global::FARRGoogleCalendar.OptionsForm opts = new global::FARRGoogleCalendar.OptionsForm();
            opts.ShowDialog();
            return true;
        }
    }
}
