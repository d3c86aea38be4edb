/*
  FARR Plugin
  Specefication aka its Header in C# (not the header in C++!)
*/

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.XPath;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace FARRPlugin
{
    public abstract partial class FARRPluginBase
    {
        // Non-changeable interface values
        public enum ESearchState
        {
            /// <summary>
            /// The wrapper casts these values directly to and from the launcher's native enums, so
            /// member order and numbering must stay as they are.
            /// </summary>
            Stopped,
            Searching
        };
        public enum EResultsAvailableState
        {
            None,
            ItemResults,  // There are multiple results to show, retreivable by GetItemResultByIndex()
            DisplayText,  // The plugin only has one direct result, ready to be displayed in FARR as text (through GetItemResultByIndex())
            DisplayHtml,
            Grid,
            WinTakeover   // All results should be displayed in one of the clip windows
        };
        /// <summary>
        /// The chosen mode is written as an int into the launcher's pointer by the wrapper, so the
        /// numeric values must match the native side.
        /// </summary>
        public enum EResultPostProcessing
        {
            ImmediateDisplay,
            AddScore,
            MatchAgainstSearch,
            AddScore_wPats,
            MatchAgainstSearch_wPats
        };
        /// <summary>
        /// The wrapper casts this by value in both directions: out of GetItemResultByIndex and into
        /// ProcessTrigger.
        /// </summary>
        public enum EEntryType
        {
            Unknown,
            File,
            Folder,
            Alis,
            Url,
            Plugin,
            Clip
        };
        /// <summary>
        /// The wrapper casts a native feature id straight to this type, and the constructor's fill
        /// loop depends on the default values 0 to 7 in order.
        /// </summary>
        public enum EWantFeatures
        {
            SearchInputRegex,
            SearchInputExplicit,
            SearchInputAll,
            TryHandleTrigger,
            AddInfoFiles,
            ScoreAllFiles,
            ScoreGoodFiles,
            DominateResults
        };
        public FARRPluginBase()
        {
            // The handler is attached to the whole AppDomain, so it sees unhandled exceptions from
            // any code in the launcher's domain, not only from this plugin. It is attached again
            // for each instance constructed.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            

            // Every field starts as "" so the Set...Parameters overrides receive non-null ref
            // strings, and any value an override leaves alone stays "". An empty m_DCUpdateFile is
            // also what tells GetValueFromDCUpdate that the file has not been located yet.
            m_DefaultRegex="";
            m_DefaultRegexFilter="";
            m_DefaultKeyword="";
            m_DefaultScore="";
            m_DefaultAlias="";
            m_DisplayName="";
            m_VersionString="";
            m_ReleaseDateString="";
            m_Author="";
            m_HomepageURL="";
            m_UpdateURL="";
            m_ShortDescription="";
            m_LongDescription="";
            m_AdvConfigString="";
            m_ReadMeString="";
            m_IconFilename="";
            m_DCUpdateFile="";
            m_SearchState = ESearchState.Stopped;
            m_ResultsAvailableState = EResultsAvailableState.None;
            m_ResultsAmount = 0;

            // All wanted features are by default false. But, fill containter first.
            m_WantFeautresDictionary = new Dictionary<EWantFeatures, bool>();
            // Casting the index i works only because the members have the implicit values 0 to 7;
            // giving any member an explicit value would add keys that match no member.
            Array e = Enum.GetValues(typeof(EWantFeatures));
            for( int i=0; i<e.Length; i++ )
            {
                m_WantFeautresDictionary.Add((EWantFeatures)i, false);
            }


            // These abstract overrides run from the base constructor before the derived class's
            // own constructor body, so they can rely only on the derived class's field
            // initializers. Each writes straight into the backing fields through ref, and the
            // public properties return those values afterwards.
            SetSearchParameters(ref m_DefaultAlias,ref m_DefaultRegex,ref m_DefaultRegexFilter,ref m_DefaultKeyword,ref m_DefaultScore);
            SetFeatureParamaters(m_WantFeautresDictionary);
            SetGeneralInfoParameters(ref m_DisplayName, ref m_VersionString, ref m_ReleaseDateString, ref m_Author, ref m_HomepageURL, ref m_UpdateURL, ref m_ShortDescription, ref m_LongDescription, ref m_AdvConfigString, ref m_ReadMeString, ref m_IconFilename );
        }



        // Methods that the user should implement to use which changes FARR behaviour

        // User needs to override these
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool UnlockResults();

        /// <summary>
        /// The wrapper converts the native nonzero flag to ExplicitInvocation and hands the
        /// launcher 1 or 0 from the result.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool SearchBegins(string SearchStringRaw, string SearchStringKeyKeywords, [MarshalAs(UnmanagedType.U1)]bool ExplicitInvocation);
        public abstract void SearchEnds();
        /// <summary>
        /// The wrapper presets the strings to "" and the enums to their zero values, then copies
        /// whatever the override leaves into fixed-length native buffers, cutting longer strings.
        /// </summary>
        public abstract void GetItemResultByIndex(int ResultIndex, ref string Path, ref string Caption, ref string Group, ref string IconFile, ref EResultPostProcessing ResultPostProcessing, ref int ScoreChange, ref EEntryType EntryType);
        /// <summary>
        /// CloseAfterOperation must be assigned; the wrapper writes it back to the launcher as 1 or
        /// 0.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool ProcessTrigger(string Path,string Caption,string Group,int PluginId,int ThisPlugId, int Score,EEntryType EntryType,out bool CloseAfterOperation);
        
        // User needs to override these if they need to use functionality about that
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Init() { return true; }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Shutdown() { return true; }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool AdvConfig() { return true; }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool ShowReadMe() { return true; }
        /// <summary>
        /// Default lock always succeeds; Request_LockResults pairs this with the abstract
        /// UnlockResults.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool LockResults() { return true; }
        public virtual void WindowIsHiding(IntPtr hWnd) { }
        public virtual void WindowIsUnHiding(IntPtr hWnd) { }
       
        /// <summary>
        /// RegexGroupsCount arrives one higher than the launcher's own group count because the
        /// wrapper increments it, and RegexGroups holds exactly that many strings.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool RegexSearchMatch(string SearchStringRaw, string SearchStringKeyKeywords,int RegexGroupsCount,string[] RegexGroups) { return false; }
        /// <summary>
        /// The wrapper writes Score back to the launcher even when this returns false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool AdjustResultScore(string Path, ref int Score) { return false; }
 
        // User needs to set the following properties. They are read from FARR once the plugin dll is loaded.
        protected abstract void SetSearchParameters(ref string m_DefaultAlias, ref string DefaultRegex, ref string m_DefaultRegexFilter, ref string m_DefaultKeyword, ref string m_DefaultScore);
        /// <summary>
        /// The dictionary already holds every feature set to false; an override only needs to set
        /// the wanted ones to true.
        /// </summary>
        protected abstract void SetFeatureParamaters( Dictionary<EWantFeatures, bool> FeatureDictionary );
        protected abstract void SetGeneralInfoParameters(ref string DisplayName, ref string VersionString, ref string m_ReleaseDateString, ref string Author, ref string HomepageURL, ref string UpdateURL, ref string m_ShortDescription, ref string LongDescription, ref string AdvConfigString, ref string ReadMeString, ref string IconFilename);
        // User can get the following properties.
        public string DefaultAlias{ get { return m_DefaultAlias; } }
        public string DefaultRegex{ get { return m_DefaultRegex; } }
        public string DefaultRegexFilter{ get { return m_DefaultRegexFilter; } }
        public string DefaultKeyword{ get { return m_DefaultKeyword; } }
        public string DefaultScore{ get { return m_DefaultScore; } }
        public string DisplayName{ get { return m_DisplayName; } }
        public string VersionString{ get { return m_VersionString; } }
        public string ReleaseDateString{ get { return m_ReleaseDateString; } }
        public string Author{ get { return m_Author; } }
        public string HomepageURL{ get { return m_HomepageURL; } }
        public string UpdateURL{ get { return m_UpdateURL; } }
        public string ShortDescription{ get { return m_ShortDescription; } }
        public string LongDescription{ get { return m_LongDescription; } }
        public string AdvConfigString{ get { return m_AdvConfigString; } }
        public string ReadMeString{ get { return m_ReadMeString; } }
        public string IconFilename{ get { return m_IconFilename; } }
  
        /// <summary>
        /// Passes "setsearch" and the given text to ExecuteFARRCommand.
        /// </summary>
        public void SetSearch(string Search)
        {
            ExecuteFARRCommand("setsearch",Search);
            return;
        }
        /// <summary>
        /// Returns the text of the element named after Value under the root Local element in the
        /// single .dcupdate file beside this assembly. It throws when the file count is not exactly
        /// one or when the element is missing.
        /// </summary>
        protected string GetValueFromDCUpdate(EDCUpdateValues Value)
        {
            // Very fuzzy part.
            string folder = null;
            string[] dcupfiles = null;
            XPathDocument doc = null;
            XPathNavigator nav = null;
            XPathNodeIterator i = null;

            // Locate dcupdate file
            if (m_DCUpdateFile == "")
            {
                // The executing assembly here is the one containing this base class, so the search
                // covers that assembly's folder.
                folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
                dcupfiles = Directory.GetFiles(folder, "*.dcupdate");
                // Both zero and several files throw, for example "found: 2". The path is cached
                // only on success, so a failed call scans the folder again next time.
                if (dcupfiles.Length == 1)
                {
                    m_DCUpdateFile = dcupfiles[0];
                }
                else
                {
                    throw new Exception("Invalid amount of DCUPDATE files were found. Expected 1 and found: " + dcupfiles.Length.ToString());
                }
            }
            // Read it.
            doc = new XPathDocument(m_DCUpdateFile);
            nav = doc.CreateNavigator();
            // The path is relative to the document root, so with Value Version it selects
            // Local/Version, which requires the document element to be named Local.
            i = nav.Select("Local/"+Value.ToString());
            if (i.Count == 0)
            {
                throw new Exception("Specefied value (" + Value.ToString() + ") is not found in your DCUpdate file. Redownloading this plugin might solve the problem: ");
            }
            // Only the first match is read; its Value is the concatenated text of that node.
            i.MoveNext();
            return i.Current.Value;
        }
        /// <summary>
        /// Resets only the result count and availability; m_SearchState is left unchanged.
        /// </summary>
        protected void ClearResults()
        {
            m_ResultsAmount=0;
            m_ResultsAvailableState=EResultsAvailableState.None;
        }
        
        /// <summary>
        /// Lets the wrapper's single lock entry point dispatch to either LockResults or
        /// UnlockResults.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal bool Request_LockResults([MarshalAs(UnmanagedType.U1)] bool dolock) 
        { 
            if (dolock) 
                return LockResults();
            else
                return UnlockResults();            
        }
        /// <summary>
        /// Read-only views the wrapper returns to the launcher when it polls for state and result
        /// count.
        /// </summary>
        internal ESearchState SearchState { get { return m_SearchState; } }
        internal EResultsAvailableState ResultsAvailableState { get { return m_ResultsAvailableState; } }
        internal int ResultsAmount { get { return m_ResultsAmount; } }

        [return: MarshalAs(UnmanagedType.U1)]
        internal virtual bool WantFeature(EWantFeatures Feature) { 
            // The constructor adds every feature, so the false branch is reached only if an
            // override removed a key from the dictionary.
            if (m_WantFeautresDictionary.ContainsKey(Feature)) 
                return m_WantFeautresDictionary[Feature]; 
            else
                return false;        
        }

        /// <summary>
        /// A derived plugin updates these fields to report progress; the launcher reads them only
        /// through the internal properties above.
        /// </summary>
        protected ESearchState m_SearchState;
        protected EResultsAvailableState m_ResultsAvailableState;
        protected int m_ResultsAmount;
        
        /// <summary>
        /// "" means not yet located; after a successful lookup it holds the full file path.
        /// </summary>
        String m_DCUpdateFile;
        Dictionary<EWantFeatures, bool> m_WantFeautresDictionary;
        String m_DefaultRegex;
        String m_DefaultRegexFilter;
        String m_DefaultKeyword;
        String m_DefaultScore;
        String m_DefaultAlias;
        String m_DisplayName;
        String m_VersionString;
        String m_ReleaseDateString;
        String m_Author;
        String m_HomepageURL;
        String m_UpdateURL;
        String m_ShortDescription;
        String m_LongDescription;
        String m_AdvConfigString;
        String m_ReadMeString;
        String m_IconFilename;
        /// <summary>
        /// Member names are used directly as XML element names in GetValueFromDCUpdate, so renaming
        /// one changes which element is read.
        /// </summary>
        protected enum EDCUpdateValues { IconFile, Version, WebPage, UpdateFile };

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) 
        {
            // Only shows the message; the handler does nothing to prevent the process from
            // terminating.
            MessageBox.Show("Critical Error in plugin " + this.GetType().ToString() + "! FARR will terminate: " + e.ExceptionObject.ToString());
        }

    }
}
