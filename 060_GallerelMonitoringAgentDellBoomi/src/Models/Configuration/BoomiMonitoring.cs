using Newtonsoft.Json;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration.Base;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration
{
    /// <summary>
    /// One monitored account, with its credentials, thresholds and per-process and per-certificate
    /// overrides.
    /// </summary>
    public class BoomiMonitoring : TimeSpanThreshold
    {
        public bool Enabled { get; set; }

        public string Name { get; set; }

        public string AccountId { get; set; }

        public string Username { get; set; }

        public string PasswordToken { get; set; }

        /// <summary>
        /// Flag that indicates whether token authentication should be used for the Boomi Account.
        /// </summary>
        public bool UseTokenAuthentication { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the flag that indicates whether threshold evaluation should be enabled for the Boomi monitoring.
        /// </summary>
        public bool EnableThresholdEvaluation { get; set; }

        /// <summary>
        /// Gets or sets the max value for lookback in days.
        /// </summary>
        public int MaxLookbackTime { get; set; }

        /// <summary>
        /// Stored under the key "ProcessSpecific" in the settings JSON; renaming the attribute
        /// would break existing files.
        /// </summary>
        [JsonProperty("ProcessSpecific")]
        public List<BoomiProcessSpecific> BoomiProcessSpecifics { get; set; }

        /// <summary>
        /// Stored under the key "CertificateSpecific" in the settings JSON.
        /// </summary>
        [JsonProperty("CertificateSpecific")]
        public List<BoomiCertificateSpecific> BoomiCertificateSpecifics { get; set; }

        public bool EnabledTrendErrorEvaluation { get; set; }

        public int NumberOfRetries { get; set; }

        public int TotalTimeForRetrying { get; set; }

        /// <summary>
        /// Creates the list on first use, since settings read without this key leave it null.
        /// </summary>
        public void AddProcessSpecific(BoomiProcessSpecific specific)
        {
            if (BoomiProcessSpecifics == null)
            {
                BoomiProcessSpecifics = new List<BoomiProcessSpecific>();
            }

            BoomiProcessSpecifics.Add(specific);
        }

        /// <summary>
        /// Creates the list on first use; duplicates are not checked.
        /// </summary>
        public void AddCertificateSpecific(BoomiCertificateSpecific specific)
        {
            if (BoomiCertificateSpecifics == null)
            {
                BoomiCertificateSpecifics = new List<BoomiCertificateSpecific>();
            }

            BoomiCertificateSpecifics.Add(specific);
        }

        /// <summary>
        /// Gets or sets the number of days before certificate expiration to trigger a warning.
        /// </summary>
        public int CertificateWarningDays { get; set; } = 60;

        /// <summary>
        /// Gets or sets the number of days before certificate expiration to trigger an error.
        /// </summary>
        public int CertificateErrorDays { get; set; } = 30;
    }
}
