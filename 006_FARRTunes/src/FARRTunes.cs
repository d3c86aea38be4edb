/*
 * Entry point the FARR host talks to. It builds one instance of each ActionsList subclass, and on
 * each search it picks the matching list with the longest activator pattern. That list then
 * filters its entries against the text and reports how many results it has. The host asks for rows
 * by index from those filtered entries, and a trigger runs the entry whose caption matches. Any
 * COMException from the iTunes calls is taken as a lost connection, which rebuilds the lists and
 * resets the search to the root prefix.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace FARRTunes
{
    public class FARRTunes : FARRPlugin.FARRPluginBase
    {
        /// <summary>
        /// Set by the constructor so action items can reach SetSearch and ExecuteFARRCommand; the
        /// last constructed instance wins.
        /// </summary>
        static FARRTunes m_Instance = null;
        public static FARRTunes Instance
        {
            get
            {
                return m_Instance;
            }
        }
        List<Lists.ActionsList> m_ActionLists = new List<Lists.ActionsList>();
        /// <summary>
        /// The list chosen by the latest SearchBegins. It is null until a search matches, and null
        /// again when one does not.
        /// </summary>
        Lists.ActionsList m_CurrentList = null;

        public FARRTunes()
        {
            m_Instance = this;

            ReloadActionLists();
        }

        private void ReloadActionLists()
        {
            m_ActionLists.Clear();

            // Reflection finds every concrete subclass of ActionsList in this assembly, so a new
            // list needs only a public parameterless constructor. Building the lists may already
            // call iTunes, since PlaylistsList reads the library playlists.
            foreach (Type type in this.GetType().Assembly.GetTypes())
                if (type.IsSubclassOf(typeof(Lists.ActionsList)) && !type.IsAbstract)
                    m_ActionLists.Add((Lists.ActionsList)Activator.CreateInstance(type));
        }

        protected override void SetGeneralInfoParameters(ref string DisplayName, ref string VersionString, ref string ReleaseDateString, ref string Author, ref string HomepageURL, ref string UpdateURL, ref string ShortDescription, ref string LongDescription, ref string AdvConfigString, ref string ReadMeString, ref string IconFilename)
        {
            DisplayName = "FARR iTunes";
            VersionString = GetValueFromDCUpdate(FARRPlugin.FARRPluginBase.EDCUpdateValues.Version);
            ReleaseDateString = "Dec 25rd, 2007";
            Author = "John Smith (Icons by: FastIcon.com)";
            HomepageURL = GetValueFromDCUpdate(FARRPlugin.FARRPluginBase.EDCUpdateValues.WebPage);
            UpdateURL = GetValueFromDCUpdate(FARRPlugin.FARRPluginBase.EDCUpdateValues.UpdateFile);
            ShortDescription = "Control iTunes from FARR";
            LongDescription = "Control iTunes from FARR";
            IconFilename = "farrtunes.ico";
        }

        protected override void SetSearchParameters(ref string DefaultAlias, ref string DefaultRegex, ref string DefaultRegexFilter, ref string DefaultKeyword, ref string DefaultScore)
        {
            DefaultAlias = Constants.Tunes;
            DefaultScore = "300";
        }

        protected override void SetFeatureParamaters(Dictionary<FARRPlugin.FARRPluginBase.EWantFeatures, bool> FeatureDictionary)
        {
            // Every search reaches the plug-in without an explicit keyword trigger, and it handles
            // the triggers of its own results.
            FeatureDictionary[FARRPlugin.FARRPluginBase.EWantFeatures.SearchInputAll] = true;
            FeatureDictionary[FARRPlugin.FARRPluginBase.EWantFeatures.TryHandleTrigger] = true;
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

        private void OnTunesConnectionLost()
        {
            // Rebuilding the lists gives fresh COM objects and a fresh playlist snapshot, and the
            // search returns to "tns".
            MessageBox.Show("Lost connection to iTunes application. Reconnecting...", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            ReloadActionLists();
            SetSearch(Constants.Tunes);
        }

        public override bool SearchBegins(string SearchStringRaw, string SearchStringKeyKeywords, bool ExplicitInvocation)
        {
            try
            {
                // Each list appends its matches to itself, so every list is emptied before
                // filtering starts.
                ClearTemporaryItems();

                // Without a match, m_CurrentList stays null, no results are reported and
                // SearchStateChanged is not raised.
                m_CurrentList = null;
                ClearResults();
                foreach (Lists.ActionsList actionlist in m_ActionLists)
                {
                    Regex regex = new Regex(actionlist.ActivatorRegex);
                    // For "tns current lyrics", the patterns for tns, tns current and tns current
                    // lyrics all match anywhere in the text. The longest one, belonging to the
                    // lyrics list, is kept.
                    if (regex.IsMatch(SearchStringRaw))
                        if (m_CurrentList == null || m_CurrentList.ActivatorRegex.Length < actionlist.ActivatorRegex.Length)
                            m_CurrentList = actionlist;
                }

                if (m_CurrentList != null)
                {
                    m_ResultsAmount = m_CurrentList.GetActionsCount(SearchStringRaw);
                    if (m_ResultsAmount > 0)
                        m_ResultsAvailableState = m_CurrentList.ResultsType;
                    else
                        m_ResultsAvailableState = EResultsAvailableState.None;

                    SearchStateChanged();
                }

                return true;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                OnTunesConnectionLost();
                return false;
            }
            catch (Exception e)
            {
                OnUnhandledException(e);
                return false;
            }
        }

        public override void GetItemResultByIndex(int ResultIndex, ref string PathItem, ref string Caption, ref string Group, ref string IconFile, ref EResultPostProcessing ResultPostProcessing, ref int ScoreChange, ref EEntryType EntryType)
        {
            try
            {
                // The index refers to the filtered entries built by the last SearchBegins.
                m_CurrentList[ResultIndex].GetData(ref Caption, ref Group, ref PathItem, ref IconFile);
                ResultPostProcessing = EResultPostProcessing.ImmediateDisplay;
                EntryType = EEntryType.Plugin;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                OnTunesConnectionLost();
            }
            catch (Exception e)
            {
                OnUnhandledException(e);
            }
        }

        private static void OnUnhandledException(Exception e)
        {
            MessageBox.Show("Unhandled exception, please alert the author of the following information \r\n\r\n" + e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public override bool ProcessTrigger(string Path, string Caption, string Group, int PluginId, int ThisPlugId, int Score, EEntryType EntryType, out bool CloseAfterOperation)
        {
            // Triggers from other plug-ins are declined. CloseAfterOperation is preset to true,
            // and only an action that clears it keeps the window open.
            if (PluginId == ThisPlugId)
            {
                CloseAfterOperation = true;
                // The item is looked up by the row's caption, so the first entry whose current
                // caption equals it runs.
                m_CurrentList.FindByCaption(Caption).Execute(ref CloseAfterOperation);
                return true;
            }

            CloseAfterOperation = true;
            return false;
        }

        private void ClearTemporaryItems()
        {
            foreach (Lists.ActionsList actionlist in m_ActionLists)
                actionlist.ClearTemporaryItems();
        }
    }
}
