/*
 * Runs the host on the environment-variables plugin's build folder with three added variables: two
 * naming fresh folders and one naming a folder that does not exist. Each test feeds input lines
 * and checks the printed listings, search changes and trigger results. Host lets a test add its
 * own name/value pairs ahead of the three.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// 002's environment-variables plugin through the kit's bridge, as the launcher's stand-in drives
/// it; the bridge's own rules are here too.
/// </summary>
public class EnvironmentVariablesTests
{
    static readonly string Plugin = Path.Combine(RunningProgram.Root, "002_FARRTunes", "bin");
    private string m_Home = RunningProgram.NewFolder();
    private string m_Homework = RunningProgram.NewFolder();

    private string Host(string Input, params string[] Environment)
    {
        // Environment holds names and values in turn, which RunningProgram sets two at a time.
        using (RunningProgram host = RunningProgram.Host(Plugin, Environment.Concat(new[] { "FARRTEST_HOME", m_Home, "FARRTEST_HOMEWORK", m_Homework, "FARRTEST_HOST", "/no/such/folder" }).ToArray()))
        {
            host.Send(Input);
            return host.Finish();
        }
    }

    [Fact]
    public void PercentListsTheVariablesHoldingFoldersAndFiltersThemIgnoringCase()
    {
        // Lists everything, then filters with the same prefix in lower and in upper case.
        string output = Host("%\n%farrtest_ho\n%FARRTEST_HO\n");
        Assert.Contains(". %FARRTEST_HOME% | " + m_Home + " |", output);
        // A variable naming a missing folder is never listed.
        Assert.DoesNotContain("%FARRTEST_HOST%", output);
        // Every prompt starts with '>', so piece 0 is empty, piece 1 is the full listing, and the
        // rest are the two filtered ones.
        string[] listings = output.Split('>');
        foreach (string filtered in listings.Skip(2))
        {
            // Exactly the two folder variables share the prefix.
            Assert.Equal(2, filtered.Split('\n').Count(line => line.Contains(". %")));
            Assert.Contains(". %FARRTEST_HOME% | ", filtered);
            Assert.Contains(". %FARRTEST_HOMEWORK% | ", filtered);
        }
    }

    [Fact]
    public void TriggerSetsTheSearchToTheFolderAndTheLauncherRunsIt()
    {
        string output = Host("%FARRTEST_HOMEW\n!1\n");
        // The trigger sets the search to the folder with a trailing backslash and keeps the
        // launcher open, and the host then runs that search as its next line.
        Assert.Contains("> !1\n[setsearch] " + m_Homework + "\\\nhandled, close after operation: False\n> " + m_Homework + "\\\n", output);
    }

    [Fact]
    public void TrailingSlashSetsTheSearchOnlyForASingleMatch()
    {
        Assert.Contains("> %FARRTEST_HOMEWORK/\n[setsearch] " + m_Homework + "\\\n[searchstatechanged]\n> " + m_Homework + "\\\n", Host("%FARRTEST_HOMEWORK/\n"));
        string several = Host("%FARRTEST_HOME/\n");
        // "%FARRTEST_HOME/" matches both HOME and HOMEWORK, so neither a search change nor a
        // result follows.
        Assert.DoesNotContain("[setsearch]", several);
        Assert.DoesNotContain("1.", several);
    }

    [Fact]
    public void LineThatNoListTakesListsNothing()
    {
        // Only the prompt echo is printed.
        Assert.Equal("> hello\n", Host("hello\n"));
    }

    /// <summary>
    /// Init, the feature questions, state and count, results by index, lock and unlock, SearchEnds
    /// and Shutdown, as the launcher's stand-in calls them.
    /// </summary>
    [Fact]
    public void BridgeCutsStringsAtMaxLenAndRoutesUnlockToUnlockResults()
    {
        string name = "FARRTEST_" + new string('L', 1100);
        // The name is 1109 characters long and its value is the home folder.
        string output = Host("%" + name + "\n", name, m_Home);
        // FARRHost hands buffers of 1024 bytes, the last one the terminator; after the results
        // UnlockResults announces a change.
        Assert.Contains("\n1. %" + name.Substring(0, 1022) + " | " + m_Home + " |", output);
        // The last column of the last result is the plugin folder.
        Assert.EndsWith(" | " + Plugin + "\n[searchstatechanged]\n", output);
    }

    [Fact]
    public void InitFailsWithTheBridgesMessageUnlessTheFolderHoldsOneDirectPluginClass()
    {
        string folder = RunningProgram.NewFolder();
        // With FARRPlugin.dll alone there is no plugin class to load.
        File.Copy(Path.Combine(Plugin, "FARRPlugin.dll"), Path.Combine(folder, "FARRPlugin.dll"));
        Assert.Contains("Unable to load the plugin C# assembly", HostFailing(folder));

        File.Copy(Path.Combine(Plugin, "FARREnviormentVariables.dll"), Path.Combine(folder, "FARREnviormentVariables.dll"));
        // Two plugin assemblies in one folder are rejected.
        File.Copy(Path.Combine(RunningProgram.Root, "004_GoogleSuggestTest", "bin", "GoogleSuggestTest.dll"), Path.Combine(folder, "GoogleSuggestTest.dll"));
        Assert.Contains("More than one file with C# FARR plugin were found!", HostFailing(folder));
    }

    private static string HostFailing(string Folder)
    {
        using (RunningProgram host = RunningProgram.Host(Folder))
        {
            // The failure message box must be closed before the host can exit.
            string message = RunningProgram.CloseMessageBox();
            Assert.Equal("init failed\n", host.Finish());
            return message;
        }
    }
}
