/*
 * Turns a configured tenant and an application name into display data for one app registration,
 * and saves the per-tenant day limits that rate its credentials. Both read paths resolve a tenant
 * from the monitored application name and open an AppRegistrationManager with that tenant's client
 * credentials. They then find the registration by name and hand it to BuildAppRegViewModel, which
 * shapes one anonymous object. Client secrets and certificates are rated by days left against
 * warning and error limits, which default to 14 and 7. Read failures come back as an error object
 * rather than an exception, and EditThresholdsAsync validates new limits, changes the tenant entry
 * and saves the settings.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Azure.Managers;
using Gallerel.Libraries.Azure.Models.AppRegistrations;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Azure.Services.Actions;

/// <summary>
/// Implementation of IAppRegistrationActionService.
/// </summary>
public class AppRegistrationActionService : IAppRegistrationActionService
{
    private readonly ILogger<AppRegistrationActionService> _logger;
    private readonly IAzureApiConnectionFactory _connectionFactory;
    /// <summary>
    /// Read through CurrentValue so each call sees the latest loaded settings; EditThresholdsAsync
    /// changes a tenant entry and then saves the CurrentValue object as a whole.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> _settings;
    private readonly ISubscriptionDisplayNameCache _subscriptionDisplayNameCache;
    private readonly IAzurePortalLinkService _portalLinkService;
    /// <summary>
    /// Persists the whole settings object after a threshold edit; the call is waited on
    /// synchronously.
    /// </summary>
    private readonly ISaveProtectedSettingsService _saveProtectedSettingsService;

    /// <summary>
    /// Dependencies come from injection and are stored as given; none are checked for null here.
    /// </summary>
    public AppRegistrationActionService(
        ILogger<AppRegistrationActionService> logger,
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
    /// Gets detailed information about an App Registration.
    /// </summary>
    /// <param name="applicationId">Parameter <paramref name="applicationId"/> is required for operation and must be provided by the caller.</param>
    /// <param name="applicationName">Parameter <paramref name="applicationName"/> is required for operation and must be provided by the caller.</param>
    /// <param name="cancellationToken">Coordinates cooperative cancellation for this awaited operation; pass a non-default token when callers may abandon the request.</param>
    /// <returns>Tracked asynchronous operation; awaiting yields the method's result once the underlying work completes.</returns>
    public Task<object> GetDetailsAsync(string applicationId, string applicationName, CancellationToken cancellationToken = default)
    {
        var (tenantNames, resource) = AgentHelper.ParseApplicationName(applicationName, _settings);
        // The first tenant name parsed from applicationName picks the tenant; an empty list gives
        // an empty string, which the check below reports as a missing tenant. Parsing and lookup
        // run before applicationId is validated, so the log line already carries the resolved
        // tenant name.
        var tenantDisplayName = tenantNames.FirstOrDefault() ?? string.Empty;
        var tenant = AgentHelper.GetTenant(tenantDisplayName, _settings);

        _logger.LogInformation("Getting details for App Registration '{ApplicationId}' (tenant: {TenantDisplayName})",
            applicationId, tenantDisplayName);

        // Checks run in a fixed order: missing id, then missing tenant name, then no matching
        // configured tenant; the first failing one decides the error returned.
        if (string.IsNullOrWhiteSpace(applicationId))
        {
            return Task.FromResult<object>(BuildErrorViewModel("App Registration", "Application ID is required",
                "The applicationId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(tenantDisplayName))
        {
            return Task.FromResult<object>(BuildErrorViewModel("App Registration", "Tenant display name is required",
                "The applicationName parameter cannot be null or empty."));
        }

        if (tenant is null)
        {
            return Task.FromResult<object>(BuildErrorViewModel("App Registration", "Bad Configuration",
                $"There is a problem to match a monitoring configuration using the Application Name: '{applicationName}'"));
        }

        // From here on the work uses live Graph calls; any exception not absorbed by the inner
        // fallbacks becomes an "Exception" error object carrying its message.
        try
        {
            // Each call builds its own manager from the tenant's id, client id and secret, so
            // nothing is shared between requests.
            var appRegManager = new AppRegistrationManager(tenant.TenantId, tenant.ClientId, tenant.ClientSecret);

            // Assigned permissions are requested here because the details view groups them by API;
            // the edit path passes false.
            var appReg = FindAppRegistrationByName(appRegManager, applicationId, addAssignedPermissions: true);

            if (appReg is null)
            {
                return Task.FromResult<object>(BuildErrorViewModel("App Registration", "Not found",
                    $"App Registration '{applicationId}' not found in tenant '{tenant.TenantId}'."));
            }

            // A failed owner lookup only costs the owners list: a warning is logged and the
            // details still build with no owners. A null result is treated the same as an empty
            // one.
            List<Owner> owners;
            try
            {
                owners = appRegManager.GetOwners(appReg.Id).GetAwaiter().GetResult() ?? new List<Owner>();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to fetch owners for App Registration '{ApplicationId}'", applicationId);
                owners = new List<Owner>();
            }

            // Owners are sorted by display name, ignoring case, only when there are at least two
            // and every one has a name; otherwise the order returned by the manager is kept. A
            // missing name is also what sets OwnersMissingAccessRights in the view model.
            if (owners.Count > 1)
            {
                var allHaveDisplayName = owners.All(o => !string.IsNullOrEmpty(o.DisplayName));

                if (allHaveDisplayName)
                {
                    try
                    {
                        owners.Sort((a, b) => string.Compare(a.DisplayName, b.DisplayName, StringComparison.OrdinalIgnoreCase));
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Failed to sort owners for App Registration '{ApplicationId}'", applicationId);
                    }
                }
            }

            // Certificates use the same fallback as owners: a failed or null fetch becomes an
            // empty list, so the certificate list is simply empty.
            List<Microsoft.Graph.Models.KeyCredential> certificates;
            try
            {
                certificates = appRegManager.GetAppRegistrationCertificates(appReg.Id).GetAwaiter().GetResult() ?? new List<Microsoft.Graph.Models.KeyCredential>();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to fetch certificates for App Registration '{ApplicationId}'", applicationId);
                certificates = new List<Microsoft.Graph.Models.KeyCredential>();
            }

            // Newest expiry first; certificates without an end date compare as lowest and so end
            // up last. BuildCertificateViewModels keeps this order.
            if (certificates.Count > 1)
            {
                certificates = certificates
                    .OrderByDescending(c => c.EndDateTime)
                    .ToList();
            }

            // All Graph calls above are waited on synchronously, so the returned task is already
            // complete when the caller receives it.
            return Task.FromResult<object>(BuildAppRegViewModel(tenant, appReg, "App Registration", owners, certificates));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting details for App Registration '{ApplicationId}'", applicationId);
            return Task.FromResult<object>(BuildErrorViewModel("App Registration", "Exception",
                $"Failed to get details for App Registration '{applicationId}'.\r\n{ex.Message}"));
        }
    }

    /// <summary>
    /// Gets the pre-filled edit form data for an App Registration.
    /// </summary>
    /// <param name="resourceName">Parameter <paramref name="resourceName"/> is required for operation and must be provided by the caller.</param>
    /// <param name="applicationName">Parameter <paramref name="applicationName"/> is required for operation and must be provided by the caller.</param>
    /// <param name="cancellationToken">Coordinates cooperative cancellation for this awaited operation; pass a non-default token when callers may abandon the request.</param>
    /// <returns>Tracked asynchronous operation; awaiting yields the method's result once the underlying work completes.</returns>
    public Task<object> GetEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        _logger.LogDebug("Getting App Registration edit view model for {ResourceName} in {ApplicationName}", resourceName, applicationName);

        // Only the tenant part of the parsed name is used; resourceName, not the parsed resource,
        // names the registration to look up.
        var (tenantNames, _) = AgentHelper.ParseApplicationName(applicationName, _settings);
        var tenant = AgentHelper.GetTenant(tenantNames.FirstOrDefault(), _settings);

        if (tenant is null)
        {
            return Task.FromResult<object>(BuildErrorViewModel("App Registration", "Bad Configuration",
                $"There is a problem to match a monitoring configuration using the Application Name: '{applicationName}'"));
        }

        try
        {
            var appRegManager = new AppRegistrationManager(tenant.TenantId, tenant.ClientId, tenant.ClientSecret);
            // addAssignedPermissions is false because the edit data does not include the
            // permission lookup.
            var appReg = FindAppRegistrationByName(appRegManager, resourceName, addAssignedPermissions: false);

            if (appReg is null)
            {
                return Task.FromResult<object>(BuildErrorViewModel("App Registration", "Not found",
                    $"App Registration '{resourceName}' not found in tenant '{tenant.TenantId}'."));
            }

            // Passing empty owners and certificates skips those lookups; the form still gets the
            // tenant's current limits and description from BuildAppRegViewModel.
            return Task.FromResult<object>(BuildAppRegViewModel(tenant, appReg, "App Registration", new List<Owner>(), new List<Microsoft.Graph.Models.KeyCredential>()));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting App Registration edit view model for {ResourceName}", resourceName);
            return Task.FromResult<object>(BuildErrorViewModel("App Registration", "Exception",
                $"Failed to get edit view for App Registration '{resourceName}'.\r\n{ex.Message}"));
        }
    }

    /// <summary>
    /// Saves the threshold limits for an App Registration.
    /// </summary>
    /// <param name="applicationId">Parameter <paramref name="applicationId"/> is required for operation and must be provided by the caller.</param>
    /// <param name="tenantId">The unique identifier of the tenant.</param>
    /// <param name="warningLimitThreshold">Parameter <paramref name="warningLimitThreshold"/> is required for operation and must be provided by the caller.</param>
    /// <param name="errorLimitThreshold">Parameter <paramref name="errorLimitThreshold"/> is required for operation and must be provided by the caller.</param>
    /// <param name="description">Parameter <paramref name="description"/> is optional and defaults to null when omitted by callers.</param>
    /// <param name="tenantDisplayName">Parameter <paramref name="tenantDisplayName"/> is optional and defaults to null when omitted by callers.</param>
    /// <param name="certificateWarningLimit">Parameter <paramref name="certificateWarningLimit"/> is optional and defaults to null when omitted by callers.</param>
    /// <param name="certificateErrorLimit">Parameter <paramref name="certificateErrorLimit"/> is optional and defaults to null when omitted by callers.</param>
    /// <param name="cancellationToken">Coordinates cooperative cancellation for this awaited operation; pass a non-default token when callers may abandon the request.</param>
    /// <returns>Tracked asynchronous operation; awaiting yields the method's result once the underlying work completes.</returns>
    public Task<AppRegistrationEditResult> EditThresholdsAsync(
        string applicationId,
        string tenantId,
        int warningLimitThreshold,
        int errorLimitThreshold,
        string? description = null,
        string? tenantDisplayName = null,
        int? certificateWarningLimit = null,
        int? certificateErrorLimit = null,
        CancellationToken cancellationToken = default)
    {
        _logger.LogInformation(
            "Editing thresholds for App Registration '{ApplicationId}' (tenant id: {TenantId}, tenant: {DisplayName}, warning: {WarningLimit}, error: {ErrorLimit}, certWarning: {CertWarningLimit}, certError: {CertErrorLimit})",
            applicationId,
            tenantId,
            tenantDisplayName,
            warningLimitThreshold,
            errorLimitThreshold,
            certificateWarningLimit,
            certificateErrorLimit);

        // Validation returns the first failure in this order: id, tenant locator, non-negative
        // limits, error not above warning, then the same checks for the optional certificate
        // limits. Nothing is read or saved until all of them pass.
        if (string.IsNullOrWhiteSpace(applicationId))
        {
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId ?? string.Empty, "Application ID is required", "The applicationId parameter cannot be null or empty."));
        }

        if (string.IsNullOrWhiteSpace(tenantDisplayName) && string.IsNullOrWhiteSpace(tenantId))
        {
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, "Tenant locator is required", "One of tenantDisplayName or tenantId must be provided."));
        }

        if (warningLimitThreshold < 0)
        {
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, "Warning limit must be non-negative", "The warningLimitThreshold parameter must be 0 or greater."));
        }

        if (errorLimitThreshold < 0)
        {
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, "Error limit must be non-negative", "The errorLimitThreshold parameter must be 0 or greater."));
        }

        // Ratings test the error limit before the warning limit, so the error limit marks the
        // nearer deadline and may not be larger. Warning 14 with error 7 passes; warning 5 with
        // error 7 is refused. Equal values are allowed.
        if (errorLimitThreshold > warningLimitThreshold)
        {
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, "Error limit must not exceed warning limit", "The errorLimitThreshold must be less than or equal to warningLimitThreshold."));
        }

        // Certificate limits are optional: null skips the check here and later leaves the stored
        // value unchanged. Zero is accepted.
        if (certificateWarningLimit.HasValue && certificateWarningLimit < 0)
        {
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, "Certificate warning limit must be non-negative", null));
        }

        if (certificateErrorLimit.HasValue && certificateErrorLimit < 0)
        {
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, "Certificate error limit must be non-negative", null));
        }

        // The certificate pair is compared here when both values are supplied in this call; a
        // single value is checked against the stored other limit once the tenant is found.
        if (certificateWarningLimit.HasValue && certificateErrorLimit.HasValue && certificateErrorLimit > certificateWarningLimit)
        {
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, "Certificate error limit must not exceed certificate warning limit", null));
        }

        try
        {
            // CurrentValue is read once, so in the tenant-id branch the tenant found and the
            // object saved at the end belong to the same instance.
            var settings = _settings.CurrentValue;

            TenantSettings? tenant;
            string locatorDescription;

            // A display name, when given, wins over the tenant id. The id lookup ignores case and
            // takes the first match, and a null tenant list yields no match.
            if (!string.IsNullOrWhiteSpace(tenantDisplayName))
            {
                tenant = AgentHelper.GetTenant(tenantDisplayName, _settings);
                locatorDescription = $"display name '{tenantDisplayName}'";
            }
            else
            {
                tenant = settings.Monitoring.Tenants?.FirstOrDefault(t =>
                    string.Equals(t.TenantId, tenantId, StringComparison.OrdinalIgnoreCase));
                locatorDescription = $"tenant id '{tenantId}'";
            }

            // locatorDescription names whichever locator was used, so the failure reads, for
            // instance, "No tenant found for tenant id '…'".
            if (tenant is null)
            {
                return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, $"No tenant found for {locatorDescription}", null));
            }

            var effectiveCertificateWarningLimit = certificateWarningLimit ?? tenant.AppRegistration?.CertificateThresholds?.WarningLimit ?? 14;
            var effectiveCertificateErrorLimit = certificateErrorLimit ?? tenant.AppRegistration?.CertificateThresholds?.ErrorLimit ?? 7;
            if ((certificateWarningLimit.HasValue || certificateErrorLimit.HasValue) && effectiveCertificateErrorLimit > effectiveCertificateWarningLimit)
            {
                return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, "Certificate error limit must not exceed certificate warning limit", null));
            }

            // Missing AppRegistration or CertificateThresholds sections are created so the
            // assignments below cannot hit null; the certificate section is created even when no
            // certificate limits were given.
            tenant.AppRegistration ??= new Gallerel.Agent.Azure.Settings.AppRegistration.AppRegistrationConfiguration();
            tenant.AppRegistration.WarningLimit = warningLimitThreshold;
            tenant.AppRegistration.ErrorLimit = errorLimitThreshold;
            // A null description keeps the stored text, while an empty string is stored and
            // replaces it.
            if (description is not null)
            {
                tenant.AppRegistration.Description = description;
            }

            tenant.AppRegistration.CertificateThresholds ??= new Gallerel.Agent.Azure.Settings.AppRegistration.CertificateThresholdsConfiguration();
            if (certificateWarningLimit.HasValue)
            {
                tenant.AppRegistration.CertificateThresholds.WarningLimit = certificateWarningLimit.Value;
            }

            if (certificateErrorLimit.HasValue)
            {
                tenant.AppRegistration.CertificateThresholds.ErrorLimit = certificateErrorLimit.Value;
            }

            // An exception from the save is caught below and returned as a failed result carrying
            // the exception message.
            _saveProtectedSettingsService.SaveAsync(settings).GetAwaiter().GetResult();

            // The result echoes only the two app-registration limits; the certificate limits are
            // not part of it.
            return Task.FromResult(AppRegistrationEditResult.Succeeded(applicationId, $"Thresholds saved for App Registration '{applicationId}'", warningLimitThreshold, errorLimitThreshold));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error editing thresholds for App Registration '{ApplicationId}'", applicationId);
            return Task.FromResult(AppRegistrationEditResult.Failed(applicationId, $"Failed to save thresholds for App Registration '{applicationId}'", ex.Message));
        }
    }

    /// <summary>
    /// Lists every registration in the tenant, then picks the first whose name equals resourceName
    /// ignoring case, or starts with resourceName followed by " [". "Billing" thus matches "Billing
    /// [prod]" but not "BillingApi". Only the match is then fetched in full; no match returns null
    /// without a second call.
    /// </summary>
    private AppRegistration? FindAppRegistrationByName(AppRegistrationManager appRegManager, string resourceName, bool addAssignedPermissions)
    {
        var all = appRegManager.GetAllAppRegistrations().GetAwaiter().GetResult();

        // Null names never match: the equality is false and the ?. makes StartsWith null, which is
        // not true. When several names qualify, the earliest in the listed order wins.
        var match = all.FirstOrDefault(a => string.Equals(a.Name, resourceName, StringComparison.OrdinalIgnoreCase) ||
                                            a.Name?.StartsWith(resourceName + " [", StringComparison.OrdinalIgnoreCase) == true);

        if (match is null)
        {
            return null;
        }

        // The listing entry supplies only the Id; the full record, with assigned permissions when
        // asked for, is fetched by it.
        return appRegManager.GetAppRegistration(match.Id, addAssignedPermissions).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Builds one anonymous object from the registration, the tenant settings and the separately
    /// fetched owners and certificates. It first sorts some of the registration's own lists in
    /// place and then reads them.
    /// </summary>
    private object BuildAppRegViewModel(TenantSettings tenant, AppRegistration appReg, string categoryName, List<Owner> owners, List<Microsoft.Graph.Models.KeyCredential> certificates)
    {
        // These sorts change appReg itself, by name, scope value and client app id, ignoring case
        // with null treated as empty; lists of one or none are left alone.
        if (appReg.FederatedIdentityCredentials is { Count: > 1 })
        {
            appReg.FederatedIdentityCredentials.Sort((a, b) => string.Compare(a.Name ?? string.Empty, b.Name ?? string.Empty, StringComparison.OrdinalIgnoreCase));
        }

        if (appReg.Api?.Oauth2PermissionScopes is { Count: > 1 })
        {
            appReg.Api.Oauth2PermissionScopes.Sort((a, b) => string.Compare(a.Value ?? string.Empty, b.Value ?? string.Empty, StringComparison.OrdinalIgnoreCase));
        }

        if (appReg.Api?.PreAuthorizedApplications is { Count: > 1 })
        {
            appReg.Api.PreAuthorizedApplications.Sort((a, b) => string.Compare(a.AppId ?? string.Empty, b.AppId ?? string.Empty, StringComparison.OrdinalIgnoreCase));
        }

        // Permissions are flattened to display fields and grouped by API display name. Groups are
        // ordered by that name and each group's entries by permission name, and each group is
        // emitted as Item1 (the name) and Item2 (the list). Text and icon test a missing API
        // permission first, so a missing one shows as missing even when Granted is true.
        var assignedPermissionsGroups = (appReg.AssignedPermissions ?? new List<AssignedPermission>())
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
                GrantedText = ap.APIPermissionIsMissing ? "API Permission is missing " : (ap.Granted ? "Granted" : "Not granted"),
                GrantedIcon = ap.APIPermissionIsMissing ? "far fa-fw fa-ban text-danger" : (ap.Granted ? "far fa-fw fa-circle-check text-success" : "far fa-fw fa-exclamation-triangle text-warning")
            })
            .GroupBy(g => g.ResourceDisplayName)
            .OrderBy(g => g.Key)
            .Select(g => new { Item1 = g.Key, Item2 = g.OrderBy(p => p.PermissionName).ToList() })
            .ToList();

        var appRegistrationName = appReg.Name;
        // The portal link and AppLink below are both built from AppId, not from the object Id.
        var azurePortalUrl = $"https://portal.azure.com/#view/Microsoft_AAD_RegisteredApps/ApplicationMenuBlade/~/Credentials/appId/{appReg.AppId}/isMSAApp~/false";
        var tenantDisplayName = tenant.DisplayName;
        // The tenant id reported by the registration wins; the configured tenant id is only the
        // fallback.
        var tenantId = appReg.TenantId ?? tenant.TenantId;
        var applicationId = appReg.AppId;
        var objectId = appReg.Id;
        // Creation time is converted to the server's local time zone and shown to the minute; it
        // is null when unknown.
        var createdDateTime = appReg.CreatedDateTime?.LocalDateTime.ToString("yyyy-MM-dd HH:mm");
        var supportedAccountTypes = GetSupportedAccountTypesText(appReg.SignInAudience);
        var publisherDomain = appReg.PublisherDomain;
        var identifierUri = appReg.IdentifierUri;
        // Each Has flag is true only for text that is not null, empty or whitespace, so a blank
        // value counts as absent.
        var hasIdentifierUri = !string.IsNullOrWhiteSpace(appReg.IdentifierUri);
        var hasHomePageUrl = !string.IsNullOrWhiteSpace(appReg.Web?.HomePageUrl);
        var hasTermsOfServiceUrl = !string.IsNullOrWhiteSpace(appReg.Info?.TermsOfServiceUrl);
        var hasPrivacyStatementUrl = !string.IsNullOrWhiteSpace(appReg.Info?.PrivacyStatementUrl);
        var hasServiceManagementReference = !string.IsNullOrWhiteSpace(appReg.ServiceManagementReference);
        var hasNotes = !string.IsNullOrWhiteSpace(appReg.Notes);
        var hasVerifiedPublisher = !string.IsNullOrWhiteSpace(appReg.VerifiedPublisher?.VerifiedPublisherId);
        var hasPublisherDisplayName = !string.IsNullOrWhiteSpace(appReg.VerifiedPublisher?.DisplayName);
        var homePageUrl = appReg.Web?.HomePageUrl;
        var termsOfServiceUrl = appReg.Info?.TermsOfServiceUrl;
        var privacyStatementUrl = appReg.Info?.PrivacyStatementUrl;
        var serviceManagementReference = appReg.ServiceManagementReference;
        var notes = appReg.Notes;
        var hasLogoUrl = !string.IsNullOrWhiteSpace(appReg.Info?.LogoUrl);
        var logoUrl = appReg.Info?.LogoUrl;

        var verifiedPublisherObjectId = appReg.VerifiedPublisher?.VerifiedPublisherId;
        var publisherName = appReg.VerifiedPublisher?.DisplayName;

        var applicationUri = $"https://{appReg.AppId}";

        // Each secret is rated against the tenant's limits. Sorting by StatusCode puts expired (0)
        // first, then very soon (1), soon (2) and OK (3), with ties broken by name and then start
        // time.
        var passwordCredentialsViewModel = (appReg.Properties?.PasswordCredentials ?? new List<AppRegistrationPasswordCredential>())
            .Select(p => BuildPasswordCredViewModel(tenant.AppRegistration, p))
            .OrderBy(p => p.StatusCode)
            .ThenBy(p => p.DisplayName)
            .ThenBy(p => p.StartDateTime)
            .ToList();

        var federatedCredentialsViewModel = (appReg.FederatedIdentityCredentials ?? new List<FederatedIdentityCredential>())
            .Select(p => new
            {
                p.Name,
                Description = p.Description,
                p.Subject,
                Issuer = p.Issuer
            })
            .ToList();

        var ownersViewModel = (owners ?? new List<Owner>())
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
        var assignedPermissionsGroupViewModel = assignedPermissionsGroups;
        // True when any assigned permission is flagged missing, taken from the raw list rather
        // than the groups.
        var hasMissingApiPermissions = (appReg.AssignedPermissions ?? new List<AssignedPermission>()).Any(p => p.APIPermissionIsMissing);
        // The tenant's configured client id, empty when it is not set.
        var tenantClientId = tenant.ClientId ?? string.Empty;
        // Set when any owner has no display name, the same condition that stops owner sorting in
        // GetDetailsAsync.
        var hasMissingOwnerNames = (owners ?? new List<Owner>()).Any(o => string.IsNullOrEmpty(o.DisplayName));
        // A role counts as enabled only when IsEnabled is true; false and null both show as
        // disabled. Roles are ordered by display name.
        var appRolesViewModel = (appReg.AppRoles ?? new List<AppRole>())
            .Select(p => new
            {
                p.Id,
                AllowedMemberTypes = p.AllowedMemberTypes,
                Description = p.Description,
                DisplayName = p.DisplayName,
                IsEnabled = p.IsEnabled,
                Value = p.Value,
                Status = p.IsEnabled == true ? "far fa-fw fa-circle-check text-success" : "far fa-fw fa-circle-stop text-danger",
                StatusTitle = p.IsEnabled == true ? "Enabled" : "Disabled"
            })
            .OrderBy(a => a.DisplayName)
            .ToList();
        // Scopes keep the order of the in-place sort above, by scope value, and use the same
        // enabled rule as roles.
        var oauth2PermissionScopesViewModel = (appReg.Api?.Oauth2PermissionScopes ?? new List<Oauth2PermissionScope>())
            .Select(p => new
            {
                Scope = p.Value,
                Type = p.Type,
                AdminConsentDisplayName = p.AdminConsentDisplayName,
                AdminConsentDescription = p.AdminConsentDescription,
                UserConsentDisplayName = p.UserConsentDisplayName,
                UserConsentDescription = p.UserConsentDescription,
                Status = p.IsEnabled == true ? "far fa-fw fa-circle-check text-success" : "far fa-fw fa-circle-stop text-danger",
                StatusTitle = p.IsEnabled == true ? "Enabled" : "Disabled"
            })
            .ToList();
        // ScopeCount is null when a pre-authorized app has no delegated permission list.
        var hasPreAuthorizedApplications = (appReg.Api?.PreAuthorizedApplications?.Count ?? 0) > 0;
        var apiPermissions = (appReg.Api?.PreAuthorizedApplications ?? new List<PreAuthorizedApplication>())
            .Select(p => new { ClientId = p.AppId, ScopeCount = p.DelegatedPermissionIds?.Count })
            .ToList();
        var category = categoryName;
        // Missing settings fall back to an empty description, 14 warning days and 7 error days,
        // for secrets and certificates alike. The same values appear twice: inside Settings and at
        // the top level.
        var defaultDescriptionTemplate = tenant.AppRegistration?.Description ?? string.Empty;
        var warningThreshold = tenant.AppRegistration?.WarningLimit ?? 14;
        var errorThreshold = tenant.AppRegistration?.ErrorLimit ?? 7;
        var defaultCertificateWarningLimit = tenant.AppRegistration?.CertificateThresholds?.WarningLimit ?? 14;
        var defaultCertificateErrorLimit = tenant.AppRegistration?.CertificateThresholds?.ErrorLimit ?? 7;
        var actionsSection = new
        {
            Description = defaultDescriptionTemplate,
            WarningLimit = warningThreshold,
            ErrorLimit = errorThreshold,
            CertificateErrorLimit = defaultCertificateErrorLimit,
            CertificateWarningLimit = defaultCertificateWarningLimit
        };
        var descriptionTemplate = tenant.AppRegistration?.Description ?? string.Empty;
        var appRegWarningLimit = tenant.AppRegistration?.WarningLimit ?? 14;
        var appRegErrorLimit = tenant.AppRegistration?.ErrorLimit ?? 7;
        var certWarningLimit = tenant.AppRegistration?.CertificateThresholds?.WarningLimit ?? 14;
        var certErrorLimit = tenant.AppRegistration?.CertificateThresholds?.ErrorLimit ?? 7;

        // Certificates keep the order the caller gave: newest expiry first on the details path,
        // none on the edit path.
        var certificatesViewModel = BuildCertificateViewModels(tenant.AppRegistration, certificates);

        return new
        {
            Name = appRegistrationName,
            LinkToAzurePortal = azurePortalUrl,
            TenantName = tenantDisplayName,
            TenantId = tenantId,
            ApplicationId = applicationId,
            ObjectId = objectId,
            Created = createdDateTime,
            SupportedAccountTypes = supportedAccountTypes,
            PublisherDomain = publisherDomain,
            ApplicationIdUri = identifierUri,
            HasApplicationIdUri = hasIdentifierUri,
            HasHomePageURL = hasHomePageUrl,
            HasTermsofserviceURL = hasTermsOfServiceUrl,
            HasPrivacyStatementURL = hasPrivacyStatementUrl,
            HasServiceManagementReference = hasServiceManagementReference,
            HasNotes = hasNotes,
            HasMPNID = hasVerifiedPublisher,
            HasVerifiedPublisherName = hasPublisherDisplayName,
            Location = (string?)null,
            HomePageURL = homePageUrl,
            TermsofserviceURL = termsOfServiceUrl,
            PrivacyStatementURL = privacyStatementUrl,
            ServiceManagementReference = serviceManagementReference,
            Notes = notes,
            LogoUrlExists = hasLogoUrl,
            LogoUrl = logoUrl,
            MPNID = verifiedPublisherObjectId,
            VerifiedPublisherName = publisherName,
            AppLink = applicationUri,
            PasswordCredentials = passwordCredentialsViewModel,
            FederatedIdentityCredentials = federatedCredentialsViewModel,
            Owners = ownersViewModel,
            AssignedPermissions = assignedPermissionsGroupViewModel,
            MissingAPIPermissions = hasMissingApiPermissions,
            CurrentApplicationId = tenantClientId,
            OwnersMissingAccessRights = hasMissingOwnerNames,
            AppRoles = appRolesViewModel,
            Scopes = oauth2PermissionScopesViewModel,
            AuthorizedClientApplicationsExists = hasPreAuthorizedApplications,
            AuthorizedClientApplications = apiPermissions,
            CategoryName = category,
            Settings = actionsSection,
            Description = descriptionTemplate,
            WarningLimit = appRegWarningLimit,
            ErrorLimit = appRegErrorLimit,
            CertificateWarningLimit = certWarningLimit,
            CertificateErrorLimit = certErrorLimit,
            Certificates = certificatesViewModel
        };
    }

    /// <summary>
    /// Maps the known sign-in audience values to readable text. Null or empty gives an empty
    /// string, and any other value is returned unchanged.
    /// </summary>
    public static string GetSupportedAccountTypesText(string signInAudience)
    {
        return signInAudience switch
        {
            "AzureADMyOrg" => "Single tenant (this organization only)",
            "AzureADMultipleOrgs" => "Multitenant (any organization)",
            "AzureADandPersonalMicrosoftAccount" => "Multitenant and personal Microsoft accounts",
            "PersonalMicrosoftAccount" => "Personal Microsoft accounts only",
            "" or null => string.Empty,
            _ => signInAudience
        };
    }

    /// <summary>
    /// Row for one client secret. StatusCode runs 0 expired, 1 within the error limit, 2 within the
    /// warning limit, 3 OK, and it drives the list order; Status holds ready-made HTML.
    /// </summary>
    private sealed class PasswordCredViewModel
    {
        public string DisplayName { get; init; }

        public string EndDateTime { get; init; }

        /// <summary>
        /// Kept as a value rather than text, so the ThenBy sort compares actual times.
        /// </summary>
        public DateTimeOffset? StartDateTime { get; init; }

        public string KeyId { get; init; }

        public string Hint { get; init; }

        public int StatusCode { get; init; }

        public string Status { get; init; } = string.Empty;
    }

    /// <summary>
    /// Rates one secret by testing its end time against now, then against now plus the error limit,
    /// then against now plus the warning limit; the first true test wins. With limits 14 and 7, a
    /// secret ending in 10 days fails the expired and 7-day tests but falls inside 14 days, giving
    /// code 2, "Expires soon". One ending in 3 days gets code 1.
    /// </summary>
    private static PasswordCredViewModel BuildPasswordCredViewModel(
        Gallerel.Agent.Azure.Settings.AppRegistration.AppRegistrationConfiguration? appRegistration,
        AppRegistrationPasswordCredential pwd)
    {
        var warningThreshold = appRegistration?.WarningLimit ?? 14;
        var errorThreshold = appRegistration?.ErrorLimit ?? 7;

        var status = "<span class='text-success'><i class='far fa-fw fa-circle-check'></i> OK</span>";
        var statusCode = 3;
        // The int cast truncates toward zero, so 9.8 days shows as 9; a secret with no end date
        // gives 0.
        var numberOfDaysRemaining = (int)((pwd.EndDateTime?.UtcDateTime ?? DateTime.UtcNow) - DateTime.UtcNow).TotalDays;

        // With no end date every comparison against null is false, so such a secret stays at code
        // 3, OK.
        if (DateTimeOffset.UtcNow > pwd.EndDateTime)
        {
            statusCode = 0;
            status = "<span class='text-danger'><i class='far fa-fw fa-tombstone'></i> Expired</span>";
        }
        else if (DateTimeOffset.UtcNow.AddDays(errorThreshold) > pwd.EndDateTime)
        {
            statusCode = 1;
            status = $"<span title='Number of days remaining: {numberOfDaysRemaining}' class='text-danger'><i class='far fa-fw fa-exclamation-triangle'></i> Expires very soon</span>";
        }
        else if (DateTimeOffset.UtcNow.AddDays(warningThreshold) > pwd.EndDateTime)
        {
            statusCode = 2;
            status = $"<span title='Number of days remaining: {numberOfDaysRemaining}' class='text-warning'><i class='far fa-fw fa-exclamation-triangle'></i> Expires soon</span>";
        }

        // The "u" pattern starts with the date as yyyy-MM-dd, so keeping the first ten characters
        // leaves only the date; a missing end date stays null.
        var endDateTime = pwd.EndDateTime?.LocalDateTime.ToString("u");

        if (!string.IsNullOrEmpty(endDateTime) && endDateTime.Length >= 10)
        {
            endDateTime = endDateTime[..10];
        }

        return new PasswordCredViewModel
        {
            DisplayName = pwd.DisplayName,
            EndDateTime = endDateTime,
            StartDateTime = pwd.StartDateTime,
            KeyId = pwd.KeyId?.ToString(),
            Hint = pwd.Hint,
            Status = status,
            StatusCode = statusCode
        };
    }

    /// <summary>
    /// Finds certificates replaced by rotation. Those whose display name matches an enabled exclude
    /// filter are grouped by name, ignoring case, and all but the one with the latest end date go
    /// in the set. For three matching certificates with the same name ending in 30, 90 and 180
    /// days, the 30 and 90 day ones are returned. Without filters the set is empty.
    /// </summary>
    private static HashSet<Microsoft.Graph.Models.KeyCredential> GetSupersededAutoRotatedCertificates(
        List<Microsoft.Graph.Models.KeyCredential> keyCredentials,
        IEnumerable<Gallerel.Agent.Azure.Settings.Certificates.CertificateExcludeFilter>? excludeFilters)
    {
        // Reference equality keeps two credentials with identical field values apart, so Contains
        // later finds only the exact objects from keyCredentials.
        var superseded = new HashSet<Microsoft.Graph.Models.KeyCredential>(ReferenceEqualityComparer.Instance);

        if (excludeFilters is null)
        {
            return superseded;
        }

        var groups = keyCredentials
            .Where(c => IsAutoRotatedCertificate(c.DisplayName, excludeFilters))
            .GroupBy(c => c.DisplayName, StringComparer.OrdinalIgnoreCase);

        foreach (var group in groups)
        {
            // A missing end date ranks lowest, so it is never kept over a dated one. With equal
            // end dates the stable sort keeps the first in list order. A group of one adds
            // nothing.
            var newest = group.OrderByDescending(c => c.EndDateTime ?? DateTimeOffset.MinValue).First();
            foreach (var cred in group.Where(c => !ReferenceEquals(c, newest)))
            {
                superseded.Add(cred);
            }
        }

        return superseded;
    }

    /// <summary>
    /// Returns true when any enabled, non-blank filter matches the description as a
    /// case-insensitive regular expression; a match anywhere in the text counts unless the pattern
    /// is anchored. An empty description never matches.
    /// </summary>
    private static bool IsAutoRotatedCertificate(string? certificateDescription, IEnumerable<Gallerel.Agent.Azure.Settings.Certificates.CertificateExcludeFilter>? excludeFilters)
    {
        if (excludeFilters is null || string.IsNullOrEmpty(certificateDescription))
        {
            return false;
        }

        foreach (var filter in excludeFilters.Where(f => f.Enabled && !string.IsNullOrWhiteSpace(f.Filter)))
        {
            try
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(certificateDescription, filter.Filter, System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    return true;
                }
            }
            catch (ArgumentException)
            {
                // A pattern that is not a valid regular expression throws ArgumentException and is
                // skipped, so one bad filter does not stop the others from being tried.
                continue;
            }
        }

        return false;
    }

    /// <summary>
    /// Static, so it needs no service state. It reads only the certificate limits, which default to
    /// 14 and 7 separately from the secret limits. Null or empty input gives an empty list.
    /// </summary>
    public static List<object> BuildCertificateViewModels(
        Gallerel.Agent.Azure.Settings.AppRegistration.AppRegistrationConfiguration? appRegistration,
        List<Microsoft.Graph.Models.KeyCredential> keyCredentials)
    {
        var viewModels = new List<object>();

        if (keyCredentials is null || keyCredentials.Count == 0)
        {
            return viewModels;
        }

        var warningThreshold = appRegistration?.CertificateThresholds?.WarningLimit ?? 14;
        var errorThreshold = appRegistration?.CertificateThresholds?.ErrorLimit ?? 7;

        // Superseded status is decided for the whole list up front, since it depends on sibling
        // certificates with the same name.
        var superseded = GetSupersededAutoRotatedCertificates(keyCredentials, appRegistration?.CertificateThresholds?.ExcludeFilters);

        foreach (var keyCredential in keyCredentials)
        {
            var status = "<span class='text-success'><i class='far fa-fw fa-circle-check'></i> OK</span>";
            var statusCode = 3;
            // As with secrets, days are truncated toward zero, and a certificate with no end date
            // gives 0 and stays OK because every comparison with null is false.
            var numberOfDaysRemaining = (int)((keyCredential.EndDateTime ?? DateTimeOffset.UtcNow) - DateTime.UtcNow).TotalDays;

            // Superseded is tested before expiry, so an old rotated certificate gets code 4 even
            // when it has expired and stays out of the expiry warnings. The remaining bands match
            // the secret rating: 0 expired, 1 within the error limit, 2 within the warning limit,
            // 3 OK.
            if (superseded.Contains(keyCredential))
            {
                statusCode = 4;
                status = "<span title='Superseded by a newer certificate with the same description (auto-rotated); not part of the expiry evaluation' class='text-muted'><i class='far fa-fw fa-rotate'></i> Superseded (auto-rotated)</span>";
            }
            else if (DateTimeOffset.UtcNow > keyCredential.EndDateTime)
            {
                statusCode = 0;
                status = "<span class='text-danger'><i class='far fa-fw fa-tombstone'></i> Expired</span>";
            }
            else if (DateTimeOffset.UtcNow.AddDays(errorThreshold) > keyCredential.EndDateTime)
            {
                statusCode = 1;
                status = $"<span title='Number of days remaining: {numberOfDaysRemaining}' class='text-danger'><i class='far fa-fw fa-exclamation-triangle'></i> Expires very soon</span>";
            }
            else if (DateTimeOffset.UtcNow.AddDays(warningThreshold) > keyCredential.EndDateTime)
            {
                statusCode = 2;
                status = $"<span title='Number of days remaining: {numberOfDaysRemaining}' class='text-warning'><i class='far fa-fw fa-exclamation-triangle'></i> Expires soon</span>";
            }

            // One row per input certificate, in input order; StatusTitle lists the limits used,
            // one per line.
            viewModels.Add(new
            {
                Description = keyCredential.DisplayName,
                Expires = keyCredential.EndDateTime?.ToString("u"),
                ExpiresUTC = keyCredential.EndDateTime?.LocalDateTime.ToString("g"),
                CertificateID = keyCredential.KeyId?.ToString(),
                StartDate = keyCredential.StartDateTime?.ToString("u"),
                StartDateUTC = keyCredential.StartDateTime?.ToString("g"),
                Thumbprint = GenerateThumbprint(keyCredential.Key!),
                Status = status,
                StatusTitle = $"\r\nWarning: {warningThreshold}\r\nError: {errorThreshold}",
                StatusCode = statusCode
            });
        }

        return viewModels;
    }

    /// <summary>
    /// Parses the raw key bytes as an X.509 certificate and returns its thumbprint, the SHA-1 hash
    /// as hex text. Null, empty or unparsable input gives an empty string, so a missing key passed
    /// with ! also ends here as empty.
    /// </summary>
    private static string GenerateThumbprint(byte[] rawKey)
    {
        if (rawKey == null || rawKey.Length == 0)
        {
            return string.Empty;
        }

        try
        {
            // The certificate is disposed as soon as the thumbprint string has been read.
            using var x509Cert = System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadCertificate(rawKey);
            return x509Cert.Thumbprint;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Shared failure shape for the read paths: the category plus an Error object with title and
    /// message. The read methods return it instead of throwing, so their callers get a result
    /// object in every case.
    /// </summary>
    private static object BuildErrorViewModel(string categoryName, string title, string message)
    {
        return new
        {
            CategoryName = categoryName,
            Error = new
            {
                Title = title,
                Message = message
            }
        };
    }
}
