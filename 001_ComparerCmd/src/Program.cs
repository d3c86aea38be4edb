/*
 * Prints the general properties of one file and the values reported by the plugins configured for
 * its extension, either to the console or into output.html beside the executable. Main strips the
 * flags out of the arguments into shared static fields, then ProcessFile loads the settings and
 * GetSingleFileInfo writes the general block, the plugin blocks and, for HTML, the page head and
 * footer. The HTML writer twhtml is opened by GenerateHTMLHead and stays open across
 * CreateGeneralInfo and CreatePluginsInfo until GetSingleFileInfo closes it. The flags must be
 * parsed before ProcessFile runs, because -c changes the config path it reads.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Net;

namespace ComparerCmd
{
    class Program
    {
        /// <summary>
        /// Built fresh by ProcessFile from the path in myini; its plugsdir and plugins lists are
        /// what the rest of the class reads.
        /// </summary>
        static SettingsClass setc;
        /// <summary>
        /// Set by the -h flag; every writing method checks it to choose HTML rows over console
        /// lines.
        /// </summary>
        static bool givehtml = false;
        /// <summary>
        /// Starts as the executable's full path; Main cuts it to the directory and points it at
        /// comparer.ini there, and a -c argument replaces it after that.
        /// </summary>
        static string myini = Assembly.GetExecutingAssembly().Location;
        /// <summary>
        /// Both paths sit in the executable's directory whatever folder the examined file is in;
        /// output.html is replaced on each HTML run, while output.css is created only once.
        /// </summary>
        static string mycss;
        static string myhtml;
        /// <summary>
        /// Used only while GenerateCSS writes the stylesheet.
        /// </summary>
        static TextWriter tw;
        /// <summary>
        /// Open from GenerateHTMLHead until GetSingleFileInfo closes it; every HTML write assumes
        /// it is open.
        /// </summary>
        static TextWriter twhtml;
        /// <summary>
        /// Arguments left once the flags are taken out; exactly one must remain to name the file.
        /// </summary>
        static List<string> lista = new List<string>();
        static string firstfile = "";
        /// <summary>
        /// Set by -a: also load every .wdx file found under the plugins directory.
        /// </summary>
        static bool scandirs = false;
        /// <summary>
        /// Refilled on each scan with the full paths of the .wdx files found.
        /// </summary>
        static List<string> listwdx = new List<string>();
        /// <summary>
        /// Set by -d: write placeholder rows for plugins with no values and for the case where no
        /// plugin matches.
        /// </summary>
        static bool debugmode = false;

        /// <summary>
        /// Only one argument versus several is told apart: a single argument is either -ver or the
        /// file name, even if it looks like a flag, while longer lists have their flags removed
        /// first.
        /// </summary>
        static void Main(string[] args)
        {
            // Keeps everything up to and including the last backslash, so
            // "C:\tools\ComparerCmd.exe" becomes "C:\tools\".
            myini = myini.Remove(myini.LastIndexOf("\\") + 1);
            mycss = myini + "output.css";
            myhtml = myini + "output.html";
            myini = myini + "comparer.ini";

            if (args.Length > 0)
            {
                if (args.Length == 1)
                {
                    if (args[0].ToUpper().Equals("-VER"))
                    {
                        ShowVerInfo();
                        return;
                    }

                    firstfile = args[0];
                    ProcessFile(firstfile);
                }
                else
                {
                    for (int a = 0; a < args.Length; a++)
                    {
                        lista.Add(args[a]);
                    }

                    // Each CheckParam call removes only the first match of its flag; a repeated
                    // flag stays in the list, so more than one item remains and nothing is
                    // processed.
                    givehtml = CheckParam(ref lista, "-h");
                    CheckParam(ref lista, "-c");
                    CheckParam(ref lista, "-a");
                    CheckParam(ref lista, "-d");

                    if (lista.Count > 0)
                    {
                        // When two or more items remain, neither branch runs and the program ends
                        // without output.
                        if (lista.Count == 1)
                        {
                            firstfile = lista[0];
                            ProcessFile(firstfile);
                        }
                    }
                    else
                    {
                        PrintInfo();
                    }
                }
            }
            else
            {
                PrintInfo();
            }
        }

        static void ShowVerInfo()
        {
            Console.WriteLine("");
            Console.WriteLine("--ComparerCmd info--");
            Console.WriteLine("");
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            Console.WriteLine("Version: " + myAssembly.GetName().Version.ToString());
            object[] nfo = myAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
            if (nfo.Length == 1)
            {
                Console.WriteLine("Title:\t" + ((AssemblyTitleAttribute)nfo[0]).Title);
            }
            nfo = myAssembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
            if (nfo.Length == 1)
            {
                Console.WriteLine("Description:\t" + ((AssemblyDescriptionAttribute)nfo[0]).Description);
            }
            nfo = myAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            if (nfo.Length == 1)
            {
                Console.WriteLine("Company:\t" + ((AssemblyCompanyAttribute)nfo[0]).Company);
            }
            nfo = myAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (nfo.Length == 1)
            {
                Console.WriteLine("Product:\t" + ((AssemblyProductAttribute)nfo[0]).Product);
            }
            nfo = myAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if (nfo.Length == 1)
            {
                Console.WriteLine("Copyright:\t" + ((AssemblyCopyrightAttribute)nfo[0]).Copyright);
            }
        }

        /// <summary>
        /// Settings are read here, after the flags, so a -c path takes effect; ReadGeneral fills
        /// plugsdir, which the -a scan in GetSingleFileInfo needs.
        /// </summary>
        static void ProcessFile(string filename)
        {
            setc = new SettingsClass(myini);
            setc.ReadGeneral();
            GetSingleFileInfo(filename);
        }

        /// <summary>
        /// The HTML head is written before the existence check, so a missing file still yields a
        /// complete page holding one nofile row. For an existing file the order is general block,
        /// plugin entries chosen by extension, extra scanned plugins, plugin blocks, then the
        /// footer.
        /// </summary>
        static void GetSingleFileInfo(string filename)
        {
            if (givehtml)
            {
                GenerateCSS();
                GenerateHTMLHead(filename);
            }

            if (!File.Exists(filename))
            {
                if (givehtml)
                {
                    twhtml.WriteLine("<tr>\r\n<th class=\"nofile\" colspan=\"2\">" + "File does not exist!" + "</th>\r\n</tr>");
                    twhtml.WriteLine("</table>\r\n</div>\r\n");
                    // The footer's %f becomes the file's name and %p its directory; an empty or
                    // absent footer.html adds nothing.
                    string insert = GetFromFile("footer.html");
                    if (!insert.Equals(""))
                    {
                        insert = insert.Replace("%f", WebUtility.HtmlEncode(GetFilePath(filename)));
                        insert = insert.Replace("%p", WebUtility.HtmlEncode(GetPath(filename)));
                        twhtml.WriteLine(insert);
                    }
                    twhtml.WriteLine("</body>\r\n</html>");
                    twhtml.Close();
                }
                else
                {
                    Console.WriteLine("File \"" + filename + "\" does not exist!");
                }
                // Returning here skips the plugin lookup entirely.
                return;
            }
            CreateGeneralInfo(filename);

                // The extension is everything from the last dot in the file's name, or empty where
                // the name has none. For example, "C:\data\report.txt" gives ".txt", which
                // ReadPlugins then looks for in each entry's extension list.
                setc.ReadPlugins(Path.GetExtension(filename));
                // Found .wdx files not already listed are added for every extension with fields
                // "*;", which contains "*" and so selects every field.
                if (scandirs)
                {
                    listwdx = new List<String>();
                    SearchPlugins(setc.plugsdir, ref listwdx);
                    for (int a = 0; a < listwdx.Count; a++)
                    {
                        if (!WDXExist(listwdx[a], setc.plugins))
                        {
                            setc.plugins.Add(new Plug(listwdx[a], "*.*", "*;"));
                        }
                    }
                }
                CreatePluginsInfo(filename);

                if (givehtml)
                {
                    twhtml.WriteLine("</table>\r\n</div>\r\n");
                    string insert = GetFromFile("footer.html");
                    if (!insert.Equals(""))
                    {
                        insert = insert.Replace("%f", WebUtility.HtmlEncode(GetFilePath(filename)));
                        insert = insert.Replace("%p", WebUtility.HtmlEncode(GetPath(filename)));
                        twhtml.WriteLine(insert);
                    }
                    twhtml.WriteLine("</body>\r\n</html>");
                    twhtml.Close();
                }
        }

        /// <summary>
        /// Writes name, directory, size in bytes, attributes and the three timestamps; attributes
        /// print as flag names such as "ReadOnly, Archive" and times follow the current culture's
        /// format. The console form also prints a heading with the program version.
        /// </summary>
        static void CreateGeneralInfo(String firstFile)
        {
            if (givehtml)
            {
                //HTML version
                FileInfo firstfi = new FileInfo(firstFile);
                twhtml.WriteLine("<tr>\r\n<th colspan=\"2\">" + "General" + "</th>\r\n</tr>");
                twhtml.WriteLine("<tr><td>" + "Name" + "</td><td>" + WebUtility.HtmlEncode(firstfi.Name) + "</td></tr>");
                twhtml.WriteLine("<tr><td>" + "Path" + "</td><td>" + WebUtility.HtmlEncode(firstfi.DirectoryName) + "</td></tr>");
                twhtml.WriteLine("<tr><td>" + "Size" + "</td><td>" + firstfi.Length.ToString() + "b" + "</td></tr>");
                twhtml.WriteLine("<tr><td>" + "Attributes" + "</td><td>" + firstfi.Attributes.ToString() + "</td></tr>");
                twhtml.WriteLine("<tr><td>" + "Created" + "</td><td>" + firstfi.CreationTime.ToString() + "</td></tr>");
                twhtml.WriteLine("<tr><td>" + "Last Access" + "</td><td>" + firstfi.LastAccessTime.ToString() + "</td></tr>");
                twhtml.WriteLine("<tr><td>" + "Last Write" + "</td><td>" + firstfi.LastWriteTime.ToString() + "</td></tr>");
            }
            else
            {
                //Cmd version
                Console.WriteLine("");
                Assembly myAssembly = Assembly.GetExecutingAssembly();
                Console.WriteLine("ComparerCmd " + myAssembly.GetName().Version.ToString());
                Console.WriteLine("");
                FileInfo firstfi = new FileInfo(firstFile);
                Console.WriteLine("========================================");
                Console.WriteLine("General");
                Console.WriteLine("========================================");
                Console.WriteLine("Name:\t" + firstfi.Name);
                Console.WriteLine("Path:\t" + firstfi.DirectoryName);
                Console.WriteLine("Size:\t" + firstfi.Length.ToString() + " b");
                Console.WriteLine("Attributes:\t" + firstfi.Attributes.ToString());
                Console.WriteLine("Created:\t" + firstfi.CreationTime.ToString());
                Console.WriteLine("Last Access:\t" + firstfi.LastAccessTime.ToString());
                Console.WriteLine("Last Write:\t" + firstfi.LastWriteTime.ToString());
                Console.WriteLine("========================================");
                Console.WriteLine("");
            }
        }

        /// <summary>
        /// Each entry's Plugin is loaded from its path, asked for its field list, queried for each
        /// selected field's value for the file and freed before anything is printed, so a block is
        /// written only once all its values are known.
        /// </summary>
        static void CreatePluginsInfo(String firstFile)
        {
            if (setc.plugins.Count > 0)
            {
                for (int a = 0; a < setc.plugins.Count; a++)
                {
                    Plugin plug = new Plugin();
                        plug.Load(setc.plugins[a]._path);

                        plug.GetFields();
                        string fc = "";
                        string fields = "*";
                        List<FieldInfo> fi = new List<FieldInfo>();
                        for (int b = 0; b < plug.plugFieldsList.Count; b++)
                        {
                            fields = setc.plugins[a]._fields;
                            // A field is selected when the entry's Fields string holds "*" or the
                            // field's index wrapped in semicolons. For example ";0;2;" selects
                            // indexes 0 and 2, while "0;2;" selects only 2 because index 0 has no
                            // semicolon before it.
                            if (fields.Contains("*") || fields.Contains(";" + b.ToString() + ";"))
                            {
                                fc = plug.GetValue(b, firstFile);
                                // Trailing NUL characters are cut off; a value that is then empty
                                // is dropped as if the field were absent.
                                fc = fc.TrimEnd(Convert.ToChar(0));
                                if (!fc.Equals(""))
                                {
                                    fi.Add(new FieldInfo(plug.plugFieldsList[b]._name, fc));
                                }
                            }
                        }
                        plug.Free();

                        // A plugin with no kept values prints nothing unless -d is set.
                        if (fi.Count == 0)
                        {
                            if (debugmode)
                            {
                                if (givehtml)
                                {
                                    twhtml.WriteLine("<tr>\r\n<th class=\"nofields\" colspan=\"2\">" + WebUtility.HtmlEncode(setc.plugins[a]._name) + " " + "&lt;NO FIELDS&gt;" + "</th>\r\n</tr>");
                                }
                                else
                                {
                                    Console.WriteLine("========================================");
                                    Console.WriteLine("Plugin:\t" + setc.plugins[a]._name + "<NO FIELDS>");
                                    Console.WriteLine("----------------------------------------");
                                    Console.WriteLine("");
                                }
                            }
                        }
                        else if (givehtml)
                        {
                            twhtml.WriteLine("<tr>\r\n<th colspan=\"2\">" + WebUtility.HtmlEncode(setc.plugins[a]._name) + "</th>\r\n</tr>");
                            for (int b = 0; b < fi.Count; b++)
                            {
                                twhtml.WriteLine("<tr><td>" + WebUtility.HtmlEncode(fi[b]._fname) + "</td><td>" + WebUtility.HtmlEncode(fi[b]._fvalue) + "</td></tr>");
                            }
                        }
                        else
                        {

                            Console.WriteLine("========================================");
                            Console.WriteLine("Plugin:\t" + setc.plugins[a]._name);
                            Console.WriteLine("----------------------------------------");
                            for (int b = 0; b < fi.Count; b++)
                            {
                                Console.WriteLine(fi[b]._fname + ":\t" + fi[b]._fvalue);
                            }
                            Console.WriteLine("========================================");
                            Console.WriteLine("");
                        }
                }
            }
            else
            {
                // No plugin matched the extension; this is reported only in debug mode.
                if (debugmode)
                {
                    if (givehtml)
                    {
                        twhtml.WriteLine("<tr>\r\n<th colspan=\"2\">" + "&lt;NO PLUGINS&gt;" + "</th>\r\n</tr>");
                    }
                    else
                    {
                        Console.WriteLine("<NO PLUGINS>");
                    }
                }
            }
        }

        /// <summary>
        /// The stylesheet is written only when output.css is missing, so an existing one is kept as
        /// it is. It defines the nofile and nofields classes used by the warning rows.
        /// </summary>
        static void GenerateCSS()
        {
            if (!File.Exists(mycss))
            {
                tw = new StreamWriter(mycss);
                tw.WriteLine("body\r\n{\r\nbackground-color: White;\r\nmargin: 0;\r\npadding: 0;text-align: center;\r\n}");
                tw.WriteLine("#main\r\n{\r\ntop: 0;\r\nright: 0;\r\nbottom: 0;\r\nleft: 0;\r\nwidth: 50%;\r\nmargin: auto;\r\n}");
                tw.WriteLine("h1\r\n{\r\nfont-weight:bold;\r\nfont-size:x-large;\r\ncolor: rgb(62,196,228);\r\n}");
                tw.WriteLine(".tablemain\r\n{\r\ntext-align:left;\r\nfont-size: small;\r\ncolor:Black;\r\nbackground:rgb(239,239,239);");
                tw.WriteLine("border: solid 1px rgb(62,196,228);\r\nempty-cells:show;\r\nborder-spacing:0px;\r\nborder-collapse:collapse;\r\n}");
                tw.WriteLine("th\r\n{\r\ntext-align:left;\r\nfont-weight:bold;\r\ncolor:Black;\r\nbackground: rgb(185,232,244);");
                tw.WriteLine("border: solid 1px rgb(62,196,228);\r\npadding: 2px 2px 2px 2px;\r\n}");
                tw.WriteLine("td\r\n{\r\nborder: solid 1px rgb(62, 196, 228);\r\npadding: 5px 5px 5px 5px;\r\n}");
                tw.WriteLine(".nofile\r\n{\r\nborder: solid 1px rgb(255,0,0);\r\npadding: 5px 5px 5px 5px;");
                tw.WriteLine("background:rgb(255,255,0);\r\ncolor:Black;\r\ntext-align:center;\r\n}");
                tw.WriteLine(".nofields\r\n{\r\nborder: solid 1px rgb(62, 196, 228);\r\npadding: 5px 5px 5px 5px;\r\n}");
                tw.Close();
            }
        }

        /// <summary>
        /// Replaces any earlier output.html and leaves twhtml open inside an unclosed table that
        /// the footer code in GetSingleFileInfo closes. The title uses the full argument; a
        /// non-empty header.html replaces the default h1 once its %f and %p are filled in.
        /// </summary>
        static void GenerateHTMLHead(string filename)
        {
            if (File.Exists(myhtml))
            {
                File.Delete(myhtml);
            }
            twhtml = new StreamWriter(myhtml);
            twhtml.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
            twhtml.WriteLine("<html xmlns=\"http://www.w3.org/1999/xhtml\" xml:lang=\"en\" lang=\"en\">");
            twhtml.WriteLine("<head>");
            twhtml.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
            twhtml.WriteLine("<meta name=\"keywords\" content=\"ComparerCmd,velvilia,\" />");
            twhtml.WriteLine("<meta name=\"description\" content=\"ComparerCmd - file's properties information.\" />");
            twhtml.WriteLine("<link rel=\"stylesheet\" type=\"text/css\" href=\"output.css\" />");
            twhtml.WriteLine("<title>" + "ComparerCmd - " + WebUtility.HtmlEncode(filename) + "</title>");
            twhtml.WriteLine("</head>\r\n<body>\r\n<div id=\"main\">");
            string insert = GetFromFile("header.html");
            if (insert.Equals(""))
            {
                twhtml.WriteLine("<h1>" + WebUtility.HtmlEncode(filename) + "</h1>");
            }
            else
            {
                insert = insert.Replace("%f", WebUtility.HtmlEncode(GetFilePath(filename)));
                insert = insert.Replace("%p", WebUtility.HtmlEncode(GetPath(filename)));
                twhtml.WriteLine(insert);
            }
            twhtml.WriteLine("<table class=\"tablemain\" width=\"100%\">");
        }

        /// <summary>
        /// Returns everything up to and including the last backslash: "C:\data\a.txt" gives
        /// "C:\data\". A name without a backslash gives an empty string.
        /// </summary>
        static string GetPath(string filename)
        {
            filename = filename.Substring(0, filename.LastIndexOf('\\') + 1);
            return filename;
        }

        /// <summary>
        /// Returns everything after the last backslash: "C:\data\a.txt" gives "a.txt". With no
        /// backslash LastIndexOf is -1, so the whole name is returned.
        /// </summary>
        static string GetFilePath(string filename)
        {
            filename = filename.Substring(filename.LastIndexOf('\\') + 1, filename.Length - filename.LastIndexOf('\\') - 1);
            return filename;
        }

        /// <summary>
        /// Reads a file from the executable's directory, ending every line, the last included, with
        /// CRLF. A missing file and an empty file both give "", which callers treat as no file.
        /// </summary>
        static string GetFromFile(string extfile)
        {
            string ret = "";
            string myset = Assembly.GetExecutingAssembly().Location;
            myset = myset.Remove(myset.LastIndexOf("\\") + 1);
            myset = myset + extfile;
            if (File.Exists(myset))
            {
                TextReader tr;
                tr = new StreamReader(myset);
                string all = "";
                while ((all = tr.ReadLine()) != null)
                {
                    ret = ret + all + "\r\n";
                }
                tr.Close();
            }
            return ret;
        }

        /// <summary>
        /// Finds the first item equal to the flag ignoring case, sets the matching static switch
        /// and removes the flag. For -c the next item becomes the config path and is removed too;
        /// if -c is last, only the flag is removed and false is returned. A flag other than these
        /// four would be left in place and still give true.
        /// </summary>
        static bool CheckParam(ref List<string> lista, string par)
        {
            for (int a = 0; a < lista.Count; a++)
            {
                if (lista[a].ToUpper().Equals(par.ToUpper()))
                {
                    if (par.ToUpper().Equals("-H"))
                    {
                        givehtml = true;
                        lista.RemoveAt(a);
                        return true;
                    }
                    if (par.ToUpper().Equals("-C"))
                    {
                        if (a + 1 < lista.Count)
                        {
                            myini = lista[a + 1];
                            lista.RemoveAt(a + 1);
                            lista.RemoveAt(a);
                            return true;
                        }
                        lista.RemoveAt(a);
                        return false;
                    }
                    if (par.ToUpper().Equals("-A"))
                    {
                        scandirs = true;
                        lista.RemoveAt(a);
                        return true;
                    }
                    if (par.ToUpper().Equals("-D"))
                    {
                        debugmode = true;
                        lista.RemoveAt(a);
                        return true;
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Usage text, shown when there are no arguments or when only flags were given.
        /// </summary>
        static void PrintInfo()
        {
            Console.WriteLine("Too less parameters!");
            Console.WriteLine("");
            Console.WriteLine("For file info use:");
            Console.WriteLine("");
            Console.WriteLine("\tcomparercmd.exe file");
            Console.WriteLine("");
            Console.WriteLine("where \"file\" is the name of your file.");
            Console.WriteLine("");
            Console.WriteLine("To see version info use:");
            Console.WriteLine("");
            Console.WriteLine("\tcomparercmd.exe -ver");
            Console.WriteLine("");
            Console.WriteLine("Parameters:");
            Console.WriteLine("");
            Console.WriteLine("-h\t- prints out HTML info file");
            Console.WriteLine("-c %C\t- uses config file specified by \"%C\" parameter");
            Console.WriteLine("-a\t- scans plugins dir automatically");
            Console.WriteLine("-d\t- shows additional info about empty plugins");
            Console.WriteLine("");
            Console.WriteLine("NOTES:");
            Console.WriteLine("");
            Console.WriteLine("If \"header.html\" file exist in ComparerCmd.exe directory, its content will be placed above table in generated HTML file");
            Console.WriteLine("");
            Console.WriteLine("If \"footer.html\" file exist in ComparerCmd.exe directory, its content will be placed below table in generated HTML file");

        }

        /// <summary>
        /// Collects .wdx files depth first, each directory's own files before those of its
        /// subdirectories. A missing directory adds nothing, and the list passed in is appended to,
        /// not cleared.
        /// </summary>
        static void SearchPlugins(string sciezka, ref List<String> listwdx)
        {
            if (Directory.Exists(sciezka))
            {
                DirectoryInfo di = new DirectoryInfo(sciezka);
                FileInfo[] files = di.GetFiles("*.wdx");
                foreach (FileInfo fi in files)
                {
                    listwdx.Add(fi.FullName);
                }
                DirectoryInfo[] dirs = di.GetDirectories();
                foreach (DirectoryInfo diNext in dirs)
                {
                    SearchPlugins(diNext.FullName, ref listwdx);
                }
            }
        }

        /// <summary>
        /// Compares whole path strings ignoring case; two differently written paths to the same
        /// file do not count as equal.
        /// </summary>
        static bool WDXExist(string elem, List<Plug> lista)
        {
            for (int a = 0; a < lista.Count; a++)
            {
                if (lista[a]._path.ToUpper().Equals(elem.ToUpper()))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
