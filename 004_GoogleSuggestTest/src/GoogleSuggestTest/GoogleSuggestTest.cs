/*
 * Fetches suggestion XML for a query from the suggest service, merges the entries by text into one
 * item each, and returns them with spelling corrections placed first. Empty input returns an empty
 * list without any network call.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.Xml;
using System.IO;

namespace GoogleSuggestTest
{
    class GoogleSuggestController
    {        
        internal
        List<GoogleSuggestItem> Suggest(string query)
        {
            if ("".Equals(query))
                return new List<GoogleSuggestItem>();

            Dictionary<string, GoogleSuggestItem> keysToValues 
                = new Dictionary<string, GoogleSuggestItem>();
            WebClient w = new WebClient();
            
            string suggestXML = w.DownloadString(
                "http://suggestqueries.google.com/complete/search?hl=en&client=firetools&output=toolbar&q=" + HttpUtility.UrlEncode(query));

            // With a null resolver, the reader does not fetch external DTDs or entities named in
            // the downloaded text.
            XmlTextReader xreader = new XmlTextReader(new StringReader(suggestXML));
            xreader.XmlResolver = null;

            while (xreader.Read())
            {
                if (xreader.NodeType != XmlNodeType.Element)
                    continue;
                if (xreader.Name.Equals("CompleteSuggestion"))
                {                    
                    // The two Reads step onto the next two nodes, which carry the text in "data"
                    // and the count in "int". A missing "int" converts to 0.
                    xreader.Read();
                    string val = xreader.GetAttribute("data");
                    xreader.Read();
                    long cnt = Convert.ToInt64(xreader.GetAttribute("int"));

                    // A repeated suggestion whose stored count is zero takes the new count; one
                    // that already has a count keeps it.
                    if (keysToValues.ContainsKey(val) && keysToValues[val].Count == 0)
                        keysToValues[val].Count = cnt;
                    else if (!keysToValues.ContainsKey(val))
                        keysToValues.Add(val, new GoogleSuggestItem(val, cnt));
                }
                if (xreader.Name.Equals("spelling_suggestion"))
                {
                    string val = xreader.GetAttribute("data");
                    // Removing the bold-italic tags lets the corrected text match the key of a
                    // plain suggestion with the same words.
                    val = val.Replace("<b><i>", "");
                    val = val.Replace("</i></b>", "");
                    if (keysToValues.ContainsKey(val))
                        keysToValues[val].Type = GoogleSuggestItemType.Spelling;
                    else
                        keysToValues.Add(val, new GoogleSuggestItem(val));
                }                
            }

            List<GoogleSuggestItem> res = new List<GoogleSuggestItem>();
            // Each spelling item is inserted at index 0, so several of them end up in reverse
            // enumeration order, ahead of all count items.
            foreach (GoogleSuggestItem i in keysToValues.Values)
            {
                if (i.Type == GoogleSuggestItemType.Spelling)
                    res.Insert(0, i);
                else
                    res.Add(i);
            }
            return res;
        }
    }
    /// <summary>
    /// Count marks an ordinary suggestion and Spelling a correction, which the plugin captions with
    /// "did you mean?".
    /// </summary>
    enum GoogleSuggestItemType { Count, Spelling };
}
