using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gallerel.Agent.Azure.Models.Settings;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

namespace Gallerel.Agent.Azure.Helpers
{
    /// <summary>
    /// Each instance rebuilds the culture list from the cultures installed on the current machine,
    /// so its contents can differ between hosts.
    /// </summary>
    public class AzureAppServicesStaticValues : IValues
    {
        /// <summary>
        /// TimeEvaluationType for Autofields values
        /// </summary>
        public Dictionary<int, string> TimeEvaluationType = new Dictionary<int, string>
        {
            {1, "Created"},
            {2, "Modified"}
        };

        /// <summary>
        /// LookbackTimeSpans for Autofields values
        /// </summary>
        public Dictionary<int, string> LookbackTimeSpans = Lookback.LookbackTimeSpans;

        /// <summary>
        /// CultureInfo list for Autofields values
        /// </summary>
        public Dictionary<string, string> CultureInfoList = new Dictionary<string, string>();

        /// <summary>
        /// RetryStatusCodes for Autofields values
        /// </summary>
        public Dictionary<int, string> RetryStatusCodes = new Dictionary<int, string>
        {
            { 0, "OK"},
            { 1, "WARNING"}
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="AzureAppServicesStaticValues" /> class.
        /// </summary>
        public AzureAppServicesStaticValues()
        {
            //Get all specific cultures on this machine
            var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures).ToList();
            //Sort alphabetically
            cultures.Sort((p1, p2) => string.Compare(p1.NativeName, p2.NativeName, true));

            // Dictionary.Add throws on a repeated key, so this relies on culture names being
            // unique among specific cultures. Insertion follows the sorted list, and enumeration
            // of a Dictionary that is only ever added to returns that order in practice, though it
            // is not guaranteed. Each value reads like "Deutsch (Deutschland) (de-DE)".
            foreach (var culture in cultures)
                this.CultureInfoList.Add(culture.Name, $"{culture.NativeName} ({culture.Name})");
        }
    }
}
