/*
 * Builds the form schemas for the certificate-check settings, split into six groups: revocation,
 * private key health, weak cryptography, chain validation, certificate purpose and IIS bindings.
 * Each private method returns a new list of ISchema entries, all keyed under the
 * "CertificateUsage." prefix. Most groups open with a plain checkbox that acts as a master switch.
 * The entries after it are tied to that switch by repeating its key string in an
 * AttributeShowOnCheckbox or AttrShowRequiredMaxMinOnCheckbox. Numeric entries also carry a
 * maximum and a minimum, in that argument order, plus a required message. The methods share no
 * state, so they can be called in any order and any number of times.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    using System.Collections.Generic;

    using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
    using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
    using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
    using Gallerel.Libraries.Models.Generic.AutoFields.Types;

    public static partial class RemoteConfigJsonHelper
    {
        /// <summary>
        /// Revocation is the only group that opens with two select fields bound to no checkbox. Its
        /// master checkbox comes third and gates only the last three entries, so the mode and flag
        /// stay visible while enhanced checking is off.
        /// </summary>
        private static List<ISchema> Revocation()
        {
            // The select expressions iterate the key/value pairs of a named value table and use
            // key*1 as each option's value. In JavaScript-style evaluation that multiplication
            // turns a string key such as "2" into the number 2, so the chosen option is stored as
            // a number rather than text. The OCSP timeout is limited to 100 through 30000 ms. For
            // example, 5000 is accepted, while 50 falls below the minimum of 100. Renaming
            // "CertificateUsage.EnhancedRevocationChecking" requires changing the same string in
            // all three dependent entries, otherwise they point at a key that no longer exists.
            return new List<ISchema>
            {
                new SchemaSelect("CertificateUsage.RevocationMode", "Revocation Mode", "Controls how certificate revocation is checked. NoCheck = skip revocation checks (fastest, least secure). Offline = check using cached CRLs only (no network access). Online = check via CRL/OCSP over the network (recommended for production, slowest).", "(key*1) as value for (key,value) in $AutoField.values.X509RevocationModes"),
                new SchemaSelect("CertificateUsage.RevocationFlag", "Revocation Flag", "Which certificates to check for revocation. EndCertificateOnly = check only the end certificate (faster). EntireChain = check all certificates in chain (most thorough). ExcludeRoot = check all except root CA (recommended - balances security and performance).", "(key*1) as value for (key,value) in $AutoField.values.X509RevocationFlags"),
                new SchemaInput("CertificateUsage.EnhancedRevocationChecking", FieldType.checkbox, "Enhanced Revocation Checking", "When checked, enables advanced revocation monitoring with detailed CRL/OCSP diagnostics. This master switch controls all sub-options below (Alert on Expired CRL, Alert on OCSP Failure, OCSP Timeout). When unchecked, revocation diagnostics are disabled regardless of sub-option settings."),
                new SchemaInputAttrMsgs("CertificateUsage.AlertOnExpiredCRL", FieldType.checkbox, "Alert on Expired CRL", "Generate alerts when Certificate Revocation List (CRL) is past its NextUpdate date", 
                    new AttributeShowOnCheckbox("CertificateUsage.EnhancedRevocationChecking"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.AlertOnOCSPFailure", FieldType.checkbox, "Alert on OCSP Responder Failure", "Generate alerts when Online Certificate Status Protocol (OCSP) responder is unavailable or unreachable", 
                    new AttributeShowOnCheckbox("CertificateUsage.EnhancedRevocationChecking"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.OCSPTimeoutThresholdMs", FieldType.number, "OCSP Timeout Threshold (ms)", "Alert if OCSP response takes longer than this threshold in milliseconds (default: 5000ms = 5 seconds)", 
                    new AttrShowRequiredMaxMinOnCheckbox("CertificateUsage.EnhancedRevocationChecking", 30000L, 100L),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "OCSP timeout threshold is required" }),
            };
        }

        /// <summary>
        /// Private key health follows the master-plus-dependents layout: one gating checkbox, two
        /// alert checkboxes and one numeric threshold. Every dependent names
        /// "CertificateUsage.MonitorPrivateKeyHealth" as its controlling checkbox.
        /// </summary>
        private static List<ISchema> PrivateKeyHealth()
        {
            // The minimum key length is bounded to 1024 through 16384 bits. A value of 2048
            // passes, while 512 is rejected as below the minimum. The help text also gives 256 as
            // a typical ECDSA figure, yet 256 would fail this field's lower bound of 1024. Anyone
            // changing the bounds must keep the range quoted in the description text in step with
            // the numbers passed here.
            return new List<ISchema>
            {
                new SchemaInput("CertificateUsage.MonitorPrivateKeyHealth", FieldType.checkbox, "Monitor Private Key Health", "When checked, monitors private key presence, accessibility, and security posture for certificates"),
                new SchemaInputAttrMsgs("CertificateUsage.AlertOnMissingPrivateKey", FieldType.checkbox, "Alert on Missing Private Key (Personal/My Store Only)", "Generate ERROR alert when a certificate in the Personal/My store does not have an associated private key. This check applies to: (1) Local Machine → Personal (My) store if monitored, (2) Agent Service Account → Personal (My) store if monitored, (3) Impersonated Users → Personal (My) stores if monitored. Root CA and intermediate CA certificates are excluded as they don't require private keys. At least one Personal/My store must be enabled in Store Name (Folders) or User Accounts tabs.", 
                    new AttributeShowOnCheckbox("CertificateUsage.MonitorPrivateKeyHealth"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.AlertOnExportablePrivateKey", FieldType.checkbox, "Alert on Exportable Private Key (Security Risk)", "Generate WARNING alert when a private key is marked as exportable (applies to all stores). Exportable keys can be stolen and represent a security risk.", 
                    new AttributeShowOnCheckbox("CertificateUsage.MonitorPrivateKeyHealth"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.MinimumPrivateKeyLength", FieldType.number, "Minimum Private Key Length (bits)", "Generate WARNING alert when key length is below this value (applies to all stores) - recommended: 2048 for RSA, 256 for ECDSA (valid range: 1024-16384)", 
                    new AttrShowRequiredMaxMinOnCheckbox("CertificateUsage.MonitorPrivateKeyHealth", 16384L, 1024L),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Minimum key length is required" }),
            };
        }

        /// <summary>
        /// Weak cryptography has one master checkbox followed by three alert checkboxes and two
        /// numeric minimums. RSA and ECC sizes are bounded separately because their usual key sizes
        /// sit in very different ranges.
        /// </summary>
        private static List<ISchema> WeakCryptography()
        {
            // RSA sizes are limited to 1024 through 16384 bits, and ECC sizes to 160 through 521
            // bits. For example, 3072 is valid for RSA but would exceed the ECC maximum of 521.
            // 256 is valid for ECC but falls under the RSA minimum of 1024. Both numeric fields
            // depend on "CertificateUsage.DetectWeakCryptography", the same key as the three alert
            // checkboxes.
            return new List<ISchema>
            {
                new SchemaInput("CertificateUsage.DetectWeakCryptography", FieldType.checkbox, "Detect Weak Cryptography", "When checked, monitors certificate signature algorithms and public key strength to detect deprecated or insecure cryptographic standards"),
                new SchemaInputAttrMsgs("CertificateUsage.AlertOnMD5", FieldType.checkbox, "Alert on MD5 Signatures", "Generate ERROR alert when a certificate uses the MD5 hash algorithm which is cryptographically broken and insecure (applies to all stores)", 
                    new AttributeShowOnCheckbox("CertificateUsage.DetectWeakCryptography"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.AlertOnSHA1", FieldType.checkbox, "Alert on SHA-1 Signatures", "Generate WARNING/ERROR alert when a certificate uses the deprecated SHA-1 hash algorithm. ERROR if issued after 2017-01-01, WARNING if issued before (applies to all stores)", 
                    new AttributeShowOnCheckbox("CertificateUsage.DetectWeakCryptography"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.AlertOnWeakRSA", FieldType.checkbox, "Alert on Weak RSA Keys", "Generate ERROR alert when RSA public key size is below the minimum threshold - modern browsers reject RSA keys < 2048 bits (applies to all stores)", 
                    new AttributeShowOnCheckbox("CertificateUsage.DetectWeakCryptography"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.MinimumRSAKeySize", FieldType.number, "Minimum RSA Public Key Size (bits)", "Alert when RSA public key size is below this value (applies to all stores) - NIST recommendation: 2048 bits minimum, 3072 bits recommended (valid range: 1024-16384)", 
                    new AttrShowRequiredMaxMinOnCheckbox("CertificateUsage.DetectWeakCryptography", 16384L, 1024L),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Minimum RSA key size is required" }),
                new SchemaInputAttrMsgs("CertificateUsage.MinimumECCKeySize", FieldType.number, "Minimum ECC Public Key Size (bits)", "Alert when ECC (Elliptic Curve) public key size is below this value (applies to all stores) - NIST recommendation: 256 bits minimum (valid range: 160-521)", 
                    new AttrShowRequiredMaxMinOnCheckbox("CertificateUsage.DetectWeakCryptography", 521L, 160L),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "Minimum ECC key size is required" }),
            };
        }

        /// <summary>
        /// Chain validation has no numeric fields. All five dependents are checkboxes shown only
        /// when "CertificateUsage.EnhancedChainValidation" is checked.
        /// </summary>
        private static List<ISchema> ChainValidation()
        {
            // The revocation-failure checkbox here belongs to the chain validation switch, not to
            // the revocation group's master checkbox. Its help text refers to the RevocationMode
            // select from the revocation group, so both groups must stay consistent when either is
            // edited. The self-signed option is described as lowering severity rather than turning
            // alerts off.
            return new List<ISchema>
            {
                new SchemaInput("CertificateUsage.EnhancedChainValidation", FieldType.checkbox, "Enhanced Chain Validation", "When checked, performs detailed certificate chain validation with categorized error reporting and actionable recommendations"),
                new SchemaInputAttrMsgs("CertificateUsage.AlertOnUntrustedRoot", FieldType.checkbox, "Alert on Untrusted Root Certificates", "Generate alerts when the root CA certificate is not in the Trusted Root Certification Authorities store", 
                    new AttributeShowOnCheckbox("CertificateUsage.EnhancedChainValidation"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.AlertOnPartialChain", FieldType.checkbox, "Alert on Partial Chains (Missing Intermediates)", "Generate alerts when intermediate CA certificates are missing from the chain - this is a common configuration error", 
                    new AttributeShowOnCheckbox("CertificateUsage.EnhancedChainValidation"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.AlertOnExpiredIntermediate", FieldType.checkbox, "Alert on Expired Intermediate Certificates", "Generate alerts when intermediate CA certificates in the chain have expired", 
                    new AttributeShowOnCheckbox("CertificateUsage.EnhancedChainValidation"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.AlertOnRevocationFailure", FieldType.checkbox, "Alert on Revocation Check Failures", "Generate alerts when revocation status cannot be determined (CRL/OCSP unavailable). This applies when RevocationMode is set to Online or Offline and the revocation data cannot be retrieved.", 
                    new AttributeShowOnCheckbox("CertificateUsage.EnhancedChainValidation"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.AllowSelfSignedCertificates", FieldType.checkbox, "Allow Self-Signed Certificates (Dev/Test)", "Reduce alert severity for self-signed certificates - useful in development/test environments where self-signed certs are expected", 
                    new AttributeShowOnCheckbox("CertificateUsage.EnhancedChainValidation"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
            };
        }

        /// <summary>
        /// The certificate purpose group holds one master checkbox and five dependent checkboxes,
        /// all referring to "CertificateUsage.ValidateCertificatePurpose".
        /// </summary>
        private static List<ISchema> CertificatePurpose()
        {
            // The object identifiers in the help text, such as 2.5.29.37.0 for Any Purpose and
            // 1.3.6.1.5.5.7.3.1 for Server Authentication, appear only as explanatory text. This
            // schema does not check or store them. The web and code-signing requirements are
            // described as detected from store location and naming patterns.
            return new List<ISchema>
            {
                new SchemaInput("CertificateUsage.ValidateCertificatePurpose", FieldType.checkbox, "Validate Certificate Purpose & EKU", "When checked, validates that certificates have appropriate Enhanced Key Usage (EKU) extensions and Key Usage flags"),
                new SchemaInputAttrMsgs("CertificateUsage.AlertOnMissingKeyUsage", FieldType.checkbox, "Alert on Missing Key Usage Extension", "Generate WARNING alert when a certificate lacks the Key Usage extension - this may cause compatibility issues with some applications", 
                    new AttributeShowOnCheckbox("CertificateUsage.ValidateCertificatePurpose"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.AlertOnAnyPurposeEKU", FieldType.checkbox, "Alert on 'Any Purpose' EKU (Security Risk)", "Generate WARNING alert when a certificate uses the 'Any Purpose' EKU (2.5.29.37.0) which is overly permissive and violates the principle of least privilege", 
                    new AttributeShowOnCheckbox("CertificateUsage.ValidateCertificatePurpose"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.RequireServerAuthForWebCertificates", FieldType.checkbox, "Require Server Auth EKU for Detected Web Certificates", "When enabled, alerts if a certificate appears to be for web/SSL use (Personal store + private key + web naming patterns) but lacks Server Authentication EKU (1.3.6.1.5.5.7.3.1). Auto-detects based on store location and naming.", 
                    new AttributeShowOnCheckbox("CertificateUsage.ValidateCertificatePurpose"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.RequireCodeSigningForExecutables", FieldType.checkbox, "Require Code Signing EKU for Detected Code Signing Certificates", "When enabled, alerts if a certificate appears to be for code signing (contains 'Code Signing' in name) but lacks Code Signing EKU (1.3.6.1.5.5.7.3.3). Auto-detects based on naming patterns.", 
                    new AttributeShowOnCheckbox("CertificateUsage.ValidateCertificatePurpose"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.SkipEKUValidationForCACertificates", FieldType.checkbox, "Skip EKU Validation for CA Certificates (Root/Intermediate)", "When enabled, skips Key Usage extension checks for certificates in Root or CA stores. CA certificates don't typically have end-entity EKUs and this prevents false warnings.", 
                    new AttributeShowOnCheckbox("CertificateUsage.ValidateCertificatePurpose"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
            };
        }

        /// <summary>
        /// The IIS binding group has one master checkbox and three dependents. Its help text ties
        /// expiration alerts to Warning/Error TimeSpan thresholds that this group neither defines
        /// nor bounds.
        /// </summary>
        private static List<ISchema> IISCertificateBindings()
        {
            // Each dependent checkbox names "CertificateUsage.MonitorIISCertificateBindings" as
            // its controlling key, so all three are hidden together when the master switch is off.
            // The hostname help text mentions wildcard names such as *.example.com as an
            // explanation only. Nothing in this schema validates a hostname.
            return new List<ISchema>
            {
                new SchemaInput("CertificateUsage.MonitorIISCertificateBindings", FieldType.checkbox, "Monitor IIS Certificate Bindings", "When checked, cross-references IIS HTTPS bindings with installed certificates. Requires IIS to be installed on the monitored server. Gracefully skips if IIS is not detected. Uses the existing Warning/Error TimeSpan thresholds for expiration alerts."),
                new SchemaInputAttrMsgs("CertificateUsage.AlertOnMissingBoundCertificate", FieldType.checkbox, "Alert on Missing Bound Certificate (Orphaned Binding)", "Generate ERROR alert when an IIS HTTPS binding references a certificate that does not exist in the certificate store. This indicates a broken HTTPS configuration that will fail at runtime.", 
                    new AttributeShowOnCheckbox("CertificateUsage.MonitorIISCertificateBindings"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.AlertOnExpiredBoundCertificate", FieldType.checkbox, "Alert on Expired Bound Certificate", "Generate ERROR/WARNING alert when a certificate bound to an IIS HTTPS site is expired or expiring soon. Uses the existing Warning/Error TimeSpan thresholds configured in the General tab.", 
                    new AttributeShowOnCheckbox("CertificateUsage.MonitorIISCertificateBindings"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
                new SchemaInputAttrMsgs("CertificateUsage.AlertOnHostnameMismatch", FieldType.checkbox, "Alert on Hostname Mismatch", "Generate WARNING alert when the IIS binding hostname does not match the certificate's Subject or Subject Alternative Names (SAN). Supports wildcard certificates (*.example.com).", 
                    new AttributeShowOnCheckbox("CertificateUsage.MonitorIISCertificateBindings"),
                    new Libraries.Models.Generic.AutoFields.Messages.MessageRequired { Required = "" }),
            };
        }
    }
}
