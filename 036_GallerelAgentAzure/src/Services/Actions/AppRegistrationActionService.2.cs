/*
 * Looks up a monitored subscription's app registration through Microsoft Graph, turns it into
 * anonymous view-model objects for display, and saves expiry thresholds back into the agent
 * settings. Both read paths first match a subscription configuration, then build an
 * AppRegistrationManager from that subscription's tenant and client credentials, resolve the
 * registration with FindAppRegistrationByName and shape it with BuildAppRegViewModel. The details
 * path also fetches owners and certificates, and a failure in either only empties that list.
 * EditThresholdsAsync validates the limits, writes them into the matched subscription's
 * AppRegistration section and saves the settings object it read. Client secrets and certificates
 * are graded Expired, very soon, soon or OK against error and warning day limits that default to 7
 * and 14. The public methods block on Graph and save calls and return completed tasks; most
 * failures come back as error objects instead of exceptions.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Graph.Models;
using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.Certificates;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.AppRegistrations;
using Gallerel.Libraries.SettingsProtection;
using System.Text.RegularExpressions;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Service for App Registration related actions.
/// </summary>
public class AppRegistrationActionService : IAppRegistrationActionService
{
    private readonly ILogger<AppRegistrationActionService> _logger;
    private readonly IAzureApiConnectionFactory _connectionFactory;
    /// <summary>
    /// Read through CurrentValue on each call, so lookups see the latest settings;
    /// EditThresholdsAsync also changes the subscription objects it finds there.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;
    /// <summary>
    /// Supplies the subscription display name shown in the view model, keyed by the configured
    /// display name and subscription id.
    /// </summary>
    private readonly ISubscriptionDisplayNameCache _subscriptionDisplayNameCache;
    private readonly IAzurePortalLinkService _portalLinkService;
    /// <summary>
    /// Persists the whole settings object after a threshold edit; nothing is written for the
    /// read-only paths.
    /// </summary>
    private readonly ISaveProtectedSettingsService _saveProtectedSettingsService;

    /// <summary>
    /// Service for App Registration related actions.
    /// </summary>
    public AppRegistrationActionService(
        ILogger<AppRegistrationActionService> logger,
        IAzureApiConnectionFactory connectionFactory,
        IOptionsMonitor<AgentSettingsModel> settings,
        ISubscriptionDisplayNameCache subscriptionDisplayNameCache,
        IAzurePortalLinkService portalLinkService,
        ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        // Dependencies are stored as given, with no null checks, and shared by every call on this
        // instance.
        _logger = logger;
        _connectionFactory = connectionFactory;
        _settings = settings;
        _subscriptionDisplayNameCache = subscriptionDisplayNameCache;
        _portalLinkService = portalLinkService;
        _saveProtectedSettingsService = saveProtectedSettingsService;
    }

    /// <inheritdoc/>
    public Task<object> GetDetailsAsync(string applicationId, string applicationName, CancellationToken cancellationToken = default)
    {
        // The first parsed name is taken as the subscription display name; an empty list gives an
        // empty string, which the check below rejects.
        var (names, subscription) = AgentHelper.ParseApplicationName(applicationName, _settings, false);
        var subscriptionDisplayName = names.FirstOrDefault() ?? string.Empty;

        // Logged before validation, so an empty id or display name still produces this entry.
        _logger.LogInformation("Getting details for App Registration '{ApplicationId}' (subscription: {SubscriptionDisplayName})", applicationId, subscriptionDisplayName);

        // Checks run in order (id, display name, matched subscription), and the first failure
        // returns an error object with the "App Registration" category instead of throwing.
        if (string.IsNullOrWhiteSpace(applicationId))
        {
            return Task.FromResult(BuildErrorViewModel("App Registration", "Application ID is required", "The applicationId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(subscriptionDisplayName))
        {
            return Task.FromResult(BuildErrorViewModel("App Registration", "Subscription display name is required", "The applicationName parameter cannot be null or empty."));
        }

        // A null subscription means no monitoring configuration matched the application name, even
        // when a display name was parsed from it.
        if (subscription == null)
        {
            return Task.FromResult(BuildErrorViewModel("App Registration", "Bad Configuration", "There is a problem to match a monitoring configuration using the Application Name: '" + applicationName + "'"));
        }

        try
        {
            // A fresh manager is built on each call from the stored client secret; nothing is
            // cached between calls.
            var appRegistrationManager = new AppRegistrationManager(subscription.TenantId, subscription.ClientId, subscription.ClientSecret);
            // Passing true asks for the full registration with its assigned permissions, which
            // feed the grouped permission list and the missing-permission flag in the view model.
            var appRegistration = FindAppRegistrationByName(appRegistrationManager, subscription, applicationId, true);

            if (appRegistration == null)
            {
                return Task.FromResult(BuildErrorViewModel("App Registration", "Not found", $"App Registration '{applicationId}' not found in tenant '{subscription.TenantId}'."));
            }

            List<Owner> owners;

            try
            {
                // Blocks on the async call; a null result becomes an empty list, and any failure
                // is logged as a warning so the details still render without owners.
                owners = appRegistrationManager.GetOwners(appRegistration.Id).GetAwaiter().GetResult() ?? [];
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to fetch owners for App Registration '{ApplicationId}'", applicationId);
                owners = [];
            }

            if (owners.Count > 1)
            {
                // Sorting happens only when every owner has a display name; otherwise Graph's
                // order is kept. Example: "bob", "Alice" become "Alice", "bob" under the
                // case-insensitive ordinal compare.
                if (owners.All(o => !string.IsNullOrEmpty(o.DisplayName)))
                {
                    try
                    {
                        // Any exception from the sort is logged and the list is used in whatever
                        // order it is left.
                        owners.Sort((a, b) => string.Compare(a.DisplayName, b.DisplayName, StringComparison.OrdinalIgnoreCase));
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to sort owners for App Registration '{ApplicationId}'", applicationId);
                    }
                }
            }

            List<KeyCredential> certificates;

            try
            {
                // Certificate fetch failures are handled like owner failures: warning logged,
                // empty list used, details still returned.
                certificates = appRegistrationManager.GetAppRegistrationCertificates(appRegistration.Id).GetAwaiter().GetResult() ?? [];
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to fetch certificates for App Registration '{ApplicationId}'", applicationId);
                certificates = [];
            }

            // Newest first
            if (certificates.Count > 1)
            {
                // With nullable end dates, null compares lower than any date, so certificates with
                // no expiry end up last in this descending order.
                certificates = [.. certificates.OrderByDescending(c => c.EndDateTime)];
            }

            // Owners and certificates are passed on as prepared here; BuildAppRegViewModel does
            // not reorder either list.
            var model = BuildAppRegViewModel(subscription, appRegistration, "App Registration", owners, certificates);
            return Task.FromResult(model);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting details for App Registration '{ApplicationId}'", applicationId);
            // The exception message is appended after a CRLF so the caller sees both the summary
            // and the cause.
            return Task.FromResult(BuildErrorViewModel("App Registration", "Exception", "Failed to get details for App Registration '" + applicationId + "'.\r\n" + ex.Message));
        }
    }

    /// <inheritdoc/>
    public Task<object> GetEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        // Unlike GetDetailsAsync, only the subscription match is checked here before calling
        // Graph.
        _logger.LogDebug("Getting App Registration edit view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        var (names, subscription) = AgentHelper.ParseApplicationName(applicationName, _settings, false);
        var subscriptionDisplayName = names.FirstOrDefault() ?? string.Empty;

        if (subscription == null)
        {
            return Task.FromResult(BuildErrorViewModel("App Registration", "Bad Configuration", "There is a problem to match a monitoring configuration using the Application Name: '" + applicationName + "'"));
        }

        try
        {
            var appRegistrationManager = new AppRegistrationManager(subscription.TenantId, subscription.ClientId, subscription.ClientSecret);
            // False leaves out assigned permissions, so the grouped permission list and the
            // missing-permission flag come from whatever the registration carries without them.
            var appRegistration = FindAppRegistrationByName(appRegistrationManager, subscription, resourceName, false);

            if (appRegistration == null)
            {
                return Task.FromResult(BuildErrorViewModel("App Registration", "Not found", $"App Registration '{resourceName}' not found in tenant '{subscription.TenantId}'."));
            }

            // Empty owners and certificates give an empty owner list, hasOwners false and an empty
            // certificate list; the threshold values come from settings as usual.
            var model = BuildAppRegViewModel(subscription, appRegistration, "App Registration", [], []);
            return Task.FromResult(model);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting App Registration edit view model for {ResourceName}", resourceName);
            return Task.FromResult(BuildErrorViewModel("App Registration", "Exception", "Failed to get edit view for App Registration '" + resourceName + "'.\r\n" + ex.Message));
        }
    }

    /// <inheritdoc/>
    public Task<AppRegistrationEditResult> EditThresholdsAsync(
        string applicationId,
        string tenantId,
        int warningLimitThreshold,
        int errorLimitThreshold,
        string? description = null,
        string? subscriptionId = null,
        string? subscriptionDisplayName = null,
        int? certificateWarningLimit = null,
        int? certificateErrorLimit = null,
        CancellationToken cancellationToken = default)
    {
        // All inputs are logged before validation, including null optional ones.
        _logger.LogInformation("Editing thresholds for App Registration '{ApplicationId}' (tenant: {TenantId}, subscription: {SubscriptionId}, displayName: {DisplayName}, warning: {WarningLimit}, error: {ErrorLimit}, certWarning: {CertWarningLimit}, certError: {CertErrorLimit})", applicationId, tenantId, subscriptionId, subscriptionDisplayName, warningLimitThreshold, errorLimitThreshold, certificateWarningLimit, certificateErrorLimit);

        // applicationId may itself be null here, so it is coalesced to an empty string for the
        // failure result.
        if (string.IsNullOrWhiteSpace(applicationId))
        {
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId ?? string.Empty, "Application ID is required", "The applicationId parameter cannot be null or empty."));
        }

        // At least one locator must be non-blank; which one is used is decided later by
        // precedence.
        if (string.IsNullOrWhiteSpace(subscriptionDisplayName) &&
            string.IsNullOrWhiteSpace(subscriptionId) &&
            string.IsNullOrWhiteSpace(tenantId))
        {
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, "Subscription locator is required", "One of subscriptionDisplayName, subscriptionId, or tenantId must be provided."));
        }

        // The limits must satisfy 0 <= error <= warning. Example: warning 14 and error 7 pass;
        // warning 5 and error 10 are rejected here.
        if (warningLimitThreshold < 0)
        {
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, "Warning limit must be non-negative", "The warningLimitThreshold parameter must be 0 or greater."));
        }

        if (errorLimitThreshold < 0)
        {
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, "Error limit must be non-negative", "The errorLimitThreshold parameter must be 0 or greater."));
        }

        // Equal limits are allowed, since only a strictly larger error limit fails.
        if (errorLimitThreshold > warningLimitThreshold)
        {
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, "Error limit must not exceed warning limit", "The errorLimitThreshold must be less than or equal to warningLimitThreshold."));
        }

        // Certificate limits are optional; null means the stored value is kept, so only supplied
        // values are range-checked.
        if (certificateWarningLimit.HasValue && certificateWarningLimit.Value < 0)
        {
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, "Certificate warning limit must be non-negative", null));
        }

        if (certificateErrorLimit.HasValue && certificateErrorLimit.Value < 0)
        {
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, "Certificate error limit must be non-negative", null));
        }

        // The certificate ordering is checked here when both values are supplied. A single value
        // is checked against the stored one once the subscription is found.
        if (certificateWarningLimit.HasValue && certificateErrorLimit.HasValue &&
            certificateErrorLimit.Value > certificateWarningLimit.Value)
        {
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, "Certificate error limit must not exceed certificate warning limit", null));
        }

        try
        {
            // config is read before the lookup and is the object handed to SaveAsync; the edits
            // below reach the saved settings only when the lookup returns a subscription held in
            // this object.
            var config = _settings.CurrentValue;
            SubscriptionSettings? subscription = null;
            string didSearchBy;

            // Precedence is display name, then subscription id, then tenant id; didSearchBy
            // records which one was used for the not-found message.
            if (!string.IsNullOrWhiteSpace(subscriptionDisplayName))
            {
                subscription = AgentHelper.GetSubscription(subscriptionDisplayName, _settings);
                didSearchBy = $"display name '{subscriptionDisplayName}'";
            }
            else if (!string.IsNullOrWhiteSpace(subscriptionId))
            {
                subscription = AgentHelper.GetSubscriptionById(subscriptionId, _settings);
                didSearchBy = $"subscription '{subscriptionId}'";
            }
            else
            {
                subscription = AgentHelper.GetSubscriptionByTenantId(tenantId, _settings);
                didSearchBy = $"tenant '{tenantId}'";
            }

            if (subscription == null)
            {
                return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, $"No subscription found for {didSearchBy}", null));
            }

            // Each effective limit is the supplied value, else the stored one, else 14 or 7.
            // Example: only certificateErrorLimit = 20 with a stored warning of 14 gives 20 > 14,
            // and the edit is rejected.
            var effectiveCertificateWarningLimit = certificateWarningLimit ?? subscription.AppRegistration?.CertificateThresholds?.WarningLimit ?? 14;
            var effectiveCertificateErrorLimit = certificateErrorLimit ?? subscription.AppRegistration?.CertificateThresholds?.ErrorLimit ?? 7;

            // When neither certificate limit is supplied, this check is skipped, so an existing
            // stored ordering is not re-validated.
            if ((certificateWarningLimit.HasValue || certificateErrorLimit.HasValue) &&
                effectiveCertificateErrorLimit > effectiveCertificateWarningLimit)
            {
                return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, "Certificate error limit must not exceed certificate warning limit", null));
            }

            // Missing sections are created so a subscription that never had App Registration
            // settings can still be edited.
            subscription.AppRegistration ??= new Settings.AppRegistration.AppRegistrationConfiguration();
            // The secret limits are always overwritten; only description and certificate limits
            // are optional.
            subscription.AppRegistration.WarningLimit = warningLimitThreshold;
            subscription.AppRegistration.ErrorLimit = errorLimitThreshold;

            // Null keeps the stored description; an empty string replaces it with empty.
            if (description != null)
            {
                subscription.AppRegistration.Description = description;
            }

            // Only supplied certificate limits are written below; the other keeps its stored
            // value, or the new object's default if the section was just created.
            subscription.AppRegistration.CertificateThresholds ??= new Settings.AppRegistration.CertificateThresholdsConfiguration();

            if (certificateWarningLimit.HasValue)
            {
                subscription.AppRegistration.CertificateThresholds.WarningLimit = certificateWarningLimit.Value;
            }

            if (certificateErrorLimit.HasValue)
            {
                subscription.AppRegistration.CertificateThresholds.ErrorLimit = certificateErrorLimit.Value;
            }

            // The save blocks, and a failure here falls into the catch below, so no success is
            // reported for an unsaved edit.
            _saveProtectedSettingsService.SaveAsync(config).GetAwaiter().GetResult();

            // The success result carries the secret limits only, not the certificate limits.
            return Task.FromResult(AppRegistrationEditResult.Succeeded(applicationId, $"Thresholds saved for App Registration '{applicationId}'", warningLimitThreshold, errorLimitThreshold));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error editing thresholds for App Registration '{ApplicationId}'", applicationId);
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, $"Failed to save thresholds for App Registration '{applicationId}'", ex.Message));
        }
    }

    /// <summary>
    /// Finds a subscription by subscription ID for App Registration monitoring.
    /// </summary>
    private SubscriptionSettings? FindSubscription(string subscriptionId)
    {
        return AgentHelper.GetSubscriptionById(subscriptionId, _settings);
    }

    /// <summary>
    /// Resolves an app registration by display name for a resource name that may include an appId suffix.
    /// </summary>
    private AppRegistration? FindAppRegistrationByName(AppRegistrationManager appRegManager, SubscriptionSettings subscription, string resourceName, bool addAssignedPermissions)
    {
        // Every registration is loaded and scanned in returned order. A name matches when it
        // equals resourceName or starts with resourceName plus " [", ignoring case: "Portal"
        // matches "Portal [abc]" but not "Portal2". The first match wins.
        var appRegs = appRegManager.GetAllAppRegistrations().GetAwaiter().GetResult();
        var match = appRegs.FirstOrDefault(a =>
            string.Equals(a.Name, resourceName, StringComparison.OrdinalIgnoreCase) ||
            (a.Name?.StartsWith(resourceName + " [", StringComparison.OrdinalIgnoreCase) ?? false));

        // The list entry is only used for its Id; a second call loads the full registration, with
        // assigned permissions when requested.
        return match == null ? null : appRegManager.GetAppRegistration(match.Id, addAssignedPermissions).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Finds a subscription by display name for App Registration monitoring.
    /// </summary>
    private SubscriptionSettings? FindSubscriptionByDisplayName(string displayName)
    {
        return AgentHelper.GetSubscription(displayName, _settings);
    }

    /// <summary>
    /// Finds a subscription by tenant or returns first valid subscription if tenant not specified.
    /// </summary>
    private SubscriptionSettings? FindSubscriptionByTenant(string tenantId)
    {
        var subscriptions = _settings.CurrentValue.Monitoring.Subscriptions;

        if (!string.IsNullOrWhiteSpace(tenantId))
        {
            return AgentHelper.GetSubscriptionByTenantId(tenantId, _settings);
        }

        return subscriptions.FirstOrDefault(s =>
            !string.IsNullOrWhiteSpace(s.TenantId) &&
            !string.IsNullOrWhiteSpace(s.ClientId) &&
            !string.IsNullOrWhiteSpace(s.ClientSecret));
    }

    /// <summary>
    /// Builds the shared App Registration view model from an already-resolved App Registration.
    /// </summary>
    private object BuildAppRegViewModel(SubscriptionSettings subscription, AppRegistration appReg, string categoryName, List<Owner> owners, List<KeyCredential> certificates)
    {
        // Sort federated identity credentials by name
        if (appReg.FederatedIdentityCredentials != null && appReg.FederatedIdentityCredentials.Count > 1)
        {
            // These sorts change the registration's own lists in place; null keys compare as empty
            // strings and so come first.
            appReg.FederatedIdentityCredentials.Sort((a, b) => string.Compare(a.Name ?? string.Empty, b.Name ?? string.Empty, StringComparison.OrdinalIgnoreCase));
        }

        // Sort OAuth2 permission scopes by value
        if (appReg.Api?.Oauth2PermissionScopes != null && appReg.Api.Oauth2PermissionScopes.Count > 1)
        {
            // Scopes are ordered by their Value, case-insensitively; this is the order the scope
            // list below keeps.
            appReg.Api.Oauth2PermissionScopes.Sort((a, b) => string.Compare(a.Value ?? string.Empty, b.Value ?? string.Empty, StringComparison.OrdinalIgnoreCase));
        }

        // Sort pre-authorized applications by app ID
        if (appReg.Api?.PreAuthorizedApplications != null && appReg.Api.PreAuthorizedApplications.Count > 1)
        {
            // Pre-authorized applications are ordered by AppId, and the list built from them below
            // keeps that order.
            appReg.Api.PreAuthorizedApplications.Sort((a, b) => string.Compare(a.AppId ?? string.Empty, b.AppId ?? string.Empty, StringComparison.OrdinalIgnoreCase));
        }

        // Group assigned permissions by resource display name
        var apiPermissionsAssignedGroupedByResourceDisplayName = (appReg.AssignedPermissions ?? [])
            .Select(ap => new
            {
                PermissionDisplayName = ap.PermissionDisplayName,
                PermissionDescription = ap.PermissionDescription,
                PermissionName = ap.PermissionName,
                PermissionType = ap.PermissionType,
                ResourceDisplayName = ap.ResourceDisplayName,
                AdminConsentRequired = ap.AdminConsentRequired,
                AdminConsentRequiredText = ap.AdminConsentRequired ? "Yes" : "No",
                APIPermissionIsMissing = ap.APIPermissionIsMissing,
                APIPermissionIsMissingMessage = ap.APIPermissionIsMissingMessage,
                Granted = ap.Granted,
                StatusText = ap.APIPermissionIsMissing ? "API Permission is missing " : ap.Granted ? "Granted" : "Not granted",
                StatusIcon = ap.APIPermissionIsMissing ? "far fa-fw fa-ban text-danger" : ap.Granted ? "far fa-fw fa-circle-check text-success" : "far fa-fw fa-exclamation-triangle text-warning"
            })
            .GroupBy(g => g.ResourceDisplayName)
            .OrderBy(g => g.Key)
            .Select(g => new
            {
                Key = g.Key,
                Value = g.OrderBy(p => p.PermissionName).ToList()
            })
            .ToList();

        // Calculate derived properties
        var appId = appReg.Name;
        // The portal link is built from the registration's AppId, not from the Name used as the
        // title.
        var azurePortalUrl = $"https://portal.azure.com/#view/Microsoft_AAD_RegisteredApps/ApplicationMenuBlade/~/Credentials/appId/{appReg.AppId}/isMSAApp~/false";
        var subscriptionSettingsSubscriptionId = subscription.SubscriptionId;
        // The display name comes from the cache, looked up by the configured display name together
        // with the subscription id.
        var subscriptionSettingsSubscriptionDisplayName = _subscriptionDisplayNameCache.GetCachedSubscriptionName(subscription.DisplayName, subscription.SubscriptionId);
        // The registration's own tenant is preferred; the subscription's tenant is used only when
        // that is null.
        var tenantId = appReg.TenantId ?? subscription.TenantId;
        var webHomePageUrlAddress = appReg.Web?.HomePageUrl;
        var infoTermsOfServiceUrl = appReg.Info?.TermsOfServiceUrl;
        var infoPrivacyStatementUrl = appReg.Info?.PrivacyStatementUrl;
        var serviceManagementReference = appReg.ServiceManagementReference;
        var notes = appReg.Notes;
        // True only for a non-blank logo URL, so an empty string counts as no logo.
        var infoLogoUrlExists = !string.IsNullOrWhiteSpace(appReg.Info?.LogoUrl);
        var infoLogoUrl = appReg.Info?.LogoUrl;
        var verifiedPublisherVerifiedPublisherId = appReg.VerifiedPublisher?.VerifiedPublisherId;
        var verifiedPublisherDisplayName = appReg.VerifiedPublisher?.DisplayName;
        // Composed by prefixing the AppId with a scheme, not read from the registration.
        var appRegistrationsAppIdUri = "https://" + appReg.AppId;

        // Build password credentials with status
        var passwordCredentials = (appReg.Properties?.PasswordCredentials ?? [])
            .Select(p => BuildPasswordCredViewModel(subscription, p))
            .OrderBy(p => p.StatusCode)
            .ThenBy(p => p.DisplayName)
            .ThenBy(p => p.StartDateTime)
            .ToList();

        // Build federated identity credentials
        var federatedIdentityCredentials = (appReg.FederatedIdentityCredentials ?? [])
            .Select(p => new
            {
                Name = p.Name,
                Description = p.Description,
                Subject = p.Subject,
                Issuer = p.Issuer
            })
            .ToList();

        // Build owners
        var owner = (owners ?? [])
            .Select(user => new
            {
                DisplayName = user.DisplayName,
                Mail = user.Mail,
                UserPrincipalName = user.UserPrincipalName,
                UserType = user.UserType,
                Surname = user.Surname,
                Created = user.Created,
                JobTitle = user.JobTitle,
                OwnerType = user.OwnerType
            })
            .ToList();

        // Build certificates
        var certificateList = BuildCertificateViewModels(subscription, certificates);

        // Determine special states
        var isAPIPermissionsIsMissing = (appReg.AssignedPermissions ?? []).Any(p => p.APIPermissionIsMissing == true);
        // A null client id becomes an empty string so the view model never carries null here.
        var subscriptionSettingsClientId = subscription.ClientId ?? string.Empty;
        // This is true when at least one owner exists.
        var hasOwners = (owners ?? []).Any();

        // Build app roles
        var appRoles = (appReg.AppRoles ?? [])
            .Select(p => new
            {
                Id = p.Id,
                AllowedMemberTypes = p.AllowedMemberTypes,
                Description = p.Description,
                DisplayName = p.DisplayName,
                IsEnabled = p.IsEnabled,
                Value = p.Value,
                StatusIcon = p.IsEnabled == true ? "far fa-fw fa-circle-check text-success" : "far fa-fw fa-circle-stop text-danger",
                StatusText = p.IsEnabled == true ? "Enabled" : "Disabled"
            })
            .OrderBy(a => a.DisplayName)
            .ToList();

        // Build OAuth2 permission scopes
        var oauth2PermissionScopes = (appReg.Api?.Oauth2PermissionScopes ?? [])
            .Select(p => new
            {
                Value = p.Value,
                Type = p.Type,
                AdminConsentDisplayName = p.AdminConsentDisplayName,
                AdminConsentDescription = p.AdminConsentDescription,
                UserConsentDisplayName = p.UserConsentDisplayName,
                UserConsentDescription = p.UserConsentDescription,
                StatusIcon = p.IsEnabled == true ? "far fa-fw fa-circle-check text-success" : "far fa-fw fa-circle-stop text-danger",
                StatusText = p.IsEnabled == true ? "Enabled" : "Disabled"
            })
            .ToList();

        // Build pre-authorized applications
        var hasPreAuthorizedApplications = (appReg.Api?.PreAuthorizedApplications?.Count ?? 0) > 0;
        // Each entry keeps only the AppId and a count of delegated permission ids; the count is
        // null, not zero, when that list is null.
        var preAuthorizedApplications = (appReg.Api?.PreAuthorizedApplications ?? [])
            .Select(p => new
            {
                AppId = p.AppId,
                DelegatedPermissionIdsCount = p.DelegatedPermissionIds?.Count
            })
            .ToList();

        // Build subscription settings with proper defaults
        var subscriptionSettingsCategory = categoryName;
        // These 14 and 7 defaults match the ones used when grading and editing, so a subscription
        // with no saved limits shows the values actually applied.
        var subscriptionSettingsDescription = subscription.AppRegistration?.Description ?? string.Empty;
        var subscriptionSettingsWarningLimit = subscription.AppRegistration?.WarningLimit ?? 14;
        var subscriptionSettingsErrorLimit = subscription.AppRegistration?.ErrorLimit ?? 7;
        var subscriptionSettingsCertificateErrorLimit = subscription.AppRegistration?.CertificateThresholds?.ErrorLimit ?? 7;
        var subscriptionSettingsCertificateWarningLimit = subscription.AppRegistration?.CertificateThresholds?.WarningLimit ?? 14;

        // The same limits appear again as flat properties below; this nested copy names each one
        // by its settings path joined with underscores.
        var subscriptionSettings = new
        {
            Description = subscriptionSettingsDescription,
            AppRegistration_WarningLimit = subscriptionSettingsWarningLimit,
            AppRegistration_ErrorLimit = subscriptionSettingsErrorLimit,
            AppRegistration_CertificateThresholds_ErrorLimit = subscriptionSettingsCertificateErrorLimit,
            AppRegistration_CertificateThresholds_WarningLimit = subscriptionSettingsCertificateWarningLimit
        };

        // Property names here set the shape seen by whatever reads this object, so renaming one
        // changes the output. activeDirectory is always null.
        return new
        {
            title = appId,
            azurePortalUrl = azurePortalUrl,
            subscriptionId = subscriptionSettingsSubscriptionId,
            subscriptionDisplayName = subscriptionSettingsSubscriptionDisplayName,
            tenantId = tenantId,
            activeDirectory = (string?)null,
            proxyAppUrl = webHomePageUrlAddress,
            termsOfServiceUrl = infoTermsOfServiceUrl,
            privacyStatementUrl = infoPrivacyStatementUrl,
            serviceManagementReference = serviceManagementReference,
            notes = notes,
            infoLogoUrlExists = infoLogoUrlExists,
            infoLogoUrl = infoLogoUrl,
            verifiedPublisherVerifiedPublisherId = verifiedPublisherVerifiedPublisherId,
            verifiedPublisherDisplayName = verifiedPublisherDisplayName,
            appRegistrationsAppIdUri = appRegistrationsAppIdUri,
            passwordCredentials = passwordCredentials,
            federatedIdentityCredentials = federatedIdentityCredentials,
            owner = owner,
            apiPermissionsAssignedGroupedByResourceDisplayName = apiPermissionsAssignedGroupedByResourceDisplayName,
            isAPIPermissionsIsMissing = isAPIPermissionsIsMissing,
            subscriptionSettingsClientId = subscriptionSettingsClientId,
            hasOwners = hasOwners,
            appRoles = appRoles,
            oauth2PermissionScopes = oauth2PermissionScopes,
            hasPreAuthorizedApplications = hasPreAuthorizedApplications,
            preAuthorizedApplications = preAuthorizedApplications,
            subscriptionSettingsCategory = subscriptionSettingsCategory,
            subscriptionSettings = subscriptionSettings,
            subscriptionSettingsDescription = subscriptionSettingsDescription,
            subscriptionSettingsWarningLimit = subscriptionSettingsWarningLimit,
            subscriptionSettingsErrorLimit = subscriptionSettingsErrorLimit,
            subscriptionSettingsCertificateWarningLimit = subscriptionSettingsCertificateWarningLimit,
            subscriptionSettingsCertificateErrorLimit = subscriptionSettingsCertificateErrorLimit,
            certificates = certificateList
        };
    }

    /// <summary>
    /// Builds password credential result with status.
    /// </summary>
    private static PasswordCredViewModel BuildPasswordCredViewModel(SubscriptionSettings subscription, AppRegistrationPasswordCredential pwd)
    {
        // Client secrets are graded against the App Registration limits, not the certificate
        // thresholds.
        var subscriptionSettingsAppRegistrationWarningLimit = subscription.AppRegistration?.WarningLimit ?? 14;
        var subscriptionSettingsAppRegistrationErrorLimit = subscription.AppRegistration?.ErrorLimit ?? 7;

        // Level 3 is OK; lower levels are more severe, and the caller sorts on this code so
        // expired secrets are listed first.
        var statusMessage = "<span class='text-success'><i class='far fa-fw fa-circle-check'></i> OK</span>";
        var sortStatusLevel = 3;
        // Whole days remaining, truncated toward zero: 3.9 days gives 3. A missing end date gives
        // 0.
        var days = (int)((pwd.EndDateTime?.UtcDateTime ?? DateTime.UtcNow) - DateTime.UtcNow).TotalDays;

        // Branches are tested from most to least severe. With error 7 and warning 14, an end in 3
        // days gives level 1, in 10 days level 2, in 20 days level 3. A null end date fails every
        // lifted comparison and stays OK.
        if (DateTimeOffset.UtcNow > pwd.EndDateTime)
        {
            sortStatusLevel = 0;
            statusMessage = "<span class='text-danger'><i class='far fa-fw fa-tombstone'></i> Expired</span>";
        }
        else if (DateTime.UtcNow.AddDays(subscriptionSettingsAppRegistrationErrorLimit) > pwd.EndDateTime)
        {
            sortStatusLevel = 1;
            statusMessage = $"<span title='Number of days remaining: {days}' class='text-danger'><i class='far fa-fw fa-exclamation-triangle'></i> Expires very soon</span>";
        }
        else if (DateTime.UtcNow.AddDays(subscriptionSettingsAppRegistrationWarningLimit) > pwd.EndDateTime)
        {
            sortStatusLevel = 2;
            statusMessage = $"<span title='Number of days remaining: {days}' class='text-warning'><i class='far fa-fw fa-exclamation-triangle'></i> Expires soon</span>";
        }

        // The "u" pattern starts with the date as yyyy-MM-dd, so the first ten characters keep
        // only the local date.
        var endDateTimeString = pwd.EndDateTime?.LocalDateTime.ToString("u");

        if (!string.IsNullOrEmpty(endDateTimeString) && endDateTimeString.Length >= 10)
        {
            endDateTimeString = endDateTimeString.Substring(0, 10);
        }

        return new PasswordCredViewModel
        {
            DisplayName = pwd.DisplayName,
            EndDateTime = endDateTimeString,
            StartDateTime = pwd.StartDateTime,
            KeyId = pwd.KeyId?.ToString(),
            Hint = pwd.Hint,
            Status = statusMessage,
            StatusCode = sortStatusLevel
        };
    }

    /// <summary>
    /// Returns the auto-rotated certificates that are fully superseded: for each group of credentials sharing the same auto-rotated description,
    /// the newest one (by expiry date) is considered current while the older ones are immaterial for evaluation.
    /// </summary>
    private static HashSet<KeyCredential> GetSupersededAutoRotatedCertificates(List<KeyCredential> keyCredentials, IEnumerable<CertificateExcludeFilter>? excludeFilters)
    {
        // Reference equality keeps each credential object distinct, even if two compare equal by
        // value.
        var superseded = new HashSet<KeyCredential>(ReferenceEqualityComparer.Instance);

        // With no filters configured, nothing is superseded and every certificate goes through the
        // normal expiry grading.
        if (excludeFilters == null)
        {
            return superseded;
        }

        // Auto-rotated credentials grouped by their (reused) description, compared case-insensitively the same way the filters are matched
        var autoRotatedGroups = keyCredentials
            .Where(c => IsAutoRotatedCertificate(c.DisplayName, excludeFilters))
            .GroupBy(c => c.DisplayName, StringComparer.OrdinalIgnoreCase);

        // Each group holds certificates whose display names match a filter and are equal ignoring
        // case.
        foreach (var group in autoRotatedGroups)
        {
            // The newest certificate of each rotation group stays in evaluation
            var newest = group.OrderByDescending(c => c.EndDateTime ?? DateTimeOffset.MinValue).First();

            // Every other member of the group, even one that has not expired, is marked
            // superseded.
            foreach (var older in group.Where(c => !ReferenceEquals(c, newest)))
            {
                superseded.Add(older);
            }
        }

        return superseded;
    }

    /// <summary>
    /// Checks whether a certificate description matches an enabled auto-rotation filter.
    /// </summary>
    private static bool IsAutoRotatedCertificate(string? certificateDescription, IEnumerable<CertificateExcludeFilter>? excludeFilters)
    {
        // A missing or empty description never counts as auto-rotated.
        if (excludeFilters == null || string.IsNullOrEmpty(certificateDescription))
        {
            return false;
        }

        // Only enabled filters with a non-blank pattern are tried, and the first match returns
        // true.
        foreach (var filter in excludeFilters.Where(f => f.Enabled && !string.IsNullOrWhiteSpace(f.Filter)))
        {
            try
            {
                // Each filter is a regular expression matched anywhere in the description,
                // ignoring case.
                if (Regex.IsMatch(certificateDescription, filter.Filter, RegexOptions.IgnoreCase))
                {
                    return true;
                }
            }
            catch (ArgumentException)
            {
                // Invalid pattern: skip this filter and continue with the others
            }
        }

        // Reached when no usable filter matched, including when every pattern was invalid.
        return false;
    }

    /// <summary>
    /// Builds certificate result list with status.
    /// </summary>
    public static List<object> BuildCertificateViewModels(SubscriptionSettings subscription, List<KeyCredential> keyCredentials)
    {
        // Public and static, so callers outside this class can grade certificates with the same
        // rules; a null or empty input gives an empty list.
        var certificateList = new List<object>();

        if (keyCredentials == null || keyCredentials.Count == 0)
        {
            return certificateList;
        }

        // Certificates use their own thresholds with the same 14 and 7 defaults as client secrets.
        var subscriptionSettingsAppRegistrationCertificateThresholdsWarningLimit = subscription.AppRegistration?.CertificateThresholds?.WarningLimit ?? 14;
        var subscriptionSettingsAppRegistrationCertificateThresholdsErrorLimit = subscription.AppRegistration?.CertificateThresholds?.ErrorLimit ?? 7;

        // Auto-rotated certificates behind a newer certificate are evaluated as immaterial so a dead rotation does not mark the app as Expired
        var supersededAutoRotatedCertificates = GetSupersededAutoRotatedCertificates(keyCredentials, subscription.AppRegistration?.CertificateThresholds?.ExcludeFilters);

        // Output keeps the input order; GetDetailsAsync passes them newest first.
        foreach (var pwd in keyCredentials)
        {
            var statusMessage = "<span class='text-success'><i class='far fa-fw fa-circle-check'></i> OK</span>";
            var sortStatusLevel = 3;
            // Whole days remaining, truncated; a missing end date gives 0.
            var days = (int)((pwd.EndDateTime ?? (DateTimeOffset)DateTime.UtcNow) - (DateTimeOffset)DateTime.UtcNow).TotalDays;

            // Superseded is tested first, so an expired certificate behind a newer rotation shows
            // level 4 instead of Expired.
            if (supersededAutoRotatedCertificates.Contains(pwd))
            {
                sortStatusLevel = 4;
                statusMessage = "<span title='Superseded by a newer certificate with the same description (auto-rotated); not part of the expiry evaluation' class='text-muted'><i class='far fa-fw fa-rotate'></i> Superseded (auto-rotated)</span>";
            }
            else if (DateTimeOffset.UtcNow > pwd.EndDateTime)
            {
                sortStatusLevel = 0;
                statusMessage = "<span class='text-danger'><i class='far fa-fw fa-tombstone'></i> Expired</span>";
            }
            else if (DateTime.UtcNow.AddDays(subscriptionSettingsAppRegistrationCertificateThresholdsErrorLimit) > pwd.EndDateTime)
            {
                sortStatusLevel = 1;
                statusMessage = $"<span title='Number of days remaining: {days}' class='text-danger'><i class='far fa-fw fa-exclamation-triangle'></i> Expires very soon</span>";
            }
            else if (DateTime.UtcNow.AddDays(subscriptionSettingsAppRegistrationCertificateThresholdsWarningLimit) > pwd.EndDateTime)
            {
                sortStatusLevel = 2;
                statusMessage = $"<span title='Number of days remaining: {days}' class='text-warning'><i class='far fa-fw fa-exclamation-triangle'></i> Expires soon</span>";
            }

            // "u" gives sortable date text, while "g" gives the short date and time of the current
            // culture. Settings renders as "\r\nWarning: 14\r\nError: 7" with default limits.
            certificateList.Add(new
            {
                DisplayName = pwd.DisplayName,
                EndDateTimeLocal = pwd.EndDateTime?.LocalDateTime.ToString("u"),
                EndDateTimeLocalText = pwd.EndDateTime?.LocalDateTime.ToString("g"),
                KeyId = pwd.KeyId?.ToString(),
                StartDateTimeLocal = pwd.StartDateTime?.LocalDateTime.ToString("u"),
                StartDateTimeLocalText = pwd.StartDateTime?.LocalDateTime.ToString("g"),
                Thumbprint = GenerateThumbprint(pwd.Key),
                Status = statusMessage,
                Settings = $"\r\nWarning: {subscriptionSettingsAppRegistrationCertificateThresholdsWarningLimit}\r\nError: {subscriptionSettingsAppRegistrationCertificateThresholdsErrorLimit}",
                StatusCode = sortStatusLevel
            });
        }

        return certificateList;
    }

    /// <summary>
    /// Generates a certificate thumbprint (SHA-1) from certificate data.
    /// </summary>
    private static string GenerateThumbprint(byte[]? rawKey)
    {
        // No key data gives an empty thumbprint, not an error.
        if (rawKey == null || rawKey.Length == 0)
        {
            return string.Empty;
        }

        try
        {
            // The key bytes are loaded as an X.509 certificate and its thumbprint, a SHA-1 hash in
            // hex, is returned.
            using var certificate = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadCertificate(rawKey);
            return certificate.Thumbprint;
        }
        catch
        {
            // Any load failure, such as key data that is not a certificate, gives an empty
            // thumbprint so one bad key does not fail the whole list.
            return string.Empty;
        }
    }

    /// <summary>
    /// Builds an error view model with a consistent structure.
    /// </summary>
    private static object BuildErrorViewModel(string categoryName, string title, string message)
    {
        // Every error path in this class returns this shape: a category plus an Error object
        // holding Title and Message.
        return new
        {
            Category = categoryName,
            Error = new
            {
                Title = title,
                Message = message
            }
        };
    }

    /// <summary>
    /// A named type lets the static builder return it and lets the caller sort on StatusCode,
    /// DisplayName and StartDateTime.
    /// </summary>
    private sealed class PasswordCredViewModel
    {
        public string DisplayName { get; init; } = string.Empty;
        /// <summary>
        /// Holds only the yyyy-MM-dd local date text, or null when the secret has no end date.
        /// </summary>
        public string? EndDateTime { get; init; }
        public DateTimeOffset? StartDateTime { get; init; }
        public string? KeyId { get; init; }
        public string? Hint { get; init; }
        /// <summary>
        /// 0 Expired, 1 expires very soon, 2 expires soon, 3 OK, so ascending order puts the most
        /// urgent first.
        /// </summary>
        public int StatusCode { get; init; }
        /// <summary>
        /// Holds ready-made HTML markup, meant to be rendered as is.
        /// </summary>
        public string Status { get; init; } = string.Empty;
    }
}
