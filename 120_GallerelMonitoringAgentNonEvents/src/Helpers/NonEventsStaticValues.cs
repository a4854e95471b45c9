/*
 * Supplies option lists through IValues: weekdays ordered from the current culture's first day,
 * interval and schedule type labels keyed by their stored numbers, and authentication method
 * labels. GetAuthenticationMethodName repeats the authentication labels for logging.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Gallerel.MonitoringAgent.NonEvents.Helpers
{
    public class NonEventsStaticValues : IValues
    {
        public List<DayOfWeekContainer> DayOfWeek
        {
            get
            {
                // Rebuilt on each read. The modulo rotates the week so the culture's first day
                // sorts first. With Monday (1) first, Monday's key is 0 and Sunday's is (0-1+7)%7
                // = 6, giving Monday through Sunday.
                int firstDayOffset = (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

                return
                new DayOfWeekContainer[]
                {
                    new DayOfWeekContainer(System.DayOfWeek.Sunday),
                new DayOfWeekContainer(System.DayOfWeek.Monday),
                new DayOfWeekContainer(System.DayOfWeek.Tuesday),
                new DayOfWeekContainer(System.DayOfWeek.Wednesday),
                new DayOfWeekContainer(System.DayOfWeek.Thursday),
                new DayOfWeekContainer(System.DayOfWeek.Friday),
                new DayOfWeekContainer(System.DayOfWeek.Saturday),
                }
                .OrderBy(x=> (x.value - firstDayOffset + 7) % 7)
                .ToList();
            }
        }

        /// <summary>
        /// Keys are stored values, not positions, and are non-contiguous.
        /// </summary>
        public Dictionary<int, string> PartialIntervalType { get; set; } = new()
        {
            { 0, "Default (evaluate whole interval)" },
            { 4, "Multiple Days" },
            { 1, "Sliding Window" },
            { 2, "Sliding Window - Multiple Days" },
        };

        public Dictionary<int, string> ScheduleIntervalType { get; set; } = new()
        {
            { 0, "Single range" },
            { 1, "Multiple Days" }
        };

        /// <summary>
        /// Available authentication methods for monitoring rules.
        /// </summary>
        public Dictionary<int, string> AuthenticationType { get; set; } = new()
        {
            { (int)Models.Settings.AuthenticationType.Windows, "Windows" },
            { (int)Models.Settings.AuthenticationType.Impersonation, "Windows Impersonation" },
            { (int)Models.Settings.AuthenticationType.OAuth, "OAuth 2.0 Client Credentials" }
        };

        /// <summary>
        /// Gets the authentication method display name for logging purposes.
        /// </summary>
        public static string GetAuthenticationMethodName(int authenticationType)
        {
            // Must stay in step with the AuthenticationType labels above; any unlisted value reads
            // as Windows, like CreateWebClient's default-credentials fallback.
            return authenticationType switch
            {
                (int)Models.Settings.AuthenticationType.Impersonation => "Windows Impersonation",
                (int)Models.Settings.AuthenticationType.OAuth => "OAuth 2.0 Client Credentials",
                _ => "Windows"
            };
        }

        public class DayOfWeekContainer
        {
            public DayOfWeekContainer(System.DayOfWeek d)
            {
                // value is the DayOfWeek number that the sort above uses; label is the enum name,
                // which does not depend on culture.
                value = (int)d;
                label = d.ToString();
            }

            public int value { get; set; }
            public string label { get; set; }
        }
    }
}
