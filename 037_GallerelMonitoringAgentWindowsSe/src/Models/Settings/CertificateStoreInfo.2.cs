/*
 * Describes one certificate store to examine: the store as an enum and as a string, its location,
 * whether impersonation applies, the application record it is tied to, and any error.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.Security.Cryptography.X509Certificates;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class CertificateStoreInfo
{
    public StoreName StoreName { get; set; }
    public string StoreNameString { get; set; }
    public StoreLocation StoreLocation { get; set; }
    public bool Impersonated { get; set; }
    public Application CertificateApplication { get; set; }
    public Error Error { get; set; }

}
