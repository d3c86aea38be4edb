using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

// The programs share one display and one clipboard (message boxes), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs a built program under Mono, as its start command in README.md does, feeding its standard
/// input and collecting its standard output.
/// </summary>
class RunningProgram : IDisposable
{
    public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
    public static string FARRHost = Path.Combine(Root, "stubs", "FARRHost", "bin", "FARRHost.exe");
    private Process m_Process = new Process();
    private StringBuilder m_Output = new StringBuilder();

    public RunningProgram(string Exe, string Arguments, string WorkingFolder = null, params string[] Environment)
    {
        m_Process.StartInfo = new ProcessStartInfo("mono", "\"" + Exe + "\" " + Arguments);
        m_Process.StartInfo.UseShellExecute = false;
        m_Process.StartInfo.RedirectStandardInput = true;
        m_Process.StartInfo.RedirectStandardOutput = true;
        m_Process.StartInfo.WorkingDirectory = WorkingFolder ?? Root;
        m_Process.StartInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
        for (int i = 0; i < Environment.Length; i += 2)
        {
            m_Process.StartInfo.EnvironmentVariables[Environment[i]] = Environment[i + 1];
        }
        m_Process.OutputDataReceived += (sender, e) => { lock (m_Output) { if (e.Data != null) m_Output.Append(e.Data).Append('\n'); } };
        m_Process.Start();
        m_Process.BeginOutputReadLine();
    }

    /// <summary>
    /// FARRHost driving the plugin in Folder, one line of input a search, trigger or command.
    /// </summary>
    public static RunningProgram Host(string Folder, params string[] Environment)
    {
        return new RunningProgram(FARRHost, "\"" + Folder + "\"", null, Environment);
    }

    public static string Run(string Exe, string Arguments, string WorkingFolder, string Input = "")
    {
        using (RunningProgram program = new RunningProgram(Exe, Arguments, WorkingFolder))
        {
            program.Send(Input);
            return program.Finish();
        }
    }

    public string Output
    {
        get { lock (m_Output) { return m_Output.ToString(); } }
    }

    public void Send(string Lines)
    {
        m_Process.StandardInput.Write(Lines);
        m_Process.StandardInput.Flush();
    }

    /// <summary>
    /// Waits until the output holds Text.
    /// </summary>
    public void WaitFor(string Text)
    {
        Until(() => Output.Contains(Text), Text);
    }

    /// <summary>
    /// Ends the input and returns all the output once the program has exited.
    /// </summary>
    public string Finish()
    {
        m_Process.StandardInput.Close();
        Assert.True(m_Process.WaitForExit(60000), "no exit:\n" + Output);
        m_Process.WaitForExit();
        return Output;
    }

    public void Dispose()
    {
        if (!m_Process.HasExited)
        {
            m_Process.Kill();
        }
    }

    public static void Until(Func<bool> Condition, string What)
    {
        for (int i = 0; !Condition(); i++)
        {
            Assert.True(i < 300, "timed out waiting for " + What);
            Thread.Sleep(100);
        }
    }

    /// <summary>
    /// Copies Text of the message box on the display (Ctrl+C), then closes it with its OK button.
    /// </summary>
    public static string CloseMessageBox()
    {
        Tool("xdotool", "search --sync --onlyvisible --name ^OK$");
        Thread.Sleep(300);
        Tool("xdotool", "key ctrl+c");
        Thread.Sleep(300);
        string text = Tool("xclip", "-o -selection clipboard");
        Tool("xdotool", "key Return");
        return text;
    }

    public static string Tool(string Name, string Arguments)
    {
        ProcessStartInfo info = new ProcessStartInfo("timeout", "30 " + Name + " " + Arguments);
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        using (Process tool = Process.Start(info))
        {
            string output = tool.StandardOutput.ReadToEnd();
            tool.WaitForExit();
            return output;
        }
    }

    /// <summary>
    /// A new folder holding a copy of a plugin's build folder, so that what the plugin writes
    /// beside itself stays apart.
    /// </summary>
    public static string CopyPlugin(string Part)
    {
        string folder = NewFolder();
        foreach (string file in Directory.GetFiles(Path.Combine(Root, Part, "bin")))
        {
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }
        return folder;
    }

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "farrtests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    private static string FindRoot(string Folder)
    {
        return File.Exists(Path.Combine(Folder, "All.slnx")) ? Folder : FindRoot(Path.GetDirectoryName(Folder.TrimEnd('/')));
    }
}
