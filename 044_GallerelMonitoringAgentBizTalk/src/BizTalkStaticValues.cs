/*
 * Holds fixed lookup tables for display: port type codes mapped to names, and every specific
 * culture mapped to a readable label built once in the constructor.
 */
namespace Gallerel.MonitoringAgent.BizTalk
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
    public class BizTalkStaticValues : IValues
    {
        public Dictionary<int, string> PortType { get; set; } = new Dictionary<int, string>() { { 0, "Receive" }, { 1, "Send" }, { 4, "Orchestration" } };

        public Dictionary<string, string> CultureInfoList { get; set; } = new Dictionary<string, string>();

        public BizTalkStaticValues()
        {
            List<CultureInfo> cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures).ToList();
            // Sorts by native name, ignoring case, so the labels appear in alphabetical order.
            cultures.Sort(delegate (CultureInfo p1, CultureInfo p2) { return string.Compare(p1.NativeName, p2.NativeName, true); });

            foreach (var cultureInfo in cultures)
            {
                // The key is the culture name and the label is the native name followed by that
                // name in parentheses.
                this.CultureInfoList.Add(cultureInfo.Name, cultureInfo.NativeName + " (" + cultureInfo.Name + ")");
            }
        }
    }
}
