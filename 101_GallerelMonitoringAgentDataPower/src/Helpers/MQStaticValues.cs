/*
 * Supplies lookup tables that a configuration schema reads as selectable values. Each public field
 * maps the number a setting stores to the text shown for it. The SNMP tables are written out by
 * hand and skip some codes: version has no key 2, and privacy has no 2 or 3. The state, severity
 * and evaluation tables are built from their enums by Names, so adding an enum member adds an
 * option. All fields are filled once when an instance is constructed.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.MonitoringAgent.DataPower.Models.Data;
using Gallerel.MonitoringAgent.DataPower.Models.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Gallerel.MonitoringAgent.DataPower.Helpers
{
    /// <summary>
    /// The value lists that the remote configuration schema's selects read from $AutoField.values,
    /// keyed by the numbers the settings store.
    /// </summary>
    public class MQStaticValues : IValues
    {
        public Dictionary<int, string> SnmpVersionCode = new Dictionary<int, string> { { 0, "v1" }, { 1, "v2c" }, { 3, "v3" } };

        public Dictionary<int, string> SnmpSecurityLevel = new Dictionary<int, string> { { 0, "No authentication, no privacy" }, { 1, "Authentication, no privacy" }, { 2, "Authentication and privacy" } };

        public Dictionary<int, string> SnmpAuthenticationProtocol = new Dictionary<int, string> { { 1, "MD5" }, { 2, "SHA1" } };

        public Dictionary<int, string> SnmpPrivacyProtocol = new Dictionary<int, string> { { 0, "None" }, { 1, "DES" }, { 4, "AES" } };

        /// <summary>
        /// The table gets one entry per enum member, keyed by its number and showing its member
        /// name. For example, None gives 0 → "None".
        /// </summary>
        public Dictionary<int, string> OpState = Names<DpStatusObjectStatusOpState>();

        public Dictionary<int, string> AdminState = Names<DpStatusObjectStatusAdminState>();

        public Dictionary<int, string> ConfigState = Names<DpObjectStatusConfigState>();

        /// <summary>
        /// Only equal and not-equal are offered. The keys come from Operators, so they follow that
        /// enum's numbers.
        /// </summary>
        public Dictionary<int, string> Operator = new Dictionary<int, string> { { (int)Operators.EQ, "Equal to" }, { (int)Operators.NE, "Not equal to" } };

        /// <summary>
        /// Names shows the member name, not the Description attribute. For example, Warning becomes
        /// 5 → "Warning".
        /// </summary>
        public Dictionary<int, string> Severity = Names<DpNotificationSeverity>();

        public Dictionary<int, string> FreeEvaluationType = Names<FreeEvaluationType>();

        /// <summary>
        /// Unlike the other tables, this one is keyed by culture name strings. Each text appends
        /// the name in parentheses, e.g. de-DE → "Deutsch (Deutschland) (de-DE)".
        /// </summary>
        public Dictionary<string, string> CultureInfoList = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .OrderBy(c => c.NativeName, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(c => c.Name, c => c.NativeName + " (" + c.Name + ")");

        /// <summary>
        /// Convert.ToInt32 turns each member into its number. ToDictionary throws if two members
        /// share a number, so an enum with aliases cannot go through this method.
        /// </summary>
        private static Dictionary<int, string> Names<T>() where T : Enum =>
            Enum.GetValues(typeof(T)).Cast<T>().ToDictionary(v => Convert.ToInt32(v), v => v.ToString());
    }
}
