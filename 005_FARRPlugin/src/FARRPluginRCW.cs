/*
 * Static bridge between the native launcher and one managed plugin. On the first init it scans its
 * own folder for a type deriving directly from FARRPluginBase, creates it, and then forwards each
 * native entry point to that single instance. Native pointers are turned into strings or IntPtr on
 * the way in, bool results go back as 1 or 0, and out values are written through the caller's
 * pointers. Callbacks are stored in static fields of FARRPluginBase and can be set independently
 * of loading. Every entry point other than the callback setter and init assumes init has
 * succeeded.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using FARRPlugin;
using System.Windows.Forms;

public class FARRPluginRCW
{
    // The plugin we instantiate as soon as our dll is loaded by FARR.
    // All functions from FARR are tunneled through this object.
    public static FARRPluginBase PluginRCW = null;
    /// <summary>
    /// Folder of the assembly holding this wrapper, ending in a backslash; set by LoadPlugin and
    /// read both by the DLL scan and by OnAssemblyResolve to build candidate paths.
    /// </summary>
    public static String AssemblyFolder = null;
    /// <summary>
    /// Set only after a plugin instance has been created, so a failed load leaves it false and the
    /// next init call tries the whole load again.
    /// </summary>
    static bool m_LoadedPlugin = false;
    /// <summary>
    /// The launcher hands its callbacks over before its init: one told that the search state
    /// changed, one that runs a launcher command with its value.
    /// </summary>
    public static void MyPlugin_SetCallbacks(FARRPluginBase.SearchStateChangedCallback SearchStateChanged, FARRPluginBase.ExecuteCommandCallback ExecuteCommand)
    {
        FARRPluginBase.m_SearchStateChangedCallback = SearchStateChanged;
        FARRPluginBase.m_ExecuteCommandCallback = ExecuteCommand;
    }
    /// <summary>
    /// Loading is deferred to the first init call; if loading failed, PluginRCW stays null and init
    /// reports failure.
    /// </summary>
    public static int MyPlugin_DoInitRCW()
    {
        // LoadPlugin returns at once when a plugin is already loaded, so repeated init calls reuse
        // the same instance.
        LoadPlugin();
        return PluginRCW != null && PluginRCW.Init() ? 1 : 0;
    }
        /// <summary>
        /// Resolves a dependency from the plugin folder by its simple name, the text before the
        /// first comma: a request for "Helper, Culture=neutral" tries AssemblyFolder +
        /// "Helper.dll". Returning null when no such file exists lets the runtime's normal failure
        /// for that load go ahead.
        /// </summary>
        public static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
    {
        String AssemblyPath=null;

        AssemblyPath = AssemblyFolder + args.Name.Split(',')[0];
        AssemblyPath = AssemblyPath + ".dll";
        if (File.Exists(AssemblyPath))
        {
            return Assembly.LoadFile(AssemblyPath);
        }
        else
        {
            return null;    
        }
    }
    /// <summary>
    /// This and every entry point below dereference PluginRCW without a check, so they depend on
    /// MyPlugin_DoInitRCW having created the instance.
    /// </summary>
    public static int MyPlugin_DoShutdown()
    {
        return PluginRCW.Shutdown() ? 1 : 0;
    }
    public static int MyPlugin_DoAdvConfig()
    {
        return PluginRCW.AdvConfig() ? 1 : 0;
    }
    public static int MyPlugin_DoShowReadMe()
    {
        return PluginRCW.ShowReadMe() ? 1 : 0;
    } 
    unsafe public static void PluginFunc_Inform_WindowIsHiding(HWND__* hwndp)
    {
        // The native window handle pointer is only wrapped as an IntPtr for the plugin; nothing
        // here takes ownership of the window.
        IntPtr hwnd= new IntPtr(hwndp);
        PluginRCW.WindowIsHiding(hwnd);
    }
    unsafe public static void PluginFunc_Inform_WindowIsUnHiding(HWND__* hwndp)
    {
        IntPtr hwnd= new IntPtr(hwndp);
        PluginRCW.WindowIsUnHiding(hwnd);
    }
    unsafe public static int PluginFunc_Do_AdjustResultScore(sbyte* itempath,int* scorep)
    {
        // The launcher's current score goes in and whatever the plugin leaves in it is written
        // back, whether AdjustResultScore returns true or false.
        int score=*scorep;
        int retval = PluginRCW.AdjustResultScore(new String(itempath),ref score) ? 1 : 0;
        *scorep = score;
        return retval;
    }
    public static int PluginFunc_Ask_WantFeature(E_WantFeaturesT featureid)
    {
        // The native feature id is cast by numeric value, so its numbering must match
        // EWantFeatures member for member.
        return PluginRCW.WantFeature((FARRPluginBase.EWantFeatures)featureid) ? 1 : 0;
    }
    unsafe public static int PluginFunc_Inform_SearchBegins(sbyte* searchstring_raw, sbyte* searchstring_lc_nokeywords, int explicitinvocation)
    {
        // new String(sbyte*) decodes the zero-terminated bytes with the system's default ANSI code
        // page.
        return PluginRCW.SearchBegins(new String(searchstring_raw),new String(searchstring_lc_nokeywords),explicitinvocation != 0) ? 1 : 0;
    }
    unsafe public static int PluginFunc_Inform_RegexSearchMatch(sbyte* searchstring_raw, sbyte* searchstring_lc_nokeywords, int regexgroups, sbyte** regexcharps)
    {
        int char_i=0;
        String[] regexcharpsconv=null;

        // The count is raised by one before copying, so one more string is read than the launcher
        // reports: with regexgroups 2, pointers 0 to 2 are read and the plugin receives a count of
        // 3 with three strings.
        regexgroups++;
        regexcharpsconv=new String[regexgroups];
        for( char_i=0; char_i<regexgroups; char_i++)
        {
            regexcharpsconv[char_i]=new String(*(regexcharps + char_i));
        }
        return PluginRCW.RegexSearchMatch(new String(searchstring_raw),new String(searchstring_lc_nokeywords),regexgroups,regexcharpsconv) ? 1 : 0;
    }
    public static void PluginFunc_Inform_SearchEnds()
    {
         PluginRCW.SearchEnds();
    }
    public static E_SearchStateT PluginFunc_Ask_SearchState()
    {
        return (E_SearchStateT) PluginRCW.SearchState;
    }
    public static E_ResultAvailableStateT PluginFunc_Ask_IsAnyResultAvailable()
    {
        return (E_ResultAvailableStateT) PluginRCW.ResultsAvailableState;
    }
    public static int PluginFunc_Ask_HowManyItemResultsAreReady()
    {
        return PluginRCW.ResultsAmount;
    }
    public static int PluginFunc_Request_LockResults(int dolock)
    {
        return PluginRCW.Request_LockResults(dolock != 0) ? 1 : 0;
    }
    unsafe public static int PluginFunc_Request_ItemResultByIndex(int resultindex, sbyte* destbuf_path, sbyte* destbuf_caption, sbyte* destbuf_groupname, sbyte* destbuf_iconfilename, void** tagvoidpp, int maxlen, E_ResultPostProcessingT* resultpostprocmodep, int* scorep, E_EntryTypeT* entrytypep)
    {
        String path;
        String caption;
        String group;
        String iconfile;
        // The default enum values are Unknown and ImmediateDisplay, which reach the launcher if
        // the plugin leaves these arguments unchanged.
        FARRPluginBase.EEntryType entrytype=new FARRPluginBase.EEntryType();

        FARRPluginBase.EResultPostProcessing resultpostprocmode=new FARRPluginBase.EResultPostProcessing();
        int score=0;

        *(int*)tagvoidpp = 0;

        path="";
        caption="";
        group="";
        iconfile="";


        // The strings, post-processing mode, score and entry type all reach the caller.
        PluginRCW.GetItemResultByIndex(resultindex, ref path, ref caption, ref group, ref iconfile, ref resultpostprocmode, ref score, ref entrytype);
        // Each string is cut to fit its buffer: with maxlen 260, a 300-character path keeps its
        // first 259 bytes plus the terminator.
        ToCharPointer(path, destbuf_path, maxlen);
        ToCharPointer(caption,destbuf_caption,maxlen);
        ToCharPointer(group,destbuf_groupname,maxlen);
        ToCharPointer(iconfile,destbuf_iconfilename,maxlen);
        *(int*)resultpostprocmodep =(int)resultpostprocmode;
        *(int*)entrytypep = (int)entrytype;
        *scorep = score;

        // Reports success for any index; range handling is left to the plugin's
        // GetItemResultByIndex.
        return 1;
    }
    unsafe public static int PluginFunc_Allow_ProcessTrigger(sbyte* destbuf_path,sbyte* destbuf_caption,sbyte* destbuf_groupname,int pluginid, int thispluginid, int score, E_EntryTypeT entrytype,void * tagvoidp, int * closeafterp)
    {
        int retval;
        bool boolcloseafter;
        // The three buffers are copied into managed strings and the entry type is cast by value;
        // the close flag is then written back as 1 or 0.
        retval= PluginRCW.ProcessTrigger(new String(destbuf_path),new String(destbuf_caption),new String(destbuf_groupname),pluginid,thispluginid,score,(FARRPluginBase.EEntryType)entrytype,out boolcloseafter)?1:0;
        *closeafterp = boolcloseafter ? 1 : 0;
        return retval;
    }

    static void MsgBox(String Message)
    {
        MessageBox.Show(Message);
    }
    /// <summary>
    /// Converts to the ANSI code page before copying, so characters outside it are lost; at most
    /// MaxLen - 1 bytes are kept, so the last byte of the buffer always ends the string.
    /// </summary>
    unsafe static private void ToCharPointer(string Source,sbyte * Destination,int MaxLen)
    {
        // The unmanaged ANSI copy is allocated here and freed after strncpy has copied from it.
        IntPtr sourceptr=Marshal.StringToHGlobalAnsi(Source);
        strncpy(Destination,(sbyte*)sourceptr.ToPointer(),(UIntPtr)(uint)MaxLen);
        Destination[MaxLen - 1] = 0;
        Marshal.FreeHGlobal(sourceptr);
    }
    /// <summary>
    /// The C runtime's strncpy: copies at most Count bytes, stops at the source's terminator and
    /// fills the rest of the Count bytes with zeros.
    /// </summary>
    [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
    unsafe static extern sbyte* strncpy(sbyte* Destination, sbyte* Source, UIntPtr Count);
    /// <summary>
    /// Loads the plugin once, on the first init. Any exception on the way is shown in a message box
    /// and swallowed, leaving PluginRCW null so that MyPlugin_DoInitRCW returns 0.
    /// </summary>
    private static void LoadPlugin()
    {
        Assembly LoadedPluginAssembly;
        String PluginTypeName;

        PluginTypeName = null;
        LoadedPluginAssembly = null;


        if (m_LoadedPlugin == true)
        {
            return;
        }
        try
        {
             AssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\";
             // The resolver is registered before the plugin assembly is loaded, so dependencies
             // placed beside it can be found while its types are examined and created.
             AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);
              
            PluginTypeName = "";
            LoadedPluginAssembly = GetPluginAssembly(ref PluginTypeName);
            if (LoadedPluginAssembly == null)
             {
                throw new Exception("Unable to load the plugin C# assembly");    
             }
            // CreateInstance by full name runs the plugin's public parameterless constructor,
            // which in turn runs its Set...Parameters overrides through the base constructor.
            PluginRCW=(FARRPluginBase)LoadedPluginAssembly.CreateInstance(PluginTypeName);
            m_LoadedPlugin=true;
        }
        catch (Exception e)
        {
           MsgBox(e.ToString());
        }        
    }
    /// <summary>
    /// Loads every DLL in the plugin folder, this wrapper's own included, and looks for a type
    /// whose direct base type is FARRPluginBase. A class deriving through an intermediate subclass
    /// is not matched. A second match in any file, or in the same file, throws, and so does any
    /// load or type-listing failure; LoadPlugin reports all of these.
    /// </summary>
    private static Assembly GetPluginAssembly(ref String PluginTypeName)
    {
        int type_i, file_i;
        Type TypeInTest;
        Assembly LoadingPluginAssembly = null;
        Type[] TypesInAssembly;
        Assembly PluginAssembly;
        String[] dllfiles = null;

        PluginAssembly = null;
        TypesInAssembly = null;
        TypeInTest = null;
        LoadingPluginAssembly = null;

        dllfiles = Directory.GetFiles(AssemblyFolder, "*.dll");
        for (file_i = 0; file_i < dllfiles.Length; file_i++)
        {
            PluginAssembly = Assembly.LoadFile(dllfiles[file_i]);
            TypesInAssembly = PluginAssembly.GetTypes();
            for (type_i = 0; type_i < TypesInAssembly.Length; type_i++)
            {
                TypeInTest = TypesInAssembly[type_i];
                if ((TypeInTest.BaseType != null) && (TypeInTest.BaseType == typeof(FARRPluginBase)))
                {
                    if (LoadingPluginAssembly == null)
                    {
                        LoadingPluginAssembly = PluginAssembly;
                        PluginTypeName = TypeInTest.FullName;
                    }
                    else
                    {
                        throw new Exception("More than one file with C# FARR plugin were found! Directory: " + AssemblyFolder);
                    }
                }
            }
        }
        // Null when no file holds a matching type; LoadPlugin turns that into its own exception.
        return LoadingPluginAssembly;
    }
}
