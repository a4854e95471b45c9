using System.Security.Cryptography.X509Certificates;

namespace Gallerel.Agent.WebServices.Settings;

/// <summary>
/// Windows account ("DOMAIN\User") sent as the request's network credentials.
/// </summary>
public class ImpersonationAuth
{
    public bool Enabled { get; set; }

    public string? DomainUser { get; set; }

    public string? Password { get; set; }
}

public class BasicAuth
{
    public bool Enabled { get; set; }

    public string? User { get; set; }

    public string? Password { get; set; }
}

/// <summary>
/// OAuth2 client credentials; the access token from TokenUrl is sent as a bearer token.
/// </summary>
public class OAuth2Auth
{
    public bool Enabled { get; set; }

    public string? ClientId { get; set; }

    public string? ClientSecret { get; set; }

    public string? AuthorizeUrl { get; set; }

    public string? CallbackUrl { get; set; }

    public string? TokenUrl { get; set; }

    public string? Scope { get; set; }
}

/// <summary>
/// User name and password exchanged at TokenUrl for a bearer token.
/// </summary>
public class TokenUserNamePasswordAuth
{
    public bool Enabled { get; set; }

    public string? User { get; set; }

    public string? Password { get; set; }

    public string? TokenUrl { get; set; }
}

/// <summary>
/// Client certificate taken from a file, a certificate store or raw input, chosen by SourceType.
/// </summary>
public class CertificateAuth
{
    public bool Enabled { get; set; }

    public CertificateSourceType SourceType { get; set; }

    public string? File { get; set; }

    public string? CertificatePassword { get; set; }

    public CertificateStore Store { get; set; } = new();

    public string? Input { get; set; }
}

public class CertificateStore
{
    public StoreName Name { get; set; }

    public StoreLocation Location { get; set; }

    public X509FindType FindType { get; set; }

    public string Value { get; set; } = string.Empty;

    /// <summary>
    /// When set, only certificates that pass validation are taken from the store.
    /// </summary>
    public bool OnlyValidCertificate { get; set; }
}
