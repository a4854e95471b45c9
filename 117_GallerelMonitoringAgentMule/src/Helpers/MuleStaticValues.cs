/*
 * Builds a lookup of the specific .NET cultures for an IValues value source, keyed by culture name
 * such as "de-DE", with the native name followed by the name in parentheses as display text.
 */
namespace Gallerel.MonitoringAgent.Mule.Helpers
{
    using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public class MuleStaticValues : IValues
    {
        public Dictionary<string, string> CultureInfoList = new Dictionary<string, string>();

        public MuleStaticValues()
        {
            var ci = CultureInfo.GetCultures(CultureTypes.SpecificCultures).ToList();
            // The list is sorted by native name, ignoring case, before insertion, so entries are
            // added in display order.
            ci.Sort((p1, p2) => string.Compare(p1.NativeName, p2.NativeName, true));
            foreach (var item in ci)
            {
                CultureInfoList.Add(item.Name, item.NativeName + " (" + item.Name + ")");
            }
        }
    }
}
