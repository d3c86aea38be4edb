/*
 * Base for every result row. Subclasses give the bare caption, optional Group and PathItem text
 * and the action run on trigger. This class adds the shortcut hint to the caption and resolves the
 * icon beside the plug-in assembly.
 */
using System;
using System.Reflection;
using System.IO;

namespace FARRTunes.Actions
{
    abstract class ActionItem
    {
        public ActionItem()
        { }
        protected abstract void GetDataRaw(ref string Group, ref string PathItem);
        private string m_Icon = "";
        private String m_Shortcut = "";
        public ActionItem(string Icon, string Shortcut)
        {
            // With shortcut "nt", "Next track" becomes "Next track (nt)". An empty shortcut leaves
            // the caption bare.
            if (Shortcut != "")
                m_Shortcut = " (" + Shortcut + ")";

            this.Icon = Icon;
        }
        public void GetData(ref string Caption, ref string Group, ref string PathItem, ref string IconFile)
        {
            // Caption is read first because TunesSong loads its track in the caption getter and
            // its GetDataRaw relies on that. GetDataRaw may also replace the icon before it is
            // resolved below.
            Caption = this.Caption;
            GetDataRaw(ref Group, ref PathItem);
            IconFile = GetFilePluginPath(m_Icon);
        }
        public string Caption
        {
            get
            {
                return CaptionRaw + m_Shortcut;
            }
        }
        public abstract string CaptionRaw { get; }
        protected string Icon
        {
            set
            {
                m_Icon = value;
            }
        }

        public abstract void Execute(ref bool HideOnExecute);

        protected string GetFilePluginPath(string File)
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), File);
        }
    }
}
