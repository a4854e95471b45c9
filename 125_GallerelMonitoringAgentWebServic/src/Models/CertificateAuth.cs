/*
 * Holds the settings for a client certificate. These are a SourceType, a file path with a
 * protected password, a Store lookup given by store name, location, X509FindType and search value,
 * and an Input string.
 */
using System.Security.Cryptography.X509Certificates;
using Gallerel.Libraries.Models.Generic.Base.Data;

namespace Gallerel.MonitoringAgent.WebServices.Models
{
    public class CertificateAuth
    {
        /// <summary>
        /// Starts disabled and with an empty Store, so reading Store members on a new instance does
        /// not hit null.
        /// </summary>
        public CertificateAuth()
        {
            Enabled = false;
            Store = new Store();
        }

        public bool Enabled { get; set; }
        public SourceType SourceType { get; set; }

        public string File { get; set; }
        public ProtectedString CertificatePassword { get; set; }

        public Store Store { get; set; }
        public string Input { get; set; }
    }

    public class Store
    {
        public StoreName Name { get; set; }
        public StoreLocation Location { get; set; }
        public X509FindType FindType { get; set; }
        public string Value { get; set; }
        public bool OnlyValidCertificate { get; set; }
    }
}
