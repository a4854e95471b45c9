/*
 * Evaluates IIS HTTPS bindings and turns them into monitoring resources. BuildBindings takes
 * bindings grouped by thumbprint and stamps each with its key. It copies in data from the group's
 * collected certificates and gives each a name, then EvaluateBinding sets EvaluationStatus and
 * EvaluationLogText on it. The same binding objects are changed in place and returned.
 * ConvertToResources later reads those fields from the server entry's IISBindings to build
 * Resource objects, and GetActions supplies the single Details action. Evaluation works in tiers:
 * a missing HTTPS binding first, then a missing certificate, then expiry, hostname and self-signed
 * findings, where any Error outranks every Warning.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.WindowsServer.Models;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Action = Gallerel.Libraries.Models.Generic.Mustache.Actions.Action;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using log4net;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;

/// <summary>
/// Builds, evaluates and converts IIS HTTPS binding resources (<see cref="WindowsServerCategories.IISBinding"/>).
/// </summary>
public static class IISBindingHelper
{
    /// <summary>
    /// Used for a build summary that is written only when DebugFlag.DebugMode is set.
    /// </summary>
    private static readonly ILog _log = LogManager.GetLogger(typeof(IISBindingHelper));

    /// <summary>
    /// Builds the list of IIS binding resources for one group by combining the resolved bindings (per thumbprint) with the
    /// already-collected certificate summaries and evaluating each binding against the configured <see cref="IISBindingOptions"/> and <see cref="CertificateUsage"/> thresholds.
    /// </summary>
    /// <param name="group">Current group configuration.</param>
    /// <param name="certificateUsages">Certificate summaries collected for the group (used to report whether the bound certificate still exists).</param>
    /// <param name="bindingsByThumbprint">Resolved IIS bindings keyed by certificate thumbprint.</param>
    /// <returns>All evaluated IIS binding resources for the group.</returns>
    internal static List<Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding> BuildBindings(GroupConfiguration group, List<Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate> certificateUsages, Dictionary<string, List<Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding>> bindingsByThumbprint)
    {
        // Starts empty and is returned unchanged when there is nothing to evaluate, so callers
        // never receive null.
        var resources = new List<Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding>();

        if (bindingsByThumbprint == null || bindingsByThumbprint.Count == 0)
        {
            return resources;
        }

        // Without group binding options, a default IISBindingOptions is used, so evaluation always
        // runs with some set of alert flags.
        var options = group?.IISOptions?.Bindings ?? new IISBindingOptions();
        // May be null; EvaluateExpiry then skips all expiry checks, because no day thresholds
        // exist to compare against.
        var certificateUsage = group?.CertificateUsage;

        // Built once per call and shared by every binding, keyed case-insensitively by thumbprint.
        var certificateLookup = BuildCertificateLookup(certificateUsages);

        foreach (var entry in bindingsByThumbprint)
        {
            // A null dictionary key becomes an empty string, and bindings under it are then
            // treated as having no assigned certificate.
            var thumbprint = entry.Key ?? string.Empty;
            var bindings = entry.Value;

            foreach (var binding in bindings ?? Enumerable.Empty<Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding>())
            {
                if (binding == null)
                {
                    continue;
                }

                // The dictionary key overwrites whatever Thumbprint the binding carried. This must
                // happen before enrichment, because the lookup uses this value.
                binding.Thumbprint = string.IsNullOrEmpty(thumbprint) ? string.Empty : thumbprint;

                // Must run before EvaluateBinding, which relies on CertificateFound, expiry data
                // and the self-signed flag set here.
                EnrichWithCertificateSummary(binding, certificateLookup);

                binding.ResourceName = BuildResourceName(binding);

                // Writes EvaluationStatus and EvaluationLogText directly onto the same binding
                // object that is added to the result.
                EvaluateBinding(binding, options, certificateUsage);

                resources.Add(binding);
            }
        }

        if (DebugFlag.DebugMode)
        {
            _log.DebugFormat("Built {0} IIS binding resource(s) for group '{1}'.", resources.Count, group?.Name ?? "Unknown");
        }

        return resources;
    }

    /// <summary>
    /// Converts collected IIS binding resources into Monitor API <see cref="Resource"/> instances.
    /// </summary>
    /// <param name="group">Current monitored group.</param>
    /// <param name="windowsServer">Current monitored server containing collected IIS bindings.</param>
    /// <param name="generalError">If true, marks all resources with a general error status.</param>
    /// <returns>Converted IIS binding resources.</returns>
    internal static IEnumerable<Resource> ConvertToResources(GroupConfiguration group, Gallerel.MonitoringAgent.WindowsServer.Models.WindowsServerEntry windowsServer, bool generalError)
    {
        var resources = new List<Resource>();

        // A server with no collected bindings yields an empty list rather than null.
        if (windowsServer?.IISBindings == null || windowsServer.IISBindings.Count == 0)
        {
            return resources;
        }

        foreach (var binding in windowsServer.IISBindings)
        {
            var resource = new Resource
            {
                CategoryId = WindowsServerCategories.IISBinding,
                ApplicationId = windowsServer.ApplicationId,
                Name = string.IsNullOrWhiteSpace(binding.ResourceName) ? BuildResourceName(binding) : binding.ResourceName,
                Description = BuildResourceDescription(binding),
                StatusCode = binding.EvaluationStatus,
                LogText = binding.EvaluationLogText ?? string.Empty
            };

            // Runs after StatusCode and LogText are filled in, so nothing later in this method
            // overwrites what SetGeneralError changes.
            PerformanceHelper.SetGeneralError(generalError, resource);

            resources.Add(resource);
        }

        return resources;
    }

    internal static void EvaluateBinding(Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding binding, IISBindingOptions options, CertificateUsage certificateUsage)
    {
        // Options are checked first, strictly in tiers. Each of the first two tiers returns early,
        // so only one of its messages can ever appear.
        options = options ?? new IISBindingOptions();

        // Checked before the missing-certificate tier: a binding with no HTTPS binding usually
        // also has no thumbprint and no certificate found, so it would otherwise be reported as a
        // missing certificate.
        if (IsMissingHttpsBinding(binding))
        {
            if (options.AlertOnMissingHttpsBinding)
            {
                binding.EvaluationStatus = ResourceStatusCode.Warning;
                binding.EvaluationLogText = ComposeLogText(
                    "The IIS web site has no HTTPS binding configured. Traffic to this site cannot use TLS until an HTTPS binding is added.",
                    binding.MismatchReason);
                return;
            }

            // With AlertOnMissingHttpsBinding off, a site without HTTPS is reported as OK rather
            // than left unevaluated.
            SetHealthy(binding);
            return;
        }

        if (IsMissingCertificate(binding))
        {
            if (options.AlertOnMissingBoundCertificate)
            {
                // A failed metadata read is reported as a Warning rather than an Error, because
                // the certificate may well exist and only its hash could not be read.
                if (IsCertificateMetadataUnavailable(binding))
                {
                    binding.EvaluationStatus = ResourceStatusCode.Warning;
                    binding.EvaluationLogText = ComposeLogText(
                        "The IIS HTTPS binding has no valid certificate assigned or the referenced certificate is unavailable in the certificate store. HTTPS will fail for this binding until a valid certificate is assigned.",
                        "IIS reported an HTTPS binding, but certificate hash metadata could not be read from WMI for this endpoint. Verify IIS SSL binding metadata access and re-run collection.");
                    return;
                }

                // The detail text prefers MismatchReason. Otherwise it tells apart an empty
                // thumbprint (nothing assigned) from a thumbprint that is not in the lookup. In
                // the first case ComposeLogText appends "Detail: No certificate is assigned…",
                // since that text contains neither of the phrases that would suppress it.
                binding.EvaluationStatus = ResourceStatusCode.Error;
                binding.EvaluationLogText = ComposeLogText(
                    "The IIS HTTPS binding has no valid certificate assigned or the referenced certificate is unavailable in the certificate store. HTTPS will fail for this binding until a valid certificate is assigned.",
                    string.IsNullOrWhiteSpace(binding.MismatchReason)
                        ? (string.IsNullOrWhiteSpace(binding.Thumbprint)
                            ? "No certificate is assigned to this HTTPS binding."
                            : "Certificate with thumbprint '" + binding.Thumbprint + "' was not found in the monitored certificate stores for this group.")
                        : binding.MismatchReason);
                return;
            }

            SetHealthy(binding);
            return;
        }

        // Unlike the tiers above, these checks add to a list and do not return early, so several
        // problems can be reported together in one log text.
        var findings = new List<(ResourceStatusCode status, string message)>();

        EvaluateExpiry(binding, options, certificateUsage, findings);
        EvaluateHostnameMismatch(binding, options, findings);

        // Self-signed certificate: valid for dev/test but not trusted by clients — surface as Warning (not Error).
        if (binding.IsSelfSignedCertificate)
        {
            findings.Add((ResourceStatusCode.Warning, "The IIS HTTPS binding is using a self-signed certificate (issuer matches subject). This is valid for dev/test, but it is not issued by a trusted CA and should be replaced for production use."));
        }

        ApplyFindings(binding, findings);
    }

    private static void EvaluateExpiry(Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding binding, IISBindingOptions options, CertificateUsage certificateUsage, List<(ResourceStatusCode status, string message)> findings)
    {
        // Expiry is judged only for certificates found in the lookup. Bindings whose certificate
        // was not found never get an expiry finding, even if a date is present.
        if (!options.AlertOnExpiredBoundCertificate || !binding.CertificateFound || certificateUsage == null)
        {
            return;
        }

        var daysUntilExpiry = binding.CertificateDaysUntilExpiry;

        // HasExpired always means Error, whatever the thresholds are. For example, with
        // ErrorTimeSpan 7 and WarningTimeSpan 30, 5 days left gives Error, 20 gives Warning and 30
        // gives nothing, because both comparisons are strict.
        if (binding.CertificateHasExpired || daysUntilExpiry < certificateUsage.ErrorTimeSpan)
        {
            findings.Add((ResourceStatusCode.Error, BuildExpiryMessage(binding)));
            return;
        }

        if (daysUntilExpiry < certificateUsage.WarningTimeSpan)
        {
            findings.Add((ResourceStatusCode.Warning, BuildExpiryMessage(binding)));
        }
    }

    private static void EvaluateHostnameMismatch(Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding binding, IISBindingOptions options, List<(ResourceStatusCode status, string message)> findings)
    {
        if (!options.AlertOnHostnameMismatch)
        {
            return;
        }

        // Relies on the collector writing MatchType as the text "Mismatch"; the comparison ignores
        // case.
        if (string.Equals(binding.MatchType, "Mismatch", StringComparison.OrdinalIgnoreCase))
        {
            findings.Add((ResourceStatusCode.Error, ComposeLogText(
                "The certificate assigned to this IIS HTTPS binding does not match the binding hostname. Clients may receive certificate name-mismatch warnings.",
                binding.MismatchReason)));
        }
    }

    /// <summary>
    /// Only the highest severity is kept. An expiry Warning alongside a hostname Error gives status
    /// Error with only the Error text, and the Warning message is dropped.
    /// </summary>
    private static void ApplyFindings(Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding binding, List<(ResourceStatusCode status, string message)> findings)
    {
        var errors = findings
            .Where(f => f.status == ResourceStatusCode.Error)
            .Select(f => f.message)
            .ToList();

        if (errors.Count > 0)
        {
            binding.EvaluationStatus = ResourceStatusCode.Error;
            // Several messages of the same severity are joined with " | " into one log line.
            binding.EvaluationLogText = string.Join(" | ", errors);
            return;
        }

        var warnings = findings
            .Where(f => f.status == ResourceStatusCode.Warning)
            .Select(f => f.message)
            .ToList();

        if (warnings.Count > 0)
        {
            binding.EvaluationStatus = ResourceStatusCode.Warning;
            binding.EvaluationLogText = string.Join(" | ", warnings);
            return;
        }

        // With no findings, the binding is reported OK.
        SetHealthy(binding);
    }

    private static void SetHealthy(Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding binding)
    {
        binding.EvaluationStatus = ResourceStatusCode.OK;
        binding.EvaluationLogText = "The IIS HTTPS binding is correctly configured with a valid, matching certificate.";
    }

    private static bool IsMissingCertificate(Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding binding)
    {
        var thumbprintPresent = !string.IsNullOrWhiteSpace(binding?.Thumbprint);
        // A binding counts as missing its certificate when MatchType is "Missing", or when no
        // certificate was found and there is no thumbprint. A binding with a thumbprint that is
        // not in the lookup only counts when MatchType says "Missing".
        return string.Equals(binding.MatchType, "Missing", StringComparison.OrdinalIgnoreCase) ||
               (!binding.CertificateFound && !thumbprintPresent);
    }

    /// <summary>
    /// IIS reported an HTTPS binding but the certificate hash could not be resolved (typically a WMI/IIS metadata access error, not an actual missing certificate).
    /// The mismatch reason flowing through distinguishes this case so it is reported as a warning rather than an error.
    /// </summary>
    private static bool IsCertificateMetadataUnavailable(Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding binding)
    {
        // Detects the case by a case-insensitive substring in MismatchReason, so it depends on the
        // exact wording of that reason text.
        return !string.IsNullOrWhiteSpace(binding?.MismatchReason)
               && binding.MismatchReason.IndexOf("metadata is unavailable from IIS WMI", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private static bool IsMissingHttpsBinding(Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding binding)
    {
        return string.Equals(binding.MatchType, "MissingHttpsBinding", StringComparison.OrdinalIgnoreCase);
    }

    private static string BuildExpiryMessage(Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding binding)
    {
        // The "u" format with the invariant culture gives a sortable timestamp ending in "Z". When
        // no date is set, the message shows "Unknown".
        var validTo = binding.CertificateValidToDateTime.HasValue
            ? binding.CertificateValidToDateTime.Value.ToString("u", CultureInfo.InvariantCulture)
            : "Unknown";

        if (binding.CertificateHasExpired)
        {
            return "The certificate bound to this IIS HTTPS binding expired on " + validTo + ". Renew and re-bind the certificate.";
        }

        // Uses the whole-day count from EnrichWithCertificateSummary. The count can be 0 or
        // negative when HasExpired is false but the date is already close or past.
        return string.Format(
            "The certificate bound to this IIS HTTPS binding expires on {0} ({1} day(s) remaining). Plan renewal.",
            validTo,
            binding.CertificateDaysUntilExpiry);
    }

    /// <summary>
    /// Combines a top-level (actionable) headline with its underlying explanation, skipping the append when the detail
    /// adds nothing new so log text stays readable.
    /// </summary>
    private static string ComposeLogText(string headline, string detail)
    {
        // A null or blank detail returns the headline exactly as given, not trimmed.
        if (string.IsNullOrWhiteSpace(detail))
        {
            return headline;
        }

        var headlineTrimmed = (headline ?? string.Empty).Trim();
        var detailTrimmed = (detail ?? string.Empty).Trim();

        // Skip appending the detail when it is the same text, ignoring case.
        if (string.Equals(headlineTrimmed, detailTrimmed, StringComparison.OrdinalIgnoreCase))
        {
            return headline;
        }

        // Lowercased copies are used only for the phrase checks below; the text that is returned
        // keeps its original casing.
        var headlineLower = headlineTrimmed.ToLowerInvariant();
        var detailLower = detailTrimmed.ToLowerInvariant();

        // Skip when both cover the same topic without adding materially new information.
        var bothCertificateMissing =
            headlineLower.Contains("certificate") && detailLower.Contains("certificate") &&
            (headlineLower.Contains("no valid certificate") || headlineLower.Contains("no certificate")) &&
            (detailLower.Contains("no certificate configured") || detailLower.Contains("certificate is unavailable"));

        // The detail phrase "https binding configured" also matches any detail containing "no
        // https binding configured", so the first detail test adds nothing beyond the second.
        var bothHttpsBindingMissing =
            headlineLower.Contains("https binding") && detailLower.Contains("https binding") &&
            (headlineLower.Contains("has no https binding") || headlineLower.Contains("no https binding")) &&
            (detailLower.Contains("no https binding configured") || detailLower.Contains("https binding configured"));

        if (bothCertificateMissing || bothHttpsBindingMissing)
        {
            return headline;
        }

        // Anything not suppressed above is appended after a literal " Detail: " separator.
        return headline + " Detail: " + detail;
    }

    /// <summary>Builds a thumbprint -> certificate-summary lookup from the already-collected <c>Certificate</c> entries.</summary>
    private static Dictionary<string, Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate> BuildCertificateLookup(List<Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate> certificateUsages)
    {
        // Case-insensitive keys let a thumbprint from IIS match one from the certificate store
        // even when their letter case differs.
        var lookup = new Dictionary<string, Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate>(StringComparer.OrdinalIgnoreCase);

        if (certificateUsages == null)
        {
            return lookup;
        }

        foreach (var certificate in certificateUsages)
        {
            // Null entries and entries without a thumbprint are skipped, so they can never match a
            // binding.
            if (certificate == null || string.IsNullOrEmpty(certificate.Thumbprint))
            {
                continue;
            }

            // Keep the first match per thumbprint.
            if (!lookup.ContainsKey(certificate.Thumbprint))
            {
                lookup[certificate.Thumbprint] = certificate;
            }
        }

        return lookup;
    }

    private static void EnrichWithCertificateSummary(Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding binding, Dictionary<string, Gallerel.MonitoringAgent.WindowsServer.Models.Data.Certificate> certificatesByThumbprint)
    {
        // When nothing is found, only CertificateFound is reset. The other certificate fields keep
        // whatever values the binding already had.
        if (string.IsNullOrEmpty(binding.Thumbprint) || !certificatesByThumbprint.TryGetValue(binding.Thumbprint, out var certificate) || certificate == null)
        {
            binding.CertificateFound = false;
            return;
        }

        binding.CertificateFound = true;

        // Self-signed = subject is also the issuer. Such certificates are valid for dev/test but not trusted by clients.
        binding.IsSelfSignedCertificate = !string.IsNullOrWhiteSpace(certificate.SubjectSimpleName) &&
                                           !string.IsNullOrWhiteSpace(certificate.IssuerSimpleName) &&
                                           string.Equals(certificate.SubjectSimpleName, certificate.IssuerSimpleName, StringComparison.OrdinalIgnoreCase);

        binding.CertificateFriendlyName = certificate.FriendlyName;
        binding.CertificateSubject = certificate.SubjectSimpleName;
        binding.CertificateIssuer = certificate.IssuerSimpleName;
        binding.CertificateStoreLocation = certificate.CertificateStoreLocation.ToString();
        binding.CertificateStoreName = certificate.StoreName;
        binding.CertificateValidToDateTime = certificate.ValidToDateTime;
        binding.CertificateHasExpired = certificate.HasExpired;
        // Uses local time and rounds down. A certificate valid for 10.5 more days gives 10, and
        // one that lapsed 0.3 days ago gives -1.
        binding.CertificateDaysUntilExpiry = (int)Math.Floor((certificate.ValidToDateTime - DateTime.Now).TotalDays);
    }

    internal static string BuildResourceName(Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding binding)
    {
        // Despite its name, this variable holds the site name; the network host comes from
        // GetHostDisplay.
        var host = string.IsNullOrWhiteSpace(binding.SiteName) ? "Unknown Site" : binding.SiteName;

        // Bindings with no HTTPS binding have no host or port, so they get a fixed suffix instead.
        if (IsMissingHttpsBinding(binding))
        {
            return host + " - no HTTPS binding";
        }

        // For example, site "Shop" with no hostname or IP address on port 443 gives "Shop -
        // *:443".
        return string.Format("{0} - {1}:{2}", host, GetHostDisplay(binding), binding.Port);
    }

    private static string BuildResourceDescription(Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding binding)
    {
        if (IsMissingHttpsBinding(binding))
        {
            // Unlike BuildResourceName, a blank SiteName is not replaced here, so the quotes can
            // end up empty.
            return "IIS web site '" + binding.SiteName + "' has no HTTPS binding configured";
        }

        // UsesSNI only adds a suffix to the description; the resource name does not depend on it.
        var sniSuffix = binding.UsesSNI ? " (SNI)" : string.Empty;
        return string.Format("IIS HTTPS binding on site '{0}' for {1}:{2}{3}", binding.SiteName, GetHostDisplay(binding), binding.Port, sniSuffix);
    }

    /// <summary>
    /// Prefers the hostname, then the IP address, and falls back to "*" when both are blank.
    /// </summary>
    private static string GetHostDisplay(Gallerel.MonitoringAgent.WindowsServer.Models.Data.IISCertificateBinding binding)
    {
        if (!string.IsNullOrWhiteSpace(binding.Hostname))
        {
            return binding.Hostname;
        }

        if (!string.IsNullOrWhiteSpace(binding.IPAddress))
        {
            return binding.IPAddress;
        }

        return "*";
    }

    /// <summary>
    /// Base actions for IIS binding resources.
    /// </summary>
    internal static IEnumerable<Libraries.Models.Generic.Mustache.Actions.Action> GetActions(List<Field> defaultFields)
    {
        return new List<Libraries.Models.Generic.Mustache.Actions.Action>
        {
            new()
            {
                // Parsed from a constant, so every call returns the same ActionId for the Details
                // action.
                ActionId = Guid.Parse("1E7C9A34-2B58-4D61-8F3A-9C0E5B7D4126"),
                Name = "Details",
                DisplayName = "Details",
                Description = "Show details about this IIS HTTPS binding and its certificate assignment",
                Method = "GET",
                Fields = defaultFields
            }
        };
    }
}
