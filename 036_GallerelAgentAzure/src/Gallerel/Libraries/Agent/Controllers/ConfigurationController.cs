/*
 * Serves the agent configuration over HTTP. Read endpoints return the stored settings text
 * together with the version, and optionally the remote configuration schema. The save endpoint
 * accepts the whole configuration as a JSON string and handles it in a fixed order. First the raw
 * text is parsed into a JsonNode tree and walked by the Validate* helpers, which all append to one
 * shared error list instead of stopping at the first problem. Only when that list is empty is the
 * text deserialized into SettingsRoot, given its tenant credentials and saved. The tree readers
 * Arr, Str, GetBool and GetInt turn missing or oddly typed values into empty lists, null or a
 * fallback, so most checks skip such values rather than throw.
 */
using System.Text.Json;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;

namespace Gallerel.Libraries.Agent.Controllers;


using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.SettingsProtection;

/// <summary>
/// The class sets no route prefix, so each action declares its own route.
/// </summary>
[ApiController]
public class ConfigurationController : ControllerBase
{
    private readonly ILogger<ConfigurationController> _logger;
    /// <summary>
    /// Used only to attach the schema in GetApiCollection, so the configuration and export
    /// responses differ in whether the schema is included.
    /// </summary>
    private readonly IRemoteConfigJsonService _remoteConfigJsonService;
    /// <summary>
    /// Used for reading persisted settings and for serializing in-memory settings. Saving goes
    /// through the saveSettingsService action parameter instead.
    /// </summary>
    private readonly ISaveProtectedSettingsService _settingsProtectionService;

    public ConfigurationController(
        ILogger<ConfigurationController> logger,
        IRemoteConfigJsonService remoteConfigJsonService,
        IWebHostEnvironment webHostEnvironment,
        ISaveProtectedSettingsService settingsProtectionService)
    {
        _logger = logger;
        _remoteConfigJsonService = remoteConfigJsonService;
        _settingsProtectionService = settingsProtectionService;
    }

    /// <summary>
    /// Returns the current settings text wrapped with the version and schema. The SettingsRoot
    /// parameter is only used when nothing persisted can be read.
    /// </summary>
    [HttpGet]
    [Route("configuration")]
    public async Task<ApiCollectionDto> Get([FromServices] SettingsRoot agentSettings,
        [FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel)
    {
        try
        {
            // The tuple holds the settings as a JSON string, not an object, so the client receives
            // it as a string inside RemoteConfigurationDto.
            var (settings, version) = await this.GetSettingsAndVersion(versionModel, agentSettings);
            var instancesCollection = this.GetApiCollection(settings, version);

            return instancesCollection;
        }
        catch (Exception ex)
        {
            // Any failure is rethrown as a plain Exception whose message appends the original
            // message. The response is then left to the framework's unhandled-exception handling.
            throw new Exception("Error while reading the configuration. Exception: " + ex.Message);
        }
    }

    /// <summary>
    /// The body binds to a string, so the client sends the entire configuration as one JSON string
    /// value. The outcome is 400 with the collected validation errors, 500 with a generic error
    /// DTO, or 200 with the reread configuration.
    /// </summary>
    [HttpPut]
    [Route("saveconfiguration")]
    public async Task<ActionResult<ApiCollectionDto>> SaveConfiguration(
        [FromBody] string settings,
        [FromServices] IWebHostEnvironment webHostEnvironment,
        [FromServices] ISaveProtectedSettingsService saveSettingsService,
        [FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
        [FromServices] IServiceScopeFactory serviceScopeFactory)
    {
        try
        {
            // Validation runs on the raw text before any deserialization, so typed model binding
            // never sees an invalid configuration. A non-null result already holds the formatted
            // error DTO.
            var validationResult = await this.ValidateSettingsBeforeSaving(settings);

            if (validationResult != null)
            {
                return this.BadRequest(validationResult);
            }

            // Malformed JSON reaches this line, because parse failures inside validation are only
            // logged. The resulting throw then lands in the catch below as a 500.
            var agentSettings = JsonSerializer.Deserialize<SettingsRoot>(settings);
            // A body whose JSON is the literal null passes validation with no errors but
            // deserializes to null. This guard turns that case into the 500 path.
            ArgumentNullException.ThrowIfNull(agentSettings);
            // Runs after validation, so every non-blank TenantName here has already been matched
            // to an existing tenant by the same case-insensitive rule.
            ApplySelectedTenantCredentials(agentSettings);

            // Credentials are copied before saving, so the saved subscriptions carry the tenant's
            // TenantId, ClientId and ClientSecret.
            await saveSettingsService.SaveAsync(agentSettings);

            // The response comes from GetSettingsAndVersion, which prefers persisted text over
            // agentSettings. It therefore reflects whatever the persisted read returns after the
            // save.
            var (settingsToReturn, version) = await this.GetSettingsAndVersion(versionModel, agentSettings);

            return this.Ok(this.GetApiCollection(settingsToReturn, version));
        }
        catch (Exception ex)
        {
            // The full exception goes only to the log. The client gets fixed text pointing to the
            // diagnostic file.
            _logger.LogError(ex, "Error while saving the configuration");

            // The error DTO keeps the same ApiCollectionDto shape as success responses, with an
            // empty Items list, so clients parse every outcome the same way.
            var errorResult = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Error = new ErrorDto
                    {
                        Code = "500",
                        Title = "Error while saving the configuration",
                        Message = "Please review the diagnostic file for additional information.",
                    },
                    Items = new(),
                },
            };

            return this.StatusCode(500, errorResult);
        }
    }

    /// <summary>
    /// Copies the tenant credentials from the tenant definition selected on each subscription onto the subscription's
    /// own tenant credential properties. Runs after the settings are validated and before they are saved.
    /// Subscriptions without a selected tenant, or whose tenant is not found, are left untouched.
    /// </summary>
    public static void ApplySelectedTenantCredentials(SettingsRoot agentSettings)
    {
        // A missing Settings or Monitoring section yields null through the null-conditional chain
        // and ends the method below.
        var monitoring = agentSettings.Settings?.Monitoring;

        if (monitoring?.Subscriptions == null || monitoring.Tenants == null)
        {
            return;
        }

        // Subscriptions with a blank TenantName keep their own credentials. Validation requires a
        // ClientSecret on those subscriptions instead.
        foreach (var subscription in monitoring.Subscriptions.Where(s => !string.IsNullOrWhiteSpace(s.TenantName)))
        {
            // The match is untrimmed, case-insensitive and first-wins, the same rule the validator
            // uses for SUB-TENANT-001. Validation also rejects tenant display names that repeat
            // case-insensitively.
            var tenant = monitoring.Tenants.FirstOrDefault(t => string.Equals(t.DisplayName, subscription.TenantName, StringComparison.OrdinalIgnoreCase));

            if (tenant != null)
            {
                // All three values are overwritten unconditionally, replacing whatever the
                // subscription held. Validation has already required them to be non-blank on every
                // tenant.
                subscription.TenantId = tenant.TenantId;
                subscription.ClientId = tenant.ClientId;
                subscription.ClientSecret = tenant.ClientSecret;
            }
        }
    }

    /// <summary>
    /// Same read path as Get, but the item's Data is the bare settings string with no schema, which
    /// gives an exportable copy of the settings alone.
    /// </summary>
    [HttpGet]
    [Route("exportconfiguration")]
    public async Task<ApiCollectionDto> ExportConfiguration([FromServices] SettingsRoot agentSettings,
        [FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel)
    {
        try
        {
            var (settings, version) = await this.GetSettingsAndVersion(versionModel, agentSettings);
            var instancesCollection = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Version = version,
                    Items =
                    [
                        new ItemDto
                        {
                            Data = settings,
                        },
                    ],
                },
            };

            return instancesCollection;
        }
        catch (Exception ex)
        {
            throw new Exception("Error while exporting the configuration. Exception: " + ex.Message);
        }
    }

    private async Task<(string settings, string version)> GetSettingsAndVersion(
        IOptionsSnapshot<VersionSettingsModel> versionModel, SettingsRoot agentSettings)
    {
        // Use the persisted settings when present; fall back to serializing the in-memory settings otherwise.
        var persisted = await _settingsProtectionService.ReadPersistedAsync();
        // When ReadPersistedAsync returns null, the in-memory settings passed by the caller are
        // serialized instead. Both branches yield a string.
        var settings = persisted ?? _settingsProtectionService.Serialize(agentSettings);
        // The version comes from the options snapshot, so it reflects the configuration as bound
        // for the current request.
        var version = this.GetVersion(versionModel.Value);

        return (settings, version);
    }

    /// <summary>
    /// Pre-check run before the configuration is saved. It reports EVERY problem it finds in one response (numbered
    /// when there are several) instead of failing on the first, so the user can fix them all in one pass.
    /// </summary>
    private async Task<ApiCollectionDto?> ValidateSettingsBeforeSaving(string settings)
    {
        // One list is shared by every Validate* helper below. Entries are only ever appended, so
        // their order follows the walk order.
        var errors = new List<ValidationError>();

        try
        {
            // When this throws part-way, for example on malformed JSON, the errors collected
            // before the throw are still reported below.
            ValidateConfiguration(settings, errors);
        }
        catch (Exception ex)
        {
            // A parse failure is only logged here. If no errors were collected before it, null is
            // returned and the save continues to deserialization.
            _logger.LogWarning(ex, "Settings validation could not fully parse the configuration payload; skipping the affected checks.");
        }

        // Null signals success to SaveConfiguration. Any other value is sent back as the 400 body.
        if (errors.Count == 0)
        {
            return null;
        }

        // Coded errors get a bracketed prefix and null-coded errors show only their message. For
        // example, ("SUB-DUPLICATE-001", "A") and (null, "B") become "[SUB-DUPLICATE-001] A" and
        // "B".
        var findings = errors.Select(e => string.IsNullOrEmpty(e.Code) ? e.Message : $"[{e.Code}] {e.Message}").ToList();
        // A single finding is used as is. Several are numbered and joined with spaces, so the two
        // above become "(1) [SUB-DUPLICATE-001] A (2) B".
        var combined = findings.Count == 1 ? findings[0] : string.Join(" ", findings.Select((finding, index) => $"({index + 1}) {finding}"));
        // The heading states the count, giving "Fix these 2 errors" for the example, and switches
        // to singular wording for one finding.
        var heading = findings.Count == 1
            ? "The configuration was not saved. Fix this error and save again:"
            : $"The configuration was not saved. Fix these {findings.Count} errors and save again:";

        // The DTO code is taken from the first error only. When that error has a null code,
        // CONFIG-INVALID is used even if later errors carry codes.
        var errorResult = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Error = new ErrorDto
                {
                    Code = errors[0].Code ?? "CONFIG-INVALID",
                    Title = "Configuration error",
                    Message = $"{heading} {combined}",
                },
                Items = new(),
            },
        };

        return errorResult;
    }

    /// <summary>
    /// Validates the incoming configuration payload for missing required fields, invalid values and duplicates and
    /// collects EVERY problem it finds instead of failing on the first.
    /// </summary>
    private static void ValidateConfiguration(string settings, List<ValidationError> errors)
    {
        // Parsing into a mutable JsonNode tree lets the checks read fields by name without a typed
        // model. Indexing a node that is not a JSON object throws, and validation stops there.
        var root = System.Text.Json.Nodes.JsonNode.Parse(settings);

        // Every later lookup starts from this node. A missing Settings or Monitoring section makes
        // it null, and the helpers then see no tenants and no subscriptions.
        var monitoring = root?["Settings"]?["Monitoring"];

        // Tenants are checked before the subscription check below, so tenant errors are reported
        // even when there are no subscriptions.
        ValidateTenants(monitoring, errors);

        // Same tenant list that ValidateTenants walked. It is used later to resolve each
        // subscription's TenantName.
        var tenants = Arr(monitoring, "Tenants");

        // A missing or non-array Subscriptions value ends validation here, with only tenant errors
        // possibly collected.
        if (root?["Settings"]?["Monitoring"]?["Subscriptions"] is not System.Text.Json.Nodes.JsonArray subscriptions)
        {
            return;
        }

        // HasDuplicates compares ordinally and ignores empty names, so "Prod" and "prod" are not
        // reported, while two "Prod" entries are.
        if (HasDuplicates(subscriptions.Select(s => Str(s, "DisplayName"))))
        {
            errors.Add(new ValidationError("SUB-DUPLICATE-001", "Duplicates are not allowed. Make sure to use a unique display name for Subscription"));
        }

        if (HasDuplicates(subscriptions.Select(s => Str(s, "SubscriptionId"))))
        {
            errors.Add(new ValidationError("SUB-DUPLICATE-002", "Duplicates are not allowed. Make sure to use a unique SubscriptionId for Subscription"));
        }

        foreach (var subscription in subscriptions)
        {
            // A missing display name becomes empty, so messages below show '' and the
            // reserved-character check is skipped.
            var subscriptionDisplayName = Str(subscription, "DisplayName") ?? string.Empty;

            // For example, "Team/Prod" is rejected and "Team-Prod" passes.
            if (!string.IsNullOrEmpty(subscriptionDisplayName) && subscriptionDisplayName.Contains('/'))
            {
                errors.Add(new ValidationError(null, $"Using '/' is not allowed for the subscription display name '{subscriptionDisplayName}' since it is a reserved character for the Application name."));
            }

            // Each storage entry gets the full ValidateStorage pass. Its errors name the storage
            // through its own labels.
            foreach (var storage in Arr(subscription, "Storages"))
            {
                ValidateStorage(storage, subscriptionDisplayName, errors);
            }

            // Each subscription names its tenant through TenantName.
            var tenantName = Str(subscription, "TenantName");

            // The check branches on the tenant: a tenant that is named but unknown, a tenant that
            // is known but disabled, or no tenant at all, which needs the subscription's own
            // ClientSecret.
            if (!string.IsNullOrWhiteSpace(tenantName))
            {
                // Untrimmed, case-insensitive and first-wins, the same match
                // ApplySelectedTenantCredentials uses later. A name that passes here therefore
                // always resolves at apply time.
                var tenant = tenants.FirstOrDefault(t => string.Equals(Str(t, "DisplayName"), tenantName, StringComparison.OrdinalIgnoreCase));

                if (tenant == null)
                {
                    // The subscription still references a tenant name that is not in the tenant list (tenant removed or renamed).
                    errors.Add(new ValidationError("SUB-TENANT-001", $"Subscription '{subscriptionDisplayName}' uses the tenant '{tenantName}', which is no longer in the tenant list (removed or renamed). Select a tenant again on Monitoring > Subscriptions > '{subscriptionDisplayName}' > Subscription."));
                }
                else if (GetBool(subscription, "Enabled", fallback: true) && !GetBool(tenant, "Enabled", fallback: true))
                {
                    errors.Add(new ValidationError("SUB-TENANT-002", $"Subscription '{subscriptionDisplayName}' is enabled but its tenant '{tenantName}' is disabled. Enable the tenant on Monitoring > Tenants > '{tenantName}' > General, or select another tenant on Monitoring > Subscriptions > '{subscriptionDisplayName}' > Subscription."));
                }
            }
            else if (string.IsNullOrWhiteSpace(Str(subscription, "ClientSecret")))
            {
                // No tenant selected and no stored client secret.
                errors.Add(new ValidationError(null, $"Client Secret must be set for subscription '{subscriptionDisplayName}'. Select a tenant on Monitoring > Subscriptions > '{subscriptionDisplayName}' > Subscription."));
            }

            // Resource group names are compared ordinally. Empty names are ignored.
            var rgWithNames = Arr(subscription, "ResourceGroups");

            if (HasDuplicates(rgWithNames.Select(rg => Str(rg, "Name"))))
            {
                errors.Add(new ValidationError("WJ-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique display names for Resource Groups (Subscription: " + subscriptionDisplayName + ")"));
            }

            // The section is optional. When it is absent, neither the Application Insights
            // duplicates nor the Kusto queries are checked.
            var applicationInsights = subscription?["ApplicationInsightsConfiguration"];

            if (applicationInsights is not null)
            {
                var aiWithNames = Arr(applicationInsights, "SpecificApplicationInsights");

                if (HasDuplicates(aiWithNames.Select(a => Str(a, "Name"))))
                {
                    errors.Add(new ValidationError("AI-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique names for Application Insights (Subscription: " + subscriptionDisplayName + ")"));
                }

                // Runs inside the null check because the query list lives under
                // ApplicationInsightsConfiguration.
                ValidateGlobalKustoQueries(applicationInsights, subscriptionDisplayName, errors);
            }

            var dataFactories = subscription?["DataFactories"];

            if (dataFactories is not null)
            {
                ValidateDataFactories(dataFactories, subscriptionDisplayName, errors);
            }

            // Only fully specified functions, with Name, WebSite and ResourceGroupName all
            // non-empty, take part in the duplicate check. Incomplete rows are ignored. A missing
            // Functions node yields an empty list.
            var specificFunctions = Arr(subscription?["Functions"], "SpecificFunctions").Where(f =>
                !string.IsNullOrEmpty(Str(f, "Name")) && !string.IsNullOrEmpty(Str(f, "WebSite")) && !string.IsNullOrEmpty(Str(f, "ResourceGroupName"))).ToList();

            // The three parts are compared ordinally as one key, so two rows collide only when all
            // three match exactly, including case.
            if (specificFunctions.Count > 0 && HasDuplicatesComposite(specificFunctions, f => new[]
                {
                    Str(f, "Name"), Str(f, "WebSite"), Str(f, "ResourceGroupName"),
                }))
            {
                errors.Add(new ValidationError("SF-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique names for Specific Functions (Subscription: " + subscriptionDisplayName + ")"));
            }

            var apiManagements = subscription?["APIManagements"];

            if (apiManagements is not null)
            {
                ValidateApiManagement(apiManagements, subscriptionDisplayName, errors);
            }

            var eventHub = subscription?["EventHub"];

            if (eventHub is not null)
            {
                ValidateEventHub(eventHub, subscriptionDisplayName, errors);
            }

            // Unlike most name checks here, Cosmos names are trimmed and compared
            // case-insensitively, so "Main" and " main " count as duplicates.
            var cosmosConfigurationNames = Arr(subscription, "CosmosDBs")
                .Select(c => Str(c, "Name")?.Trim())
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .ToList();

            if (cosmosConfigurationNames.Count != cosmosConfigurationNames.Distinct(StringComparer.OrdinalIgnoreCase).Count())
            {
                errors.Add(new ValidationError("COSMOS-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique names for Cosmos DB configurations (Subscription: " + subscriptionDisplayName + ")"));
            }

            // Per-configuration checks run after the duplicate check and cover connection strings,
            // throughput and scripts.
            foreach (var cosmos in Arr(subscription, "CosmosDBs"))
            {
                ValidateCosmosDB(cosmos, subscriptionDisplayName, errors);
            }

            var sqlManagedInstances = subscription?["SqlManagedInstances"];

            if (sqlManagedInstances is not null)
            {
                ValidateSqlManagedInstances(sqlManagedInstances, subscriptionDisplayName, errors);
            }
        }
    }

    /// <summary>
    /// Validates the Tenants menu - every problem found is collected instead of failing on the first: missing display
    /// name, display names used by more than one tenant, tenants that share both the same Tenant Id and the same
    /// Client Id, tenants that enable App Registration monitoring while sharing one Tenant Id, and missing
    /// Tenant Id, Client Id or Client Secret.
    /// </summary>
    private static void ValidateTenants(System.Text.Json.Nodes.JsonNode? monitoring, List<ValidationError> errors)
    {
        // Null monitoring, a missing Tenants key or a non-array value all give an empty list, so
        // there is nothing to check.
        var tenants = Arr(monitoring, "Tenants");

        if (tenants.Count == 0)
        {
            return;
        }

        // Names are trimmed and blanks dropped before grouping. Blank names are reported
        // separately in the loop below.
        var displayNames = tenants
            .Select(t => Str(t, "DisplayName")?.Trim())
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .ToList();

        // Each duplicated name appears once in the message, using the spelling seen first. For
        // example, "A", "a" and "B" give just 'A'.
        var duplicatedDisplayNames = displayNames
            .GroupBy(n => n!, StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() > 1)
            .Select(g => $"'{g.Key}'")
            .ToList();

        if (duplicatedDisplayNames.Count > 0)
        {
            errors.Add(new ValidationError("TENANT-DUPLICATE-001", $"The tenant display name {string.Join(", ", duplicatedDisplayNames)} is used more than once. Give every tenant a unique display name on Monitoring > Tenants > General."));
        }

        // Tenants are grouped by trimmed, case-insensitive TenantId, so "T1" and " t1" share a
        // group. Tenants without a TenantId are left out.
        var sameTenantGroups = tenants
            .Where(t => !string.IsNullOrWhiteSpace(Str(t, "TenantId")))
            .GroupBy(t => Str(t, "TenantId")!.Trim(), StringComparer.OrdinalIgnoreCase);

        foreach (var sameTenant in sameTenantGroups)
        {
            // Within one TenantId, a ClientId used more than once produces one error naming all
            // the tenants that share it. For example, A and B with the same Tenant Id and Client
            // Id give "Tenants 'A' and 'B' have …".
            var sameClientGroups = sameTenant
                .Where(t => !string.IsNullOrWhiteSpace(Str(t, "ClientId")))
                .GroupBy(t => Str(t, "ClientId")!.Trim(), StringComparer.OrdinalIgnoreCase)
                .Where(g => g.Count() > 1);

            foreach (var sameClient in sameClientGroups)
            {
                errors.Add(new ValidationError("TENANT-DUPLICATE-002", $"Tenants {JoinDisplayNames(sameClient)} have the same Tenant Id and the same Client Id. Remove one of them, or change its Client Id on Monitoring > Tenants > General."));
            }

            // Both flags default to true, so a tenant with no AppRegistration object counts as
            // monitoring App Registrations. Two such tenants with one TenantId already trigger
            // SUB-APPREG-001.
            var appRegEnabled = sameTenant.Where(t => GetBool(t, "Enabled", fallback: true) && GetBool(t?["AppRegistration"], "Enabled", fallback: true)).ToList();

            if (appRegEnabled.Count > 1)
            {
                errors.Add(new ValidationError("SUB-APPREG-001", $"Tenants {JoinDisplayNames(appRegEnabled)} use the same Tenant Id, so monitoring App Registrations on more than one of them would create every App Registration resource twice. Uncheck 'Enable monitoring of App Registrations' on all but one, on Monitoring > Tenants > App Registration > Basic; the others can still be selected on a subscription."));
            }
        }

        // Field checks run for every tenant, including ones already named in the duplicate errors
        // above.
        foreach (var tenant in tenants)
        {
            // A missing name falls back to empty, so the later messages for that tenant show ''.
            var displayName = Str(tenant, "DisplayName") ?? string.Empty;

            if (string.IsNullOrWhiteSpace(displayName))
            {
                errors.Add(new ValidationError(null, "A tenant has no display name. Enter it on Monitoring > Tenants > General."));
            }
            else if (displayName.Contains('/'))
            {
                errors.Add(new ValidationError(null, $"Using '/' is not allowed for the tenant display name '{displayName}' since it is a reserved character for the Application name."));
            }

            // Missing Tenant Id, Client Id and Client Secret are checked independently, so one
            // tenant can add up to three errors here.
            if (string.IsNullOrWhiteSpace(Str(tenant, "TenantId")))
            {
                errors.Add(new ValidationError(null, $"Tenant Id is missing for tenant '{displayName}'. Enter it on Monitoring > Tenants > '{displayName}' > General."));
            }

            if (string.IsNullOrWhiteSpace(Str(tenant, "ClientId")))
            {
                errors.Add(new ValidationError(null, $"Client Id is missing for tenant '{displayName}'. Enter it on Monitoring > Tenants > '{displayName}' > General."));
            }

            if (string.IsNullOrWhiteSpace(Str(tenant, "ClientSecret")))
            {
                errors.Add(new ValidationError(null, $"Client Secret is missing for tenant '{displayName}'. Enter it on Monitoring > Tenants > '{displayName}' > General."));
            }
        }
    }

    private static void ValidateSqlManagedInstances(System.Text.Json.Nodes.JsonNode sqlManagedInstances, string? displayName, List<ValidationError> errors)
    {
        // The label keeps messages readable when the subscription has no display name. The
        // duplicate messages below use the raw display name instead.
        var instanceLabel = string.IsNullOrEmpty(displayName) ? "(unnamed subscription)" : displayName;

        // This pair has no positive guard, so it applies whenever both values read as integers.
        // Equal values fail: Warning 80 with Error 80 is rejected.
        if (GetInt(sqlManagedInstances, "WarningLimit") is { } warningLimit && GetInt(sqlManagedInstances, "ErrorLimit") is { } errorLimit && warningLimit >= errorLimit)
        {
            errors.Add(new ValidationError("SQLMI-INVALID-001", $"SQL Managed Instances (subscription '{instanceLabel}'): the Warning limit must be lower than the Error limit."));
        }

        // A zero or negative value on either side skips the CPU comparison, so 0 acts as unset.
        // Warning 90 with Error 80 is rejected.
        if (GetInt(sqlManagedInstances, "CpuWarningLimit") is { } cpuWarningLimit && cpuWarningLimit > 0
            && GetInt(sqlManagedInstances, "CpuErrorLimit") is { } cpuErrorLimit && cpuErrorLimit > 0
            && cpuWarningLimit >= cpuErrorLimit)
        {
            errors.Add(new ValidationError("SQLMI-INVALID-003", $"SQL Managed Instances (subscription '{instanceLabel}'): the CPU Warning limit must be lower than the CPU Error limit."));
        }

        if (GetInt(sqlManagedInstances, "WorkersWarningLimit") is { } workersWarningLimit && workersWarningLimit > 0
            && GetInt(sqlManagedInstances, "WorkersErrorLimit") is { } workersErrorLimit && workersErrorLimit > 0
            && workersWarningLimit >= workersErrorLimit)
        {
            errors.Add(new ValidationError("SQLMI-INVALID-004", $"SQL Managed Instances (subscription '{instanceLabel}'): the Worker threads Warning limit must be lower than the Worker threads Error limit."));
        }

        // The direction is inverted because fewer days is the stronger condition. Warning 10 with
        // Error 5 passes, while Warning 5 with Error 10, or 5 with 5, is rejected.
        if (GetInt(sqlManagedInstances, "DaysUntilFullWarningLimit") is { } daysWarningLimit && daysWarningLimit > 0
            && GetInt(sqlManagedInstances, "DaysUntilFullErrorLimit") is { } daysErrorLimit && daysErrorLimit > 0
            && daysWarningLimit <= daysErrorLimit)
        {
            errors.Add(new ValidationError("SQLMI-INVALID-005", $"SQL Managed Instances (subscription '{instanceLabel}'): the Days until full Warning limit must be higher than the Days until full Error limit."));
        }

        // Detection of duplicate exclude filters (trimmed, case-insensitive).
        var excludeFilters = Arr(sqlManagedInstances, "ExcludeFilters")
            .Select(f => Str(f, "Filter")?.Trim())
            .Where(f => !string.IsNullOrWhiteSpace(f))
            .ToList();

        // Filters are trimmed and compared case-insensitively, with blanks ignored, so "tmp*" and
        // " TMP* " collide.
        if (excludeFilters.Count != excludeFilters.Distinct(StringComparer.OrdinalIgnoreCase).Count())
        {
            errors.Add(new ValidationError("SQLMI-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique exclude filters for SQL Managed Instances (Subscription: " + displayName + ")"));
        }

        // Detection of duplicated specific instances - composite key is instance name AND resource group name,
        // compared trimmed and case-insensitively.
        var specificInstances = Arr(sqlManagedInstances, "SpecificInstances");

        // Rows without a Name are skipped. A missing resource group reads as empty, so ("db1",
        // null) and ("db1", "") are duplicates.
        if (HasDuplicatesComposite(specificInstances.Where(s => !string.IsNullOrWhiteSpace(Str(s, "Name"))), s => new[]
            {
                Str(s, "Name")?.Trim(), Str(s, "ResourceGroupName")?.Trim(),
            }, StringComparer.OrdinalIgnoreCase))
        {
            errors.Add(new ValidationError("SQLMI-DUPLICATE-002", "Duplicates are not allowed. Make sure to use unique names for Specific SQL Managed Instances (Subscription: " + displayName + ")"));
        }

        // Every specific instance is checked, including those skipped by the duplicate check
        // above. Equal Warning and Error limits are rejected here as well.
        foreach (var specificInstance in specificInstances)
        {
            if (GetInt(specificInstance, "WarningLimit") is { } specificWarningLimit && GetInt(specificInstance, "ErrorLimit") is { } specificErrorLimit && specificWarningLimit >= specificErrorLimit)
            {
                errors.Add(new ValidationError("SQLMI-INVALID-002", $"SQL Managed Instance '{Str(specificInstance, "Name")}' (subscription '{instanceLabel}'): the Warning limit must be lower than the Error limit."));
            }
        }
    }

    /// <summary>
    /// Validates the Global Kusto Queries of Application Insights. Every problem found is collected instead of failing
    /// on the first: missing Display Name, missing Execute Command, and Display Names that are not unique per subscription.
    /// </summary>
    private static void ValidateGlobalKustoQueries(System.Text.Json.Nodes.JsonNode applicationInsights, string? displayName, List<ValidationError> errors)
    {
        // Queries are checked one by one first, and then all queries together for duplicate
        // display names.
        var queries = Arr(applicationInsights, "Queries");

        foreach (var query in queries)
        {
            // The trimmed name is reused in the Execute Command message, so a blank name becomes
            // "a query" rather than ''.
            var queryDisplayName = Str(query, "DisplayName")?.Trim();

            if (string.IsNullOrWhiteSpace(queryDisplayName))
            {
                errors.Add(new ValidationError("AI-GLOBALQUERY-INVALID-001", $"Global Kusto Queries (Subscription: {displayName}): a query is missing a Display Name."));
            }

            // Both per-query errors can fire for the same query, once for the missing name and
            // once for the missing command.
            if (string.IsNullOrWhiteSpace(Str(query, "ExecuteCommand")))
            {
                var queryLabel = string.IsNullOrWhiteSpace(queryDisplayName) ? "a query" : $"'{queryDisplayName}'";

                errors.Add(new ValidationError("AI-GLOBALQUERY-INVALID-002", $"Global Kusto Queries (Subscription: {displayName}): {queryLabel} is missing an Execute Command."));
            }
        }

        var displayNames = queries
            .Select(q => Str(q, "DisplayName")?.Trim())
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .ToList();

        // Display names are trimmed and compared case-insensitively, with blanks ignored.
        if (displayNames.Count != displayNames.Distinct(StringComparer.OrdinalIgnoreCase).Count())
        {
            errors.Add(new ValidationError("AI-GLOBALQUERY-DUPLICATE-001", $"Duplicates are not allowed. Make sure to use unique Display Names for Global Kusto Queries (Subscription: {displayName})"));
        }
    }

    /// <summary>
    /// Validates the Event Hub configuration menu. Every problem found is collected instead of failing on the first:
    /// the same Namespace + Event Hub pair configured on more than one row, a specific entry without a Namespace and/or
    /// Event Hub name, an enabled specific entry without a warning TimeSpan, malformed or non-positive TimeSpan values,
    /// and enabled subscription level flow monitoring without a warning TimeSpan.
    /// </summary>
    private static void ValidateEventHub(System.Text.Json.Nodes.JsonNode eventHub, string? displayName, List<ValidationError> errors)
    {
        // Event Hubs are checked in order: duplicate rows, then each row, then the
        // subscription-level flow settings. A missing Event Hub list yields an empty list.
        var specificEventHubs = Arr(eventHub, "SpecificEventHubs");

        // Only rows with both names take part in the duplicate check. Incomplete rows get
        // EH-SPECIFIC-INVALID-001 in the loop instead.
        if (HasDuplicatesComposite(specificEventHubs.Where(s => !string.IsNullOrWhiteSpace(Str(s, "NamespaceName")) && !string.IsNullOrWhiteSpace(Str(s, "EventHubName"))), s => new[]
        {
            Str(s, "NamespaceName")?.Trim(), Str(s, "EventHubName")?.Trim(),
        }, StringComparer.OrdinalIgnoreCase))
        {
            errors.Add(new ValidationError("EH-SPECIFIC-DUPLICATE-001", "Duplicate Specific Event Hub Monitoring entry for Subscription: " + displayName + ". In Azure a namespace cannot contain two Event Hubs with the same name, so each row must use a unique Namespace + Event Hub name (case-insensitive). Remove the duplicate and retry the save."));
        }

        foreach (var specificEventHub in specificEventHubs)
        {
            var namespaceName = Str(specificEventHub, "NamespaceName");
            var eventHubName = Str(specificEventHub, "EventHubName");

            if (string.IsNullOrWhiteSpace(namespaceName) || string.IsNullOrWhiteSpace(eventHubName))
            {
                errors.Add(new ValidationError("EH-SPECIFIC-INVALID-001", "A Specific Event Hub Monitoring entry for Subscription: " + displayName + " is missing the Namespace and/or Event Hub name."));

                // An incomplete row skips its TimeSpan checks, so it adds at most this one error.
                continue;
            }

            var entryWarningTimeSpan = Str(specificEventHub, "FlowWarningTimeSpan");

            // Here Enabled defaults to false. A disabled row with a blank TimeSpan passes, while a
            // disabled row with a non-blank value is still checked for being positive.
            if (GetBool(specificEventHub, "Enabled") && string.IsNullOrWhiteSpace(entryWarningTimeSpan))
            {
                errors.Add(new ValidationError("EH-SPECIFIC-INVALID-002", $"The Specific Event Hub '{namespaceName}/{eventHubName}' for Subscription: {displayName} is enabled but the 'Flow warning TimeSpan' is empty. Please enter a valid TimeSpan string representation (e.g 00:10:00)."));
            }
            else if (!string.IsNullOrWhiteSpace(entryWarningTimeSpan))
            {
                ValidateTimeSpan(errors, entryWarningTimeSpan, "EH-SPECIFIC-INVALID-003", $"The Specific Event Hub '{namespaceName}/{eventHubName}' for Subscription: {displayName} has an invalid 'Flow warning TimeSpan'. Please enter a positive TimeSpan (e.g 00:10:00).", mustBePositive: true);
            }
        }

        // The subscription-level TimeSpan may be blank only while flow monitoring is off.
        var warningTimeSpanText = Str(eventHub, "FlowWarningTimeSpan");

        if (GetBool(eventHub, "FlowMonitoringEnabled") && string.IsNullOrWhiteSpace(warningTimeSpanText))
        {
            errors.Add(new ValidationError("EH-FLOW-INVALID-001", "Event Hub data flow monitoring is enabled for Subscription: " + displayName + " but the 'Flow warning TimeSpan' is empty. Please enter a valid TimeSpan string representation (e.g 00:10:00)."));

            // Returning here avoids a second error for the same blank value. When not enabled, the
            // call below skips blank values anyway.
            return;
        }

        // A value present but not parseable by StrictTimeSpan, or parsing to zero or less, fails
        // even when flow monitoring is disabled.
        ValidateTimeSpan(errors, warningTimeSpanText, "EH-FLOW-INVALID-002", "The Event Hub 'Flow warning TimeSpan' for Subscription: " + displayName + " is invalid. Please enter a positive TimeSpan (e.g 00:10:00).", mustBePositive: true);
    }

    /// <summary>
    /// Validates a Storage menu item: connection string rules, Blob Container rules (duplicate display
    /// name + duplicate virtual path/container combination), File Share rules (/-prefix rule + duplicates) and Queue
    /// rules (duplicate queue names + duplicate exclude filters).
    /// Every problem found is collected instead of failing on the first.
    /// </summary>
    private static void ValidateStorage(System.Text.Json.Nodes.JsonNode storage, string? displayName, List<ValidationError> errors)
    {
        // Connection string rules: either a connection string, or a storage account name.
        if (GetBool(storage, "UseConnectionString", fallback: true))
        {
            // UseConnectionString defaults to true, so a storage entry without the flag must carry
            // a connection string.
            if (string.IsNullOrWhiteSpace(Str(storage, "ConnectionString")))
            {
                var name = Str(storage, "Name");
                var storageLabel = string.IsNullOrWhiteSpace(name)
                    ? "an unnamed Storage account configuration"
                    : $"Storage account configuration '{name}'";

                var subscriptionLabel = string.IsNullOrEmpty(displayName) ? "(unnamed subscription)" : displayName;

                errors.Add(new ValidationError("AS-INVALID-002", $"The Connection string is missing for {storageLabel} in subscription '{subscriptionLabel}'. Enter it on Monitoring > Subscriptions > '{subscriptionLabel}' > Storage Accounts > Storage, or uncheck 'Use connection string' there and enter the Storage account name."));
            }
        }
        else
        {
            // 3-24 ASCII letters and digits.
            var storageAccountName = (Str(storage, "StorageAccountName") ?? string.Empty).Trim();

            // The name is trimmed first. For example, "MyStore01" passes, while "ab" (too short)
            // and "my-store" (hyphen) fail. Uppercase ASCII letters are accepted.
            if (storageAccountName.Length is < 3 or > 24 || !storageAccountName.All(char.IsAsciiLetterOrDigit))
            {
                errors.Add(new ValidationError("AS-INVALID-001", $"The storage account configuration '{Str(storage, "Name")}' does not use a connection string, so a valid storage account name is required (3-24 letters and digits, as shown in the Azure portal)."));
            }
        }

        var blobContainers = Arr(storage, "BlobContainers");

        // Blob display names are compared ordinally and empty names ignored. The message does not
        // name the subscription.
        if (HasDuplicates(blobContainers.Select(b => Str(b, "DisplayName"))))
        {
            errors.Add(new ValidationError("ASB-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique display names for Blob Containers"));
        }

        // Only containers with a display name take part in the VirtualPath plus Name check.
        // Missing parts compare as empty, so two unnamed root containers collide.
        var vpWithNames = blobContainers.Where(b => !string.IsNullOrEmpty(Str(b, "DisplayName"))).ToList();

        if (vpWithNames.Count > 0 && HasDuplicatesComposite(vpWithNames, b => new[]
            {
                Str(b, "VirtualPath"), Str(b, "Name"),
            }))
        {
            errors.Add(new ValidationError("ASB-DUPLICATE-002", "Duplicates are not allowed. Make sure to use unique 'Blob Container Name's"));
        }

        // Exclude-child-folder names are checked per container, and the same error can repeat once
        // for each offending container.
        foreach (var blobContainer in blobContainers)
        {
            if (HasDuplicates(Arr(blobContainer, "ExcludeChildFolders").Select(e => Str(e, "Name"))))
            {
                errors.Add(new ValidationError("ASB-DUPLICATE-002", "Duplicates are not allowed. Make sure to use unique names for BlobContainer exclude filter configuration"));
            }

            var blobContainerDisplayName = Str(blobContainer, "DisplayName");

            // Both TimeSpans are optional. Blank values skip the check, and no positive value is
            // required here because mustBePositive stays false.
            ValidateTimeSpan(errors, Str(blobContainer, "ErrorTimeSpan"), "ASB-INVALID-002", $"The Blob Container with Display Name: {blobContainerDisplayName} has an invalid string representation of a time interval (Error Time Span). Please enter a valid TimeSpan string representation.");
            ValidateTimeSpan(errors, Str(blobContainer, "WarningTimeSpan"), "ASB-INVALID-002", $"The Blob Container with Display Name: {blobContainerDisplayName} has an invalid string representation of a time interval (Warning Time Span). Please enter a valid TimeSpan string representation.");
        }

        var fileShares = Arr(storage, "FileShares");

        // Only shares with both Name and Folder set are compared. The pair is matched ordinally,
        // so "logs" and "Logs" differ.
        if (fileShares.Count > 0 && HasDuplicatesComposite(fileShares.Where(f => !string.IsNullOrEmpty(Str(f, "Name")) && !string.IsNullOrEmpty(Str(f, "Folder"))), f => new[]
            {
                Str(f, "Name"), Str(f, "Folder"),
            }))
        {
            errors.Add(new ValidationError("ASF-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique combination of File Share Names and Folder for FileShares"));
        }

        foreach (var fileShare in fileShares)
        {
            var folder = Str(fileShare, "Folder") ?? string.Empty;

            // A lone "/" is accepted and "/archive" is rejected. A missing folder reads as empty
            // and passes.
            if (folder.Length > 1 && folder.StartsWith('/'))
            {
                errors.Add(new ValidationError("ASF-INVALID-001", $"The subfolder '{folder}' cannot start with a forward slash (/). Remove the first character and retry the save operation"));
            }

            var fileShareDisplayName = Str(fileShare, "DisplayName");

            ValidateTimeSpan(errors, Str(fileShare, "ErrorTimeSpan"), "ASF-INVALID-002", $"The FileShare with Display Name: {fileShareDisplayName} has an invalid string representation of a time interval (Error Time Span). Please enter a valid TimeSpan string representation.");
            ValidateTimeSpan(errors, Str(fileShare, "WarningTimeSpan"), "ASF-INVALID-002", $"The FileShare with Display Name: {fileShareDisplayName} has an invalid string representation of a time interval (Warning Time Span). Please enter a valid TimeSpan string representation.");
        }

        // A missing Queue section makes both lists below empty, so no queue errors are possible.
        var queue = storage?["Queue"];

        if (HasDuplicates(Arr(queue, "SpecificQueues").Select(q => Str(q, "Name"))))
        {
            errors.Add(new ValidationError("ASQ-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique names for Queues"));
        }

        if (HasDuplicates(Arr(queue, "ExcludeFilters").Select(f => Str(f, "Filter"))))
        {
            errors.Add(new ValidationError("ASQ-DUPLICATE-002", "Duplicates are not allowed. Make sure to use unique names for Queue exclude filter configuration"));
        }
    }

    /// <summary>
    /// Validates the Data Factories configuration menu. Every problem found is collected instead of failing on the
    /// first: duplicate name combinations on specific pipelines, and threshold values below -1 (-1 deactivates the
    /// respective evaluation).
    /// </summary>
    private static void ValidateDataFactories(System.Text.Json.Nodes.JsonNode dataFactories, string? displayName, List<ValidationError> errors)
    {
        // Pipelines are checked for duplicate names first, then each pipeline's thresholds.
        var specificPipelines = Arr(dataFactories, "SpecificPipelines");

        // Rows missing either name are excluded from the duplicate check but are still checked for
        // thresholds below.
        var pipelinesWithNames = specificPipelines.Where(p => !string.IsNullOrEmpty(Str(p, "DataFactoryName")) && !string.IsNullOrEmpty(Str(p, "Name")));

        if (HasDuplicatesComposite(pipelinesWithNames, p => new[]
        {
            Str(p, "DataFactoryName"), Str(p, "Name"),
        }))
        {
            errors.Add(new ValidationError("DFPI-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique names combination (Data Factory name/Pipeline name) for specific pipeline (Subscription: " + displayName + ")"));
        }

        foreach (var specificPipeline in specificPipelines)
        {
            // -1 deactivates the respective evaluation
            CheckMinusOneFloor(errors, specificPipeline, "MinExecutionCountWarning", "MINCOUNT-INVALID-WRN-001", "Min execution count (Warning)");
            CheckMinusOneFloor(errors, specificPipeline, "MinExecutionCountError", "MINCOUNT-INVALID-ERR-001", "Min execution count (Error)");
            CheckMinusOneFloor(errors, specificPipeline, "MaxExecutionCountWarning", "MAXCOUNT-INVALID-WRN-001", "Max execution count (Warning)");
            CheckMinusOneFloor(errors, specificPipeline, "MaxExecutionCountError", "MAXCOUNT-INVALID-ERR-001", "Max execution count (Error)");

            CheckMinusOneFloor(errors, specificPipeline, "DurationWarning", "MINDUR-INVALID-WRN-001", "Min duration (Warning)");
            CheckMinusOneFloor(errors, specificPipeline, "DurationError", "MAXDUR-INVALID-ERR-001", "Min duration (Error)");

            // Exceeded thresholds count - allowed range -1..99
            if (GetInt(specificPipeline, "AllowedThresholdExceedCount") is { } allowedCount && (allowedCount < -1 || allowedCount > 99))
            {
                errors.Add(new ValidationError("EXCCNT-INVALID-ERR-001", $"The 'Exceeded thresholds count' has an invalid value: '{allowedCount}'."));
            }
        }
    }

    /// <summary>
    /// Validates the API Management configuration menu: service names must be unique, and so must the names of the
    /// specific configurations within each service. Every problem found is collected instead of failing on the first.
    /// </summary>
    private static void ValidateApiManagement(System.Text.Json.Nodes.JsonNode apiManagements, string? displayName, List<ValidationError> errors)
    {
        var services = Arr(apiManagements, "Services");

        // With no services there is nothing to compare, including the nested configurations.
        if (services.Count == 0)
        {
            return;
        }

        // Empty names are ignored; only duplicates are reported.
        if (HasDuplicates(services.Select(s => Str(s, "Name"))))
        {
            errors.Add(new ValidationError("APIMGMSVC-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique names for the specific API management services (Subscription: " + displayName + ")"));
        }

        foreach (var service in services)
        {
            var configurations = Arr(service, "SpecificConfigurations");

            // Configuration names are only compared within one service, so the same configuration
            // name under two services is allowed.
            if (configurations.Count > 0 && HasDuplicates(configurations.Select(c => Str(c, "Name"))))
            {
                errors.Add(new ValidationError("APIMGMSVC-DUPLICATE-002", "Duplicates are not allowed. Make sure to use unique names for the specific API configuration within the API management services (Subscription: " + displayName + ")"));
            }
        }
    }

    /// <summary>
    /// Validates the Cosmos DB configuration menu. Every problem found is collected instead of failing on the first:
    /// missing connection string (always required), and one full validation pass when the configuration is Enabled -
    /// missing name, throughput values below the minimum of 400 RU/s (manual, multiples of 100) / 1,000 RU/s
    /// (autoscale, multiples of 1,000), minimum above maximum, and the monitoring scripts.
    /// </summary>
    private static void ValidateCosmosDB(System.Text.Json.Nodes.JsonNode cosmos, string? displayName, List<ValidationError> errors)
    {
        // Fallback labels keep messages readable when the subscription or configuration has no
        // name.
        var subscriptionLabel = string.IsNullOrEmpty(displayName) ? "(unnamed subscription)" : displayName;
        var name = Str(cosmos, "Name");
        var configurationLabel = string.IsNullOrWhiteSpace(name) ? "(unnamed configuration)" : $"configuration '{name}'";

        // The connection string is required regardless of the Enabled state.
        if (string.IsNullOrWhiteSpace(Str(cosmos, "ConnectionString")))
        {
            errors.Add(new ValidationError("COSMOS-DB-INVALID-002", $"The Connection string is missing for Cosmos DB {configurationLabel} in subscription '{subscriptionLabel}'. Enter it on Monitoring > Subscriptions > '{subscriptionLabel}' > Cosmos DB > General."));
        }

        // Enabled defaults to false here, so a configuration without the flag is checked only for
        // its connection string.
        if (!GetBool(cosmos, "Enabled"))
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            errors.Add(new ValidationError("COSMOS-DB-INVALID-001", $"Cosmos DB (subscription '{subscriptionLabel}'): a configuration is missing a Name."));
        }

        var manualMinimum = GetInt(cosmos, "ManualMinThroughput");
        var manualMaximum = GetInt(cosmos, "ManualMaxThroughput");
        var autoscaleMinimum = GetInt(cosmos, "AutoscaleMinThroughput");
        var autoscaleMaximum = GetInt(cosmos, "AutoscaleMaxThroughput");

        // Cosmos DB throughput rules: minimum 400 RU/s (manual) / 1,000 RU/s (autoscale), multiples of 100 (manual) / 1,000 (autoscale)
        if (manualMinimum is { } manualMinimumValue and not 0 && (manualMinimumValue < 400 || manualMinimumValue % 100 != 0))
        {
            errors.Add(new ValidationError("COSMOS-DB-INVALID-003", $"Cosmos DB {configurationLabel} (subscription '{subscriptionLabel}'): Manual Minimum Throughput must be at least 400 and a multiple of 100 (400, 500, 600, …)."));
        }

        if (manualMaximum is { } manualMaximumValue and not 0 && (manualMaximumValue < 400 || manualMaximumValue % 100 != 0))
        {
            errors.Add(new ValidationError("COSMOS-DB-INVALID-004", $"Cosmos DB {configurationLabel} (subscription '{subscriptionLabel}'): Manual Maximum Throughput must be at least 400 and a multiple of 100 (400, 500, 600, …)."));
        }

        // The ordering check needs both values positive. Min 800 with Max 500 fails, and Min 800
        // with Max 0 is skipped.
        if (manualMinimum is > 0 && manualMaximum is > 0 && manualMinimum > manualMaximum)
        {
            errors.Add(new ValidationError("COSMOS-DB-INVALID-005", $"Cosmos DB {configurationLabel} (subscription '{subscriptionLabel}'): Manual Minimum Throughput ({manualMinimum}) cannot be greater than Manual Maximum Throughput ({manualMaximum})."));
        }

        // For example, 2000 passes, 1500 fails (not a multiple of 1000) and 900 fails (below
        // 1000). Zero skips the check.
        if (autoscaleMinimum is { } autoscaleMinimumValue and not 0 && (autoscaleMinimumValue < 1000 || autoscaleMinimumValue % 1000 != 0))
        {
            errors.Add(new ValidationError("COSMOS-DB-INVALID-006", $"Cosmos DB {configurationLabel} (subscription '{subscriptionLabel}'): Autoscale Minimum Throughput must be at least 1000 and a multiple of 1000 (1000, 2000, 3000, …)."));
        }

        if (autoscaleMaximum is { } autoscaleMaximumValue and not 0 && (autoscaleMaximumValue < 1000 || autoscaleMaximumValue % 1000 != 0))
        {
            errors.Add(new ValidationError("COSMOS-DB-INVALID-007", $"Cosmos DB {configurationLabel} (subscription '{subscriptionLabel}'): Autoscale Maximum Throughput must be at least 1000 and a multiple of 1000 (1000, 2000, 3000, …)."));
        }

        if (autoscaleMinimum is > 0 && autoscaleMaximum is > 0 && autoscaleMinimum > autoscaleMaximum)
        {
            errors.Add(new ValidationError("COSMOS-DB-INVALID-008", $"Cosmos DB {configurationLabel} (subscription '{subscriptionLabel}'): Autoscale Minimum Throughput ({autoscaleMinimum}) cannot be greater than Autoscale Maximum Throughput ({autoscaleMaximum})."));
        }

        // Runs only for enabled configurations, after the throughput checks.
        ValidateCosmosDBMonitoringScripts(cosmos, configurationLabel, subscriptionLabel, errors);
    }

    /// <summary>
    /// Validates the monitoring scripts of a Cosmos DB configuration. Only enabled scripts are validated in detail.
    /// Every problem found is collected instead of failing on the first: missing display name/database/container/query,
    /// non read-only queries, an unknown evaluation, missing or negative thresholds, a Warning Threshold higher than
    /// the Error Threshold, and display names that are not unique within the configuration.
    /// </summary>
    private static void ValidateCosmosDBMonitoringScripts(System.Text.Json.Nodes.JsonNode cosmos, string configurationLabel, string? subscriptionName, List<ValidationError> errors)
    {
        var scripts = Arr(cosmos, "MonitoringScripts");

        // Enabled defaults to false, so scripts without the flag skip the detail checks. They
        // still take part in the duplicate check after the loop.
        foreach (var script in scripts.Where(s => GetBool(s, "Enabled")))
        {
            var scriptDisplayName = Str(script, "DisplayName")?.Trim();
            var scriptLabel = string.IsNullOrWhiteSpace(scriptDisplayName) ? "a monitoring script" : $"monitoring script '{scriptDisplayName}'";

            // A blank name makes later messages use the generic "a monitoring script" label.
            if (string.IsNullOrWhiteSpace(scriptDisplayName))
            {
                errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-001", $"Cosmos DB {configurationLabel} (subscription '{subscriptionName}'): a monitoring script is missing a Display Name."));
            }

            if (string.IsNullOrWhiteSpace(Str(script, "DatabaseName")))
            {
                errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-002", $"Cosmos DB {configurationLabel} (subscription '{subscriptionName}'): {scriptLabel} is missing a Database."));
            }

            if (string.IsNullOrWhiteSpace(Str(script, "ContainerName")))
            {
                errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-003", $"Cosmos DB {configurationLabel} (subscription '{subscriptionName}'): {scriptLabel} is missing a Container."));
            }

            var query = Str(script, "Query")?.Trim();

            if (string.IsNullOrWhiteSpace(query))
            {
                errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-004", $"Cosmos DB {configurationLabel} (subscription '{subscriptionName}'): {scriptLabel} is missing a Query."));
            }
            else if (!query.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
            {
                // Only read-only SELECT queries are allowed.
                errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-005", $"Cosmos DB {configurationLabel} (subscription '{subscriptionName}'): {scriptLabel} must be a read-only SELECT query."));
            }

            var evaluation = Str(script, "Evaluation")?.Trim();

            if (string.IsNullOrEmpty(evaluation))
            {
                // A blank Evaluation is treated as Thresholds. That makes the threshold
                // requirement below apply to scripts that leave it unset.
                evaluation = "Thresholds";
            }

            var evaluationIsValid = new[] { "Thresholds", "Health", "ReturnCode" }
                .Contains(evaluation, StringComparer.OrdinalIgnoreCase);

            // An unknown evaluation is reported here, and the Thresholds requirement below is then
            // skipped because the value does not equal "Thresholds".
            if (!evaluationIsValid)
            {
                errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-008", $"Cosmos DB {configurationLabel} (subscription '{subscriptionName}'): the Evaluation of {scriptLabel} must be Thresholds, Health or Return code."));
            }

            var warningThreshold = GetInt(script, "WarningThreshold");
            var errorThreshold = GetInt(script, "ErrorThreshold");

            // At least one threshold is needed. Values that do not read as integers count as
            // missing.
            if (evaluation.Equals("Thresholds", StringComparison.OrdinalIgnoreCase) && warningThreshold is null && errorThreshold is null)
            {
                errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-009", $"Cosmos DB {configurationLabel} (subscription '{subscriptionName}'): {scriptLabel} is evaluated against thresholds, so a Warning Threshold or an Error Threshold is required."));
            }

            // Both thresholds share one error, so negatives on both add it only once.
            if ((warningThreshold is < 0) || (errorThreshold is < 0))
            {
                errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-006", $"Cosmos DB {configurationLabel} (subscription '{subscriptionName}'): the thresholds of {scriptLabel} cannot be negative."));
            }

            // Equal thresholds are allowed. Warning 5 with Error 5 passes and Warning 6 with Error
            // 5 fails.
            if (warningThreshold is { } warningValue && errorThreshold is { } errorValue && warningValue > errorValue)
            {
                errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-007", $"Cosmos DB {configurationLabel} (subscription '{subscriptionName}'): the Warning Threshold ({warningValue}) of {scriptLabel} cannot be greater than the Error Threshold ({errorValue})."));
            }
        }

        // Names of all scripts, enabled or not, are trimmed and compared case-insensitively. Each
        // duplicated name is listed once.
        var displayNames = scripts
            .Select(s => Str(s, "DisplayName")?.Trim())
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .ToList();

        var duplicatedDisplayNames = displayNames
            .GroupBy(n => n!, StringComparer.OrdinalIgnoreCase)
            .Where(g => g.Count() > 1)
            .Select(g => $"'{g.Key}'")
            .ToList();

        if (duplicatedDisplayNames.Count > 0)
        {
            errors.Add(new ValidationError("COSMOS-SCRIPT-DUPLICATE-001", $"Duplicates are not allowed. Make sure to use unique Display Names for the monitoring scripts of Cosmos DB {configurationLabel} (subscription '{subscriptionName}'). Duplicated: {string.Join(", ", duplicatedDisplayNames)}"));
        }
    }

    /// <summary>
    /// Validates an optional value for which -1 is the only valid negative - missing values are allowed,
    /// but -2 and lower are always invalid.
    /// </summary>
    private static void CheckMinusOneFloor(List<ValidationError> errors, System.Text.Json.Nodes.JsonNode node, string key, string code, string label)
    {
        // -1 passes, -2 fails and missing or non-integer values are skipped. For example, -5 gives
        // "has an invalid value: '-5'".
        if (GetInt(node, key) is { } value && value < -1)
        {
            errors.Add(new ValidationError(code, $"The '{label}' has an invalid value: '{value}'."));
        }
    }

    /// <summary>
    /// Validates a TimeSpan string representation of an optional configuration value - empty values are allowed,
    /// but a present value must be a valid TimeSpan string representation.
    /// With mustBePositive = true the value must additionally be greater than zero.
    /// </summary>
    private static void ValidateTimeSpan(List<ValidationError> errors, string? timeSpanRepresentation, string code, string message, bool mustBePositive = false)
    {
        // Only null and the empty string are skipped. Whitespace-only text goes on to
        // StrictTimeSpan.
        if (string.IsNullOrEmpty(timeSpanRepresentation))
        {
            return;
        }

        // With mustBePositive, a value that parses to zero or less adds the same error as one that
        // does not parse.
        if (!Gallerel.Agent.Azure.Common.StrictTimeSpan.TryParse(timeSpanRepresentation, out var timeSpan) || (mustBePositive && timeSpan <= TimeSpan.Zero))
        {
            errors.Add(new ValidationError(code, message));
        }
    }

    /// <summary>
    /// Empty and null keys are dropped unless allowEmpty is set, and the rest are compared
    /// ordinally. For example, ["a", "", "", "A"] reports no duplicate.
    /// </summary>
    private static bool HasDuplicates(IEnumerable<string?> keys, bool allowEmpty = false)
    {
        var candidates = !allowEmpty ? keys.Where(k => !string.IsNullOrEmpty(k)) : keys;

        return candidates.GroupBy(k => k ?? string.Empty, StringComparer.Ordinal).Any(g => g.Count() > 1);
    }

    /// <summary>
    /// The parts of each key are joined with a fixed separator into one string, with null parts as
    /// empty. For example, ["db1", "rg"] becomes "db1~|sep|~rg". The comparer defaults to ordinal,
    /// and callers pass OrdinalIgnoreCase for case-insensitive matching.
    /// </summary>
    private static bool HasDuplicatesComposite(IEnumerable<System.Text.Json.Nodes.JsonNode> items, Func<System.Text.Json.Nodes.JsonNode, string?[]> keySelector, StringComparer? comparer = null)
    {
        return items
            .Select(i => string.Join("~|sep|~", keySelector(i).Select(k => k ?? string.Empty)))
            .GroupBy(k => k, comparer ?? StringComparer.Ordinal)
            .Any(g => g.Count() > 1);
    }

    /// <summary>
    /// Returns a new list of the array's elements, or an empty list when the node is null, the key
    /// is missing or the value is not an array. Callers can then iterate without null checks.
    /// </summary>
    private static List<System.Text.Json.Nodes.JsonNode> Arr(System.Text.Json.Nodes.JsonNode? node, string key) => node?[key] is System.Text.Json.Nodes.JsonArray array ? array.ToList() : new List<System.Text.Json.Nodes.JsonNode>();

    /// <summary>
    /// Reads a string value from a JSON node, coercing non-string scalars (numbers, booleans) to their JSON text.
    /// Returns null for missing keys or JSON null.
    /// </summary>
    private static string? Str(System.Text.Json.Nodes.JsonNode? node, string key)
    {
        var value = node?[key];

        if (value is null)
        {
            return null;
        }

        try
        {
            // Succeeds only for string values. Numbers and booleans throw and fall through to
            // their JSON text, so 42 becomes "42" and true becomes "true".
            return value.GetValue<string>();
        }
        catch
        {
            // Also reached for object and array values, which then yield their JSON text rather
            // than null.
            return value.ToString();
        }
    }

    /// <summary>
    /// Reads a boolean value, also accepting the string spellings "true"/"false". Falls back to the
    /// supplied default for missing/unreadable values.
    /// </summary>
    private static bool GetBool(System.Text.Json.Nodes.JsonNode? node, string key, bool fallback = false)
    {
        var value = node?[key];

        if (value is null)
        {
            return fallback;
        }

        try
        {
            // Covers real JSON booleans. Any other value type throws and falls through to the
            // string attempt.
            return value.GetValue<bool>();
        }
        catch
        {
        }

        try
        {
            // bool.TryParse is case-insensitive, so "True" and "false" work. Unparseable strings
            // give the fallback, and a number such as 1 also ends at the fallback.
            return bool.TryParse(value.GetValue<string>(), out var parsed) ? parsed : fallback;
        }
        catch
        {
        }

        return fallback;
    }

    /// <summary>
    /// Reads an integer value, also accepting integers written as strings (e.g. "-3"). Returns null when the value
    /// cannot be read as an integer so callers can skip validation instead of throwing.
    /// </summary>
    private static int? GetInt(System.Text.Json.Nodes.JsonNode? node, string key)
    {
        var value = node?[key];

        if (value is null)
        {
            return null;
        }

        try
        {
            // Works for JSON integers within Int32 range. Fractions and larger numbers throw and
            // fall through.
            return value.GetValue<int>();
        }
        catch
        {
        }

        try
        {
            // A string such as "-3" gives -3. A string out of Int32 range, such as "3000000000",
            // gives null, so range checks skip that value.
            return int.TryParse(value.GetValue<string>(), out var parsed) ? parsed : (int?)null;
        }
        catch
        {
        }

        return null;
    }

    private (string settings, string version) GetSettingsAndVersion(
         IOptionsSnapshot<VersionSettingsModel> versionModel, IWebHostEnvironment webHostEnvironment)
    {
        // Reads the settings file as it is persisted.
        var settingsPath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);
        var settings = System.IO.File.ReadAllText(settingsPath);
        var version = this.GetVersion(versionModel.Value);

        return (settings, version);
    }

    private string GetVersion(VersionSettingsModel versionModel)
    {
        // Returns the Version property of the options model as is.
        return versionModel.Version;
    }

    /// <summary>
    /// Builds the response used by Get and after a save: one item holding the settings text plus
    /// the current schema, with the version on the collection.
    /// </summary>
    private ApiCollectionDto GetApiCollection(string agentSettings, string version)
    {
        var result = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Version = version,
                Items =
                [
                    new ItemDto
                    {
                        Data = new RemoteConfigurationDto
                        {
                            Settings = agentSettings,
                            Schema = _remoteConfigJsonService.GetSchema(),
                        },
                    },
                ],
            },
        };

        return result;
    }

    /// <summary>
    /// A null Code gives an unprefixed finding in the combined message. When it is the first error,
    /// the DTO code falls back to CONFIG-INVALID.
    /// </summary>
    private sealed record ValidationError(string? Code, string Message);

    /// <summary>
    /// Quotes each display name and joins them with " and ". Three tenants A, B and C give "'A' and
    /// 'B' and 'C'", and a missing name shows as ''.
    /// </summary>
    internal static string JoinDisplayNames(IEnumerable<System.Text.Json.Nodes.JsonNode> entries) => string.Join(" and ", entries.Select(t => $"'{Str(t, "DisplayName")}'"));
}
