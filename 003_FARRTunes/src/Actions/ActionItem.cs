/*
 * Base for the rows the plug-in shows as results. A subclass supplies the bare caption through
 * CaptionRaw, fills group and path in GetDataRaw, and runs its behaviour in Execute. GetData
 * assembles what the host needs for one row: it appends any shortcut to the caption and resolves
 * the icon against the folder of the calling assembly.
 */
using System.IO;
using System.Reflection;

namespace FARRTunes.Actions
{
    abstract class ActionItem
    {
        private string m_Icon = "";
        private string m_Shortcut = "";

        public ActionItem()
        {
        }

        public ActionItem(string Icon, string Shortcut)
        {
            if (Shortcut != "")
            {
                // A shortcut such as "x" makes Caption end in " (x)". FindByCaption matches this
                // full text, not CaptionRaw.
                m_Shortcut = " (" + Shortcut + ")";
            }

            this.Icon = Icon;
        }

        public void GetData(ref string Caption, ref string Group,
                                                  ref string PathItem, ref string IconFile)
        {
            Caption = this.Caption;
            GetDataRaw(ref Group, ref PathItem);
            IconFile = GetFilePluginPath(m_Icon);
        }

        protected abstract void GetDataRaw(ref string Group, ref string PathItem);

        public abstract void Execute(ref bool HideOnExecute);

        protected string Icon
        {
            set { m_Icon = value; }
        }

        protected string GetFilePluginPath(string File)
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), File);
        }

        /// <summary>
        /// Raw caption, with no shortcut!
        /// </summary>
        public abstract string CaptionRaw { get; }

        public string Caption
        {
            get { return CaptionRaw + m_Shortcut; }
        }
    }
}
