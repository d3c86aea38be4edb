/*
 * List behind the "^%" prefix, filled at construction with each environment variable whose value
 * names an existing directory.
 */
using System;

namespace FARRTunes.Lists
{
    class EnviormentVariablesList : ActionsList
    {
        public EnviormentVariablesList()
            : base(@"^%")
        {
            foreach (string item in Environment.GetEnvironmentVariables().Keys)
            {
                if (System.IO.Directory.Exists(Environment.GetEnvironmentVariable(item)))
                {
                    SourceList.Add(new Actions.EnviormentVariable(item));
                }
            }
        }

        public override int GetActionsCount(string KeyKeywords)
        {
            // A trailing slash or backslash completes the name: "%temp\" searches "%temp". If
            // exactly one variable matches, its action puts its value plus a backslash in the
            // search, and no results are reported.
            if (KeyKeywords.EndsWith(@"/") || KeyKeywords.EndsWith(@"\"))
            {
                KeyKeywords = KeyKeywords.Substring(0,KeyKeywords.Length-1);
                int Count = base.GetActionsCount(KeyKeywords);
                if (Count == 1)
                {
                    bool falseValue = false;
                    this[0].Execute(ref falseValue);
                }
                return 0;
            }
            else
            {
                return base.GetActionsCount(KeyKeywords);
            }
        }

    }
}
