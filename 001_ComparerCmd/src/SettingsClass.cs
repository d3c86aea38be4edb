/*
 * Reads the comparer.ini settings that set the plugins directory and decide which plugins, with
 * which fields, apply to a file's extension, turning %APP_PATH% and %PLUG_PATH% into real
 * directories. A SettingsClass is built on a config path, then ReadGeneral sets plugsdir before
 * ReadPlugins or ReadAllPlugins rebuilds the plugins list of Plug entries. When the config file is
 * missing, only the default plugins directory is set and the plugins list stays empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;

namespace ComparerCmd
{
    class SettingsClass
    {
        public bool showempty;
        public bool showdifferent;
        /// <summary>
        /// True when the config file did not exist at construction; then no INI values are read.
        /// </summary>
        public bool firstrun = true;
        public string plugsdir = "";
        public List<Plug> plugins;
        private IniFile inifile;

        public SettingsClass(string filename)
        {
            if (File.Exists(filename))
            {
                firstrun = false;
            }
            inifile = new IniFile(filename);
            plugins = new List<Plug>();
        }

        /// <summary>
        /// Any value of 1 or more is true; 0 and negatives are false.
        /// </summary>
        private bool Int32ToBoolean(int value)
        {
            if (value >= 1)
            {
                return true;
            }
            return false;
        }

        private int BooleanToInt32(bool value)
        {
            if (value == true)
            {
                return 1;
            }
            return 0;
        }

        public void ReadGeneral()
        {
            if (!firstrun)
            {
                showempty = Int32ToBoolean(inifile.GetInt32("General", "ShowEmpty", 0));
                showdifferent = Int32ToBoolean(inifile.GetInt32("General", "ShowDifferent", 0));
                string myplugsdir = inifile.GetString("General", "PlugsDir", "");
                if (myplugsdir.Equals(""))
                {
                    string myset = Assembly.GetExecutingAssembly().Location;
                    myset = myset.Remove(myset.LastIndexOf("\\") + 1);
                    plugsdir = myset + "plugins\\";
                }
                else
                {
                    // %PLUG_PATH% is expanded from plugsdir as it stands before this assignment,
                    // which on a new object is still empty, and %APP_PATH% after it.
                    plugsdir = PlugPathToPlugins(myplugsdir);
                    plugsdir = AppPathToExe(plugsdir);
                }
            }
            else
            {
                string myset = Assembly.GetExecutingAssembly().Location;
                myset = myset.Remove(myset.LastIndexOf("\\") + 1);
                plugsdir = myset + "plugins\\";
            }
        }

        /// <summary>
        /// Loads every entry whatever its extension, but only when the Plugins section has exactly
        /// 2 × PluginsCount + 1 keys; with 2 entries that is 5 keys, such as PluginsCount,
        /// Extensions0, Path0, Extensions1, Path1. Any other key count, Fields keys included,
        /// leaves the list empty.
        /// </summary>
        public void ReadAllPlugins()
        {
            int PluginsCount = inifile.GetInt32("Plugins", "PluginsCount", 0);
            plugins = new List<Plug>();
            if ((inifile.GetKeyNames("Plugins").Length == PluginsCount * 2 + 1) && PluginsCount > 0)
            {
                for (int a = 0; a < PluginsCount; a++)
                {
                    string ext = inifile.GetString("Plugins", "Extensions" + a.ToString(), "");
                    string pluglocation = inifile.GetString("Plugins", "Path" + a.ToString(), "");

                    string ExePath = Assembly.GetExecutingAssembly().Location;
                    // This cut drops the trailing backslash, so "%APP_PATH%\x.wdx" expands with a
                    // single separator.
                    ExePath = ExePath.Remove(ExePath.LastIndexOf("\\"));
                    pluglocation = pluglocation.Replace("%APP_PATH%", ExePath);

                    string fields = inifile.GetString("Plugins", "Fields" + a.ToString(), "*");
                    plugins.Add(new Plug(pluglocation, ext, fields));
                }
            }
        }

        /// <summary>
        /// Rebuilds plugins from the INI for one extension, keeping index order; on a first run the
        /// list is left as it was.
        /// </summary>
        public void ReadPlugins(string extension)
        {
            if (!firstrun)
            {
                int PluginsCount = inifile.GetInt32("Plugins", "PluginsCount", 0);
                plugins = new List<Plug>();
                if (PluginsCount > 0)
                {
                    for (int a = 0; a < PluginsCount; a++)
                    {
                        string ext = inifile.GetString("Plugins", "Extensions" + a.ToString(), "");
                        // The extension, prefixed with "*", is searched for as a substring
                        // ignoring case, so ".txt" matches "*.log;*.TXT". An entry containing
                        // "*.*" matches every file, and is the only match for a file without an
                        // extension. Entries with an empty Path are skipped.
                        if (((extension != "" && ext.ToUpper().Contains("*" + extension.ToUpper())) || ext.Contains("*.*")))
                        {
                            string pluglocation = inifile.GetString("Plugins", "Path" + a.ToString(), "");
                            if (!pluglocation.Equals(""))
                            {
                                pluglocation = AppPathToExe(pluglocation);

                                // Fields defaults to "*", which selects every field.
                                string fields = inifile.GetString("Plugins", "Fields" + a.ToString(), "*");
                                plugins.Add(new Plug(pluglocation, ext, fields));
                            }
                        }
                    }
                }
            }
        }

        public string ExePathToAppPath(string path)
        {
            string all = Assembly.GetExecutingAssembly().Location;
            if (all.LastIndexOf("\\") >= 0)
            {
                all = all.Remove(all.LastIndexOf("\\"));
            }
            path = path.Replace(all, "%APP_PATH%");
            return path;
        }

        /// <summary>
        /// Swaps %APP_PATH% for the executable's directory without its trailing backslash;
        /// ExePathToAppPath does the reverse. If the location has no backslash the whole location
        /// is used.
        /// </summary>
        public string AppPathToExe(string path)
        {
            string all = Assembly.GetExecutingAssembly().Location;
            if (all.LastIndexOf("\\") >= 0)
            {
                all = all.Remove(all.LastIndexOf("\\"));
            }
            path = path.Replace("%APP_PATH%", all);
            return path;
        }

        /// <summary>
        /// Works like the %APP_PATH% pair but from plugsdir: "C:\app\plugins\" is cut to
        /// "C:\app\plugins" before replacing.
        /// </summary>
        public string PluginsToPlugPath(string path)
        {
            string all = plugsdir;
            if (all.LastIndexOf("\\") >= 0)
            {
                all = all.Remove(all.LastIndexOf("\\"));
            }
            path = path.Replace(all, "%PLUG_PATH%");
            return path;
        }

        public string PlugPathToPlugins(string path)
        {
            string all = plugsdir;
            if (all.LastIndexOf("\\") >= 0)
            {
                all = all.Remove(all.LastIndexOf("\\"));
            }
            path = path.Replace("%PLUG_PATH%", all);
            return path;
        }
    }

    public class Plug
    {
        public string _path;
        public string _name;
        public string _exts;
        public string _fields;

        public Plug()
        {
        }

        public Plug(string path, string exts, string fields)
        {
            _path = path;
            // _name is the part after the last backslash, so "C:\p\x.wdx" gives "x.wdx"; a path
            // without a backslash is kept whole.
            _name = path.Remove(0, path.Remove(path.LastIndexOf("\\") + 1).Length);
            _exts = exts;
            _fields = fields;
        }

        /// <summary>
        /// Display text is the file name only.
        /// </summary>
        public override string ToString()
        {
            return _name;
        }
    }
}
