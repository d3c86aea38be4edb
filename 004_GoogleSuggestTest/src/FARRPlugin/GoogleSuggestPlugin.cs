/*
 * Connects a launcher host to the suggestion lookup. When input matches the plugin's regex, the
 * captured text goes to the controller, the returned items are kept in a list field, and the host
 * is told that results are ready. The host then reads each stored item by index to get a search
 * address, caption and icon. SearchBegins runs an empty lookup first, so until a match arrives the
 * list holds a single blank item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;

namespace FARRPlugin
{
    public class GoogleSuggestPlugin : FARRPluginBase
    {
        protected override void
        SetGeneralInfoParameters(ref string DisplayName, ref string VersionString, 
            ref string ReleaseDateString, ref string Author, ref string HomepageURL, 
            ref string UpdateURL, ref string ShortDescription, ref string LongDescription, 
            ref string AdvConfigString, ref string ReadMeString, ref string IconFilename)
        {
            DisplayName = "Google Suggest Plugin";
            VersionString = "1.0.0.1";
            ReleaseDateString = "Dec 29rd, 2007";
            Author = "John Example";
            ShortDescription = "Google Suggest Plugin";
            LongDescription = "It query's Google just like the Google Toolbar and returns " + 
                "suggestions and checks your spelling. Type GS and your query.";
            IconFilename = "google.ico";
        }

        protected override void
        SetSearchParameters(ref string DefaultAlias, ref string DefaultRegex, 
            ref string DefaultRegexFilter, ref string DefaultKeyword, ref string DefaultScore)
        {
            DefaultAlias = "gs";
            // The capture group takes everything after the alias and a space, so "gs hello world"
            // passes "hello world" on as the second regex group.
            DefaultRegex = "^gs (.+)";
            DefaultRegexFilter = "$$c";
            DefaultScore = "300";
        }
        protected override void
        SetFeatureParamaters(Dictionary<EWantFeatures, bool> FeatureDictionary)
        {
            FeatureDictionary[EWantFeatures.SearchInputRegex] = true;
            FeatureDictionary[EWantFeatures.SearchInputExplicit] = true;
        }

        /// <summary>
        /// Holds the current results: each PreformSearch refills it and GetItemResultByIndex reads
        /// it by index, so its Count is the amount reported to the host.
        /// </summary>
        List<GoogleSuggestTest.GoogleSuggestItem> suggestions = new List<GoogleSuggestTest.GoogleSuggestItem>();

        public override bool
        SearchBegins(string SearchStringRaw, string SearchStringKeyKeywords, bool ExplicitInvocation)
        {
            // Resets the availability state before the empty lookup below refills it.
            m_ResultsAvailableState = EResultsAvailableState.None;
            PreformSearch("");
            return false;
        }

        private void PreformSearch(string match)
        {
            GoogleSuggestTest.GoogleSuggestController cont = 
                new GoogleSuggestTest.GoogleSuggestController();

            suggestions.Clear();
            suggestions.AddRange(cont.Suggest(match));
            // An empty or whitespace-only query, or one with no suggestions, still yields one item
            // with the raw text and a zero count, so the host has a result to show.
            if (suggestions.Count == 0 || "".Equals(match.Trim()))
                suggestions.Add(new GoogleSuggestTest.GoogleSuggestItem(match, 0));


            // These fields are set before SearchStateChanged so that the host sees the new count
            // and state when it is notified.
            m_ResultsAmount = suggestions.Count;
            m_ResultsAvailableState = EResultsAvailableState.ItemResults;
            m_SearchState = ESearchState.Searching;

            SearchStateChanged();
        }

        public override void 
        GetItemResultByIndex(int ResultIndex, ref string Path, ref string Caption, 
            ref string Group, ref string IconFile, 
            ref EResultPostProcessing ResultPostProcessing,
            ref int ScoreChange, ref EEntryType EntryType)
        {

            GoogleSuggestTest.GoogleSuggestItem s = suggestions[ResultIndex];
            // URL-encoding the query keeps spaces and symbols such as & from breaking the search
            // address.
            Path = "http://www.google.com/search?q=" + HttpUtility.UrlEncode(s.Query);
                        
            // Example: query "cat" with Count 1500 gives "cat     1,500 results", with grouping in
            // the current culture. A spelling item with a zero count gives "cat     did you mean?
            // ".
            string str = s.Query + "     ";

            if (s.Type == GoogleSuggestTest.GoogleSuggestItemType.Spelling)
                str += "did you mean? ";
            if (s.Count > 0)
                str += s.Count.ToString("N0") + " results";

            Caption = str;

            // The icon is looked up beside the plugin's own assembly, not in the working
            // directory.
            IconFile =
             System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) +
                    @"\google.ico";

            ResultPostProcessing = EResultPostProcessing.ImmediateDisplay;

            EntryType = EEntryType.Url;
        }

        public override bool
        RegexSearchMatch(string SearchStringRaw, string SearchStringKeyKeywords,
            int RegexGroupsCount, string[] RegexGroups)
        {
            // Two groups means the whole match plus the single capture. Any other count reports no
            // match and leaves the previous results as they were.
            if (RegexGroupsCount == 2)
            {
                PreformSearch(RegexGroups[1]);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The results are web addresses that the launcher opens itself, so no trigger is taken.
        /// </summary>
        public override bool
        ProcessTrigger(string Path, string Caption, string Group, int PluginId, int ThisPlugId,
            int Score, EEntryType EntryType, out bool CloseAfterOperation)
        {
            CloseAfterOperation = true;
            return false;
        }

        public override void
        SearchEnds()
        {
            // Only the base class results are cleared here. The suggestions list stays until the
            // next lookup refills it.
            base.ClearResults();
        }


        public override bool
        LockResults()
        {
            return true;
        }
        public override bool
        UnlockResults()
        {
            // Clearing and then notifying lets the host refresh once a lock is released.
            base.ClearResults();
            SearchStateChanged();
            return true;
        }

    }
}
