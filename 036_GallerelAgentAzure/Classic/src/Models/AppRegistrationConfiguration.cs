/*
 * Holds monitoring settings for app registrations and their certificates, each with warning and
 * error limits from Limit; monitoring starts on with limits 14 and 7.
 */
using Gallerel.Agent.Azure.Base.Models.Settings;
using Newtonsoft.Json;

namespace Gallerel.Agent.Azure.Models
{
    public class AppRegistrationConfiguration : Limit
    {
        public AppRegistrationConfiguration()
        {
            this.Enabled = true;
            this.WarningLimit = 14;
            this.ErrorLimit = 7;
        }

        /// <summary>
        /// Enable monitoring
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Starts null; the constructor does not create it.
        /// </summary>
        public CertificateThreshold CertificateThresholds { get; set; }

        public string Description { get; set; }
        /// <summary>
        /// No Privilege
        /// </summary>
        [JsonIgnore]
        public bool InsufficientPrivileges { get; internal set; }
    }

    public class CertificateThreshold : Limit
    {
        /// <summary>
        /// Enable monitoring
        /// </summary>
        public bool Enabled { get; set; }
    }
}
