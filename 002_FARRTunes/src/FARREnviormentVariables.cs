/*
 * Declares the plugin's identity, search settings and wanted features to the host. It clears
 * results when a search ends or results are unlocked, and exposes the instance stored by the
 * constructor.
 */
using System;
using System.Collections.Generic;
using FARRPlugin;
using System.Windows.Forms;

namespace FARRTunes
{
    public partial class FARREnviormentVariables : FARRPlugin.FARRPluginBase
    {
        protected override void SetGeneralInfoParameters(ref string DisplayName, ref string VersionString, ref string ReleaseDateString, ref string Author, ref string HomepageURL, ref string UpdateURL, ref string ShortDescription, ref string LongDescription, ref string AdvConfigString, ref string ReadMeString, ref string IconFilename)
        {
            DisplayName = "FARR Enviorment Variables";
            // The version, home page and update file come from GetValueFromDCUpdate rather than
            // from literals.
            VersionString = GetValueFromDCUpdate(EDCUpdateValues.Version);
            ReleaseDateString = "Dec 25rd, 2007";
            Author = "Sam Carter (Icons by: FastIcon.com)";
            HomepageURL = GetValueFromDCUpdate(EDCUpdateValues.WebPage);
            UpdateURL = GetValueFromDCUpdate(EDCUpdateValues.UpdateFile);
            ShortDescription = "Lets you use enviorment variables in FARR";
            LongDescription = "Lets you use enviorment variables in FARR";
            IconFilename = "farrtunes.ico";
        }

        protected override void SetSearchParameters(ref string DefaultAlias, ref string DefaultRegex, ref string DefaultRegexFilter, ref string DefaultKeyword, ref string DefaultScore)
        {
            // Matches searches whose raw text starts with a percent sign, in line with the "^%"
            // prefix of the environment variable list.
            DefaultRegex = @"^%";
            DefaultScore = "300";
        }

        protected override void SetFeatureParamaters(Dictionary<EWantFeatures, bool> FeatureDictionary)
        {
            // Searches matching DefaultRegex, explicit searches and this plugin's triggers are wanted.
            FeatureDictionary[EWantFeatures.SearchInputRegex] = true;
            FeatureDictionary[EWantFeatures.SearchInputExplicit] = true;
            FeatureDictionary[EWantFeatures.TryHandleTrigger] = true;
        }

        public override void SearchEnds()
        {
            ClearResults();
        }
        /// <summary>
        /// Locking always succeeds and changes nothing, while unlocking clears results and
        /// announces the change.
        /// </summary>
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

        /// <summary>
        /// Null until the plugin constructor has run; actions call SetSearch through it.
        /// </summary>
        public static FARREnviormentVariables Instance
        {
            get
            {
                return m_Instance;
            }
        }
    }
}
