/*
 * Supplies fixed lookup tables that pair numeric or string keys with display labels, for choices
 * such as time evaluation, FTP encryption, proxy type, weekday, schedule interval, FTP data
 * connection mode and NFS encoding and version. Most tables are filled by field initializers. The
 * constructor fills the other two, cultures and time zones, from what the running machine reports,
 * so their contents can differ between hosts. The weekday keys follow System.DayOfWeek numbering,
 * with Sunday as 0. All tables are public instance fields, so every new instance rebuilds the
 * culture and time zone lists, and any caller holding an instance can change its tables.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Gallerel.MonitoringAgent.FileFolder.Helpers
{
    /// <summary>
    /// Class FileFolderStaticValues.
    /// </summary>
    public class FileFolderStaticValues : IValues
    {
        /// <summary>
        /// Time evaluation type list
        /// </summary>
        public Dictionary<int, string> TimeEvaluationType = new Dictionary<int, string>() {
                                                                                                    { 1 , "Created" },
                                                                                                    { 2, "Modified" }
                                                                                                    };

        /// <summary>
        /// Culture info list
        /// </summary>
        public Dictionary<string, string> CultureInfoList = new Dictionary<string, string>();
        
        /// <summary>
        /// Encryption mode list
        /// </summary>
        public Dictionary<int, string> EncryptionModeList = new Dictionary<int, string>() {
                                                                                { 0 , "None" },
                                                                                { 1, "Implicit" },
                                                                                { 2, "Explicit" }
                                                                                };

        /// <summary>
        /// List of TimeZones
        /// </summary>
        public Dictionary<string, string> TimeZones = new Dictionary<string, string>();

        /// <summary>
        /// List of proxy types
        /// </summary>
        public Dictionary<int, string> ProxyTypes = new Dictionary<int, string>() {
                                                                                    { 0 , "None" },
                                                                                    { 1, "Socks4" },
                                                                                    { 2, "Socks5" },
                                                                                    { 3, "Http" }
                                                                                    };
        /// <summary>
        /// Weekdays, loops and multi day schedules
        /// </summary>
        public Dictionary<int, string> DayOfWeek = new Dictionary<int, string>() {
                                                                                    { 1, "Monday" },
                                                                                    { 2, "Tuesday" },
                                                                                    { 3, "Wednesday" },
                                                                                    { 4, "Thursday" },
                                                                                    { 5, "Friday" },
                                                                                    { 6, "Saturday" },
                                                                                    { 0, "Sunday" }
                                                                                    };
        /// <summary>
        /// Differentiating between legacy Day of Week Monitoring Custom Settings
        /// </summary>
        public Dictionary<int, string> ScheduleIntervalType = new Dictionary<int, string>()
        {
            {0, "Single range" },
            {1, "Multiple Days"},
        };

        /// <summary>
        /// Labels for the FTP data connection modes, keyed 0 to 6. Key 0 is the automatic passive
        /// choice and key 4 the automatic active one. The other keys name specific modes, so a
        /// caller must check a key against this table rather than assume its ranges.
        /// </summary>
        public Dictionary<int, string> FtpDataConnectionTypeList = new Dictionary<int, string>()
        {
            {0, "Auto Passive" },
            {1, "PASV" },
            {2, "PASVEX" },
            {3, "EPSV" },
            {4, "Auto Active" },
            {5, "PORT" },
            {6, "EPRT" }
        };

        /// <summary>
        /// NFS Encoding list
        /// </summary>
        public Dictionary<int, string> NfsEncodingList = new Dictionary<int, string>() {
                                                                                        { 0 , "ASCII" },
                                                                                        { 1, "UTF-8" }
                                                                                        };
        
        /// <summary>
        /// NFS Version list
        /// </summary>
        public Dictionary<int, string> NfsVersionList = new Dictionary<int, string>() {
                                                                                        { 2 , "v2" },
                                                                                        { 3, "v3" },
                                                                                        { 4, "v4" },
                                                                                        };

        /// <summary>
        /// Initializes static values
        /// </summary>
        public FileFolderStaticValues()
        {
            // Load CultureInfo list
            List<CultureInfo> sccc = CultureInfo.GetCultures(CultureTypes.SpecificCultures).ToList();
            // Sorts by native name, ignoring case and comparing by the current culture's rules,
            // before anything is added. The entries therefore go into the dictionary in that order
            // rather than in the order GetCultures returned them.
            sccc.Sort((p1, p2) => string.Compare(p1.NativeName, p2.NativeName, true));

            // Only specific cultures, those tied to a region, were requested, so neutral cultures
            // that are just a language never appear in this list.
            foreach (var culture in sccc)
            {
                // The key is the culture name, and the label repeats that name in brackets. A
                // culture named "de-DE" with native name "Deutsch (Deutschland)" shows as "Deutsch
                // (Deutschland) (de-DE)". Add throws on a repeated key, so this relies on each
                // specific culture name being returned once.
                CultureInfoList.Add(culture.Name, string.Concat(culture.NativeName, " (", culture.Name, ")"));
            }

            // Load TimeZone list

            TimeZones.Add("local", "-- Default, use local server settings --");
            // The "local" entry is added first as the default choice, meaning the server's own
            // zone. A system zone whose ID was exactly "local" would make the later Add throw.
            foreach (TimeZoneInfo timeZone in TimeZoneInfo.GetSystemTimeZones())
            {
                // Both the key, which is the zone ID, and the label, which is its display name,
                // come from the operating system. The set of zones and their wording therefore
                // depend on the host.
                TimeZones.Add(timeZone.Id, timeZone.DisplayName);
            }
        }
    }
}
