/*
 * Stand-in for the launcher (FARR) that loads the plugin kit's bridge. "FARRHost <plugin folder>"
 * loads FARRPlugin.dll from that folder, hands the bridge its callbacks, inits it, then reads lines
 * from standard input: "!N" triggers result N of the last listing, ":config" opens the plugin's
 * options, and any other line is a search (README.md, shared/design.md).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using FARRPlugin;

namespace FARRHost
{
    unsafe static class Program
    {
        const int MaxLen = 1024;
        const int PluginId = 1;
        static string m_PendingSearch = null;
        // Path, caption, group and entry type of each result of the last listing.
        static List<string[]> m_Results = new List<string[]>();

        static int Main(string[] args)
        {
            Assembly bridge = Assembly.LoadFile(Path.GetFullPath(Path.Combine(args[0], "FARRPlugin.dll")));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => e.Name.Split(',')[0] == bridge.GetName().Name ? bridge : null;
            return Run();
        }

        // Kept apart from Main so that the bridge's types resolve only once the handler is in place.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static int Run()
        {
            FARRPluginRCW.MyPlugin_SetCallbacks(() => Console.WriteLine("[searchstatechanged]"), OnCommand);
            try
            {
                if (FARRPluginRCW.MyPlugin_DoInitRCW() == 0)
                {
                    Console.WriteLine("init failed");
                    return 1;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("init failed: " + e.Message);
                return 1;
            }
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                if (line.StartsWith("!"))
                {
                    Trigger(int.Parse(line.Substring(1)));
                }
                else if (line == ":config")
                {
                    FARRPluginRCW.MyPlugin_DoAdvConfig();
                }
                else
                {
                    Search(line);
                }
                // A "setsearch" replaces the search text once the call that sent it has returned.
                while (m_PendingSearch != null)
                {
                    line = m_PendingSearch;
                    m_PendingSearch = null;
                    Console.WriteLine("> " + line);
                    Search(line);
                }
            }
            FARRPluginRCW.MyPlugin_DoShutdown();
            return 0;
        }

        static void OnCommand(string Command, string Value)
        {
            Console.WriteLine("[" + Command + "] " + Value);
            if (Command == "setsearch")
            {
                m_PendingSearch = Value;
            }
        }

        static bool Wants(FARRPluginBase.EWantFeatures Feature)
        {
            return FARRPluginRCW.PluginFunc_Ask_WantFeature((E_WantFeaturesT)Feature) != 0;
        }

        // The strings handed to the bridge live as long as this short-lived process.
        static sbyte* Ansi(string Text)
        {
            return (sbyte*)Marshal.StringToHGlobalAnsi(Text);
        }

        static void Search(string Text)
        {
            FARRPluginBase plugin = FARRPluginRCW.PluginRCW;
            bool handled = false;
            bool isExplicit = plugin.DefaultAlias != "" && Text.StartsWith(plugin.DefaultAlias);
            Match match = Regex.Match(Text, plugin.DefaultRegex);
            if (Wants(FARRPluginBase.EWantFeatures.SearchInputRegex) && match.Success)
            {
                // The whole match and each capture group; the count leaves the whole match out.
                sbyte*[] groups = new sbyte*[match.Groups.Count];
                for (int i = 0; i < groups.Length; i++)
                {
                    groups[i] = Ansi(match.Groups[i].Value);
                }
                fixed (sbyte** groupsp = groups)
                {
                    handled = FARRPluginRCW.PluginFunc_Inform_RegexSearchMatch(Ansi(Text), Ansi(Text.ToLower()), groups.Length - 1, groupsp) != 0;
                }
            }
            if (!handled && (Wants(FARRPluginBase.EWantFeatures.SearchInputAll) || (Wants(FARRPluginBase.EWantFeatures.SearchInputExplicit) && isExplicit)))
            {
                FARRPluginRCW.PluginFunc_Inform_SearchBegins(Ansi(Text), Ansi(Text.ToLower()), isExplicit ? 1 : 0);
            }

            m_Results.Clear();
            E_ResultAvailableStateT state = FARRPluginRCW.PluginFunc_Ask_IsAnyResultAvailable();
            int count = FARRPluginRCW.PluginFunc_Ask_HowManyItemResultsAreReady();
            if (state != E_ResultAvailableStateT.None && count > 0)
            {
                sbyte[] path = new sbyte[MaxLen + 1], caption = new sbyte[MaxLen + 1], group = new sbyte[MaxLen + 1], icon = new sbyte[MaxLen + 1];
                FARRPluginRCW.PluginFunc_Request_LockResults(1);
                for (int i = 0; i < count; i++)
                {
                    void* tag = null;
                    E_ResultPostProcessingT postprocessing;
                    int score;
                    E_EntryTypeT entrytype;
                    fixed (sbyte* pathp = path, captionp = caption, groupp = group, iconp = icon)
                    {
                        FARRPluginRCW.PluginFunc_Request_ItemResultByIndex(i, pathp, captionp, groupp, iconp, &tag, MaxLen, &postprocessing, &score, &entrytype);
                        m_Results.Add(new string[] { new string(pathp), new string(captionp), new string(groupp), ((int)entrytype).ToString() });
                        Console.WriteLine((i + 1) + ". " + new string(captionp) + " | " + new string(groupp) + " | " + new string(pathp) + " | " + new string(iconp));
                    }
                }
                FARRPluginRCW.PluginFunc_Request_LockResults(0);
            }
            FARRPluginRCW.PluginFunc_Inform_SearchEnds();
        }

        static void Trigger(int Number)
        {
            if (Number < 1 || Number > m_Results.Count)
            {
                Console.WriteLine("no result " + Number);
                return;
            }
            string[] result = m_Results[Number - 1];
            int closeafter = 1;
            if (Wants(FARRPluginBase.EWantFeatures.TryHandleTrigger) && FARRPluginRCW.PluginFunc_Allow_ProcessTrigger(Ansi(result[0]), Ansi(result[1]), Ansi(result[2]), PluginId, PluginId, 0, (E_EntryTypeT)int.Parse(result[3]), null, &closeafter) != 0)
            {
                Console.WriteLine("handled, close after operation: " + (closeafter != 0));
            }
            else
            {
                // An unhandled trigger is only printed here, whereas the launcher itself would
                // open the result's path.
                Console.WriteLine("launching " + result[0]);
            }
        }
    }
}
