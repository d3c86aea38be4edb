/*
 * Action for one environment variable, shown as %NAME% with its current value in the group column.
 * Running it keeps the window open and replaces the search with that value plus a backslash.
 */
using System;

namespace FARRTunes.Actions
{
    class EnviormentVariable : ActionItem
    {
        string m_VariableName;

        public EnviormentVariable(string VariableName)
        {
            m_VariableName = VariableName;
        }

        protected override void GetDataRaw(ref string Group, ref string PathItem)
        {
            // The value is read on each call, so the group shows the variable's current value.
            Group = Environment.GetEnvironmentVariable(m_VariableName);
        }

        public override void Execute(ref bool HideOnExecute)
        {
            HideOnExecute = false;
            FARREnviormentVariables.Instance.SetSearch(Environment.GetEnvironmentVariable(m_VariableName) + @"\");
        }

        public override string CaptionRaw
        {
            get
            {
                return "%" + m_VariableName + "%";
            }
        }
    }
}
