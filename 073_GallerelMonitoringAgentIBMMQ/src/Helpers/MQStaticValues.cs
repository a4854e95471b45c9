/*
 * Builds the lookup tables of selectable values for the IBM MQ monitoring agent: evaluation type
 * codes, the specific cultures keyed by culture name, and cipher spec names taken from
 * CipherSpecEnum. All three are public fields, and the constructor fills the last two once.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.IBM.MQ.Models;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Gallerel.MonitoringAgent.IBMMQ.Helpers
{
    public class MQStaticValues : IValues
    {
        public Dictionary<int, string> EvaluationType = new Dictionary<int, string>()
        {
            {0, "None"},
            {1, "Fixed"},
            {2, "Percent"},
            {3, "Which comes first (both)"}
        };

        public Dictionary<string, string> CultureInfoList = new Dictionary<string, string>();

        public Dictionary<string, string> SSHSSLCipherSpecs;

        public MQStaticValues()
        {
            var cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures).ToList();
            // Cultures are sorted by native name, ignoring case, before they are added.
            cultures.Sort((p1, p2) => string.Compare(p1.NativeName, p2.NativeName, ignoreCase: true));

            foreach (var culture in cultures)
            {
                // Each value is the native name with the culture name in parentheses, so key
                // "fr-FR" gets a value such as "français (France) (fr-FR)".
                CultureInfoList.Add(culture.Name, culture.NativeName + " (" + culture.Name + ")");
            }

            this.SSHSSLCipherSpecs = new Dictionary<string, string>();
            var names = System.Enum.GetNames(typeof(CipherSpecEnum));
            foreach (var name in names)
            {
                // Each enum member name is both key and value.
                this.SSHSSLCipherSpecs.Add(name, name);
            }
        }
    }
}
