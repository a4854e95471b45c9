/*
 * Maps each numeric time option to its display label, using keys 0 through 7 once each. The getter
 * builds a new dictionary on every read, so changing a returned copy never affects later reads.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.LogFileParser.Models.Settings
{
    public static class TimeOptions
    {
        public static Dictionary<int, string> GetTimeOptions
        {
            get
            {
                return new Dictionary<int, string>
                {
                    { 3, "Created after - File time span" },
                    { 1, "Created after Clear Date Time" },
                    { 4, "Created after Clear Date Time - File time span" },
                    { 7, "Evaluate all" },
                    { 6, "Last Created, one file only" },
                    { 5, "Last Modified, one file only" },
                    { 0, "Modified after Clear Date Time" },
                    { 2, "Modified after - File time span" },
                };
            }
        }
    }
}
