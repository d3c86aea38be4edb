/*
 * Stand-in for the web suggestion service that 004's GoogleSuggestController asks. A small HTTP
 * server on the loopback address: "SuggestServer [port] [word list]" (port 0 takes a free one).
 * Pointing Mono's http_proxy setting at it sends the controller's request here (README.md). It
 * answers GET /complete/search?...&q=QUERY from a word list of "phrase<TAB>count" lines: the
 * entries that start with the query, highest count first, or, where none does, the closest entry
 * as a spelling suggestion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Web;

namespace SuggestServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string wordsfile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "words.txt");
            List<KeyValuePair<string, long>> words = new List<KeyValuePair<string, long>>();
            foreach (string line in File.ReadAllLines(wordsfile))
            {
                string[] parts = line.Split('\t');
                if (parts.Length == 2)
                {
                    words.Add(new KeyValuePair<string, long>(parts[0].Trim(), long.Parse(parts[1])));
                }
            }

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    // As a proxy, the request line holds the whole address; directly, only the path.
                    string[] request = (reader.ReadLine() ?? "").Split(' ');
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    string target = request.Length > 1 ? request[1] : "";
                    Uri uri = new Uri(new Uri("http://localhost/"), target);
                    string status = "404 Not Found";
                    string body = "";
                    if (request[0] == "GET" && uri.AbsolutePath == "/complete/search")
                    {
                        status = "200 OK";
                        body = Answer(words, HttpUtility.ParseQueryString(uri.Query)["q"] ?? "");
                    }
                    byte[] content = Encoding.UTF8.GetBytes(body);
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 " + status + "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(content, 0, content.Length);
                }
            }
        }

        static string Answer(List<KeyValuePair<string, long>> Words, string Query)
        {
            StringBuilder xml = new StringBuilder("<?xml version=\"1.0\"?><toplevel>");
            string query = Query.ToLowerInvariant();
            List<KeyValuePair<string, long>> found = Words.Where(w => w.Key.ToLowerInvariant().StartsWith(query)).OrderByDescending(w => w.Value).ToList();
            foreach (KeyValuePair<string, long> word in found)
            {
                xml.Append("<CompleteSuggestion><suggestion data=\"" + SecurityElement.Escape(word.Key) + "\"/><num_queries int=\"" + word.Value + "\"/></CompleteSuggestion>");
            }
            if (found.Count == 0 && Words.Count > 0)
            {
                string closest = Words.OrderBy(w => Distance(w.Key.ToLowerInvariant(), query)).First().Key;
                xml.Append("<spelling_suggestion data=\"" + SecurityElement.Escape("<b><i>" + closest + "</i></b>") + "\"/>");
            }
            return xml.Append("</toplevel>").ToString();
        }

        // The edit distance: how many letters must be inserted, deleted or replaced to turn A into B.
        static int Distance(string A, string B)
        {
            int[] row = Enumerable.Range(0, B.Length + 1).ToArray();
            for (int i = 1; i <= A.Length; i++)
            {
                int diagonal = row[0];
                row[0] = i;
                for (int j = 1; j <= B.Length; j++)
                {
                    int above = row[j];
                    row[j] = Math.Min(Math.Min(row[j] + 1, row[j - 1] + 1), diagonal + (A[i - 1] == B[j - 1] ? 0 : 1));
                    diagonal = above;
                }
            }
            return row[B.Length];
        }
    }
}
