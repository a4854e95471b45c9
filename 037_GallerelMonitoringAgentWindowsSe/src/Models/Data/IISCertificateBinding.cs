using System;
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

/// <summary>
/// Represents an IIS HTTPS binding that uses an X.509 certificate
/// </summary>
public class IISCertificateBinding
{
    /// <summary>
    /// The name of the IIS website
    /// </summary>
    public string SiteName { get; set; }
    
    /// <summary>
    /// The ID of the IIS website
    /// </summary>
    public string SiteId { get; set; }
    
    /// <summary>
    /// The hostname from the binding (e.g., "*.example.com" or "api.example.com")
    /// </summary>
    public string Hostname { get; set; }
    
    /// <summary>
    /// The port number (usually 443 for HTTPS)
    /// </summary>
    public int Port { get; set; }
    
    /// <summary>
    /// The IP address binding (e.g., "*" for all or "192.168.1.1")
    /// </summary>
    public string IPAddress { get; set; }
    
    /// <summary>
    /// Whether this binding uses Server Name Indication (SNI)
    /// </summary>
    public bool UsesSNI { get; set; }
    
    /// <summary>
    /// Whether this is a wildcard match (e.g., binding "*.example.com" matches "*" or "api.*")
    /// </summary>
    public bool IsWildcardMatch { get; set; }
    
    /// <summary>
    /// Whether the binding hostname matches any SAN in the certificate
    /// </summary>
    public bool HostnameMatches { get; set; }
    
    /// <summary>
    /// The type of hostname match (Exact, Wildcard, CommonName, or None)
    /// </summary>
    public string MatchType { get; set; }
    
    /// <summary>
    /// The reason why the hostname doesn't match (e.g., "Hostname is not covered by any SAN in the certificate")
    /// </summary>
    public string MismatchReason { get; set; }

    /// <summary>
    /// Thumbprint of the bound certificate and the resource built for the binding (IISBindingHelper.BuildBindings).
    /// </summary>
    public string Thumbprint { get; set; }

    public string ResourceName { get; set; }

    /// <summary>
    /// The bound certificate as found among the collected certificates (EnrichWithCertificateSummary).
    /// </summary>
    public bool CertificateFound { get; set; }

    public bool IsSelfSignedCertificate { get; set; }

    public string CertificateFriendlyName { get; set; }

    public string CertificateSubject { get; set; }

    public string CertificateIssuer { get; set; }

    public string CertificateStoreLocation { get; set; }

    public string CertificateStoreName { get; set; }

    public DateTime? CertificateValidToDateTime { get; set; }

    public bool CertificateHasExpired { get; set; }

    public int CertificateDaysUntilExpiry { get; set; }

    /// <summary>
    /// Result of IISBindingHelper.EvaluateBinding.
    /// </summary>
    public ResourceStatusCode EvaluationStatus { get; set; }

    public string EvaluationLogText { get; set; }
}
