/*
 * Base type for one result row: subclasses supply the raw caption, fill the group and path, and
 * run the action. GetData puts together the caption, the icon path and the subclass data for the
 * host list, and a nonempty shortcut is appended to the caption in parentheses.
 */
using System.Reflection;
using System.IO;

namespace FARRTunes.Actions
{
    abstract class ActionItem
    {
        private string m_Icon = "";
        private string m_Shortcut = "";

        public abstract string CaptionRaw { get; }

        protected abstract void GetDataRaw(ref string Group, ref string PathItem);
        public abstract void Execute(ref bool HideOnExecute);

        public ActionItem()
        {

        }

        public ActionItem(string Icon, string Shortcut)
        {
            // An empty shortcut leaves the caption unchanged. A shortcut of "Ctrl+T" would make
            // "Docs" read "Docs (Ctrl+T)".
            if (Shortcut != "")
            {
                m_Shortcut = " (" + Shortcut + ")";
            }
            this.Icon = Icon;
        }

        public void GetData(ref string Caption, ref string Group, ref string PathItem, ref string IconFile)
        {
            Caption = this.Caption;
            GetDataRaw(ref Group, ref PathItem);
            IconFile = GetFilePluginPath(m_Icon);
        }

        protected string Icon
        {
            set
            {
                m_Icon = value;
            }
        }

        protected string GetFilePluginPath(string File)
        {
            // Resolves File against the folder that holds the calling assembly's file.
            return Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location),File);

        }


        public string Caption
        {
            get
            {
                return CaptionRaw + m_Shortcut;
            }
        }
    }

    
}
