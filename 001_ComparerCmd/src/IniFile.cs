using System;
using System.Collections.Generic;
using System.IO;

namespace ComparerCmd
{
    /// <summary>
    /// Reads a settings file in the INI format: "[Section]" lines open a section and "key=value"
    /// lines fill it. Section and key names are compared ignoring case and values are trimmed.
    /// </summary>
    class IniFile
    {
        private Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A missing file reads as one with no sections, so every lookup returns its default.
        /// </summary>
        public IniFile(string filename)
        {
            if (!File.Exists(filename))
            {
                return;
            }
            Dictionary<string, string> section = null;
            foreach (string rawline in File.ReadAllLines(filename))
            {
                string line = rawline.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!sections.TryGetValue(name, out section))
                    {
                        section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        sections.Add(name, section);
                    }
                }
                else if (section != null && line.IndexOf('=') > 0)
                {
                    // The first occurrence of a key wins.
                    string key = line.Substring(0, line.IndexOf('=')).Trim();
                    if (!section.ContainsKey(key))
                    {
                        section.Add(key, line.Substring(line.IndexOf('=') + 1).Trim());
                    }
                }
            }
        }

        public string GetString(string section, string key, string defaultvalue)
        {
            Dictionary<string, string> keys;
            string value;
            if (sections.TryGetValue(section, out keys) && keys.TryGetValue(key, out value))
            {
                return value;
            }
            return defaultvalue;
        }

        /// <summary>
        /// A value that is not a whole number gives the default too.
        /// </summary>
        public int GetInt32(string section, string key, int defaultvalue)
        {
            int value;
            if (Int32.TryParse(GetString(section, key, ""), out value))
            {
                return value;
            }
            return defaultvalue;
        }

        public string[] GetKeyNames(string section)
        {
            Dictionary<string, string> keys;
            if (sections.TryGetValue(section, out keys))
            {
                return new List<string>(keys.Keys).ToArray();
            }
            return new string[0];
        }
    }
}
