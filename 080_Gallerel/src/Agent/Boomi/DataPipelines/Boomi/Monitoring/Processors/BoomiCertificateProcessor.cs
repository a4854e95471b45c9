/*
 * Keeps an in-memory set of certificate monitoring resources in step with incoming Boomi
 * monitoring messages. ProcessAsync routes each message: a collection-complete signal only sets a
 * flag, a delete message removes an entry, and an orphaned-configuration message yields an
 * Unavailable entry. Any other message becomes a resource whose status comes from the days left
 * until expiry, measured against thresholds read from the current agent settings. AddOrUpdate and
 * HandleResourceDeletion share two dictionaries that must change together with Resources: one maps
 * the name/application/category key to the stored Resource, and the other maps a resource id
 * string to that key.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Models;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Agent.Boomi.Settings.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Processors;

public class BoomiCertificateProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly ILogger<BoomiCertificateProcessor> _logger;
    private readonly IOptionsMonitor<AgentSettingsModel> _settingsMonitor;

    public SourceType HandledType => SourceType.Certificate;
    public bool InitialProsessingComplete { get; private set; }
    public ResourceCollection Resources { get; } = new();

    /// <summary>
    /// Maps each stored resource's (Name, Application, CategoryId) key to the instance currently
    /// held in Resources, so AddOrUpdate and deletion can reach the exact object to replace or
    /// remove.
    /// </summary>
    private readonly Dictionary<ResourceKey, Resource> _resourceIndex = new();
    /// <summary>
    /// Maps resource id strings built by ResourceIdHelper to the key above, letting a delete
    /// message that carries only a ResourceId locate its entry without rebuilding name or
    /// application.
    /// </summary>
    private readonly Dictionary<string, ResourceKey> _resourceIdIndex = new();

    public BoomiCertificateProcessor(
        CategoryTypeService categoryTypes,
        ILogger<BoomiCertificateProcessor> logger,
        IOptionsMonitor<AgentSettingsModel> settingsMonitor)
    {
        _categoryTypes = categoryTypes;
        _logger = logger;
        _settingsMonitor = settingsMonitor;
    }

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // Every exception from routing or resource building is swallowed below, so one bad message
        // never faults the returned task; for example, a certificate message lacking AccountName
        // makes GetResource throw, is logged, and leaves the stored resources unchanged.
        try
        {
            // Handle initial collection complete signal
            if (message.BoomiMonitoringType?.InitialCollectionComplete == true)
            {
                // Only the flag changes; nothing is added to or removed from Resources for this
                // message.
                InitialProsessingComplete = true;
                _logger.LogDebug("Boomi Certificate: Initial processing complete flag set");
                return Task.CompletedTask;
            }

            // Delete is tested before the orphaned flag, so a message marked both ways is handled
            // as a delete and never stored.
            if (message.BoomiMonitoringType is not null && message.BoomiMonitoringType.Delete)
            {
                HandleResourceDeletion(message);
            }
            else if (message.BoomiMonitoringType is not null && message.BoomiMonitoringType.IsOrphanedCertificateConfig)
            {
                // Handle orphaned certificate configurations
                var (resource, resourceId) = GetOrphanedCertificateResource(message, token);
                AddOrUpdate(resource, resourceId);
            }
            else if (message.BoomiMonitoringType is not null)
            {
                var (resource, resourceId) = GetResource(message, token);
                AddOrUpdate(resource, resourceId);
            }
            else
            {
                // Such a message is logged and dropped with no change to the tracked resources.
                _logger.LogWarning("Received message with null BoomiMonitoringType");
            }
        }
        catch (Exception ex)
        {
            // FAIL-SAFE: Log error and continue processing other resources
            var certificateName = message?.BoomiMonitoringType?.Certificate?.CertificateName
                ?? message?.BoomiMonitoringType?.OrphanedCertificateConfig?.CertificateName
                ?? "unknown";
            var accountName = message?.BoomiMonitoringType?.AccountName ?? "unknown";

            // The null-conditional chains let this handler run even when message itself is null,
            // in which case the first property access above throws and both names are logged as
            // unknown.
            _logger.LogError(ex,
                "Error processing Certificate resource '{ResourceName}' from Account '{AccountName}' - skipping this resource and continuing.",
                certificateName, accountName);
            // Do NOT throw - continue processing other resources
        }

        return Task.CompletedTask;
    }

    private void HandleResourceDeletion(MonitorUnionType message)
    {
        // Safe access: message.BoomiMonitoringType is guaranteed non-null by caller
        // but defensive null check added for consistency with other processors
        var boomiType = message.BoomiMonitoringType;
        if (boomiType is null)
        {
            _logger.LogWarning("Received deletion message with null BoomiMonitoringType");
            return;
        }

        // Try ResourceId-based lookup first (preferred method)
        if (!string.IsNullOrEmpty(boomiType.ResourceId))
        {
            // Both lookups must succeed. A ResourceId that is present but not indexed only logs at
            // debug level, and the method then returns without trying the name-based fallback.
            if (_resourceIdIndex.TryGetValue(boomiType.ResourceId, out var key)
                && _resourceIndex.TryGetValue(key, out var resource))
            {
                // Resources and both indexes are updated in the same step so a later AddOrUpdate
                // cannot find a stale key pointing at a removed instance.
                Resources.Remove(resource);
                _resourceIndex.Remove(key);
                _resourceIdIndex.Remove(boomiType.ResourceId);

                _logger.LogInformation(
                    "Boomi: Removed Certificate '{ResourceName}' (ResourceId: {ResourceId})",
                    key.Name, boomiType.ResourceId);
            }
            else
            {
                _logger.LogDebug(
                    "Boomi: Certificate with ResourceId '{ResourceId}' not found in index",
                    boomiType.ResourceId);
            }

            return;
        }

        // Fallback: try optional properties
        if (boomiType.Certificate is not null && boomiType.AccountName is not null)
        {
            var cert = boomiType.Certificate;
            var categoryId = _categoryTypes.DeployedCertificate.CategoryId;
            // The key here has to match the one GetResource builds, which falls back to "Unknown
            // Certificate". A certificate with neither a name nor an id is therefore matched under
            // that same default name.
            var certificateName = cert.CertificateName ?? cert.CertificateId ?? "Unknown Certificate";
            // Example: account Main with environment Test gives Main/Test/Certificates; a null or
            // empty environment gives Main/Certificates, the same rule GetResource applies.
            var appName = string.IsNullOrEmpty(cert.EnvironmentName)
                ? $"{boomiType.AccountName}/Certificates"
                : $"{boomiType.AccountName}/{cert.EnvironmentName}/Certificates";

            var resourceKey = new ResourceKey(certificateName, appName, categoryId);

            if (_resourceIndex.TryGetValue(resourceKey, out var resource))
            {
                Resources.Remove(resource);
                _resourceIndex.Remove(resourceKey);
                // The id is rebuilt from the same account id, environment and fallback name that
                // GetResource passes to ResourceIdHelper.ForCertificate, so the matching id entry
                // is dropped as well.
                var resourceId = ResourceIdHelper.ForCertificate(
                    boomiType.AccountId,
                    cert.EnvironmentName,
                    certificateName);
                _resourceIdIndex.Remove(resourceId);

                _logger.LogInformation(
                    "Boomi: Removed Certificate '{ResourceName}' from Application '{ApplicationName}'",
                    certificateName, appName);
                return;
            }
        }

        // Reached when no ResourceId was sent and either the certificate data was incomplete or
        // nothing is stored under the rebuilt key.
        _logger.LogWarning(
            "Received deletion message but could not identify Certificate resource to delete");
    }

    /// <summary>
    /// Builds a fresh Resource for a deployed certificate plus the id it is indexed under;
    /// ProcessAsync stores both through AddOrUpdate. Missing Certificate or AccountName throws,
    /// which ProcessAsync catches and logs.
    /// </summary>
    private (Resource, string) GetResource(MonitorUnionType message, CancellationToken token)
    {
        // GetResource is only called when BoomiMonitoringType is set
        var boomiType = message.BoomiMonitoringType;
        if (boomiType.Certificate is null || boomiType.AccountName is null)
            throw new InvalidOperationException("GetResource called with incomplete Boomi Certificate data");

        var cert = boomiType.Certificate;
        var categoryId = _categoryTypes.DeployedCertificate.CategoryId;
        // Status depends on the current time and settings, so the same certificate sent again
        // later can move from Success to Warning to Error.
        var (healthCode, statusMessage) = EvaluateExpirationThreshold(cert, boomiType.AccountName);
        var logText = BuildLogText(cert, statusMessage);
        // The name falls back to the certificate id, then to a fixed placeholder; it feeds both
        // the index key and the resource id, which is why deletion repeats the same fallback.
        var resourceName = cert.CertificateName ?? cert.CertificateId ?? "Unknown Certificate";

        // Application name is "<AccountName>/<Environment>/Certificates" for environment-specific certificates
        // or "<AccountName>/Certificates" for account-wide certificates
        var appName = string.IsNullOrEmpty(cert.EnvironmentName)
            ? $"{boomiType.AccountName}/Certificates"
            : $"{boomiType.AccountName}/{cert.EnvironmentName}/Certificates";

        // ErrorCode is 1 only for Error status; Warning and Success both carry 0. A null
        // CertificateId leaves Description as the bare prefix.
        var resource = new Resource
        {
            Application = appName,
            ApplicationDescription = $"Boomi Account: {boomiType.AccountName}",
            CategoryId = categoryId,
            Name = resourceName,
            Description = $"Certificate ID: {cert.CertificateId}",
            StatusCode = healthCode,
            LogText = logText,
            ErrorCode = healthCode is ResourceStatusCodeDto.Error ? 1 : 0
        };

        // Generate ResourceId using standard helper
        var resourceId = ResourceIdHelper.ForCertificate(
            boomiType.AccountId,
            cert.EnvironmentName,
            resourceName);

        return (resource, resourceId);
    }

    /// <summary>
    /// Creates an UNAVAILABLE resource for a certificate configuration where the actual certificate no longer exists in Boomi
    /// This resource serves as an indicator that the configuration needs review
    /// </summary>
    private (Resource, string) GetOrphanedCertificateResource(MonitorUnionType message, CancellationToken token)
    {
        // Only called when IsOrphanedCertificateConfig is true
        var boomiType = message.BoomiMonitoringType;
        // Missing data throws here, and ProcessAsync catches and logs it; the null test must come
        // before reading Value below.
        if (boomiType.OrphanedCertificateConfig is null || boomiType.AccountName is null)
            throw new InvalidOperationException("GetOrphanedCertificateResource called with incomplete orphaned certificate data");

        // Deconstructs into the certificate name and environment that the leftover configuration
        // still refers to.
        var (certificateName, environmentName) = boomiType.OrphanedCertificateConfig.Value;
        var categoryId = _categoryTypes.DeployedCertificate.CategoryId;

        // Build status message explaining the orphaned configuration
        var statusMessage = string.IsNullOrEmpty(environmentName)
            ? $"Certificate-specific configuration exists for '{certificateName}', but this certificate no longer exists in Boomi. Consider removing this configuration."
            : $"Certificate-specific configuration exists for '{certificateName}' in environment '{environmentName}', but this certificate no longer exists in Boomi. Consider removing this configuration.";

        // Application name follows same pattern as regular certificates
        var appName = string.IsNullOrEmpty(environmentName)
            ? $"{boomiType.AccountName}/Certificates"
            : $"{boomiType.AccountName}/{environmentName}/Certificates";

        // Name and Application follow the regular certificate pattern under the same category, so
        // an orphaned entry has the same index key a live certificate with that name, environment
        // and account would have, and AddOrUpdate replaces one with the other.
        var resource = new Resource
        {
            Application = appName,
            ApplicationDescription = $"Boomi Account: {boomiType.AccountName}",
            CategoryId = categoryId,
            Name = certificateName,
            Description = "Orphaned certificate configuration",
            StatusCode = ResourceStatusCodeDto.Unavailable,
            LogText = statusMessage,
            ErrorCode = 1
        };

        _logger.LogWarning(
            "Created UNAVAILABLE resource for orphaned certificate configuration: '{CertificateName}' in environment '{EnvironmentName}' for account '{AccountName}'",
            certificateName, environmentName, boomiType.AccountName);

        // Generate ResourceId using standard helper for orphaned certificates
        var resourceId = ResourceIdHelper.ForOrphanedCertificate(
            boomiType.AccountId,
            environmentName,
            certificateName);

        // The returned id comes from ResourceIdHelper.ForOrphanedCertificate rather than
        // ForCertificate, so an id-based delete must carry an id built by that same helper to find
        // this entry.
        return (resource, resourceId);
    }

    /// <summary>
    /// Checks run in a fixed order (expired, then error threshold, then warning threshold) and the
    /// first match wins. With 60/30 thresholds, an expiry 45.7 days away truncates to 45, passes
    /// the error check (45 &gt; 30) and returns Warning; 20 days returns Error, and 90 days returns
    /// Success with an empty message.
    /// </summary>
    private (ResourceStatusCodeDto, string) EvaluateExpirationThreshold(DeployedExpiredCertificate certificate, string accountName)
    {
        var now = DateTimeOffset.UtcNow;
        // The int cast truncates toward zero, so a certificate that expired 12 hours ago gives
        // -0.5 and then 0, is not counted as expired, and with a non-negative error threshold
        // falls into the error branch with an "expires on" message; only 24 or more hours past
        // expiry reaches the expired branch.
        var daysUntilExpiration = (int)(certificate.ExpirationDate - now).TotalDays;

        // Get certificate-specific thresholds (if any) or fall back to account-level defaults
        var (warningDays, errorDays) = GetCertificateSpecific(certificate, accountName);

        // Check if certificate has already expired
        if (daysUntilExpiration < 0)
        {
            var logMessage = $"Certificate expired on {certificate.ExpirationDate:yyyy-MM-dd}";
            _logger.LogError(
                "Certificate '{CertificateName}' has expired: DaysExpired={DaysExpired}",
                certificate.CertificateName, Math.Abs(daysUntilExpiration));
            return (ResourceStatusCodeDto.Error, logMessage);
        }

        // Check error threshold
        if (daysUntilExpiration <= errorDays)
        {
            var logMessage = $"Certificate expires on {certificate.ExpirationDate:yyyy-MM-dd}";
            _logger.LogError(
                "Certificate '{CertificateName}' expires within error threshold: DaysUntilExpiration={Days}, ErrorThreshold={ErrorDays}",
                certificate.CertificateName, daysUntilExpiration, errorDays);
            return (ResourceStatusCodeDto.Error, logMessage);
        }

        // Check warning threshold
        if (daysUntilExpiration <= warningDays)
        {
            var logMessage = $"Certificate expires on {certificate.ExpirationDate:yyyy-MM-dd}";
            _logger.LogWarning(
                "Certificate '{CertificateName}' expires within warning threshold: DaysUntilExpiration={Days}, WarningThreshold={WarningDays}",
                certificate.CertificateName, daysUntilExpiration, warningDays);
            return (ResourceStatusCodeDto.Warning, logMessage);
        }

        // Certificate is healthy
        return (ResourceStatusCodeDto.Success, string.Empty);
    }

    /// <summary>
    /// Settings are read through CurrentValue on every call, so thresholds come from whatever value
    /// the options monitor holds when this certificate is processed.
    /// </summary>
    private (int WarningDays, int ErrorDays) GetCertificateSpecific(DeployedExpiredCertificate certificate, string accountName)
    {
        // Get current settings
        var settings = _settingsMonitor.CurrentValue;

        // Find the account in settings
        var account = settings.Monitoring.Accounts.FirstOrDefault(a => a.Name == accountName);
        // Account names match exactly here (ordinal, case-sensitive), unlike the case-insensitive
        // certificate match below; an unmatched account gets fixed defaults of 60 warning days and
        // 30 error days.
        if (account is null)
        {
            _logger.LogWarning(
                "Account '{AccountName}' not found in settings - using default certificate thresholds",
                accountName);
            return (60, 30);
        }

        // Check for certificate-specific thresholds
        var specificThreshold = account.CertificateSpecific?.FirstOrDefault(ct =>
            // Match by certificate name (case-insensitive)
            string.Equals(ct.Name, certificate.CertificateName, StringComparison.OrdinalIgnoreCase) &&
            // If environment is specified in threshold, match it too (otherwise applies to all environments)
            (string.IsNullOrEmpty(ct.EnvironmentName) ||
             string.Equals(ct.EnvironmentName, certificate.EnvironmentName, StringComparison.OrdinalIgnoreCase)));

        // FirstOrDefault keeps the first match in list order, so an entry without an environment
        // listed ahead of an environment-specific one for the same name wins for every
        // environment. Each field falls back to the account value on its own; for example,
        // WarningDays 90 with no ErrorDays yields (90, account error days). A null
        // CertificateSpecific list also lands on account defaults.
        if (specificThreshold is not null)
        {
            // Apply certificate-specific overrides where provided, otherwise use account defaults
            var warningDays = specificThreshold.WarningDays ?? account.CertificateWarningDays;
            var errorDays = specificThreshold.ErrorDays ?? account.CertificateErrorDays;

            _logger.LogDebug(
                "Using certificate-specific thresholds for '{CertificateName}': Warning={WarningDays} days, Error={ErrorDays} days",
                certificate.CertificateName, warningDays, errorDays);

            return (warningDays, errorDays);
        }

        // Use account-level defaults
        _logger.LogDebug(
            "Using account-level certificate thresholds for '{CertificateName}': Warning={WarningDays} days, Error={ErrorDays} days",
            certificate.CertificateName, account.CertificateWarningDays, account.CertificateErrorDays);

        return (account.CertificateWarningDays, account.CertificateErrorDays);
    }

    /// <summary>
    /// Returns the status message as is, so a Success certificate ends up with an empty LogText.
    /// </summary>
    private string BuildLogText(DeployedExpiredCertificate certificate, string statusMessage)
    {
        // Return only the status/health message, not the full XML representation
        return statusMessage;
    }

    /// <summary>
    /// Upserts by the name/application/category key. An existing entry is swapped by reference, so
    /// only the exact indexed instance in Resources is replaced, and both indexes then point at the
    /// new instance; a repeated message for the same certificate therefore replaces its entry
    /// instead of adding a second one.
    /// </summary>
    private void AddOrUpdate(Resource resource, string resourceId)
    {
        var resourceKey = new ResourceKey(resource.Name, resource.Application, resource.CategoryId);

        // Lookup existing resource by key using index (O(1) lookup)
        if (_resourceIndex.TryGetValue(resourceKey, out var existingResource))
        {
            // Replace existing resource by reference
            Resources.AddOrReplace(resource, r => ReferenceEquals(r, existingResource));

            // Update indexes
            _resourceIndex[resourceKey] = resource;
            // The id entry is written on every call, so an id-based delete works whichever message
            // last stored this key.
            _resourceIdIndex[resourceId] = resourceKey;

            _logger.LogDebug("Updated Certificate resource: Name='{Name}', Account='{Account}', Status={Status}",
                resource.Name, resource.Application, resource.StatusCode);
        }
        else
        {
            // Add new resource
            Resources.Add(resource);

            // Update indexes
            _resourceIndex[resourceKey] = resource;
            _resourceIdIndex[resourceId] = resourceKey;

            _logger.LogDebug("Added NEW Certificate resource: Name='{Name}', Account='{Account}', Status={Status}",
                resource.Name, resource.Application, resource.StatusCode);
        }
    }
}
