/*
 * Shared settings: the search patterns that select a mode, the character that ends a quick-add
 * entry, the service name passed to the calendar client, and the data file names, which
 * GetLocalPath resolves beside the calling assembly.
 */
using System.Reflection;
using System.IO;

namespace FARRTunes
{
    internal static class Constants
    {
        public const string BaseRegEx = "^gcal";

        public const string AddRegEx = "^gcal add";
        public const char EventFinalizer = ']';
        public const string GoogleServiceName = "FindAndRunRobot";

        public const string CacheFile = "CalendarEvents.dat";
        public const string OptionsFile = "CalendarOptions.dat";

        public static string GetLocalPath(string Filename)
        {
            string path = Directory.GetParent(Assembly.GetCallingAssembly().Location).FullName;
            path = Path.Combine(path, Filename);
            return path;
        }
    }
}
