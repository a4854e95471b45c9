/*
 * Builds certificate view models and saves certificate expiry thresholds for subscriptions held in
 * the agent settings. Both view model methods follow the same path. The application name is split
 * into a subscription and a resource group, and the certificate is read from Azure through a
 * manager built on a per-subscription connection. Its fields are then flattened into an anonymous
 * object, with empty or false defaults for anything that could not be read. Azure read failures
 * are only logged, so a model is still returned, while failures in resolving the application name
 * are logged and rethrown. EditThresholdsAsync checks the day counts, writes them onto the
 * subscription's Certificates section and persists the settings through the protected settings
 * service.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.Certificates;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service for Certificate actions.
/// Consumes Gallerel.Libraries.Azure NuGet package for Azure operations.
/// </summary>
public class CertificateActionService : ICertificateActionService
{
    private readonly ILogger<CertificateActionService> _logger;
    /// <summary>
    /// Creates the per-subscription connections used for the certificate read and, through
    /// AzureLocationHelper, for the region name lookup.
    /// </summary>
    private readonly IAzureApiConnectionFactory _connectionFactory;
    /// <summary>
    /// Read at call time, so each call works on the settings value current at that moment.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;
    /// <summary>
    /// Turns a subscription's display name and ID into the subscription name shown in both view
    /// models.
    /// </summary>
    private readonly ISubscriptionDisplayNameCache _subscriptionDisplayNameCache;
    /// <summary>
    /// Gives portal URLs, first from the application name and then from the certificate's resource
    /// ID.
    /// </summary>
    private readonly IAzurePortalLinkService _portalLinkService;
    /// <summary>
    /// Persists the whole settings object after thresholds change.
    /// </summary>
    private readonly ISaveProtectedSettingsService _saveProtectedSettingsService;

    /// <summary>
    /// Initializes a new instance of the <see cref="CertificateActionService"/> class.
    /// </summary>
    public CertificateActionService(
        ILogger<CertificateActionService> logger,
        IAzureApiConnectionFactory connectionFactory,
        IOptionsMonitor<AgentSettingsModel> settings,
        ISubscriptionDisplayNameCache subscriptionDisplayNameCache,
        IAzurePortalLinkService portalLinkService,
        ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        _logger = logger;
        _connectionFactory = connectionFactory;
        _settings = settings;
        _subscriptionDisplayNameCache = subscriptionDisplayNameCache;
        _portalLinkService = portalLinkService;
        _saveProtectedSettingsService = saveProtectedSettingsService;
    }

    /// <summary>
    /// Gets detailed information about a Certificate.
    /// </summary>
    public Task<CertificateDetailsResult> GetDetailsAsync(
        string certificateId,
        string subscriptionId,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Getting details for Certificate '{CertificateId}' (subscription: {SubscriptionId})", certificateId, subscriptionId);

        // A null or whitespace ID returns a failed result whose ID is an empty string rather than
        // null.
        if (string.IsNullOrWhiteSpace(certificateId))
        {
            return Task.FromResult(CertificateDetailsResult.Failed(
                certificateId ?? string.Empty,
                "Certificate ID is required",
                "The certificateId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(CertificateDetailsResult.Failed(
                certificateId,
                "Subscription ID is required",
                "The subscriptionId parameter cannot be null or empty."));
        }

        _logger.LogWarning(
            "Get details operation not yet implemented - awaiting Gallerel.Libraries.Azure integration");

        return Task.FromResult(CertificateDetailsResult.Failed(
            certificateId,
            $"Get details operation for Certificate '{certificateId}' is not yet implemented",
            "This feature requires Gallerel.Libraries.Azure integration. See prd.md section 7."));
    }

    /// <summary>
    /// Gets a typed view model containing all Certificate details for display in a view.
    /// </summary>
    public Task<object> GetDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug(
            "Getting Certificate details view model for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        // The outer try covers name resolution and model building; its catch logs an error and
        // rethrows.
        try
        {
            // This runs outside the inner try, so anything thrown while resolving the application
            // name reaches the outer catch and no default model is produced.
            var (subscription, resourceGroupName) = ResolveCertificateApplication(applicationName);

            var certConfig = subscription?.Certificates;
            // The flag is true only when no Certificates section exists. The edit model sets the
            // same flag to a constant false.
            bool certificatesDisabled = certConfig == null;
            // With no Certificates section the limits fall back to 14 warning days and 7 error
            // days.
            int warningLimit = certConfig?.WarningLimit ?? 14;
            int errorLimit = certConfig?.ErrorLimit ?? 7;
            // The configured Description only feeds notesContentDefault; the model's notesContent
            // is always empty.
            string notesContentDefault = certConfig?.Description ?? string.Empty;

            // The URL from the application name is kept unless the certificate lookup below yields
            // a non-null URL.
            string portalUrl = _portalLinkService.GetResourcePortalUrl(applicationName) ?? string.Empty;
            // These locals keep their empty or false values when the subscription is null, the
            // certificate is not found, or the Azure read throws, so the model always has every
            // field.
            string hostingPlanName = string.Empty;
            string resolvedResourceGroup = resourceGroupName;

            string issuer = string.Empty;
            string createdOn = string.Empty;
            string expiresOn = string.Empty;
            string subjectName = string.Empty;
            string thumbprint = string.Empty;
            bool valid = false;
            string[] hostNames = [];
            object[] tagsAsObjects = [];

            // Azure failures are isolated here: they are logged as a warning and the method still
            // returns a model built from the defaults above.
            try
            {
                if (subscription != null)
                {
                    // A new connection and manager are built on every call; nothing from the
                    // certificate read is cached in this class.
                    var connection = _connectionFactory.CreateForSubscription(subscription);
                    var certificateManager = new Libraries.Azure.Managers.AppServices.Certificates.CertificateManager(
                        connection, subscription.SubscriptionId);
                    // Looks up the certificate by the resource group parsed from the application
                    // name and the resource name as passed in.
                    var certificate = certificateManager.GetCertificate(resourceGroupName, resourceName);

                    if (certificate != null)
                    {
                        // The coalesce keeps the application-based URL when no URL can be built
                        // from the certificate ID.
                        portalUrl = _portalLinkService.GetResourcePortalUrl(certificate.Id) ?? portalUrl;
                        // hostingPlanName gets the region's display name. AzureLocationHelper
                        // returns the raw region name when the lookup fails or finds no match, and
                        // returns an empty location unchanged.
                        hostingPlanName = AzureLocationHelper.GetLocationDisplayName(
                            _connectionFactory, _logger, subscription, certificate.Location ?? string.Empty);
                        // The resource group reported by Azure replaces the parsed one when
                        // present.
                        resolvedResourceGroup = certificate.ResourceGroupName ?? resourceGroupName;

                        issuer = certificate.Properties?.Issuer ?? string.Empty;
                        // When Properties is null the whole expression is null and becomes an
                        // empty string; otherwise the date is written with a 24-hour clock and
                        // seconds, year first.
                        createdOn = certificate.Properties?.IssueDate.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty;
                        expiresOn = certificate.Properties?.ExpirationDate.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty;
                        subjectName = certificate.Properties?.SubjectName ?? string.Empty;
                        thumbprint = certificate.Properties?.Thumbprint ?? string.Empty;
                        // A missing Properties object counts as not valid.
                        valid = certificate.Properties?.Valid ?? false;
                        // A missing Properties or HostNames collection gives an empty array.
                        hostNames = certificate.Properties?.HostNames?.ToArray() ?? [];
                        // Tags are sorted by key in descending order, so keys "app", "env",
                        // "owner" come out as "owner", "env", "app". Each tag becomes an object
                        // with Key and Value, and null Tags gives an empty array.
                        tagsAsObjects = certificate.Tags?
                            .OrderByDescending(t => t.Key)
                            .Select(t => (object)new { Key = t.Key, Value = t.Value })
                            .ToArray() ?? [];
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to fetch Azure Certificate details for {ResourceName}", resourceName);
            }

            // The property names are what the view reads. name repeats subjectName, and the limit
            // defaults repeat the limits. daysUntilExpiration, notesContent and the expire fields
            // are always empty, and hasPrivateKey and isSelfSigned are always false.
            return Task.FromResult<object>(new
            {
                resourceName,
                resourceType = "Certificate",
                portalUrl,
                typeImageFileName = "fa-certificate",
                environment = string.Empty,
                subscriptionId = subscription?.SubscriptionId ?? string.Empty,
                subscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                tenantId = subscription?.TenantId ?? string.Empty,
                hostingPlanName,
                resourceGroupName = resolvedResourceGroup,
                name = subjectName,
                issuer,
                createdOn,
                expiresOn = expiresOn,
                subjectName,
                thumbprint,
                daysUntilExpiration = string.Empty,
                notesContent = string.Empty,
                valid,
                hasPrivateKey = false,
                isSelfSigned = false,
                autoRenewSettingsJson = string.Empty,
                expireSoonPercent = string.Empty,
                expireNowPercent = string.Empty,
                expireNowTitle = string.Empty,
                hostNames,
                certificatesDisabled,
                warningLimit,
                errorLimit,
                warningLimitDefault = warningLimit,
                errorLimitDefault = errorLimit,
                notesContentDefault,
                tags = tagsAsObjects
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Error getting Certificate details view model for {ResourceName}", resourceName);
            // The method is not async, so the rethrown exception reaches the caller directly
            // instead of as a faulted task.
            throw;
        }
    }

    /// <summary>
    /// Gets a typed view model for Certificate editing with Certificates configuration values.
    /// </summary>
    public Task<object> GetEditViewModelAsync(
        string resourceName,
        string applicationName,
        CancellationToken cancellationToken = default)
    {
        _logger.LogDebug(
            "Getting Certificate edit view model for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        try
        {
            // Same resolution as the details model; a failure here skips the inner try and is
            // rethrown.
            var (subscription, resourceGroupName) = ResolveCertificateApplication(applicationName);

            var certConfig = subscription?.Certificates;
            bool certificatesDisabled = false;
            int warningLimit = certConfig?.WarningLimit ?? 14;
            int errorLimit = certConfig?.ErrorLimit ?? 7;
            string notesContentDefault = certConfig?.Description ?? string.Empty;

            string portalUrl = _portalLinkService.GetResourcePortalUrl(applicationName) ?? string.Empty;
            string hostingPlanName = string.Empty;
            string resolvedResourceGroup = resourceGroupName;

            string issuer = string.Empty;
            string createdOn = string.Empty;
            string expiresOn = string.Empty;
            string subjectName = string.Empty;
            string thumbprint = string.Empty;
            bool valid = false;
            object[] tagsAsObjects = [];

            // Same isolation as the details model: Azure failures leave the defaults in place and
            // are logged as warnings.
            try
            {
                if (subscription != null)
                {
                    var connection = _connectionFactory.CreateForSubscription(subscription);
                    var certificateManager = new Libraries.Azure.Managers.AppServices.Certificates.CertificateManager(
                        connection, subscription.SubscriptionId);
                    var certificate = certificateManager.GetCertificate(resourceGroupName, resourceName);

                    if (certificate != null)
                    {
                        portalUrl = _portalLinkService.GetResourcePortalUrl(certificate.Id) ?? portalUrl;
                        hostingPlanName = AzureLocationHelper.GetLocationDisplayName(
                            _connectionFactory, _logger, subscription, certificate.Location ?? string.Empty);
                        resolvedResourceGroup = certificate.ResourceGroupName ?? resourceGroupName;

                        issuer = certificate.Properties?.Issuer ?? string.Empty;
                        createdOn = certificate.Properties?.IssueDate.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty;
                        expiresOn = certificate.Properties?.ExpirationDate.ToString("yyyy-MM-dd HH:mm:ss") ?? string.Empty;
                        subjectName = certificate.Properties?.SubjectName ?? string.Empty;
                        thumbprint = certificate.Properties?.Thumbprint ?? string.Empty;
                        valid = certificate.Properties?.Valid ?? false;
                        tagsAsObjects = certificate.Tags?
                            .OrderByDescending(t => t.Key)
                            .Select(t => (object)new { Key = t.Key, Value = t.Value })
                            .ToArray() ?? [];
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to fetch Azure Certificate edit details for {ResourceName}", resourceName);
            }

            // Built like the details model, but without hostNames, notesContent and the expire
            // percent and title fields.
            return Task.FromResult<object>(new
            {
                resourceName,
                resourceType = "Certificate",
                portalUrl,
                typeImageFileName = "fa-certificate",
                environment = string.Empty,
                subscriptionId = subscription?.SubscriptionId ?? string.Empty,
                subscriptionName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription?.DisplayName, subscription?.SubscriptionId),
                tenantId = subscription?.TenantId ?? string.Empty,
                hostingPlanName,
                resourceGroupName = resolvedResourceGroup,
                name = subjectName,
                issuer,
                createdOn,
                expiresOn = expiresOn,
                subjectName,
                thumbprint,
                daysUntilExpiration = string.Empty,
                valid,
                hasPrivateKey = false,
                isSelfSigned = false,
                autoRenewSettingsJson = string.Empty,
                certificatesDisabled,
                notesContentDefault,
                warningLimit,
                errorLimit,
                warningLimitDefault = warningLimit,
                errorLimitDefault = errorLimit,
                tags = tagsAsObjects
            });
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Error getting Certificate edit view model for {ResourceName}", resourceName);
            // As in the details model, the exception reaches the caller directly rather than as a
            // faulted task.
            throw;
        }
    }

    /// <summary>
    /// Saves thresholds for a Certificate.
    /// </summary>
    public Task<CertificateEditResult> EditThresholdsAsync(
        string certificateId,
        string subscriptionId,
        int warningDaysThreshold,
        int errorDaysThreshold,
        string? description = null,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Editing thresholds for Certificate '{CertificateId}' (subscription: {SubscriptionId}, warning: {WarningDays}, error: {ErrorDays})",
            certificateId, subscriptionId, warningDaysThreshold, errorDaysThreshold);

        // Checks run in order and the first one that fails returns, so an empty ID is reported
        // even when the thresholds are also invalid.
        if (string.IsNullOrWhiteSpace(certificateId))
        {
            return Task.FromResult(CertificateEditResult.Failed(
                certificateId ?? string.Empty,
                "Certificate ID is required",
                "The certificateId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionId))
        {
            return Task.FromResult(CertificateEditResult.Failed(
                certificateId,
                "Subscription ID is required",
                "The subscriptionId parameter cannot be null or empty."));
        }

        // Zero is accepted for either threshold.
        if (warningDaysThreshold < 0)
        {
            return Task.FromResult(CertificateEditResult.Failed(
                certificateId,
                "Warning threshold must be non-negative",
                "The warningDaysThreshold parameter must be 0 or greater."));
        }

        if (errorDaysThreshold < 0)
        {
            return Task.FromResult(CertificateEditResult.Failed(
                certificateId,
                "Error threshold must be non-negative",
                "The errorDaysThreshold parameter must be 0 or greater."));
        }

        // Equal values pass. Warning 14 with error 7 passes, while warning 7 with error 14 fails
        // here.
        if (errorDaysThreshold > warningDaysThreshold)
        {
            return Task.FromResult(CertificateEditResult.Failed(
                certificateId,
                "Error threshold must not exceed warning threshold",
                "The errorDaysThreshold must be less than or equal to warningDaysThreshold."));
        }

        try
        {
            // The full settings object is captured because SaveAsync below persists it as a whole.
            var settings = _settings.CurrentValue;
            // Looks the subscription up through the same monitor the settings were read from.
            var subscription = AgentHelper.GetSubscriptionById(subscriptionId, _settings);

            if (subscription == null)
            {
                // A missing subscription returns a failure with a null detail and saves nothing.
                return Task.FromResult(CertificateEditResult.Failed(
                    certificateId,
                    $"No subscription found for subscription '{subscriptionId}'",
                    null));
            }

            // Creates the section when absent so the limits can be assigned.
            subscription.Certificates ??= new CertificateConfiguration();
            subscription.Certificates.WarningLimit = warningDaysThreshold;
            subscription.Certificates.ErrorLimit = errorDaysThreshold;

            // A null description leaves the stored one unchanged, while an empty string replaces
            // it.
            if (description != null)
            {
                subscription.Certificates.Description = description;
            }

            // Blocks until the save finishes; any exception goes to the catch below and becomes a
            // failed result instead of being thrown.
            _saveProtectedSettingsService.SaveAsync(settings).GetAwaiter().GetResult();

            // The success result echoes the thresholds that were written.
            return Task.FromResult(CertificateEditResult.Succeeded(
                certificateId,
                $"Thresholds saved for Certificate '{certificateId}'",
                warningDaysThreshold,
                errorDaysThreshold));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error editing thresholds for Certificate '{CertificateId}'", certificateId);
            // The exception message becomes the failure detail returned to the caller.
            return Task.FromResult(CertificateEditResult.Failed(
                certificateId,
                $"Failed to save thresholds for Certificate '{certificateId}'",
                ex.Message));
        }
    }

    /// <summary>
    /// Finds a subscription by subscription ID.
    /// </summary>
    private SubscriptionSettings? FindSubscription(string subscriptionId)
    {
        return AgentHelper.GetSubscriptionById(subscriptionId, _settings);
    }

    /// <summary>
    /// Resolves Certificate application name to (subscription, resourceGroupName).
    /// </summary>
    private (SubscriptionSettings? subscription, string resourceGroupName) ResolveCertificateApplication(string applicationName)
    {
        // throwOnMissingSubscription is passed as true, and the parts array holds the application
        // name split apart.
        var (applicationNameParts, subscription) = AgentHelper.ParseApplicationName(applicationName, _settings, throwOnMissingSubscription: true);
        // For Certificate: applicationNameParts[1] is the resource group name
        var resourceGroupName = applicationNameParts.Length >= 2 ? applicationNameParts[1] : string.Empty;
        // A name with fewer than two parts gives an empty resource group, and the certificate
        // lookup then runs with that empty group.
        return (subscription, resourceGroupName);
    }
}
