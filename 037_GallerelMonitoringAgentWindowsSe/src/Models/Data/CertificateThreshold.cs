namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

/// <summary>
/// Certificate alert settings. Every Skip flag is a bool? with no initializer, so an unset flag is
/// null rather than false, and any code that reads it must decide how null behaves. Some flags
/// overlap in name, such as SkipWeakKeyLengthAlert and SkipWeakRSAAlert. This class holds them
/// independently and does not decide which one wins.
/// </summary>
public class CertificateThreshold : DataThreshold
{
    /// <summary>
    /// ErrorTimeSpan and WarningTimeSpan are plain ints, and this class fixes no unit for them, so
    /// keep both in the same unit. No member checks them, so zero or negative values are stored as
    /// given.
    /// </summary>
    public int ErrorTimeSpan { get; set; }

    /// <summary>
    /// Nothing here enforces an order between WarningTimeSpan and ErrorTimeSpan, so a configuration
    /// may set either one larger.
    /// </summary>
    public int WarningTimeSpan { get; set; }
    
    /// <summary>
    /// Skip private key health checks (both existence and security)
    /// </summary>
    public bool? SkipPrivateKeyHealthCheck { get; set; }
    
    /// <summary>
    /// Skip alerts for certificates that advertise having a private key, but no key is actually present.
    /// This typically occurs when certificates are copied to client machines instead of being exported with key data.
    /// Certificates without private keys cannot be used for authentication or encryption.
    /// Default: false (alerts enabled)
    /// </summary>
    public bool? SkipMissingPrivateKeyAlert { get; set; }
    
    /// <summary>
    /// Skip alerts for certificates with exportable private keys
    /// Exportable keys can be stolen or copied, compromising security
    /// </summary>
    public bool? SkipExportableKeyAlert { get; set; }
    
    /// <summary>
    /// Skip alerts for certificates with weak key lengths
    /// RSA keys with less than 2048 bits are vulnerable to cryptographic attacks
    /// </summary>
    public bool? SkipWeakKeyLengthAlert { get; set; }
    
    /// <summary>
    /// Notes about private key health check configurations.
    /// </summary>
    public string PrivateKeyHealthNotes { get; set; }
    
    /// <summary>
    /// Skip weak cryptography checks (SHA-1, weak key lengths)
    /// </summary>
    public bool? SkipWeakCryptographyCheck { get; set; }
    
    /// <summary>
    /// Skip alerts for certificates using SHA-1 algorithm (deprecated)
    /// </summary>
    public bool? SkipSHA1Alert { get; set; }
    
    /// <summary>
    /// Skip alerts for certificates using MD5 algorithm (deprecated)
    /// </summary>
    public bool? SkipMD5Alert { get; set; }
    
    /// <summary>
    /// Skip alerts for RSA certificates with insufficient key length (&lt; 2048 bits)
    /// </summary>
    public bool? SkipWeakRSAAlert { get; set; }
    
    /// <summary>
    /// Skip alerts for ECC certificates with insufficient key size (&lt; 256 bits)
    /// </summary>
    public bool? SkipWeakECCAlert { get; set; }
    
    /// <summary>
    /// Configuration notes
    /// </summary>
    public string WeakCryptographyNotes { get; set; }
    
    /// <summary>
    /// Skip chain-valid checks for certificates with broken certificate chains
    /// </summary>
    public bool? SkipChainValidation { get; set; }
    
    /// <summary>
    /// Skip alerts for certificates with untrusted root certificates
    /// </summary>
    public bool? SkipUntrustedRootCheck { get; set; }
    
    /// <summary>
    /// Skip alerts for incomplete certificate chains
    /// </summary>
    public bool? SkipPartialChainCheck { get; set; }
    
    /// <summary>
    /// Skip revocation status validation
    /// </summary>
    public bool? SkipRevocationCheck { get; set; }
    
    /// <summary>
    /// Skip alerts for expired intermediate certificates
    /// </summary>
    public bool? SkipExpiredIntermediateAlert { get; set; }
    
    /// <summary>
    /// Configuration notes
    /// </summary>
    public string ChainValidationNotes { get; set; }
    
    /// <summary>
    /// Skip extended key usage (purpose) validation checks
    /// </summary>
    public bool? SkipPurposeValidation { get; set; }
    
    /// <summary>
    /// Skip Key Usage extension validation (Digital Signature, Key Encipherment, etc.)
    /// </summary>
    public bool? SkipKeyUsageCheck { get; set; }
    
    /// <summary>
    /// Skip Any Purpose EKU detection (1.3.6.1.5.5.7.3.0)
    /// </summary>
    public bool? SkipAnyPurposeEKUCheck { get; set; }
    
    /// <summary>
    /// Skip Server Authentication EKU requirement check (1.3.6.1.5.5.7.3.1)
    /// </summary>
    public bool? SkipServerAuthRequirement { get; set; }
    
    /// <summary>
    /// Skip Code Signing EKU requirement check (1.3.6.1.5.5.7.3.3)
    /// </summary>
    public bool? SkipCodeSigningRequirement { get; set; }
    
    /// <summary>
    /// Configuration notes
    /// </summary>
    public string PurposeValidationNotes { get; set; }
    
    /// <summary>
    /// Skip all IIS certificate binding discovery and validation checks
    /// </summary>
    public bool? SkipIISBindingValidation { get; set; }
    
    /// <summary>
    /// Skip hostname mismatch detection between certificate SANs and IIS bindings
    /// </summary>
    public bool? SkipIISHostnameMismatchAlert { get; set; }

    /// <summary>
    /// Skip alerts for certificates referenced in IIS bindings but are missing.
    /// Default: false (alerts enabled)
    /// </summary>
    public bool? SkipMissingBoundCertificateAlert { get; set; }
    
    /// <summary>
    /// Skip alerts for certificates in IIS bindings that are monitored in this module and is expired
    /// </summary>
    public bool? SkipExpiredBoundCertificateAlert { get; set; }
    
    /// <summary>
    /// Configuration notes
    /// </summary>
    public string IISBindingNotes { get; set; }
    
    /// <summary>
    /// Skip duplicate certificate thumbprint detection across stores
    /// </summary>
    public bool? SkipDuplicateCheck { get; set; }
    
    /// <summary>
    /// This is the only Notes string without a summary. Like the other Notes strings, it is free
    /// text that no member of this class reads.
    /// </summary>
    public string DuplicateDetectionNotes { get; set; }
    
    /// <summary>
    /// Skip revocation diagnostics entirely
    /// Useful for air-gapped environments where CRL/OCSP is not available
    /// </summary>
    public bool? SkipRevocationDiagnostics { get; set; }
    
    /// <summary>
    /// Skip expired CRL alerts
    /// </summary>
    public bool? SkipExpiredCRLAlert { get; set; }
    
    /// <summary>
    /// Skip OCSP failure alerts
    /// Online Certificate Status Protocol check failed
    /// </summary>
    public bool? SkipOCSPFailureAlert { get; set; }
    
    /// <summary>
    /// Skip OCSP timeout alerts
    /// Online Certificate Status Protocol request timed out
    /// </summary>
    public bool? SkipOCSPTimeoutAlert { get; set; }
    
    /// <summary>
    /// Configuration notes
    /// </summary>
    public string RevocationDiagnosticsNotes { get; set; }
}
