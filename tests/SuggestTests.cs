/*
 * Starts the suggestion server program on a free loopback port with a words file. Every host run
 * then gets an http_proxy setting pointing at it, so the plugin's requests reach that server, and
 * the tests check the listed suggestions and the launched links. One test sets up a TcpListener in
 * its place that answers a single request with a fixed XML reply.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>
/// 004's suggestion plugin through the bridge, its web requests sent through Mono's http_proxy
/// setting to the suggestion service's stand-in on a free loopback port.
/// </summary>
public class SuggestTests : IDisposable
{
    static readonly string Plugin = Path.Combine(RunningProgram.Root, "004_GoogleSuggestTest", "bin");
    private RunningProgram m_Server;
    private string m_Proxy;

    public SuggestTests()
    {
        string words = Path.Combine(RunningProgram.NewFolder(), "words.txt");
        // Each line is a phrase, a tab and its result count.
        File.WriteAllText(words, "laptop\t52000000\nlaptop deals\t23500000\nlapland\t4100000\nlanguage\t88000000\nrock & roll #1\t8000000\n");
        // Port 0 lets the server take a free port, which it prints in its "listening on" line.
        m_Server = new RunningProgram(Path.Combine(RunningProgram.Root, "stubs", "SuggestServer", "bin", "SuggestServer.exe"), "0 \"" + words + "\"");
        m_Server.WaitFor("listening on ");
        m_Proxy = Regex.Match(m_Server.Output, "http://127.0.0.1:[0-9]+/").Value;
    }

    public void Dispose()
    {
        // xUnit disposes each test's instance, so each server is stopped after its test.
        m_Server.Dispose();
    }

    private static string Host(string Proxy, string Input)
    {
        using (RunningProgram host = RunningProgram.Host(Plugin, "http_proxy", Proxy))
        {
            host.Send(Input);
            return host.Finish();
        }
    }

    /// <summary>
    /// The plugin takes the query only with two regex groups: the bridge adds the whole match to
    /// the one group the launcher counts.
    /// </summary>
    [Fact]
    public void QueryListsSuggestionsHighestCountFirstAndTheLauncherOpensOne()
    {
        string output = Host(m_Proxy, "gs lap\n!2\n");
        // Counts are printed with thousands separators, highest first: 52, 23.5 and 4.1 million.
        // "language" does not start with "lap" and is left out.
        Assert.Contains("\n1. laptop     52,000,000 results |  | http://www.google.com/search?q=laptop | ", output);
        Assert.Contains("\n2. laptop deals     23,500,000 results |  | http://www.google.com/search?q=laptop+deals | ", output);
        Assert.Contains("\n3. lapland     4,100,000 results |  | http://www.google.com/search?q=lapland | ", output);
        // "!2" launches the second result's search link.
        Assert.Contains("> !2\nlaunching http://www.google.com/search?q=laptop+deals\n", output);
    }

    [Fact]
    public void MisspeltQueryListsTheSpellingSuggestion()
    {
        Assert.Contains("\n1. laptop     did you mean?  |  | http://www.google.com/search?q=laptop | ", Host(m_Proxy, "gs labtop\n"));
    }

    [Fact]
    public void BareAliasAsksNothingAndQueriesAreEncodedInThePath()
    {
        // No service listens behind this proxy, so any request would fail.
        Assert.Contains("> gs\n[searchstatechanged]\n1.       |  | http://www.google.com/search?q= | ", Host("http://127.0.0.1:1/", "gs\n"));
        // Spaces become '+', '&' becomes %26 and '#' becomes %23.
        Assert.Contains("| http://www.google.com/search?q=rock+%26+roll+%231 | ", Host(m_Proxy, "gs rock & roll #\n"));
    }

    [Fact]
    public void ControllerMergesRepeatsAndPutsSpellingFirstWithoutMarkup()
    {
        // Port 0 gives a free port for this test's own fake service.
        TcpListener service = new TcpListener(IPAddress.Loopback, 0);
        service.Start();
        Thread answer = new Thread(() =>
        {
            using (TcpClient client = service.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                StreamReader reader = new StreamReader(stream);
                // Reads the request up to the blank line that ends its headers, before replying.
                while (reader.ReadLine() != "")
                {
                }
                // alpha and beta each appear twice, and the spelling suggestion carries escaped
                // markup.
                byte[] reply = Encoding.UTF8.GetBytes("HTTP/1.0 200 OK\r\nConnection: close\r\n\r\n<toplevel>" +
                    "<CompleteSuggestion><suggestion data=\"alpha\"/><num_queries int=\"0\"/></CompleteSuggestion>" +
                    "<CompleteSuggestion><suggestion data=\"beta\"/><num_queries int=\"5\"/></CompleteSuggestion>" +
                    "<CompleteSuggestion><suggestion data=\"alpha\"/><num_queries int=\"7\"/></CompleteSuggestion>" +
                    "<CompleteSuggestion><suggestion data=\"beta\"/><num_queries int=\"9\"/></CompleteSuggestion>" +
                    "<spelling_suggestion data=\"&lt;b&gt;&lt;i&gt;gamma&lt;/i&gt;&lt;/b&gt;\"/></toplevel>");
                stream.Write(reply, 0, reply.Length);
            }
        });
        answer.Start();
        string output = Host("http://127.0.0.1:" + ((IPEndPoint)service.LocalEndpoint).Port + "/", "gs a\n");
        // Joining ensures the reply thread has finished before the listener stops.
        answer.Join();
        service.Stop();
        // The spelling suggestion comes first with its markup stripped, then the merged alpha with
        // 7 and beta with 5, with no fourth result.
        Assert.Contains("\n1. gamma     did you mean?  |  | http://www.google.com/search?q=gamma | ", output);
        Assert.Contains("\n2. alpha     7 results |", output);
        Assert.Contains("\n3. beta     5 results |", output);
        Assert.DoesNotContain("4.", output);
    }
}
