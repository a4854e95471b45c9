using System.Collections.Generic;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

/// <summary>
/// Only CertificatesStoreErrors starts as an empty list; ExpiredCertificates and ValidCertificates
/// stay null until assigned.
/// </summary>
public class CertificatesUsageLists
{
    /// <summary>
    /// List of expired certificates.
    /// </summary>
    public List<Certificate> ExpiredCertificates { get; set; }

    /// <summary>
    /// List of distinct certificate store errors.
    /// </summary>
    public List<CertificateStoreInfo> CertificatesStoreErrors { get; set; } = new();

    /// <summary>
    /// List of valid certificates.
    /// </summary>
    public List<Certificate> ValidCertificates { get; set; }
}
