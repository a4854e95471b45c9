/*
 * Holds the fixed integer-to-label lists that the configuration selects show. Each public
 * dictionary field serves one setting, and its keys are the numbers that setting stores.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    /// <summary>
    /// Value lists that the configuration schema's selects read from $AutoField.values, keyed by
    /// the numbers the settings store (CertificateThreshold.RevocationMode/RevocationFlag,
    /// FreeEvaluationType, EventLogEventDataOperators).
    /// </summary>
    public class MyStaticValues : IValues
    {
        /// <summary>
        /// The keys follow the order of the X509RevocationMode enum, so a stored 1 is shown as
        /// Online.
        /// </summary>
        public Dictionary<int, string> X509RevocationModes = new Dictionary<int, string>
        {
            { 0, "NoCheck" },
            { 1, "Online" },
            { 2, "Offline" }
        };

        /// <summary>
        /// The keys follow the order of the X509RevocationFlag enum, so a stored 2 is shown as
        /// ExcludeRoot.
        /// </summary>
        public Dictionary<int, string> X509RevocationFlags = new Dictionary<int, string>
        {
            { 0, "EndCertificateOnly" },
            { 1, "EntireChain" },
            { 2, "ExcludeRoot" }
        };

        /// <summary>
        /// The label carries its unit, matching the text that ServiceApi's
        /// CreateEvaluationTypeDisplay gives the Fixed evaluation type.
        /// </summary>
        public Dictionary<int, string> FreeEvaluationType = new Dictionary<int, string>
        {
            { 0, "None" },
            { 1, "Fixed (MB)" },
            { 2, "Percent" }
        };

        public Dictionary<int, string> EventLogEventDataOperator = new Dictionary<int, string>
        {
            { 0, "Equals" },
            { 1, "RegEx" }
        };
    }
}
