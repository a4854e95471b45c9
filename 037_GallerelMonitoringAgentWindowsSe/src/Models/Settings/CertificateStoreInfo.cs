/*
 * Describes one certificate store: its StoreName as an enum and as text, its location, whether it
 * is impersonated, the Application it belongs to, and an optional Error.
 */
using System.Security.Cryptography.X509Certificates;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings
{
    public class CertificateStoreInfo
    {
        public StoreName StoreName { get; set; }
        public string StoreNameString { get; set; }
        public StoreLocation StoreLocation { get; set; }
        public bool Impersonated { get; set; }
        public Application CertificateApplication { get; set; }
        public Error? Error { get; set; }
    }
}
