/*
 * Holds per-certificate alert thresholds and opt-out switches for a series of certificate checks:
 * private key health, weak cryptography, chain validation, purpose and EKU, IIS bindings,
 * duplicates and revocation diagnostics. The two time spans are plain ints and every switch is a
 * nullable bool, so an unset value stays distinct from an explicit false. The read-only
 * RevocationMode and RevocationFlag helpers turn the two stored integers into named cases for
 * callers.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class CertificateThreshold
{
    /// <summary>
    /// Both spans are stored as plain integers with no unit attached here, and nothing in this
    /// class checks how the warning span relates to the error span.
    /// </summary>
    public int ErrorTimeSpan { get; set; }
    public int WarningTimeSpan { get; set; }
    public string Description { get; set; }

    // Private Key Health Check Setting
    public bool? SkipPrivateKeyHealthCheck { get; set; }
    public bool? SkipMissingPrivateKeyAlert { get; set; }
    public bool? SkipExportableKeyAlert { get; set; }
    public bool? SkipWeakKeyLengthAlert { get; set; }
    public string? PrivateKeyHealthNotes { get; set; }

    // Weak Cryptography Check Settings
    public bool? SkipWeakCryptographyCheck { get; set; }
    public bool? SkipSHA1Alert { get; set; }
    public bool? SkipMD5Alert { get; set; }
    public bool? SkipWeakRSAAlert { get; set; }
    public bool? SkipWeakECCAlert { get; set; }
    public string? WeakCryptographyNotes { get; set; }

    // Chain Validation Check Settings
    public bool? SkipChainValidation { get; set; }
    public bool? SkipUntrustedRootCheck { get; set; }
    public bool? SkipPartialChainCheck { get; set; }
    public bool? SkipRevocationCheck { get; set; }
    public bool? SkipExpiredIntermediateAlert { get; set; }
    public bool? AllowSelfSignedCertificates { get; set; }
    /// <summary>
    /// These raw integers feed the helper properties below: 0, 1 and 2 select the three named
    /// cases, while null or any other value makes all three helpers for that field return false.
    /// </summary>
    public int? RevocationMode { get; set; }
    public int? RevocationFlag { get; set; }
    public string? ChainValidationNotes { get; set; }

    // EKU and Purpose Validation Check Settings
    public bool? SkipPurposeValidation { get; set; }
    public bool? SkipKeyUsageCheck { get; set; }
    public bool? SkipAnyPurposeEKUCheck { get; set; }
    public bool? SkipServerAuthRequirement { get; set; }
    public bool? SkipCodeSigningRequirement { get; set; }
    public bool? SkipEKUValidationForCACertificates { get; set; }
    public string? PurposeValidationNotes { get; set; }

    // IIS Binding Validation Settings
    public bool? SkipIISBindingValidation { get; set; }
    public bool? SkipIISHostnameMismatchAlert { get; set; }
    public bool? SkipMissingBoundCertificateAlert { get; set; }
    public bool? SkipExpiredBoundCertificateAlert { get; set; }
    public string? IISBindingNotes { get; set; }

    // Duplicate Certificate Detection Settings
    public bool? SkipDuplicateCheck { get; set; }
    public string? DuplicateDetectionNotes { get; set; }

    // Revocation Diagnostics Settings
    public bool? SkipRevocationDiagnostics { get; set; }
    public bool? SkipExpiredCRLAlert { get; set; }
    public bool? SkipOCSPFailureAlert { get; set; }
    public bool? SkipOCSPTimeoutAlert { get; set; }
    public string? RevocationDiagnosticsNotes { get; set; }

    /// <summary>
    /// Compares the nullable directly, so null gives false. The sibling helpers reach the same
    /// result for null through GetValueOrDefault, because the default 0 never equals 1 or 2.
    /// Example: RevocationMode = 2 makes only RevocationModeIsOffline true.
    /// </summary>
    public bool RevocationModeIsNoCheck
    {
        get { return RevocationMode == 0; }
    }

    public bool RevocationModeIsOnline
    {
        get { return RevocationMode.GetValueOrDefault() == 1; }
    }

    public bool RevocationModeIsOffline
    {
        get { return RevocationMode.GetValueOrDefault() == 2; }
    }

    public bool RevocationFlagIsEndCertificateOnly
    {
        get { return RevocationFlag == 0; }
    }

    public bool RevocationFlagIsEntireChain
    {
        get { return RevocationFlag.GetValueOrDefault() == 1; }
    }

    public bool RevocationFlagIsExcludeRoot
    {
        get { return RevocationFlag.GetValueOrDefault() == 2; }
    }

}
