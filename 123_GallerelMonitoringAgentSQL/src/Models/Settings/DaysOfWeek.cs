/*
 * Stores seven day flags and exposes Selected, which joins the names of the set days in
 * Monday-to-Sunday order into one comma-separated string.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    /// <summary>
    /// Class for DaysOfWeek settings element
    /// </summary>
    public class DaysOfWeek
    {
        /// <summary>
        /// Whether the day was selected
        /// </summary>
        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }


        public string Selected
        {
            get
            {
                // Each unset day contributes an empty string, so the list always has seven entries
                // in fixed weekday order.
                var list = new List<string>
                {
                    Monday ? nameof(Monday) : "",
                    Tuesday? nameof(Tuesday) : "",
                    Wednesday? nameof(Wednesday) : "",
                    Thursday? nameof(Thursday) : "",
                    Friday? nameof(Friday) : "",
                    Saturday? nameof(Saturday) : "",
                    Sunday? nameof(Sunday) : ""
                };

                // The count check comes first because Aggregate throws on an empty sequence; with
                // no day set the result is empty, and Monday plus Friday gives "Monday,Friday"
                // with no spaces.
                if (list.Where(a => a.Length > 0).Count() > 0)
                    return list.Where(a => a.Length > 0).Aggregate((a, b) => { return a + "," + b; });
                else
                    return string.Empty;
            }
        }
    }
}
