namespace FARRPlugin
{
    public abstract partial class FARRPluginBase
    {
        // The launcher's callbacks, handed to the bridge before its init
        // (FARRPluginRCW.MyPlugin_SetCallbacks).
        public delegate void SearchStateChangedCallback();
        public delegate void ExecuteCommandCallback(string Command, string Value);
        internal static SearchStateChangedCallback m_SearchStateChangedCallback;
        internal static ExecuteCommandCallback m_ExecuteCommandCallback;

        /// <summary>
        /// Tells the launcher that the search state or the results changed, so it reads them again.
        /// </summary>
        protected void SearchStateChanged()
        {
            m_SearchStateChangedCallback();
        }

        /// <summary>
        /// Runs a launcher command, such as "setsearch", "window.richeditmode" or "statusbar",
        /// with its value.
        /// </summary>
        public void ExecuteFARRCommand(string Command, string Value)
        {
            m_ExecuteCommandCallback(Command, Value);
        }
    }
}
