/*
 * Turns the per-certificate status flags of an already built X509Chain into a list of
 * ChainValidationError records. Each record carries a type string, a Critical or Warning severity,
 * a message and a recommendation. AnalyzeChainErrors is the only public entry: it walks the chain
 * elements from the end-entity certificate upward, passes each non-NoError status to
 * CategorizeChainError, and keeps every non-null result. CategorizeChainError dispatches on the
 * exact flag value to one handler per flag, with a generic fallback for the rest. Five handlers
 * can suppress an error by returning null, based on the general CertificateUsage settings, an
 * optional per-certificate SpecificCertificate override and, for expiry, the element's position:
 * the four trust and revocation-lookup handlers and the time-validity handler. All other handlers
 * always report, and the class holds no state beyond its logger.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;

    using log4net;

    using Gallerel.MonitoringAgent.WindowsServer.Models.Data;
    using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

    /// <summary>
    /// Helper class for analyzing certificate chain validation errors
    /// </summary>
    public static class CertificateChainHelper
    {
        /// <summary>
        /// One named logger shared by every static method; all output goes through the two wrappers
        /// below rather than through this field directly.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger("CertificateChainHelper");

        /// <summary>
        /// Debug logging that only outputs when debugMode is enabled
        /// </summary>
        private static void LogDebugFormat(string format, params object[] args)
        {
            // DebugFlag.DebugMode is read on every call, so a change to it takes effect at once;
            // when it is off nothing reaches log4net, even if its Debug level is enabled. Callers
            // still evaluate their arguments, such as cert.Subject, before this check.
            if (DebugFlag.DebugMode)
            {
                log.DebugFormat(format, args);
            }
        }

        /// <summary>
        /// Error logging with optional exception and stack trace
        /// </summary>
        private static void LogError(string message, Exception ex = null)
        {
            // Passing the exception as the second argument lets log4net record its type, message
            // and stack trace alongside the text; the other branch logs the message alone.
            if (ex != null)
            {
                log.Error(message, ex);
            }
            else
            {
                log.Error(message);
            }
        }
        /// <summary>
        /// Analyzes X.509 chain validation errors and categories them by type and severity
        /// </summary>
        /// <param name="chain">The X.509 certificate chain to analyze</param>
        /// <param name="settings">Certificate usage settings containing validation preferences</param>
        /// <param name="specificCertOverride">Optional specific certificate settings override</param>
        /// <returns>List of categorized chain validation errors</returns>
        public static List<ChainValidationError> AnalyzeChainErrors(X509Chain chain, Models.Settings.CertificateUsage settings, Models.Settings.SpecificCertificate specificCertOverride = null)
        {
            // Variables
            var errors = new List<ChainValidationError>();

            // Both early exits return an empty list rather than null, so callers can always
            // iterate the result. settings must not be null: it is dereferenced here, outside the
            // try block, so a null would throw to the caller instead of being logged.
            if (!settings.EnhancedChainValidation || chain == null)
            {
                return errors;
            }

            // Check for specific certificate chain validation override
            if (specificCertOverride != null && specificCertOverride.SkipChainValidation == true)
            {
                // Comparing with true means only an explicit true skips; this override wins over
                // every per-flag setting, so no status of any element is reported for that
                // certificate.
                LogDebugFormat("Skipping all chain validation for certificate due to SkipChainValidation override");
                return errors;
            }

            // An exception part way through the walk is logged and the errors gathered up to that
            // point are still returned, so the caller may receive a partial list without knowing
            // it.
            try
            {
                // .NET orders ChainElements from the end-entity certificate at index 0 toward the
                // root, so only the first element is treated as the end certificate. Every later
                // element, including the root itself, counts as intermediate for NotTimeValid
                // handling.
                var isEndCertificate = true;
                foreach (var element in chain.ChainElements)
                {
                    // Only per-element statuses are read, not chain.ChainStatus. An element can
                    // carry several statuses and the same flag can appear on several elements, so
                    // one chain may yield several entries of one type, for example
                    // RevocationUnknown for both the leaf and its issuing CA.
                    foreach (var status in element.ChainElementStatus)
                    {
                        if (status.Status == X509ChainStatusFlags.NoError)
                        {
                            continue;
                        }

                        // isEndCertificate still holds the value for the element being visited
                        // here; it is only cleared after all of that element's statuses are
                        // handled.
                        var error = CategorizeChainError(status, element, settings, specificCertOverride, isEndCertificate);
                        // A null means a setting or override suppressed this status; nothing is
                        // added in its place.
                        if (error != null)
                        {
                            errors.Add(error);
                        }
                    }
                    // Cleared unconditionally after the first element, so an end certificate with
                    // no statuses still hands the intermediate flag to the next element.
                    isEndCertificate = false;
                }
            }
            catch (Exception ex)
            {
                LogError("Error analyzing certificate chain errors", ex);
            }

            // Reached after a normal walk or a caught exception; the list is empty when every
            // status was NoError or suppressed.
            return errors;
        }

        /// <summary>
        /// Categorizes individual chain errors into user-actionable categories
        /// </summary>
        /// <param name="status">The chain status flags for this error</param>
        /// <param name="element">The certificate chain element</param>
        /// <param name="settings">Certificate usage settings</param>
        /// <param name="specificCertOverride">Optional specific certificate settings override</param>
        /// <param name="isEndCertificate">True if this is the end-entity certificate, false if intermediate</param>
        /// <returns>Categorized chain validation error or null if error should be skipped</returns>
        private static ChainValidationError CategorizeChainError(X509ChainStatus status, X509ChainElement element, Models.Settings.CertificateUsage settings, Models.Settings.SpecificCertificate specificCertOverride, bool isEndCertificate)
        {
            // AffectedCertificate is filled once here for every handler, including the CTL and
            // cyclic handlers that never receive the certificate. The handler either fills in and
            // returns this same object, or returns null and it is discarded.
            var cert = element.Certificate;
            var baseError = new ChainValidationError
            {
                AffectedCertificate = cert.Subject
            };

            // The switch compares whole values, so a status holding a combination of flags, or any
            // flag without a case here such as NotSignatureValid or ExplicitDistrust, goes to the
            // default branch.
            switch (status.Status)
            {
                // The first four cases pass settings and the override because their handlers can
                // suppress the error; NotTimeValid also takes the element position, and every
                // other case reports unconditionally.
                case X509ChainStatusFlags.UntrustedRoot:
                    return HandleUntrustedRoot(cert, baseError, settings, specificCertOverride);

                case X509ChainStatusFlags.PartialChain:
                    return HandlePartialChain(cert, baseError, settings, specificCertOverride);

                case X509ChainStatusFlags.RevocationStatusUnknown:
                    return HandleRevocationStatusUnknown(cert, baseError, settings, specificCertOverride);

                case X509ChainStatusFlags.OfflineRevocation:
                    return HandleOfflineRevocation(cert, baseError, settings, specificCertOverride);

                // CERTIFICATE STATUS ERROR HANDLERS
                case X509ChainStatusFlags.Revoked:
                    // Revocation itself is never suppressed: SkipRevocationCheck and
                    // AlertOnRevocationFailure only gate the two cases where revocation status
                    // could not be determined.
                    return HandleRevoked(cert, baseError);

                case X509ChainStatusFlags.NotTimeValid:
                    return HandleNotTimeValid(cert, baseError, settings, isEndCertificate);

                case X509ChainStatusFlags.NotTimeNested:
                    return HandleNotTimeNested(cert, baseError);

                // POLICY CONSTRAINT ERROR HANDLERS
                case X509ChainStatusFlags.InvalidNameConstraints:
                    return HandleInvalidNameConstraints(cert, baseError);

                case X509ChainStatusFlags.HasNotSupportedCriticalExtension:
                    return HandleUnsupportedCriticalExtension(cert, baseError);

                case X509ChainStatusFlags.HasExcludedNameConstraint:
                    return HandleExcludedNameConstraint(cert, baseError);

                case X509ChainStatusFlags.HasNotDefinedNameConstraint:
                    return HandleNotDefinedNameConstraint(cert, baseError);

                case X509ChainStatusFlags.HasNotPermittedNameConstraint:
                    return HandleNotPermittedNameConstraint(cert, baseError);

                case X509ChainStatusFlags.InvalidPolicyConstraints:
                    return HandleInvalidPolicyConstraints(cert, baseError);

                case X509ChainStatusFlags.InvalidBasicConstraints:
                    return HandleInvalidBasicConstraints(cert, baseError);

                // CHAIN INTEGRITY ERROR HANDLERS
                case X509ChainStatusFlags.CtlNotTimeValid:
                    // CTL flags concern the Windows trust list rather than this certificate, so
                    // these handlers build messages without a subject; AffectedCertificate still
                    // names the element on which the flag was seen.
                    return HandleCtlNotTimeValid(baseError);

                case X509ChainStatusFlags.CtlNotSignatureValid:
                    return HandleCtlNotSignatureValid(baseError);

                case X509ChainStatusFlags.NoIssuanceChainPolicy:
                    return HandleNoIssuanceChainPolicy(cert, baseError);

                case X509ChainStatusFlags.NotValidForUsage:
                    return HandleNotValidForUsage(cert, baseError);

                case X509ChainStatusFlags.Cyclic:
                    return HandleCyclic(baseError);

                case X509ChainStatusFlags.InvalidExtension:
                    return HandleInvalidExtension(cert, baseError);

                default:
                    // FALLBACK HANDLER - Handles remaining error flags with generic processing
                    return HandleDefaultError(baseError, status);
            }
        }

        /// <summary>
        /// Handles UntrustedRoot error - common self-signed root certificate issue
        /// </summary>
        private static ChainValidationError HandleUntrustedRoot(X509Certificate2 cert, ChainValidationError error, Models.Settings.CertificateUsage settings, Models.Settings.SpecificCertificate specificCertOverride)
        {
            // Check for specific certificate override first
            if (specificCertOverride != null && specificCertOverride.SkipUntrustedRootCheck == true)
            {
                // The per-certificate override is checked before the general setting; both paths
                // return null, so the order only decides which reason is written to the debug log.
                LogDebugFormat("Skipping UntrustedRoot error for '{0}' due to specific certificate SkipUntrustedRootCheck override", cert.Subject);
                return null;
            }

            // Check if UntrustedRoot alerting is disabled
            if (!settings.AlertOnUntrustedRoot)
            {
                // With AlertOnUntrustedRoot off, every untrusted root is dropped, whatever
                // AllowSelfSignedCertificates says.
                LogDebugFormat("Skipping UntrustedRoot error for '{0}' due to general AlertOnUntrustedRoot setting (disabled)", cert.Subject);
                return null;
            }

            // Severity stays Critical even when self-signed certificates are allowed; that choice
            // only changes the recommendation text below.
            error.ErrorType = "UntrustedRoot";
            error.Severity = "Critical";
            error.ErrorMessage = $"The root certificate '{cert.Subject}' is not trusted";
            // The override's value is used when the ?. and ?? chain yields a non-null value; with
            // no override object it falls back to the general setting. Example: general setting
            // false and an override set to true gives the self-signed recommendation.
            bool allowSelfSigned = specificCertOverride?.AllowSelfSignedCertificates ?? settings.AllowSelfSignedCertificates;
            error.Recommendation = allowSelfSigned
                ? "Self-signed certificates are allowed in this configuration, but consider using a proper CA for production"
                : "Install the root CA certificate in the Trusted Root Certification Authorities store";
            return error;
        }

        /// <summary>
        /// Handles PartialChain error - intermediate certificate missing
        /// </summary>
        private static ChainValidationError HandlePartialChain(X509Certificate2 cert, ChainValidationError error, Models.Settings.CertificateUsage settings, Models.Settings.SpecificCertificate specificCertOverride)
        {
            // Check for specific certificate override first
            if (specificCertOverride != null && specificCertOverride.SkipPartialChainCheck == true)
            {
                // Same order as for UntrustedRoot: SkipPartialChainCheck on the override is
                // consulted before AlertOnPartialChain, and either one suppresses the error.
                LogDebugFormat("Skipping PartialChain error for '{0}' due to specific certificate SkipPartialChainCheck override", cert.Subject);
                return null;
            }

            // Check if PartialChain alerting is disabled
            if (!settings.AlertOnPartialChain)
            {
                LogDebugFormat("Skipping PartialChain error for '{0}' due to general AlertOnPartialChain setting (disabled)", cert.Subject);
                return null;
            }

            // The message carries no subject; AffectedCertificate still records which element
            // reported the incomplete chain.
            error.ErrorType = "PartialChain";
            error.Severity = "Critical";
            error.ErrorMessage = "Cannot build complete certificate chain - missing intermediate certificate(s)";
            error.Recommendation = "Download and install the missing intermediate certificate(s) from the CA. Check the certificate's 'Authority Information Access' extension for download URLs.";
            return error;
        }

        /// <summary>
        /// Handles RevocationStatusUnknown error - CRL/OCSP not available
        /// </summary>
        private static ChainValidationError HandleRevocationStatusUnknown(X509Certificate2 cert, ChainValidationError error, Models.Settings.CertificateUsage settings, Models.Settings.SpecificCertificate specificCertOverride)
        {
            // Check for specific certificate override first
            if (specificCertOverride != null && specificCertOverride.SkipRevocationCheck == true)
            {
                // SkipRevocationCheck and AlertOnRevocationFailure are shared with
                // HandleOfflineRevocation, so one switch silences both revocation-lookup flags
                // together.
                LogDebugFormat("Skipping RevocationStatusUnknown error for '{0}' due to specific certificate SkipRevocationCheck override", cert.Subject);
                return null;
            }

            // Check if revocation failure alerting is disabled
            if (!settings.AlertOnRevocationFailure)
            {
                LogDebugFormat("Skipping RevocationStatusUnknown error for '{0}' due to general AlertOnRevocationFailure setting (disabled)", cert.Subject);
                return null;
            }

            // The type string is RevocationUnknown, not the flag name. Warning here contrasts with
            // Revoked, which is Critical: this flag only says the status could not be determined.
            error.ErrorType = "RevocationUnknown";
            error.Severity = "Warning";
            error.ErrorMessage = $"Cannot check revocation status for '{cert.Subject}' - CRL/OCSP unavailable or unreachable";
            error.Recommendation = "Verify network connectivity to CRL/OCSP endpoints, check firewall rules, or configure offline CRL distribution";
            return error;
        }

        /// <summary>
        /// Handles OfflineRevocation error - CRL/OCSP unavailable (offline)
        /// </summary>
        private static ChainValidationError HandleOfflineRevocation(X509Certificate2 cert, ChainValidationError error, Models.Settings.CertificateUsage settings, Models.Settings.SpecificCertificate specificCertOverride)
        {
            // Check for specific certificate override first
            if (specificCertOverride != null && specificCertOverride.SkipRevocationCheck == true)
            {
                LogDebugFormat("Skipping OfflineRevocation error for '{0}' due to specific certificate SkipRevocationCheck override", cert.Subject);
                return null;
            }

            // Check if revocation failure alerting is disabled
            if (!settings.AlertOnRevocationFailure)
            {
                LogDebugFormat("Skipping OfflineRevocation error for '{0}' due to general AlertOnRevocationFailure setting (disabled)", cert.Subject);
                return null;
            }

            // Reported as a separate type from RevocationUnknown even though both are gated by the
            // same settings, so an element carrying both flags yields two Warning entries.
            error.ErrorType = "OfflineRevocation";
            error.Severity = "Warning";
            error.ErrorMessage = $"Revocation check for '{cert.Subject}' could not be performed - revocation server offline";
            error.Recommendation = "Ensure CRL/OCSP servers are accessible. Consider caching CRLs or using OCSP stapling.";
            return error;
        }

        // CERTIFICATE STATUS ERROR HANDLERS

        /// <summary>
        /// Handles Revoked error - certificate has been revoked by CA
        /// </summary>
        private static ChainValidationError HandleRevoked(X509Certificate2 cert, ChainValidationError error)
        {
            // No setting or override is consulted: a revoked certificate at any position is always
            // reported as Critical once enhanced validation runs and SkipChainValidation is not
            // set.
            error.ErrorType = "Revoked";
            error.Severity = "Critical";
            error.ErrorMessage = $"Certificate '{cert.Subject}' has been REVOKED by the issuing CA - this certificate must not be used";
            error.Recommendation = "Replace this certificate immediately. Contact the CA to understand the revocation reason. DO NOT use revoked certificates.";
            return error;
        }

        /// <summary>
        /// Handles NotTimeValid error - certificate is expired or not yet valid
        /// </summary>
        private static ChainValidationError HandleNotTimeValid(X509Certificate2 cert, ChainValidationError error, Models.Settings.CertificateUsage settings, bool isEndCertificate)
        {
            // Check if this is intermediate certificate and we should ignore it
            if (!isEndCertificate && !settings.AlertOnExpiredIntermediate)
            {
                // Suppression applies only to non-end elements; an end certificate's time error is
                // always reported. Because the root is also a non-end element, turning
                // AlertOnExpiredIntermediate off hides an expired root as well.
                LogDebugFormat("Skipping NotTimeValid error for intermediate certificate '{0}' due to general AlertOnExpiredIntermediate setting (disabled)", cert.Subject);
                return null;
            }

            error.ErrorType = "NotTimeValid";
            error.Severity = "Critical";

            // X509Certificate2.NotAfter is expressed in local time, so it is compared with
            // DateTime.Now. Any time error whose NotAfter has not yet passed takes the
            // not-yet-valid branch, e.g. a certificate valid from tomorrow until next year. Dates
            // are printed as yyyy-MM-dd, so the time of day is dropped.
            if (cert.NotAfter < DateTime.Now)
            {
                error.ErrorMessage = $"Certificate '{cert.Subject}' expired on {cert.NotAfter:yyyy-MM-dd}";
                // Only the expired branch varies its advice by position; the not-yet-valid advice
                // is the same for every element.
                error.Recommendation = isEndCertificate
                    ? "Renew this certificate immediately - expired certificates will be rejected by clients"
                    : "Contact the CA to obtain an updated intermediate certificate";
            }
            else
            {
                error.ErrorMessage = $"Certificate '{cert.Subject}' is not yet valid - valid from {cert.NotBefore:yyyy-MM-dd}";
                error.Recommendation = $"Certificate cannot be used until {cert.NotBefore:yyyy-MM-dd}. Check system clock or wait until valid period begins.";
            }

            return error;
        }

        /// <summary>
        /// Handles NotTimeNested error - certificate validity doesn't nest within issuer
        /// </summary>
        private static ChainValidationError HandleNotTimeNested(X509Certificate2 cert, ChainValidationError error)
        {
            // Reported unconditionally with Warning severity; no setting or override gates this
            // flag.
            error.ErrorType = "NotTimeNested";
            error.Severity = "Warning";
            error.ErrorMessage = $"Certificate '{cert.Subject}' validity period does not nest within issuer's validity period";
            error.Recommendation = "This is unusual but may be intentional. Verify certificate issuance with CA. The certificate may expire unexpectedly if the issuer expires first.";
            return error;
        }

        // POLICY CONSTRAINT ERROR HANDLERS

        /// <summary>
        /// Handles InvalidNameConstraints error - certificate names violate name constraints
        /// </summary>
        private static ChainValidationError HandleInvalidNameConstraints(X509Certificate2 cert, ChainValidationError error)
        {
            // The name-constraint flags each get their own type string and Critical severity, and
            // none of them is gated by settings or the override.
            error.ErrorType = "InvalidNameConstraints";
            error.Severity = "Critical";
            error.ErrorMessage = $"Certificate '{cert.Subject}' violates name constraints imposed by the issuing CA";
            error.Recommendation = "Re-issue certificate from the correct CA or with a subject name that complies with CA's name constraints policy";
            return error;
        }

        /// <summary>
        /// Handles HasNotSupportedCriticalExtension error - unsupported critical extension
        /// </summary>
        private static ChainValidationError HandleUnsupportedCriticalExtension(X509Certificate2 cert, ChainValidationError error)
        {
            // ErrorType here is UnsupportedExtension, shorter than the flag name, so consumers
            // matching on type must use this string.
            error.ErrorType = "UnsupportedExtension";
            error.Severity = "Critical";
            error.ErrorMessage = $"Certificate '{cert.Subject}' contains unsupported critical extensions";
            error.Recommendation = "Certificate may not work on all systems. Re-issue without non-standard critical extensions or ensure all systems support the required extensions.";
            return error;
        }

        /// <summary>
        /// Handles HasExcludedNameConstraint error - certificate name explicitly excluded
        /// </summary>
        private static ChainValidationError HandleExcludedNameConstraint(X509Certificate2 cert, ChainValidationError error)
        {
            error.ErrorType = "ExcludedNameConstraint";
            error.Severity = "Critical";
            error.ErrorMessage = $"Certificate '{cert.Subject}' contains a name that is explicitly excluded by name constraints";
            error.Recommendation = "Re-issue certificate with a subject name that does not violate the CA's excluded name constraints";
            return error;
        }

        /// <summary>
        /// Handles HasNotDefinedNameConstraint error - certificate name not defined
        /// </summary>
        private static ChainValidationError HandleNotDefinedNameConstraint(X509Certificate2 cert, ChainValidationError error)
        {
            // The message wording is close to that of the not-permitted handler; ErrorType is what
            // tells the two apart.
            error.ErrorType = "NotDefinedNameConstraint";
            error.Severity = "Critical";
            error.ErrorMessage = $"Certificate '{cert.Subject}' contains a name that is not permitted by name constraints";
            error.Recommendation = "Re-issue certificate with a subject name that falls within the CA's permitted name constraints";
            return error;
        }

        /// <summary>
        /// Handles HasNotPermittedNameConstraint error - certificate name not permitted
        /// </summary>
        private static ChainValidationError HandleNotPermittedNameConstraint(X509Certificate2 cert, ChainValidationError error)
        {
            error.ErrorType = "NotPermittedNameConstraint";
            error.Severity = "Critical";
            error.ErrorMessage = $"Certificate '{cert.Subject}' violates permitted name constraints";
            error.Recommendation = "Re-issue certificate with correct subject alternative names (SANs) that comply with CA policy";
            return error;
        }

        /// <summary>
        /// Handles InvalidPolicyConstraints error - certificate policy constraints are invalid
        /// </summary>
        private static ChainValidationError HandleInvalidPolicyConstraints(X509Certificate2 cert, ChainValidationError error)
        {
            error.ErrorType = "InvalidPolicyConstraints";
            error.Severity = "Critical";
            error.ErrorMessage = $"Certificate '{cert.Subject}' has invalid policy constraints";
            error.Recommendation = "Review certificate policies and re-issue with valid policy constraints";
            return error;
        }

        /// <summary>
        /// Handles InvalidBasicConstraints error - CA flag or path length issues
        /// </summary>
        private static ChainValidationError HandleInvalidBasicConstraints(X509Certificate2 cert, ChainValidationError error)
        {
            // The example in the message is fixed text; the handler does not inspect the
            // certificate's basic constraints to see which rule failed.
            error.ErrorType = "InvalidBasicConstraints";
            error.Severity = "Critical";
            error.ErrorMessage = $"Certificate '{cert.Subject}' has invalid basic constraints (e.g., CA certificate used as end-entity)";
            error.Recommendation = "Ensure CA certificates have CA=TRUE and end-entity certificates have CA=FALSE. Re-issue with correct basic constraints.";
            return error;
        }

        // CHAIN INTEGRITY ERROR HANDLERS

        /// <summary>
        /// Handles CtlNotTimeValid error - certificate trust list expired or not yet valid
        /// </summary>
        private static ChainValidationError HandleCtlNotTimeValid(ChainValidationError error)
        {
            error.ErrorType = "CtlNotTimeValid";
            error.Severity = "Warning";
            error.ErrorMessage = "Certificate Trust List (CTL) is expired or not yet valid";
            error.Recommendation = "Update Windows certificate trust lists via Windows Update or manually refresh CTLs";
            return error;
        }

        /// <summary>
        /// Handles CtlNotSignatureValid error - certificate trust list signature invalid
        /// </summary>
        private static ChainValidationError HandleCtlNotSignatureValid(ChainValidationError error)
        {
            // CTL signature failure is rated Critical, while a CTL time failure in
            // HandleCtlNotTimeValid is only a Warning.
            error.ErrorType = "CtlNotSignatureValid";
            error.Severity = "Critical";
            error.ErrorMessage = "Certificate Trust List (CTL) signature is invalid";
            error.Recommendation = "CTL may be corrupted or tampered with. Update Windows or reinstall trust list from trusted source.";
            return error;
        }

        /// <summary>
        /// Handles NoIssuanceChainPolicy error - certificate chain policy cannot be built
        /// </summary>
        private static ChainValidationError HandleNoIssuanceChainPolicy(X509Certificate2 cert, ChainValidationError error)
        {
            // Rated Warning and never gated; the message names the subject, but the handler does
            // not read the certificate's policy OIDs.
            error.ErrorType = "NoIssuanceChainPolicy";
            error.Severity = "Warning";
            error.ErrorMessage = $"No valid certificate policy chain exists for '{cert.Subject}'";
            error.Recommendation = "Verify certificate policies match organizational requirements. May require re-issuance with correct policy OIDs.";
            return error;
        }

        /// <summary>
        /// Handles NotValidForUsage error - certificate is not valid for intended usage
        /// </summary>
        private static ChainValidationError HandleNotValidForUsage(X509Certificate2 cert, ChainValidationError error)
        {
            // The handler does not read the certificate's Extended Key Usage itself; the message
            // only points the reader to it.
            error.ErrorType = "NotValidForUsage";
            error.Severity = "Critical";
            error.ErrorMessage = $"Certificate '{cert.Subject}' is not valid for the requested usage (check Extended Key Usage extension)";
            error.Recommendation = "Re-issue certificate with correct key usage extensions (e.g., Server Authentication, Client Authentication, Code Signing)";
            return error;
        }

        /// <summary>
        /// Handles Cyclic error - certificate chain contains cycle or malformed chain
        /// </summary>
        private static ChainValidationError HandleCyclic(ChainValidationError error)
        {
            // ErrorType is CyclicChain, not the enum name Cyclic.
            error.ErrorType = "CyclicChain";
            error.Severity = "Critical";
            error.ErrorMessage = "Certificate chain contains a cycle (circular reference detected)";
            error.Recommendation = "Certificate hierarchy is malformed. Contact CA to resolve circular chain issue.";
            return error;
        }

        /// <summary>
        /// Handles InvalidExtension error - certificate extension is malformed or invalid
        /// </summary>
        private static ChainValidationError HandleInvalidExtension(X509Certificate2 cert, ChainValidationError error)
        {
            // Reported unconditionally as Critical; the handler does not identify which extension
            // is at fault.
            error.ErrorType = "InvalidExtension";
            error.Severity = "Critical";
            error.ErrorMessage = $"Certificate '{cert.Subject}' contains invalid or malformed extensions";
            error.Recommendation = "Re-issue certificate with valid, properly formatted extensions";
            return error;
        }

        /// <summary>
        /// FALLBACK HANDLER - Generic handler for error flags without a dedicated handler
        /// </summary>
        private static ChainValidationError HandleDefaultError(ChainValidationError error, X509ChainStatus status)
        {
            // ErrorType falls back to the enum name; for a combined flags value ToString gives a
            // comma-separated list such as "NotSignatureValid, Revoked".
            error.ErrorType = status.Status.ToString();
            // Every flag without a dedicated handler is rated Warning, whatever the flag means.
            error.Severity = "Warning";
            // StatusInformation is the platform's own description of the status; only when it is
            // null is a message built from the flag name, e.g. "Chain validation status:
            // ExplicitDistrust".
            error.ErrorMessage = status.StatusInformation ?? $"Chain validation status: {status.Status}";
            error.Recommendation = "Review certificate configuration and consult CA documentation for this error type";
            return error;
        }
    }
}
