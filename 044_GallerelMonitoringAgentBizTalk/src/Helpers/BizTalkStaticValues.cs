/*
 * Builds lookup tables for the BizTalk monitoring agent: a fixed map from port type codes to
 * labels, and a map from each specific culture's name to a display label. The constructor fills
 * the culture map in order of native name.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// BizTalk Static Values Class.
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.IValues" />
    public class BizTalkStaticValues : IValues
    {
        /// <summary>
        /// Only codes 0, 1 and 4 have entries; indexing with any other code throws.
        /// </summary>
        public Dictionary<int, string> PortType { get; set; } = new Dictionary<int, string>
        {
                {0, "Receive"},
                {1, "Send"},
                {4, "Orchestration"}
        };

        public Dictionary<string, string> CultureInfoList { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BizTalkStaticValues"/> class.
        /// </summary>
        public BizTalkStaticValues()
        {
            // Specific cultures only, so neutral cultures such as "fr" are left out.
            var cULtureInfoList = CultureInfo.GetCultures(CultureTypes.SpecificCultures).ToList();

            cULtureInfoList.Sort(
                delegate (System.Globalization.CultureInfo p1, System.Globalization.CultureInfo p2)
                {
                    // The true argument makes the sort ignore case.
                    return string.Compare(p1.NativeName, p2.NativeName, true);
                }
            );

            foreach (var culture in cULtureInfoList)
            {
                // The label is the native name plus the code, for example "fr-FR" becomes
                // "français (France) (fr-FR)".
                CultureInfoList.Add(culture.Name, culture.NativeName + " (" + culture.Name + ")");
            }
        }
    }
}
