/*
 * Holds lookup tables that map integer codes to display labels for certificate stores, store
 * locations, certificate find methods, source types, expression types, logical operators and retry
 * statuses, with time zones keyed by their system ID. The fixed tables are set inline, while the
 * constructor fills the time zone and HTTP status tables at run time. Each instance builds its own
 * copies, so changes to one instance's dictionaries do not reach another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

namespace Gallerel.MonitoringAgent.FileFolder.Helpers
{
    /// <summary>
    /// Helper class to store static values
    /// </summary>
    public class WebServicesStaticValues : IValues
    {
        /// <summary>
        /// Certificate Store values
        /// </summary>
        public Dictionary<int, string> CertificateStorName = new Dictionary<int, string>
        {
            { 5, @"My" },
            { 1, @"Address Book" },
            { 7, @"Trusted People" },
            { 2, @"Auth Root" },
            { 3, @"Certificate Authority" },
            { 4, @"Disallowed" },
            { 6, @"Root" },
            { 8, @"Trusted Publisher" }
        };

        /// <summary>
        /// Certificate Store Location values
        /// </summary>
        public Dictionary<int, string> CertificateStorLocation = new Dictionary<int, string>
        {
            { 1, @"Current User" },
            { 2, @"Local Machine" }
        };

        /// <summary>
        /// Certificate search (find) method values
        /// </summary>
        public Dictionary<int, string> CertificateFindType = new Dictionary<int, string>
        {
            { 0, @"Find By Thumbprint" },
            { 1, @"Find By Subject Name" },
            { 2, @"Find By Subject Distinguished Name" },
            { 3, @"Find By Issuer Name" },
            { 6, @"Find By Time Valid" },
            { 12, @"Find By Extension" },
            { 4, @"Find By Issuer Distinguished Name" },
            { 5, @"Find By SerialNumber" },
            { 14, @"Find By Subject Key Identifier" },
            { 8, @"Find By Time Expired" },
            { 7, @"Find By Time Not Yet Valid" }
        };

        /// <summary>
        /// Source Types
        /// </summary>
        public Dictionary<int, string> SourceTypes = new Dictionary<int, string> { { 0, @"File" }, { 2, @"Raw input" }, { 1, @"Store" } };

        /// <summary>
        /// Expression Types
        /// </summary>
        public Dictionary<int, string> ExpressionTypes = new Dictionary<int, string> { { 3, @"JSON Path" }, { 0, @"RegEx" }, { 1, @"RegEx Match" }, { 2, @"XPath" } };

        /// <summary>
        /// Statuses that will give a status response code in retry state
        /// </summary>
        public Dictionary<int, string> HttpStatusCodes = new Dictionary<int, string>();

        /// <summary>
        /// Logical Operators
        /// </summary>
        public Dictionary<int, string> LogicalOperators = new Dictionary<int, string> { { 0, @"AND" }, { 1, @"OR" } };

        /// <summary>
        /// Statuses that will give a RETRY status
        /// </summary>
        public Dictionary<int, string> RetryStatusCodes = new Dictionary<int, string> { { 0, @"OK" }, { 1, @"WARNING" } };

        /// <summary>
        /// List of TimeZones
        /// </summary>
        public Dictionary<string, string> TimeZoneList = new Dictionary<string, string>();

        /// <summary>
        /// Public constructor that fills the Dictionaries
        /// </summary>
        public WebServicesStaticValues()
        {
            // List of TimeZones
            TimeZoneList = TimeZoneInfo.GetSystemTimeZones().ToDictionary(a => a.Id, a => a.DisplayName);

            // List of HTTP status codes
            foreach (HttpStatusCode code in Enum.GetValues(typeof(HttpStatusCode)))
            {
                // Enum.GetValues yields one entry per enum name, so codes that carry two names in
                // HttpStatusCode, such as 300 (MultipleChoices and Ambiguous), come through the
                // loop twice with the same numeric value.
                if (code == HttpStatusCode.OK)
                {
                    // The ContainsKey guard keeps a code that appears a second time from being
                    // added again, and the label is hard-coded rather than built from
                    // Enum.GetName.
                    if (!HttpStatusCodes.ContainsKey((int)code)) HttpStatusCodes.Add((int)code, @"OK (200)");
                    // Skipping to the next value keeps the generic label builder at the end of the
                    // loop from adding this code a second time.
                    continue;
                }

                // Because the comparison is by value, this branch matches both names for 300, and
                // the label lists both.
                if (code == HttpStatusCode.MultipleChoices)
                {
                    if (!HttpStatusCodes.ContainsKey((int)code)) HttpStatusCodes.Add((int)code, @"Multiple Choices / Ambiguous (300)");
                    continue;
                }

                // 301 is matched under either of its names, and the label shows both, as with 300.
                if (code == HttpStatusCode.MovedPermanently)
                {
                    if (!HttpStatusCodes.ContainsKey((int)code)) HttpStatusCodes.Add((int)code, @"Moved Permanently / Moved (301)");
                    continue;
                }

                // 302 has two names as well, so it is handled the same way as 300 and 301.
                if (code == HttpStatusCode.Found)
                {
                    if (!HttpStatusCodes.ContainsKey((int)code)) HttpStatusCodes.Add((int)code, @"Found / Redirect (302)");
                    continue;
                }

                // 303 carries two names and gets a fixed combined label.
                if (code == HttpStatusCode.SeeOther)
                {
                    if (!HttpStatusCodes.ContainsKey((int)code)) HttpStatusCodes.Add((int)code, @"See Other / Redirect Method (303)");
                    continue;
                }

                // 307 also has two names, so its label is fixed here too.
                if (code == HttpStatusCode.TemporaryRedirect)
                {
                    if (!HttpStatusCodes.ContainsKey((int)code)) HttpStatusCodes.Add((int)code, @"Temporary Redirect / Redirect Keep Verb (307)");
                    continue;
                }

                // Every other code gets a label built from its enum name: the regex puts a space
                // before each capital letter that does not start a word, so InternalServerError
                // becomes "Internal Server Error (500)".
                HttpStatusCodes.Add((int)code, $@"{Regex.Replace(Enum.GetName(typeof(HttpStatusCode), code), @"(\B[A-Z])", @" $1")} ({(int)code})");
            }
        }
    }
}
