using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings
{
    /// <summary>
    /// Settings for the certificate check; the constructor starts both lists empty so callers can
    /// add to them without a null check.
    /// </summary>
    public class CertificateUsage : BasicOptions
    {
        #region Constructors

        public CertificateUsage()
        {
            SpecificCertificate = new();
            OtherUsers = new();
        }

        #endregion

        /// <summary>
        /// Display name used for the current-user stores, alongside StoreLocationCurrentUser.
        /// </summary>
        public string CurrentUserDisplayName { get; set; }

        /// <summary>
        /// Certificates with their own thresholds, matched by IssuedTo and IssuedBy.
        /// </summary>
        public List<SpecificCertificate> SpecificCertificate { get; set; }

        /// <summary>
        /// Accounts whose user stores are read when StoreLocationOtherUsers is set; each User
        /// carries its own Enabled flag, which defaults to false.
        /// </summary>
        public List<User> OtherUsers { get; set; }

        /// <summary>
        /// When false, OtherUsers is kept but not used for the store selection.
        /// </summary>
        public bool StoreLocationOtherUsers { get; set; }

        /// <summary>
        /// Includes the CurrentUser store location; the per-store flags below name the LocalMachine
        /// stores only.
        /// </summary>
        public bool StoreLocationCurrentUser { get; set; }

        #region Certificate Security Settings
        /// <summary>
        /// Gets or sets the certificate revocation mode (Online, Offline, or NoCheck).
        /// </summary>
        public X509RevocationMode RevocationMode { get; set; }

        /// <summary>
        /// Gets or sets the certificate revocation flag (EntireChain, ExcludeRoot, or EndCertificate).
        /// </summary>
        public X509RevocationFlag RevocationFlag { get; set; }

        /// <summary>
        /// Gets or sets the minimum required RSA key size in bits.
        /// </summary>
        public int MinimumRSAKeySize { get; set; } = 2048;

        /// <summary>
        /// Gets or sets the minimum required ECC key size in bits.
        /// </summary>
        public int MinimumECCKeySize { get; set; } = 256;

        /// <summary>
        /// Gets or sets whether to alert when the certificate chain contains an untrusted root.
        /// </summary>
        public bool AlertOnUntrustedRoot { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to alert when the certificate chain is incomplete.
        /// </summary>
        public bool AlertOnPartialChain { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to alert when an intermediate certificate is expired.
        /// </summary>
        public bool AlertOnExpiredIntermediate { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to validate certificate purpose requirements.
        /// </summary>
        public bool ValidateCertificatePurpose { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to alert when a certificate is missing required key usage.
        /// </summary>
        public bool AlertOnMissingKeyUsage { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to alert when a certificate has the "Any Purpose" EKU.
        /// </summary>
        public bool AlertOnAnyPurposeEKU { get; set; } = true;

        /// <summary>
        /// Gets or sets whether web certificates must include Server Authentication EKU.
        /// </summary>
        public bool RequireServerAuthForWebCertificates { get; set; } = true;

        /// <summary>
        /// Gets or sets whether certificates used for signing must include Code Signing EKU.
        /// </summary>
        public bool RequireCodeSigningForExecutables { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to skip EKU validation for CA certificates.
        /// </summary>
        public bool SkipEKUValidationForCACertificates { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to alert when a certificate's bound entity is missing.
        /// </summary>
        public bool AlertOnMissingBoundCertificate { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to alert when a certificate's bound entity is expired.
        /// </summary>
        public bool AlertOnExpiredBoundCertificate { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to alert when a certificate does not match its intended hostnames.
        /// </summary>
        public bool AlertOnHostnameMismatch { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to alert when a certificate uses multi-level wildcards.
        /// </summary>
        public bool AlertOnMultiLevelWildcard { get; set; } = true;

        /// <summary>
        /// Gets or sets the maximum number of Subject Alternative Names (SANs) allowed.
        /// </summary>
        public int MaximumSANCount { get; set; } = 100;

        /// <summary>
        /// Gets or sets whether to detect duplicate certificates across different stores.
        /// </summary>
        public bool DetectDuplicateCertificates { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to alert when duplicate certificates share the same private key.
        /// </summary>
        public bool AlertOnDuplicatesWithPrivateKey { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to alert when duplicates exist across different certificate stores.
        /// </summary>
        public bool AlertOnDuplicatesAcrossStores { get; set; } = true;

        /// <summary>
        /// Gets or sets the maximum number of duplicate certificates allowed.
        /// </summary>
        public int MaxAllowedDuplicates { get; set; } = 1;

        /// <summary>
        /// Gets or sets whether to perform enhanced revocation checking with extended timeout.
        /// </summary>
        public bool EnhancedRevocationChecking { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to alert when a Certificate Revocation List (CRL) is expired.
        /// </summary>
        public bool AlertOnExpiredCRL { get; set; } = true;

        /// <summary>
        /// Gets or sets whether to alert when OCSP (Online Certificate Status Protocol) checks fail.
        /// </summary>
        public bool AlertOnOCSPFailure { get; set; } = true;

        /// <summary>
        /// Gets or sets the timeout threshold for OCSP/CRL revocation checks in milliseconds.
        /// </summary>
        public int OCSPTimeoutThresholdMs { get; set; } = 5000;

        /// <summary>
        /// Gets or sets whether to alert when all revocation checks fail.
        /// </summary>
        public bool AlertOnRevocationFailure { get; set; } = true;
        #endregion

        /// <summary>
        /// Gets or sets whether to include the LocalMachine certificate stores in the checks.
        /// </summary>
        /// <value>
        /// <c>true</c> if the LocalMachine stores should be checked; otherwise, <c>false</c>. The default is <see langword="false" />.
        /// </value>
        public bool StoreLocationLocalMachine { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include the LocalMachine.AddressBook certificate store in the checks.
        /// </summary>
        /// <value>
        /// <c>true</c> if the LocalMachine.AddressBook store should be checked; otherwise, <c>false</c>.
        /// </value>
        public bool AddressBook { get; set; }

        /// <summary>
        ///  Gets or sets a value indicating whether to include the LocalMachine.AuthRoot certificate store in the checks.
        /// </summary>
        /// <value>
        /// <c>true</c> if the LocalMachine.AuthRoot store should be checked; otherwise, <c>false</c>.
        /// </value>
        public bool AuthRoot { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include the LocalMachine.CertificateAuthority certificate store in the checks.
        /// </summary>
        /// <value>
        /// <c>true</c> if the LocalMachine.CertificateAuthority store should be checked; otherwise, <c>false</c>.
        /// </value>
        public bool CertificateAuthority { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include the LocalMachine.Disallowed certificate store in the checks.
        /// </summary>
        /// <value>
        /// <c>true</c> if the LocalMachine.Disallowed store should be checked; otherwise, <c>false</c>.
        /// </value>
        public bool Disallowed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include the LocalMachine.My certificate store in the checks.
        /// </summary>
        /// <value>
        /// <c>true</c> if the LocalMachine.My store should be checked; otherwise, <c>false</c>.
        /// </value>
        public bool My { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include the LocalMachine.Root certificate store in the checks.
        /// </summary>
        /// <value>
        /// <c>true</c> if the LocalMachine.Root store should be checked; otherwise, <c>false</c>.
        /// </value>
        public bool Root { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include the LocalMachine.TrustedPeople certificate store in the checks.
        /// </summary>
        /// <value>
        /// <c>true</c> if the LocalMachine.TrustedPeople store should be checked; otherwise, <c>false</c>.
        /// </value>
        public bool TrustedPeople { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include the LocalMachine.TrustedPublisher certificate store in the checks.
        /// </summary>
        /// <value>
        /// <c>true</c> if the LocalMachine.TrustedPublisher store should be checked; otherwise, <c>false</c>.
        /// </value>
        public bool TrustedPublisher { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to include the LocalMachine.WebHosting certificate store in the checks.
        /// </summary>
        /// <value>
        /// <c>true</c> if the LocalMachine.WebHosting store should be checked; otherwise, <c>false</c>.
        /// </value>
        public bool WebHosting { get; set; }

        /// <summary>
        /// Gets or Sets when to look for certificates that soon will expire.
        /// </summary>
        public int CertificateExpirationDateRange { get; set; }

        /// <summary>
        /// Gets or Sets the error threshold, in days, for when certificates in this stores are soon to expire.
        /// </summary>
        public int ErrorTimeSpan { get; set; }

        /// <summary>
        /// Gets or Sets the warning threshold, in days, for when certificates in this stores are soon to expire.
        /// </summary>
        public int WarningTimeSpan { get; set; }

        /// <summary>
        /// Gets or sets whether to monitor the health of private keys.
        /// </summary>
        public bool MonitorPrivateKeyHealth { get; set; }

        /// <summary>
        /// Gets or sets whether to alert when a certificate is missing its private key.
        /// </summary>
        public bool AlertOnMissingPrivateKey { get; set; }

        /// <summary>
        /// Gets or sets whether to alert when a certificate has an exportable private key.
        /// </summary>
        public bool AlertOnExportablePrivateKey { get; set; }

        /// <summary>
        /// Gets or sets the minimum required private key length in bits.
        /// </summary>
        public int MinimumPrivateKeyLength { get; set; } = 2048;

        /// <summary>
        /// Gets or sets whether to detect the use of weak cryptographic algorithms.
        /// </summary>
        public bool DetectWeakCryptography { get; set; }

        /// <summary>
        /// Gets or sets whether to alert on the use of SHA1 signature algorithm.
        /// </summary>
        public bool AlertOnSHA1 { get; set; }

        /// <summary>
        /// Gets or sets whether to alert on the use of MD5 signature algorithm.
        /// </summary>
        public bool AlertOnMD5 { get; set; }

        /// <summary>
        /// Gets or sets whether to alert when a public key does not meet minimum length requirements.
        /// </summary>
        public bool AlertOnWeakRSA { get; set; }

        /// <summary>
        /// Gets or sets whether to validate the certificate chain during monitoring.
        /// </summary>
        public bool EnhancedChainValidation { get; set; }

        /// <summary>
        /// Gets or sets whether self-signed certificates are allowed.
        /// </summary>
        public bool AllowSelfSignedCertificates { get; set; }

        /// <summary>
        /// Gets or sets whether to monitor certificates bound to IIS sites and application pools.
        /// </summary>
        public bool MonitorIISCertificateBindings { get; set; }

        /// <summary>
        /// Gets or sets whether to alert on certificates with excessive Subject Alternative Names (SANs).
        /// </summary>
        public bool AlertOnExcessiveSANs { get; set; }
    }
}
