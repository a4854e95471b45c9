using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using System.Collections.Generic;
using System.Globalization;

namespace Gallerel.MonitoringAgent.LogFileEvents.Helpers
{
    /// <summary>
    /// Class that contains dropdown values
    /// </summary>
    public class LogFileEventsStaticValues : IValues
    {
        /// <summary>
        /// Dictionary of values for Include Events by Time property
        /// </summary>
        public Dictionary<int, string> IncludeFileByTime = new Dictionary<int, string>()
        {
            { 0, "Modified after Clear Date Time" },
            { 1, "Created after Clear Date Time" },
            { 2, "Modified after - File time span" },
            { 3, "Created after - File time span" },
            { 4, "Created after Clear Date Time - File time span" },
            { 5, "Last Modified, one file only" },
            { 6, "Last Created, one file only" },
            { 7, "Evaluate all"}
        };

        /// <summary>
        /// Dictionary for known culture info values
        /// </summary>
        public Dictionary<string, string> CultureInfoList = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="LogFileEventsStaticValues"/> class.
        /// </summary>
        public LogFileEventsStaticValues()
        {
            // Only specific cultures are listed, so every entry carries a region, such as "en-US".
            // Neutral cultures like "en" are left out.
            foreach (var item in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                // The key is the culture name the setting stores. The value is the display text,
                // for example "English (United States) (en-US)". Dictionary.Add throws if two
                // cultures share a name.
                CultureInfoList.Add(item.Name, string.Format("{0} ({1})", item.NativeName, item.Name));
            }
        }
    }
}
