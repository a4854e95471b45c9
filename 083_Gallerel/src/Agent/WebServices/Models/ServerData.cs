using System.Net;
using System.Net.Security;

using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.WebServices.Models;

/// <summary>
/// Result of one call of a web service: status, body, timing, failure flags and the server
/// certificates seen.
/// </summary>
public class ServerData
{
    public HttpStatusCode HttpStatusCode { get; set; }

    public Exception? Exception { get; set; }

    public string? Result { get; set; }

    /// <summary>
    /// Milliseconds.
    /// </summary>
    public long ResponseTime { get; set; }

    public bool InternalError { get; set; }

    public bool Timeout { get; set; }

    /// <summary>
    /// The server answered 404 Not Found.
    /// </summary>
    public bool NotFound { get; set; }

    /// <summary>
    /// HTTPS was forced but the endpoint is not HTTPS or showed no certificate.
    /// </summary>
    public bool MissingCert { get; set; }

    public List<ServerDataCertificate>? Certificates { get; set; }
}

/// <summary>
/// One certificate of the server's chain, leaf first.
/// </summary>
public class ServerDataCertificate
{
    public bool CertificateArchived { get; set; }
    public bool CertificateVerified { get; set; }
    public string? CommonName { get; set; }
    public List<string>? Errors { get; set; }
    public string? FriendlyName { get; set; }
    public string? Issuer { get; set; }
    public DateTime NotAfter { get; set; }
    public DateTime NotBefore { get; set; }
    public string? SignatureAlgorithm { get; set; }
    public SslPolicyErrors SslPolicyErrors { get; set; }
    public string? Thumbprint { get; set; }
}

/// <summary>
/// Display data for a certificate expiry alert.
/// </summary>
public class CertificateAlert
{
    internal ResourceStatusCodeDto ExpireStatus { get; set; }

    /// <summary>
    /// Starts with the calendar icon; the expiry text is appended.
    /// </summary>
    public string Expire { get; set; } = "<i class=\"far fa-fw fa-calendar-alt\"></i> ";

    public string? AlertType { get; set; }
}
