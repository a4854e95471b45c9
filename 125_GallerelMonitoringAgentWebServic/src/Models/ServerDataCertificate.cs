/*
 * Describes one server certificate: its names, issuer, thumbprint, validity window, signature
 * algorithm, archive and verification state, SSL policy errors and error messages.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;

namespace Gallerel.MonitoringAgent.WebServices.Models;

public class ServerDataCertificate
{
    public bool CertificateArchived { get; set; }
    public bool CertificateVerified { get; set; }
    public string CommonName { get; set; }

    public List<string> Errors { get; set; }

    public string FriendlyName { get; set; }
    public string Issuer { get; set; }
    public DateTime NotAfter { get; set; }
    public DateTime NotBefore { get; set; }
    public string SignatureAlgorithm { get; set; }
    /// <summary>
    /// This is a flags enum, so several policy errors can be set together.
    /// </summary>
    public SslPolicyErrors SslPolicyErrors { get; set; }

    public string Thumbprint { get; set; }
}
