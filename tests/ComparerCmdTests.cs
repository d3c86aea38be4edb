/*
 * Runs ComparerCmd under Mono in a fresh working folder for each test and checks either its text
 * report on standard output or its HTML report in output.html. Ini writes the settings, pointing
 * every plugin entry at the sample plugin with its own extensions and field list. Write places the
 * settings and target files, Report runs the program, and Page and Plugins pick out the parts
 * under test. The field names seen across the tests show which index gives which field: 0 Lines, 1
 * Size, 2 Size in KB, 7 First line.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// ComparerCmd run as a user runs it, in a working folder of its own, reading files through the
/// sample content plugin (stubs/sample_wdx).
/// </summary>
public class ComparerCmdTests
{
    static readonly string Exe = Path.Combine(RunningProgram.Root, "001_ComparerCmd", "bin", "ComparerCmd.exe");
    static readonly string Sample = Path.Combine(RunningProgram.Root, "001_ComparerCmd", "bin", "plugins", "sample.wdx");
    /// <summary>
    /// This folder is the working folder, where comparer.ini, output.html and output.css are found
    /// and written, and also PlugsDir.
    /// </summary>
    private string m_Folder = RunningProgram.NewFolder();

    /// <summary>
    /// The settings, with one sample plugin entry for each "extensions|fields" string.
    /// </summary>
    private string Ini(params string[] Entries)
    {
        // PluginsCount is set to the number of entries, and entry i gets keys ending in i.
        string ini = "[General]\nPlugsDir=" + m_Folder + "\n[Plugins]\nPluginsCount=" + Entries.Length + "\n";
        for (int i = 0; i < Entries.Length; i++)
        {
            string[] parts = Entries[i].Split('|');
            // For example Ini("*.txt;*.log|*") gives Extensions0=*.txt;*.log, Path0 set to the
            // sample plugin, and Fields0=*. Each entry needs a '|', or parts[1] is out of range.
            ini += "Extensions" + i + "=" + parts[0] + "\nPath" + i + "=" + Sample + "\nFields" + i + "=" + parts[1] + "\n";
        }
        return ini;
    }

    private string Write(string Name, string Content)
    {
        string path = Path.Combine(m_Folder, Name);
        File.WriteAllText(path, Content);
        return path;
    }

    private string Report(string Arguments)
    {
        // Relative names in Arguments resolve against the test folder. Run sends no input and
        // returns the output once the program exits.
        return RunningProgram.Run(Exe, Arguments, m_Folder);
    }

    private string Page()
    {
        return File.ReadAllText(Path.Combine(m_Folder, "output.html"));
    }

    private static string[] Plugins(string Output)
    {
        // The report has one "Plugin:" line for each plugin it shows.
        return Output.Split('\n').Where(line => line.StartsWith("Plugin:")).ToArray();
    }

    [Fact]
    public void ReportsTheGeneralBlockAndTheFieldsOfEachMatchingPlugin()
    {
        // note.txt matches the first entry only, since "*.doc" does not apply.
        Write("comparer.ini", Ini("*.txt;*.log|*", "*.doc|*"));
        Write("note.txt", "hello world\nsecond line\n");
        string output = Report("note.txt");
        Assert.Contains("General\n", output);
        Assert.Contains("Name:\tnote.txt\n", output);
        // The file is 24 bytes: "hello world\n" and "second line\n" are 12 each.
        Assert.Contains("Size:\t24 b\n", output);
        Assert.Equal(new[] { "Plugin:\t" + Sample }, Plugins(output));
        Assert.Contains("Lines:\t2\n", output);
        Assert.Contains("First line:\thello world\n", output);
        Assert.Contains("Size class:\tsmall\n", output);
    }

    [Fact]
    public void HtmlReportInsertsHeaderAndFooterAndKeepsAnExistingStylesheet()
    {
        Write("comparer.ini", Ini("*.txt|;7;"));
        Write("note.txt", "hello\n");
        // %f in the header and footer is replaced by the file name.
        Write("header.html", "<p>file %f</p>");
        Write("footer.html", "<p>end %f</p>");
        Report("-h note.txt");
        Assert.Contains("<p>file note.txt</p>", Page());
        Assert.Contains("<tr><td>First line</td><td>hello</td></tr>", Page());
        Assert.Contains("<p>end note.txt</p>", Page());
        // With no output.css present, the program writes one.
        Assert.Contains(".nofields", File.ReadAllText(Path.Combine(m_Folder, "output.css")));

        Write("output.css", "kept");
        Report("-h missing.txt");
        Assert.Contains("File does not exist!", Page());
        // A missing file still gets a full page: the error, then the footer with the exact line
        // ends before </body>.
        Assert.Contains("<p>end missing.txt</p>\r\n\n</body>", Page());
        Assert.Equal("kept", File.ReadAllText(Path.Combine(m_Folder, "output.css")));
    }

    [Fact]
    public void ConfigOptionTakesTheSettingsFromTheGivenFile()
    {
        string ini = Write("other.ini", Ini("*.txt|;0;"));
        Write("note.txt", "a\nb\nc\n");
        Assert.Contains("Lines:\t3\n", Report("-c " + ini + " note.txt"));
        // Without -c, no comparer.ini exists in the folder, so no plugin reports Lines.
        Assert.DoesNotContain("Lines:", Report("note.txt"));
    }

    [Fact]
    public void ScanOptionReadsEveryWdxUnderPlugsDirOnce()
    {
        string first = Path.Combine(m_Folder, "first.wdx");
        string second = Path.Combine(m_Folder, "sub", "deep", "second.wdx");
        Directory.CreateDirectory(Path.GetDirectoryName(second));
        File.Copy(Sample, first);
        File.Copy(Sample, second);
        // Only first.wdx is in the settings; -a must still find second.wdx two folders down and
        // list each once, in that order.
        Write("comparer.ini", Ini("*.txt|;0;").Replace(Sample, first));
        Write("note.txt", "x\n");
        string output = Report("-a note.txt");
        Assert.Equal(new[] { "Plugin:\t" + first, "Plugin:\t" + second }, Plugins(output));
        // The scanned plugin reports Size in KB, a field the ";0;" entry leaves out.
        Assert.Contains("Size in KB:", output.Substring(output.IndexOf(second)));
    }

    [Fact]
    public void DebugOptionShowsPluginsWithoutFieldsAndMissingPlugins()
    {
        Write("comparer.ini", Ini("*.log|;7;"));
        Write("empty.log", "");
        Write("note.txt", "x");
        // Field 7 of an empty file has no value, so the plugin has no fields and only -d shows it.
        Assert.DoesNotContain("<NO FIELDS>", Report("empty.log"));
        Assert.Contains("Plugin:\t" + Sample + "<NO FIELDS>\n", Report("-d empty.log"));
        // note.txt matches no "*.log" entry.
        Assert.Contains("<NO PLUGINS>\n", Report("-d note.txt"));
        Report("-d -h empty.log");
        // In HTML the debug markers are escaped, as &lt; and &gt;.
        Assert.Contains(Sample + " &lt;NO FIELDS&gt;</th>", Page());
        Report("-d -h note.txt");
        Assert.Contains("<th colspan=\"2\">&lt;NO PLUGINS&gt;</th>", Page());
    }

    [Fact]
    public void PrintsVersionUsageAndMissingFile()
    {
        Assert.Contains("Version: 1.0.0.0\n", Report("-ver"));
        Assert.StartsWith("Too less parameters!\n", Report(""));
        Assert.Equal("File \"missing.txt\" does not exist!\n", Report("missing.txt"));
    }

    [Fact]
    public void FieldsAreSelectedByIndexesBetweenSemicolons()
    {
        // Indexes are matched between semicolons, so "0;7" selects nothing and that entry, having
        // no fields, is not listed.
        Write("comparer.ini", Ini("*.txt|;0;7;", "*.txt|0;7"));
        Write("note.txt", "hello\n");
        string output = Report("note.txt");
        Assert.Single(Plugins(output));
        Assert.Contains("Lines:\t1\n", output);
        Assert.Contains("First line:\thello\n", output);
        // Index 1, Size, is not selected by either entry.
        Assert.DoesNotContain("Size:\t6\n", output);
    }

    [Fact]
    public void PluginsMatchTheExtensionIgnoringCaseOrEveryFile()
    {
        // "*.LOG;*.TXT" matches note.txt despite case and "*.*" matches every file, while "*.doc"
        // matches nothing. That gives two plugin lines, for Lines and Size but not Size in KB.
        Write("comparer.ini", Ini("*.LOG;*.TXT|;0;", "*.*|;1;", "*.doc|;2;"));
        Write("note.txt", "hello\n");
        string output = Report("note.txt");
        Assert.Equal(2, Plugins(output).Length);
        Assert.Contains("Lines:\t1\n", output);
        Assert.Contains("Size:\t6\n", output);
        Assert.DoesNotContain("Size in KB:", output);

        // A name without an extension is matched only by "*.*".
        Write("README", "hello\n");
        output = Report("README");
        Assert.Single(Plugins(output));
        Assert.Contains("Size:\t6\n", output);
    }

    [Fact]
    public void EmptyValuesAreLeftOut()
    {
        Write("comparer.ini", Ini("*.log|*"));
        Write("empty.log", "");
        string output = Report("empty.log");
        // The empty file still reports its zero and false-like values, but empty text fields are
        // dropped.
        Assert.Contains("Lines:\t0\n", output);
        Assert.Contains("Empty:\tTrue\n", output);
        Assert.Contains("Size class:\tempty\n", output);
        Assert.DoesNotContain("First line:", output);
        Assert.DoesNotContain("Text:", output);
    }

    [Fact]
    public void EachFieldTypeIsDecodedAndFormatted()
    {
        Write("comparer.ini", Ini("*.txt|*"));
        // 2047 characters plus the newline make 2048 bytes, which is 2 KB and the "large" class.
        string file = Write("note.txt", new string('x', 2047) + "\n");
        DateTime modified = new DateTime(2026, 3, 4, 5, 6, 7);
        File.SetLastWriteTime(file, modified);
        string output = Report("note.txt");
        Assert.Contains("Lines:\t1\n", output);
        Assert.Contains("Size:\t2048\n", output);
        Assert.Contains("Size in KB:\t2\n", output);
        Assert.Contains("Modified date:\t" + modified.ToShortDateString() + "\n", output);
        Assert.Contains("Modified time:\t05:06:07\n", output);
        Assert.Contains("Empty:\tFalse\n", output);
        Assert.Contains("Size class:\tlarge\n", output);
        // The Text field shows only the first 256 characters.
        Assert.Contains("Text:\t" + new string('x', 256) + "\n", output);
        Assert.Contains("Modified:\t" + modified.ToShortDateString() + " " + modified.ToShortTimeString() + "\n", output);
    }

    [Fact]
    public void HtmlReportEscapesNamesAndValues()
    {
        Write("comparer.ini", Ini("*.txt|;7;"));
        // Both the file name and the file's markup must come out escaped in the page.
        Write("a&b.txt", "<b>bold</b> & more\n");
        Report("-h a&b.txt");
        Assert.Contains("<title>ComparerCmd - a&amp;b.txt</title>", Page());
        Assert.Contains("<td>&lt;b&gt;bold&lt;/b&gt; &amp; more</td>", Page());
    }

    [Fact]
    public void IniNamesIgnoreCaseValuesAreTrimmedAndMissingOnesDefault()
    {
        // Lower-case names and spaces around values still work; with no PlugsDir or Fields0, the
        // entry still reports Size in KB.
        Write("comparer.ini", "[plugins]\n pluginscount = 1 \nEXTENSIONS0 = *.txt \npath0=" + Sample + "\n");
        Write("note.txt", "hello\n");
        Assert.Contains("Size in KB:", Report("note.txt"));
        // A count that is not a number leaves no plugins.
        Write("comparer.ini", "[Plugins]\nPluginsCount=one\nExtensions0=*.txt\nPath0=" + Sample + "\n");
        Assert.Contains("<NO PLUGINS>\n", Report("-d note.txt"));
    }
}
