/*
 * Holds one flag per weekday for a scheduling interval and turns the set flags into day names,
 * always in Monday-to-Sunday order. Selected joins the names with commas for display and is left
 * out of JSON. First and Last return the earliest and the latest set day.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.FileFolder.Models.Settings
{
    /// <summary>
    /// Used for SchedulingInterval grouped by days of the week.
    /// </summary>
    public class DaysOfWeek
    {
        public bool Monday { get; set; }

        public bool Tuesday { get; set; }

        public bool Wednesday { get; set; }

        public bool Thursday { get; set; }

        public bool Friday { get; set; }

        public bool Saturday { get; set; }

        public bool Sunday { get; set; }

        /// <summary>
        /// Left out of JSON so that only the seven flags are stored; the string is rebuilt on every
        /// read.
        /// </summary>
        [JsonIgnore]
        public string Selected
        {
            get
            {
                var activeDays = GetActiveDays();

                // Aggregate throws on an empty sequence, hence the count check; with Monday and
                // Friday set, the result is "Monday, Friday".
                if (activeDays.Count > 0)
                {
                    return activeDays.Aggregate((a, b) => a + ", " + b);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null when no day is set; Last behaves the same way.
        /// </summary>
        public string First()
        {
            return GetActiveDays().FirstOrDefault();
        }

        public string Last()
        {
            return GetActiveDays().LastOrDefault();
        }

        /// <summary>
        /// The order of these checks fixes the Monday-first order that First, Last and Selected
        /// rely on.
        /// </summary>
        private List<string> GetActiveDays()
        {
            var activeDays = new List<string>();

            if (Monday)
            {
                activeDays.Add("Monday");
            }

            if (Tuesday)
            {
                activeDays.Add("Tuesday");
            }

            if (Wednesday)
            {
                activeDays.Add("Wednesday");
            }

            if (Thursday)
            {
                activeDays.Add("Thursday");
            }

            if (Friday)
            {
                activeDays.Add("Friday");
            }

            if (Saturday)
            {
                activeDays.Add("Saturday");
            }

            if (Sunday)
            {
                activeDays.Add("Sunday");
            }

            return activeDays;
        }
    }
}
