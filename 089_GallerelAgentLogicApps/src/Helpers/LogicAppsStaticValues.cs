using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

namespace Gallerel.Agent.LogicApps.Helpers
{
    /// <summary>
    /// Value lists the configuration schema reads from $AutoField.values.
    /// </summary>
    public class LogicAppsStaticValues : IValues
    {
        /// <summary>
        /// Keyed by culture name, such as "en-US", for the CultureInfo select.
        /// </summary>
        public Dictionary<string, string> CultureInfoList = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .OrderBy(c => c.NativeName, System.StringComparer.OrdinalIgnoreCase)
            .ToDictionary(c => c.Name, c => c.NativeName + " (" + c.Name + ")");
    }
}
