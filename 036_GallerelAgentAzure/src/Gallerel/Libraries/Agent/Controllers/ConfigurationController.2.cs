/*
 * Serves the agent's settings file over HTTP: the read and export actions return the file text
 * with the configured version, and the save action checks a submitted settings payload before
 * handing it to ISaveProtectedSettingsService. Validation parses the payload into a
 * System.Text.Json node tree, walks each subscription under Settings.Monitoring.Subscriptions and
 * sends the results of each check into one shared error list, so that all violations are reported
 * together in a single 400 response. The small readers Arr, Str, GetBool and GetInt let the checks
 * read missing or oddly typed JSON values without extra null handling. After a successful save,
 * the response is built from the settings file read from disk again, not from the submitted
 * payload.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;

using Gallerel.Agent.Azure.Common;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Abstractions;

using Gallerel.Libraries.SettingsProtection;
using Gallerel.Libraries.Agent.Settings;
using Microsoft.Extensions.Logging;

namespace Gallerel.Libraries.Agent.Controllers
{
    //https://www.c-sharpcorner.com/blogs/all-about-the-configurationbinder-in-asp-net-core2

    [ApiController]
    public class ConfigurationController(
        ILogger<ConfigurationController> logger,
        IRemoteConfigJsonService remoteConfigJsonService,
        IWebHostEnvironment webHostEnvironment) : ControllerBase
    {
        /// <summary>
        /// Used for the error log when a save fails and for the warning when validation stops part
        /// way through.
        /// </summary>
        readonly ILogger<ConfigurationController> _logger = logger;
        /// <summary>
        /// Supplies the schema that GetApiCollection places next to the settings text in each read
        /// and save response.
        /// </summary>
        readonly IRemoteConfigJsonService _remoteConfigJsonService = remoteConfigJsonService;

        /// <summary>
        /// Reads the settings file as raw text and returns it with its schema and version, so the
        /// caller receives exactly what is on disk.
        /// </summary>
        [HttpGet]
        [Route("configuration")]
        public ApiCollectionDto Get([FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
        [FromServices] IWebHostEnvironment webHostEnvironment)
        {
            // Any failure, such as a missing settings file, is wrapped in a new exception that
            // keeps only the original message text.
            try
            {
                (string agentSettings, string version) = GetSettingsAndVersion(versionModel, webHostEnvironment);
                // The single item carries a RemoteConfigurationDto that holds both the settings
                // text and the schema.
                return GetApiCollection(agentSettings, version);
            }
            catch (Exception ex)
            {
                // Only ex.Message is carried into the new exception; the original exception is not
                // set as its inner exception.
                throw new Exception("Error while reading the configuration. Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns 400 with a list of validation errors, 200 with the newly read configuration, or
        /// 500 for any other failure.
        /// </summary>
        [HttpPut]
        [Route("saveconfiguration")]
        public async Task<ActionResult<ApiCollectionDto>> SaveConfiguration([FromBody] string settings,
            [FromServices] IWebHostEnvironment webHostEnvironment,
            [FromServices] ISaveProtectedSettingsService saveSettingsService,
            [FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
            [FromServices] IServiceScopeFactory serviceScopeFactory)
        {
            try
            {
                // Validation runs before deserialization, so a payload that breaks a rule is
                // rejected before anything reaches the save service.
                var backendValidationResult = await ValidateSettingsBeforeSaving(settings).ConfigureAwait(false);

                // A non-null result means at least one rule failed, and it already holds the
                // combined error text.
                if (backendValidationResult != null)
                {
                    return BadRequest(backendValidationResult);
                }

                // If the payload could not be parsed, validation found no errors and returned
                // null; deserialization then throws here and the catch below turns that into a 500
                // response. A literal JSON null raises ArgumentNullException, which ends in the
                // same 500 response.
                var agentSettings = JsonSerializer.Deserialize<SettingsRoot>(settings) ?? throw new ArgumentNullException("agentSettings");
                // Saving must finish before the file is read below, so the response reflects the
                // state after this call.
                await saveSettingsService.SaveAsync(agentSettings).ConfigureAwait(false);

                (string json, string safeVersion) = GetSettingsAndVersion(versionModel, webHostEnvironment);

                // The response uses the file read from disk and the current version snapshot, not
                // the submitted string.
                return Ok(GetApiCollection(json, safeVersion));
            }
            catch (Exception e)
            {
                // The full exception goes only to the log; the client gets the fixed generic
                // message built below.
                _logger.LogError(e, "Error while saving the configuration");

                // Mirrors the shape of a successful response, with an empty Items list, so the
                // client can read Collection.Error in every case.
                var errorResponseApiCollectionDto = new ApiCollectionDto
                {
                    Collection = new CollectionDto
                    {
                        Error = new ErrorDto
                        {
                            Code = "500",
                            Title = "Error while saving the configuration",
                            Message =
                                "Please review the diagnostic file for additional information."
                        },
                        Items = []
                    }
                };

                return StatusCode(500, errorResponseApiCollectionDto);
            }
        }

        /// <summary>
        /// Unlike Get, the item's Data is the raw settings string with no schema wrapper, which
        /// suits downloading the file as it is.
        /// </summary>
        [HttpGet]
        [Route("exportconfiguration")]
        public ApiCollectionDto ExportConfiguration([FromServices] IOptionsSnapshot<VersionSettingsModel> versionModel,
            [FromServices] IWebHostEnvironment webHostEnvironment)
        {
            try
            {
                (string agentSettings, string version) = GetSettingsAndVersion(versionModel, webHostEnvironment);

                // Uses the same collection shape as the other responses, but sets Data directly to
                // the file text.
                return new ApiCollectionDto
                {
                    Collection = new CollectionDto
                    {
                        Version = version,
                        Items = new List<ItemDto>(1)
                        {
                            new()
                            {
                                Data = agentSettings
                            }
                        }
                    }
                };
            }
            catch (Exception e)
            {
                throw new Exception("Error while exporting the configuration. Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Backend safety net for the form settings validation.
        /// Returns an API collection carrying an error (HTTP 400) when the submitted configuration is invalid so
        /// existing configurations cannot be broken by calling the API directly; returns null when valid.
        /// </summary>
        private Task<ApiCollectionDto?> ValidateSettingsBeforeSaving(string settings)
        {
            // Shared with ValidateConfiguration so that errors added before an exception are still
            // reported.
            var errors = new List<ValidationError>();

            try
            {
                // Problems such as a subscription entry that is not a JSON object make the node
                // indexers throw part way through the walk; checks after that point are skipped.
                ValidateConfiguration(settings, errors);
            }
            catch (Exception e)
            {
                // A parse failure is only logged. If nothing was added to errors before it, the
                // method still returns null and the payload counts as valid here.
                _logger.LogWarning(e, "Settings validation could not fully parse the configuration payload; skipping the affected checks.");
            }
            // No errors means success, which the caller sees as null.
            if (errors.Count == 0)
            {
                return Task.FromResult<ApiCollectionDto?>(null);
            }

            // Each error becomes one line, with "[CODE] " in front when it has a code. Example: a
            // duplicate display name plus a '/' error gives "[SUB-DUPLICATE-001] Duplicates…"
            // followed by a second line "Using '/' is not allowed…".
            var message = string.Join(Environment.NewLine, errors.Select(e => string.IsNullOrEmpty(e.Code) ? e.Message : $"[{e.Code}] {e.Message}"));
            // The response Code is taken from the first error only, and falls back to
            // CONFIG-INVALID when that error has no code, as with the '/' display name check.
            var errorResponseApiCollectionDto = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Error = new ErrorDto
                    {
                        Code = errors[0].Code ?? "CONFIG-INVALID",
                        Title = "Configuration error",
                        Message = "The configuration contains errors and was not saved, update the configuration and retry the save operation." + Environment.NewLine + message
                    },
                    Items = []
                }
            };

            // The work is synchronous; the result is wrapped in a completed Task so the caller can
            // await it.
            return Task.FromResult<ApiCollectionDto?>(errorResponseApiCollectionDto);
        }

        /// <summary>
        /// Backend safety net for the form settings validation.
        /// Collects all violations instead of failing fast so every problem is reported in one pass.
        /// </summary>
        private static void ValidateConfiguration(string settings, List<ValidationError> errors)
        {
            // Parses into a mutable node tree instead of SettingsRoot, so the checks read the keys
            // exactly as they were sent.
            var root = System.Text.Json.Nodes.JsonNode.Parse(settings);
            // A missing path, a JSON null, or a Subscriptions value that is not an array leaves
            // nothing to check. A root that is a JSON array makes the string indexer throw, which
            // the caller catches.
            var subscriptions = root?["Settings"]?["Monitoring"]?["Subscriptions"] as System.Text.Json.Nodes.JsonArray;
            // The payload still passes in this case; only the later deserialization can reject it.
            if (subscriptions == null)
            {
                return;
            }

            // subscription display names must be unique
            if (HasDuplicates(subscriptions.Select(s => Str(s, "DisplayName"))))
            {
                // HasDuplicates ignores empty names and compares ordinally, so "Prod" and "prod"
                // do not count as duplicates.
                errors.Add(new ValidationError("SUB-DUPLICATE-001", "Duplicates are not allowed. Make sure to use a unique display name for Subscription"));
            }

            // app registration monitoring enabled for multiple tenants
            var enabledTenants = subscriptions.Where(s => GetBool(s?["AppRegistration"], "Enabled", false)).Select(s => Str(s, "TenantId"));
            // Empty tenant ids are kept here, so two enabled subscriptions that both lack a
            // TenantId group under "" and are reported as a duplicate tenant.
            if (HasDuplicates(enabledTenants, allowEmpty: true))
            {
                // Only subscriptions whose AppRegistration.Enabled reads as true are counted;
                // disabled ones may share a tenant.
                errors.Add(new ValidationError("SUB-APPREG-001", "You can enable App Registration Monitoring for only one Tenant at a time. Ensure that only one Subscription within the Tenant has App Registration Monitoring enabled."));
            }

            // subscriptionIds must be unique
            if (HasDuplicates(subscriptions.Select(s => Str(s, "SubscriptionId"))))
            {
                // Uses the same ordinal, non-empty rule as the display name check.
                errors.Add(new ValidationError("SUB-DUPLICATE-002", "Duplicates are not allowed. Make sure to use a unique SubscriptionId for Subscription"));
            }

            // The per-subscription checks below run for every entry and add their errors
            // independently, so one bad subscription does not hide problems in the others.
            foreach (var subscription in subscriptions)
            {
                // The empty-string fallback keeps later messages readable and the '/' check from
                // running on null.
                var displayName = Str(subscription, "DisplayName") ?? string.Empty;

                // display name cannot contain a forward slash
                if (!string.IsNullOrEmpty(displayName) && displayName.Contains('/'))
                {
                    // This error has no code, so in the joined message it appears without a
                    // bracketed prefix.
                    errors.Add(new ValidationError(null, "Using '/' is not allowed for the subscription display name '" + displayName + "' since it is a reserved character for the Application name."));
                }

                // Storage checks add messages that do not name the subscription, so identical
                // problems in two subscriptions give messages that cannot be told apart.
                foreach (var storage in Arr(subscription, "Storages"))
                {
                    ValidateStorage(storage, errors);
                }

                // a blank client secret makes authentication impossible, subscriptions must always have one
                if (string.IsNullOrWhiteSpace(Str(subscription, "ClientSecret")))
                {
                    // A missing SubscriptionId produces a message that ends right after the colon,
                    // because the concatenation treats null as empty.
                    errors.Add(new ValidationError(null, "Client Secret must be set for SubscriptionId: " + Str(subscription, "SubscriptionId")));
                }

                // resource group names must be unique
                if (HasDuplicates(Arr(subscription, "ResourceGroups").Select(rg => Str(rg, "Name"))))
                {
                    // Resource group names are checked only within this subscription; the same
                    // name in another subscription is allowed.
                    errors.Add(new ValidationError("WJ-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique display names for Resource Groups" + " (Subscription: " + displayName + ")"));
                }

                // The Application Insights checks run only when the section exists.
                var applicationInsights = subscription?["ApplicationInsightsConfiguration"];
                if (applicationInsights != null)
                {
                    // application insights names must be unique
                    if (HasDuplicates(Arr(applicationInsights, "SpecificApplicationInsights").Select(a => Str(a, "Name"))))
                    {
                        errors.Add(new ValidationError("AI-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique names for Application Insights"
                        + " (Subscription: " + displayName + ")"));
                    }

                    // Query checks receive the subscription's display name so their messages can
                    // say where the problem is.
                    ValidateGlobalKustoQueries(applicationInsights, displayName, errors);
                }

                var dataFactories = subscription?["DataFactories"];
                if (dataFactories != null)
                {
                    // Only called when the DataFactories key is present and not JSON null.
                    ValidateDataFactories(dataFactories, displayName, errors);
                }

                // Only entries with all three of Name, WebSite and ResourceGroupName filled are
                // compared; partly filled rows are neither flagged nor reported.
                var specificFunctions = Arr(subscription?["Functions"], "SpecificFunctions").Where(f => !string.IsNullOrEmpty(Str(f, "Name")) && !string.IsNullOrEmpty(Str(f, "WebSite")) && !string.IsNullOrEmpty(Str(f, "ResourceGroupName"))).ToList();
                // The three parts are compared ordinally as one joined key, so the same Name on a
                // different WebSite is allowed.
                if (specificFunctions.Count > 0 && HasDuplicatesComposite(specificFunctions, f => [Str(f, "Name"), Str(f, "WebSite"), Str(f, "ResourceGroupName")]))
                {
                    // specific function combination (Name/WebSite/Resource Group) must be unique
                    errors.Add(new ValidationError("SF-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique names for Specific Functions" + " (Subscription: " + displayName + ")"));
                }

                var apiManagements = subscription?["APIManagements"];
                if (apiManagements != null)
                {
                    // Service and configuration names are checked in ValidateApiManagement, which
                    // stops at once when there are no services.
                    ValidateApiManagement(apiManagements, displayName, errors);
                }

                var eventHubs = subscription?["EventHub"];
                if (eventHubs != null)
                {
                    // The EventHub node holds both the subscription-wide flow settings and the
                    // list of specific hubs.
                    ValidateEventHub(eventHubs, displayName, errors);
                }

                // Names are trimmed and blank ones are dropped before the comparison, so disabled
                // and enabled configurations are both counted.
                var cosmosNames = Arr(subscription, "CosmosDBs").Select(c => Str(c, "Name")?.Trim()).Where(n => !string.IsNullOrWhiteSpace(n)).ToList();
                // Unlike HasDuplicates, this comparison ignores case and surrounding spaces: "
                // Orders" and "orders" collide.
                if (cosmosNames.Count != cosmosNames.Distinct(StringComparer.OrdinalIgnoreCase).Count())
                {
                    // #Cosmos: configuration names must be unique per subscription
                    errors.Add(new ValidationError("COSMOS-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique names for Cosmos DB configurations" + " (Subscription: " + displayName + ")"));
                }
                // Each configuration is checked on its own; ValidateCosmosDB returns at once for
                // disabled ones.
                foreach (var cosmos in Arr(subscription, "CosmosDBs"))
                {
                    // Disabled entries still take part in the name uniqueness check above.
                    ValidateCosmosDB(cosmos, displayName, errors);
                }
            }
        }

        /// <summary>
        /// Requires a DisplayName and an ExecuteCommand on each entry under Queries, then checks
        /// that the trimmed names are unique.
        /// </summary>
        static void ValidateGlobalKustoQueries(System.Text.Json.Nodes.JsonNode applicationInsights, string displayName, List<ValidationError> errors)
        {
            // Arr returns an empty list when Queries is missing or not an array, so the loop and
            // the name check then do nothing.
            var queries = Arr(applicationInsights, "Queries");

            foreach (var query in queries)
            {
                // The trimmed name is used both for the missing-name check and to label the
                // missing-command message.
                var queryName = Str(query, "DisplayName")?.Trim();

                if (string.IsNullOrWhiteSpace(queryName))
                {
                    // #ADR-0039: a global Kusto Query must have a Display Name
                    errors.Add(new ValidationError("AI-GLOBALQUERY-INVALID-001", "Global Kusto Queries" + " (Subscription: " + displayName + "): a query is missing a Display Name."));
                }

                if (string.IsNullOrWhiteSpace(Str(query, "ExecuteCommand")))
                {
                    // #ADR-0039: a global Kusto Query must have an Execute Command
                    var label = string.IsNullOrWhiteSpace(queryName) ? "a query" : "'" + queryName + "'";
                    // A query that lacks both fields adds two errors; the second calls it "a
                    // query" because no name is available.
                    errors.Add(new ValidationError("AI-GLOBALQUERY-INVALID-002", $"Global Kusto Queries" + " (Subscription: " + displayName + $"): {label} is missing an Execute Command."));
                }
            }

            // Whitespace-only names are dropped, since they were already reported as missing
            // inside the loop.
            var names = queries.Select(q => Str(q, "DisplayName")?.Trim()).Where(n => !string.IsNullOrWhiteSpace(n)).ToList();
            // Case-insensitive after trimming: "Errors " and "errors" count as the same name.
            if (names.Count != names.Distinct(StringComparer.OrdinalIgnoreCase).Count())
            {
                // #ADR-0039: global query Display Names must be unique per subscription
                errors.Add(new ValidationError("AI-GLOBALQUERY-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique Display Names for Global Kusto Queries" + " (Subscription: " + displayName + ")"));
            }
        }

        /// <summary>
        /// Checks the specific Event Hub rows first, then the subscription-wide flow warning
        /// threshold.
        /// </summary>
        static void ValidateEventHub(System.Text.Json.Nodes.JsonNode eventHub, string displayName, List<ValidationError> errors)
        {
            // Materialised once because it is read both by the duplicate check and by the loop.
            var specificEventHubs = Arr(eventHub, "SpecificEventHubs");

            // Rows missing either name are left out of this comparison; they are reported in the
            // loop instead. The key is the trimmed namespace and hub name compared without case,
            // so "ns/Hub" and "NS / hub " after trimming each part collide.
            if (HasDuplicatesComposite(specificEventHubs.Where(s => !string.IsNullOrWhiteSpace(Str(s, "NamespaceName")) && !string.IsNullOrWhiteSpace(Str(s, "EventHubName"))), s => [Str(s, "NamespaceName")?.Trim(), Str(s, "EventHubName")?.Trim()], StringComparer.OrdinalIgnoreCase))
            {
                errors.Add(new ValidationError("EH-SPECIFIC-DUPLICATE-001", "Duplicate Specific Event Hub Monitoring entry for Subscription: " + displayName + ". In Azure a namespace cannot contain two Event Hubs with the same name, so each row must use a unique Namespace + Event Hub name (case-insensitive). Remove the duplicate and retry the save."));
            }

            // Each row gets at most one error about missing names; after that, its flow setting is
            // checked.
            foreach (var specific in specificEventHubs)
            {
                var namespaceName = Str(specific, "NamespaceName");
                var eventHubName = Str(specific, "EventHubName");
                // Blank names make the rest of the row meaningless, hence the continue below.
                if (string.IsNullOrWhiteSpace(namespaceName) || string.IsNullOrWhiteSpace(eventHubName))
                {
                    errors.Add(new ValidationError("EH-SPECIFIC-INVALID-001", "A Specific Event Hub Monitoring entry for Subscription: " + displayName + " is missing the Namespace and/or Event Hub name."));
                    // Skips the TimeSpan checks for a row already reported as incomplete.
                    continue;
                }

                // An empty value is accepted when the row is disabled; the else branch checks the
                // format only when a value is present.
                var specificFlowWarning = Str(specific, "FlowWarningTimeSpan");
                // An enabled row with no threshold fails here and is not parsed further.
                if (GetBool(specific, "Enabled", false) && string.IsNullOrWhiteSpace(specificFlowWarning))
                {
                    // #ADR-0012: when flow monitoring is enabled a TimeSpan threshold is required
                    errors.Add(new ValidationError("EH-SPECIFIC-INVALID-002", $"The Specific Event Hub '{namespaceName}/{eventHubName}' for Subscription: {displayName} is enabled but the 'Flow warning TimeSpan' is empty. Please enter a valid TimeSpan string representation (e.g 00:10:00)."));
                }
                else if (!string.IsNullOrWhiteSpace(specificFlowWarning))
                {
                    // mustBePositive rejects a zero or negative interval; example: "00:00:00"
                    // fails while "00:10:00" passes.
                    ValidateTimeSpan(errors, specificFlowWarning, "EH-SPECIFIC-INVALID-003", $"The Specific Event Hub '{namespaceName}/{eventHubName}' for Subscription: {displayName} has an invalid 'Flow warning TimeSpan'. Please enter a positive TimeSpan (e.g 00:10:00).", mustBePositive: true);
                }
            }

            // A missing or unreadable FlowMonitoringEnabled reads as false.
            var flowMonitoringEnabled = GetBool(eventHub, "FlowMonitoringEnabled", false);
            var flowWarningTimeSpan = Str(eventHub, "FlowWarningTimeSpan");
            // An empty threshold fails only while monitoring is enabled.
            if (flowMonitoringEnabled && string.IsNullOrWhiteSpace(flowWarningTimeSpan))
            {
                // #ADR-0012: when flow monitoring is enabled a TimeSpan threshold is required
                errors.Add(new ValidationError("EH-FLOW-INVALID-001", "Event Hub data flow monitoring is enabled for Subscription: " + displayName + " but the 'Flow warning TimeSpan' is empty. Please enter a valid TimeSpan string representation (e.g 00:10:00)."));
            }
            else
            {
                // In every other case a value is checked. When monitoring is off and the value is
                // empty, ValidateTimeSpan returns early, so nothing is reported.
                ValidateTimeSpan(errors, flowWarningTimeSpan, "EH-FLOW-INVALID-002", "The Event Hub 'Flow warning TimeSpan' for Subscription: " + displayName + " is invalid. Please enter a positive TimeSpan (e.g 00:10:00).", mustBePositive: true);
            }
        }

        /// <summary>
        /// Storage errors carry no subscription name; this method checks blob containers, file
        /// shares and queues of one storage entry.
        /// </summary>
        static void ValidateStorage(System.Text.Json.Nodes.JsonNode storage, List<ValidationError> errors)
        {
            // Read once and reused for three separate checks.
            var blobContainers = Arr(storage, "BlobContainers");

            // blob container display names must be unique
            if (HasDuplicates(blobContainers.Select(b => Str(b, "DisplayName"))))
            {
                // Ordinal and non-empty, so blank display names never collide.
                errors.Add(new ValidationError("ASB-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique display names for Blob Containers"));
            }

            // blob container name (path) must be unique
            if (HasDuplicatesComposite(blobContainers.Where(b => !string.IsNullOrEmpty(Str(b, "DisplayName"))), b => [Str(b, "VirtualPath"), Str(b, "Name")]))
            {
                // Only containers with a DisplayName take part. A missing VirtualPath becomes "",
                // so two containers named "logs" with no path collide, while "a/logs" and "b/logs"
                // do not.
                errors.Add(new ValidationError("ASB-DUPLICATE-002", "Duplicates are not allowed. Make sure to use unique 'Blob Container Name's"));
            }

            // Exclude filters and TimeSpans are checked per container, so the same filter name may
            // appear in different containers.
            foreach (var blobContainer in blobContainers)
            {
                // exclude filter Name must be unique within a blob container
                if (HasDuplicates(Arr(blobContainer, "ExcludeChildFolders").Select(e => Str(e, "Name"))))
                {
                    errors.Add(new ValidationError("ASB-DUPLICATE-002", "Duplicates are not allowed. Make sure to use unique names for BlobContainer exclude filter configuration"));
                }

                var displayName = Str(blobContainer, "DisplayName");
                // Both time spans are optional, since ValidateTimeSpan returns for empty input;
                // positivity is not required here.
                ValidateTimeSpan(errors, Str(blobContainer, "ErrorTimeSpan"), "ASB-INVALID-002", "The Blob Container with Display Name: " + displayName + " has an invalid string representation of a time interval (Error Time Span). Please enter a valid TimeSpan string representation.");
                ValidateTimeSpan(errors, Str(blobContainer, "WarningTimeSpan"), "ASB-INVALID-002", "The Blob Container with Display Name: " + displayName + " has an invalid string representation of a time interval (Warning Time Span). Please enter a valid TimeSpan string representation.");
            }

            // Rows missing either Name or Folder are left out of the combination check.
            var fileShares = Arr(storage, "FileShares");
            // file share name + folder combination must be unique
            if (HasDuplicatesComposite(fileShares.Where(f => !string.IsNullOrEmpty(Str(f, "Name")) && !string.IsNullOrEmpty(Str(f, "Folder"))), f => [Str(f, "Name"), Str(f, "Folder")]))
            {
                errors.Add(new ValidationError("ASF-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique combination of File Share Names and Folder for FileShares"));
            }

            foreach (var fileShare in fileShares)
            {
                // folder cannot start with a forward slash
                var folder = Str(fileShare, "Folder") ?? string.Empty;
                // The length test lets a lone "/" through; "/logs" is rejected.
                if (folder.Length > 1 && folder.StartsWith('/'))
                {
                    errors.Add(new ValidationError("ASF-INVALID-001", "The subfolder '" + folder + "' cannot start with a forward slash (/). Remove the first character and retry the save operation"));
                }

                var displayName = Str(fileShare, "DisplayName");
                ValidateTimeSpan(errors, Str(fileShare, "ErrorTimeSpan"), "ASF-INVALID-002", "The FileShare with Display Name: " + displayName + " has an invalid string representation of a time interval (Error Time Span). Please enter a valid TimeSpan string representation.");
                ValidateTimeSpan(errors, Str(fileShare, "WarningTimeSpan"), "ASF-INVALID-002", "The FileShare with Display Name: " + displayName + " has an invalid string representation of a time interval (Warning Time Span). Please enter a valid TimeSpan string representation.");
            }

            // May be null; Arr returns an empty list for a null node, so both queue checks below
            // then pass.
            var queue = storage?["Queue"];
            // Ordinal and ignores empty names, like the other HasDuplicates checks.
            if (HasDuplicates(Arr(queue, "SpecificQueues").Select(q => Str(q, "Name"))))
            {
                // specific queue names must be unique
                errors.Add(new ValidationError("ASQ-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique names for Queues"));
            }
            // Filters are compared by their Filter text, not by a name.
            if (HasDuplicates(Arr(queue, "ExcludeFilters").Select(f => Str(f, "Filter"))))
            {
                // exclude filters must be unique
                errors.Add(new ValidationError("ASQ-DUPLICATE-002", "Duplicates are not allowed. Make sure to use unique names for Queue exclude filter configuration"));
            }
        }

        /// <summary>
        /// Checks that Data Factory/pipeline name pairs are unique and that each pipeline's numeric
        /// thresholds are in range.
        /// </summary>
        static void ValidateDataFactories(System.Text.Json.Nodes.JsonNode dataFactories, string displayName, List<ValidationError> errors)
        {
            var specificPipelines = Arr(dataFactories, "SpecificPipelines");

            // Only pairs with both names filled are compared; incomplete rows are not reported
            // anywhere.
            var specificPipelineKeys = specificPipelines.Where(p => !string.IsNullOrEmpty(Str(p, "DataFactoryName")) && !string.IsNullOrEmpty(Str(p, "Name")));
            if (HasDuplicatesComposite(specificPipelineKeys, p => [Str(p, "DataFactoryName"), Str(p, "Name")]))
            {
                errors.Add(new ValidationError("DFPI-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique names combination (Data Factory name/Pipeline name) for specific pipeline" + " (Subscription: " + displayName + ")"));
            }

            // Range checks run for every pipeline, including those skipped by the pair check.
            foreach (var pipeline in specificPipelines)
            {
                // ADR-0010: -1 = this dimension is not monitored (skipped, not failed); anything below -1 is invalid.
                CheckMinusOneFloor(errors, pipeline, "MinExecutionCountWarning", "MINCOUNT-INVALID-WRN-001", "Min execution count (Warning)");
                // Each threshold has its own error code, so several bad fields on one pipeline add
                // several errors.
                CheckMinusOneFloor(errors, pipeline, "MinExecutionCountError", "MINCOUNT-INVALID-ERR-001", "Min execution count (Error)");
                CheckMinusOneFloor(errors, pipeline, "MaxExecutionCountWarning", "MAXCOUNT-INVALID-WRN-001", "Max execution count (Warning)");
                CheckMinusOneFloor(errors, pipeline, "MaxExecutionCountError", "MAXCOUNT-INVALID-ERR-001", "Max execution count (Error)");
                CheckMinusOneFloor(errors, pipeline, "DurationWarning", "MINDUR-INVALID-WRN-001", "Min duration (Warning)");
                CheckMinusOneFloor(errors, pipeline, "DurationError", "MAXDUR-INVALID-ERR-001", "Min duration (Error)");

                // AllowedThresholdExceedCount must be -1 or within 0..99
                var allowedThresholdExceedCount = GetInt(pipeline, "AllowedThresholdExceedCount");
                // A missing value, or one GetInt cannot read as an int, is not checked.
                if (allowedThresholdExceedCount.HasValue)
                {
                    var value = allowedThresholdExceedCount.GetValueOrDefault();
                    // Example: -1 and 99 pass, -2 and 100 fail.
                    if (value < -1 || value > 99)
                    {
                        errors.Add(new ValidationError("EXCCNT-INVALID-ERR-001", $"The 'Exceeded thresholds count' has an invalid value: '{value}'."));
                    }
                }
            }
        }

        /// <summary>
        /// Checks name uniqueness at two levels: services within the subscription and
        /// configurations within each service.
        /// </summary>
        static void ValidateApiManagement(System.Text.Json.Nodes.JsonNode apiManagements, string displayName, List<ValidationError> errors)
        {
            var services = Arr(apiManagements, "Services");
            // With no services there is nothing to compare.
            if (services.Count == 0)
            {
                return;
            }

            if (HasDuplicates(services.Select(s => Str(s, "Name"))))
            {
                // api management service names must be unique
                errors.Add(new ValidationError("APIMGMSVC-DUPLICATE-001", "Duplicates are not allowed. Make sure to use unique names for the specific API management services" + " (Subscription: " + displayName + ")"));
            }

            foreach (var service in services)
            {
                var configurations = Arr(service, "SpecificConfigurations");
                // Names are compared only within one service; two services may each hold a
                // configuration with the same name.
                if (configurations.Count > 0 && HasDuplicates(configurations.Select(c => Str(c, "Name"))))
                {
                    // configuration names within a service must be unique
                    errors.Add(new ValidationError("APIMGMSVC-DUPLICATE-002", "Duplicates are not allowed. Make sure to use unique names for the specific API configuration within the API management services" + " (Subscription: " + displayName + ")"));
                }
            }
        }

        /// <summary>
        /// Checks one enabled Cosmos DB configuration: required fields, throughput limits, and then
        /// its monitoring scripts.
        /// </summary>
        static void ValidateCosmosDB(System.Text.Json.Nodes.JsonNode cosmos, string displayName, List<ValidationError> errors)
        {
            // Used only in messages, so errors from a subscription without a display name still
            // read clearly.
            var subscriptionName = string.IsNullOrEmpty(displayName) ? "(unnamed subscription)" : displayName;

            // A disabled or unreadable Enabled flag skips every check below, including the
            // scripts.
            if (!GetBool(cosmos, "Enabled", false))
            {
                return;
            }

            // The label names the configuration in later messages, or falls back when the name is
            // blank.
            var name = Str(cosmos, "Name");
            var label = string.IsNullOrWhiteSpace(name) ? "(unnamed configuration)" : $"configuration '{name}'";

            if (string.IsNullOrWhiteSpace(name))
            {
                errors.Add(new ValidationError("COSMOS-DB-INVALID-001", $"Cosmos DB (subscription '{subscriptionName}'): a configuration is missing a Name."));
            }

            if (string.IsNullOrWhiteSpace(Str(cosmos, "ConnectionString")))
            {
                errors.Add(new ValidationError("COSMOS-DB-INVALID-002", $"Cosmos DB {label} (subscription '{subscriptionName}'): a Connection string is required."));
            }

            // The RU values are round-tripped from the settings JSON and can be stale or hand-edited,
            // so enforce the Azure throughput constraints rather than trusting the stored numbers (ADR-0038).
            // 0 means "not set" (the schema default) and is skipped.
            var manualMin = GetInt(cosmos, "ManualMinThroughput");
            var manualMax = GetInt(cosmos, "ManualMaxThroughput");
            var autoMin = GetInt(cosmos, "AutoscaleMinThroughput");
            var autoMax = GetInt(cosmos, "AutoscaleMaxThroughput");

            // Both 0 and absent mean "not set"; any other value, negative ones included, is
            // checked.
            var manualFixed = manualMin is not 0 and not null;
            // Lifted comparison on int?; null never reaches here because of manualFixed. Example:
            // 450 fails (450 % 100 = 50), 300 fails (below 400), 600 passes.
            if (manualFixed && (manualMin < 400 || manualMin.GetValueOrDefault() % 100 != 0))
            {
                errors.Add(new ValidationError("COSMOS-DB-INVALID-003", $"Cosmos DB {label} (subscription '{subscriptionName}'): Manual Minimum Throughput must be at least 400 and a multiple of 100 (400, 500, 600, …)."));
            }

            var manualMaxFixed = manualMax is not 0 and not null;
            if (manualMaxFixed && (manualMax < 400 || manualMax.GetValueOrDefault() % 100 != 0))
            {
                errors.Add(new ValidationError("COSMOS-DB-INVALID-004", $"Cosmos DB {label} (subscription '{subscriptionName}'): Manual Maximum Throughput must be at least 400 and a multiple of 100 (400, 500, 600, …)."));
            }

            // The comparison applies only when both values are positive, so an unset side never
            // triggers it. Example: min 800 and max 600 fails.
            if (manualMin > 0 && manualMax > 0 && manualMin > manualMax)
            {
                errors.Add(new ValidationError("COSMOS-DB-INVALID-005", $"Cosmos DB {label} (subscription '{subscriptionName}'): Manual Minimum Throughput ({manualMin}) cannot be greater than Manual Maximum Throughput ({manualMax})."));
            }

            // Autoscale uses steps of 1000: 1500 and 500 fail, 2000 passes.
            if (autoMin is not 0 and not null && (autoMin < 1000 || autoMin.GetValueOrDefault() % 1000 != 0))
            {
                errors.Add(new ValidationError("COSMOS-DB-INVALID-006", $"Cosmos DB {label} (subscription '{subscriptionName}'): Autoscale Minimum Throughput must be at least 1000 and a multiple of 1000 (1000, 2000, 3000, …)."));
            }

            if (autoMax is not 0 and not null && (autoMax < 1000 || autoMax.GetValueOrDefault() % 1000 != 0))
            {
                errors.Add(new ValidationError("COSMOS-DB-INVALID-007", $"Cosmos DB {label} (subscription '{subscriptionName}'): Autoscale Maximum Throughput must be at least 1000 and a multiple of 1000 (1000, 2000, 3000, …)."));
            }

            // Same rule as the manual pair. Example: min 4000 and max 2000 fails.
            if (autoMin > 0 && autoMax > 0 && autoMin > autoMax)
            {
                errors.Add(new ValidationError("COSMOS-DB-INVALID-008", $"Cosmos DB {label} (subscription '{subscriptionName}'): Autoscale Minimum Throughput ({autoMin}) cannot be greater than Autoscale Maximum Throughput ({autoMax})."));
            }

            // Script errors reuse the configuration label and the subscription name so that they
            // can be traced back.
            ValidateCosmosDBMonitoringScripts(cosmos, label, subscriptionName, errors);
        }

        /// <summary>
        /// Validates the configurable, enabled monitoring scripts of a Cosmos DB configuration
        /// so invalid scripts cannot be persisted.
        /// </summary>
        static void ValidateCosmosDBMonitoringScripts(System.Text.Json.Nodes.JsonNode cosmos, string label, string subscriptionName, List<ValidationError> errors)
        {
            // All scripts are read here because the duplicate-name check at the end also covers
            // disabled ones.
            var scripts = Arr(cosmos, "MonitoringScripts");

            // Field checks apply only to enabled scripts.
            foreach (var script in scripts.Where(s => GetBool(s, "Enabled", false)))
            {
                // The trimmed name is reused for the missing-name error, the label and, later, for
                // uniqueness.
                var scriptName = Str(script, "DisplayName")?.Trim();
                var scriptLabel = string.IsNullOrWhiteSpace(scriptName) ? "a monitoring script" : $"monitoring script '{scriptName}'";

                if (string.IsNullOrWhiteSpace(scriptName))
                {
                    errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-001", $"Cosmos DB {label} (subscription '{subscriptionName}'): a monitoring script is missing a Display Name."));
                }

                if (string.IsNullOrWhiteSpace(Str(script, "DatabaseName")))
                {
                    errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-002", $"Cosmos DB {label} (subscription '{subscriptionName}'): {scriptLabel} is missing a Database."));
                }

                if (string.IsNullOrWhiteSpace(Str(script, "ContainerName")))
                {
                    errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-003", $"Cosmos DB {label} (subscription '{subscriptionName}'): {scriptLabel} is missing a Container."));
                }

                // Trimmed so that leading spaces do not hide the SELECT keyword.
                var query = Str(script, "Query")?.Trim();
                if (string.IsNullOrWhiteSpace(query))
                {
                    errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-004", $"Cosmos DB {label} (subscription '{subscriptionName}'): {scriptLabel} is missing a Query."));
                }
                else if (!query!.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
                {
                    // Configurable scripts must be read-only: a write statement could modify data in the
                    // monitored account from the monitoring path.
                    errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-005", $"Cosmos DB {label} (subscription '{subscriptionName}'): {scriptLabel} must be a read-only SELECT query."));
                }

                // null/empty defaults to Thresholds, otherwise must be one of the three modes.
                var evaluation = Str(script, "Evaluation")?.Trim();
                // Missing Evaluation is treated as Thresholds, which turns on the threshold
                // requirement below.
                if (string.IsNullOrEmpty(evaluation))
                {
                    evaluation = "Thresholds";
                }

                // Compared without case, so "health" and "returncode" are accepted.
                var validEvaluations = new[] { "Thresholds", "Health", "ReturnCode" };
                // An invalid mode is reported, but the threshold checks below still run with the
                // bad value.
                if (!validEvaluations.Contains(evaluation, StringComparer.OrdinalIgnoreCase))
                {
                    errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-008", $"Cosmos DB {label} (subscription '{subscriptionName}'): the Evaluation of {scriptLabel} must be Thresholds, Health or Return code."));
                }

                // Unparsable or absent thresholds read as null, the same as not set.
                var warning = GetInt(script, "WarningThreshold");
                var error = GetInt(script, "ErrorThreshold");

                // Only the Thresholds mode needs a threshold; one of the two is enough.
                if (string.Equals(evaluation, "Thresholds", StringComparison.OrdinalIgnoreCase) && warning == null && error == null)
                {
                    errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-009", $"Cosmos DB {label} (subscription '{subscriptionName}'): {scriptLabel} is evaluated against thresholds, so a Warning Threshold or an Error Threshold is required."));
                }

                // The pattern does not match null, so missing thresholds are not flagged as
                // negative.
                if (warning is < 0 || error is < 0)
                {
                    errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-006", $"Cosmos DB {label} (subscription '{subscriptionName}'): the thresholds of {scriptLabel} cannot be negative."));
                }

                // Applies only when both thresholds are set. Example: warning 10 with error 5
                // fails, while 5 and 10 passes.
                if (warning is not null && error is not null && warning > error)
                {
                    errors.Add(new ValidationError("COSMOS-SCRIPT-INVALID-007", $"Cosmos DB {label} (subscription '{subscriptionName}'): the Warning Threshold ({warning}) of {scriptLabel} cannot be greater than the Error Threshold ({error})."));
                }
            }

            // Includes disabled scripts; blank names are dropped because they were already
            // reported for enabled scripts.
            var names = scripts.Select(s => Str(s, "DisplayName")?.Trim()).Where(n => !string.IsNullOrWhiteSpace(n)).ToList();
            // Groups by trimmed name without case, so "Latency" and "latency " are listed once as
            // 'Latency'; the group key is the first name seen.
            var duplicates = names.GroupBy(n => n, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1).Select(g => "'" + g.Key + "'").ToList();
            if (duplicates.Count > 0)
            {
                errors.Add(new ValidationError("COSMOS-SCRIPT-DUPLICATE-001", $"Duplicates are not allowed. Make sure to use unique Display Names for the monitoring scripts of Cosmos DB {label} (subscription '{subscriptionName}'). Duplicated: {string.Join(", ", duplicates)}"));
            }
        }

        /// <summary>
        /// Disable sentinel (ADR-0010): -1 = not monitored; anything below -1 is invalid.
        /// Absent values are tolerated.
        /// </summary>
        static void CheckMinusOneFloor(List<ValidationError> errors, System.Text.Json.Nodes.JsonNode node, string key, string code, string label)
        {
            // Absent or unreadable values give null and are skipped.
            var value = GetInt(node, key);
            if (value.HasValue)
            {
                var v = value.GetValueOrDefault();
                // Example: -1 and 0 pass, -5 fails.
                if (v < -1)
                {
                    errors.Add(new ValidationError(code, $"The '{label}' has an invalid value: '{v}'."));
                }
            }
        }

        /// <summary>
        /// Adds one error when a present value fails to parse or, with mustBePositive, is zero or
        /// negative.
        /// </summary>
        static void ValidateTimeSpan(List<ValidationError> errors, string? timeSpanRepresentation, string code, string message, bool mustBePositive = false)
        {
            // Empty timeSpans are allowed
            if (string.IsNullOrEmpty(timeSpanRepresentation))
            {
                return;
            }

            // Parsing uses StrictTimeSpan, whose accepted format decides validity; positivity is
            // checked only when parsing succeeds.
            if (!StrictTimeSpan.TryParse(timeSpanRepresentation, out var timeSpan) || (mustBePositive && timeSpan <= TimeSpan.Zero))
            {
                errors.Add(new ValidationError(code, message));
            }
        }

        /// <summary>
        /// Reports whether any key occurs more than once, compared ordinally with case.
        /// </summary>
        static bool HasDuplicates(IEnumerable<string?> keys, bool allowEmpty = false)
        {
            // By default null and empty keys are dropped, so unnamed entries never collide;
            // allowEmpty keeps them.
            IEnumerable<string?> candidates = allowEmpty ? keys : keys.Where(k => !string.IsNullOrEmpty(k));
            // Kept null keys become "", so two missing values count as the same key.
            return candidates.GroupBy(k => k ?? string.Empty, StringComparer.Ordinal).Any(g => g.Count() > 1);
        }

        /// <summary>
        /// Builds one string per item from several key parts and looks for repeated strings.
        /// </summary>
        static bool HasDuplicatesComposite(IEnumerable<System.Text.Json.Nodes.JsonNode?> items, Func<System.Text.Json.Nodes.JsonNode?, string?[]> keySelector, StringComparer? comparer = null)
        {
            // Null parts become "" and the parts are joined with a separator, so ["a","bc"] and
            // ["ab","c"] give different keys.
            var comparable = items.Select(i => string.Join("~|sep|~", keySelector(i).Select(k => k ?? string.Empty)));
            // Defaults to ordinal; the Event Hub check passes OrdinalIgnoreCase.
            return comparable.GroupBy(k => k, comparer ?? StringComparer.Ordinal).Any(g => g.Count() > 1);
        }

        /// <summary>
        /// Returns a new list; a missing key, a null node or a value that is not an array all give
        /// an empty list, so callers can iterate without checks.
        /// </summary>
        static List<System.Text.Json.Nodes.JsonNode> Arr(System.Text.Json.Nodes.JsonNode? node, string key)
        {
            // The indexer throws when node is a JSON value or array rather than an object; callers
            // rely on the outer catch for that case.
            return node?[key] is System.Text.Json.Nodes.JsonArray array ? array.ToList() : [];
        }

        /// <summary>
        /// Reads a property as text, or returns null when the property is missing or JSON null.
        /// </summary>
        static string? Str(System.Text.Json.Nodes.JsonNode? node, string key)
        {
            var value = node?[key];
            if (value == null)
            {
                return null;
            }

            try
            {
                // Succeeds only for JSON strings.
                return value.GetValue<string>();
            }
            catch
            {
                // Numbers and other kinds fall back to their text form; example: 5 returns "5".
                return value.ToString();
            }
        }

        /// <summary>
        /// Reads a flag and returns fallback when the value is missing or unreadable.
        /// </summary>
        static bool GetBool(System.Text.Json.Nodes.JsonNode? node, string key, bool fallback)
        {
            var value = node?[key];
            if (value == null)
            {
                return fallback;
            }

            try
            {
                // Succeeds only for JSON true and false.
                return value.GetValue<bool>();
            }
            catch
            {
                // string or number representations
            }

            try
            {
                // Accepts strings such as "true" or "False" (bool.TryParse ignores case); any
                // other string gives fallback.
                return bool.TryParse(value.GetValue<string>(), out var parsed) ? parsed : fallback;
            }
            catch
            {
                // Numbers land here because they cannot be read as strings, so 1 returns fallback,
                // not true.
                return fallback;
            }
        }

        /// <summary>
        /// Reads an integer value from a configuration node. JSON numbers that fit an Int32 and
        /// integer strings are accepted; anything else yields null.
        /// </summary>
        static int? GetInt(System.Text.Json.Nodes.JsonNode? node, string key)
        {
            // A missing key or JSON null gives null, which callers treat as not set.
            var value = node?[key];
            if (value == null)
            {
                return null;
            }

            try
            {
                // Accepts JSON numbers that fit an Int32 with no fraction; 5.5 or 3000000000 throw
                // and go on to the string attempt.
                return value.GetValue<int>();
            }
            catch
            {
                // decimals, out-of-range numbers or numeric strings
            }

            try
            {
                // Handles numeric strings such as "400"; a string that is not a number gives null.
                return int.TryParse(value.GetValue<string>(), out var parsed) ? parsed : null;
            }
            catch
            {
                // not a number
            }

            // Reached for numbers that are not integers and for booleans, objects and arrays.
            return null;
        }

        /// <summary>
        /// Shared by all three actions; it does no parsing, so the returned text is exactly the
        /// file's content.
        /// </summary>
        private (string agentSettings, string version) GetSettingsAndVersion(IOptionsSnapshot<VersionSettingsModel> versionModel, IWebHostEnvironment webHostEnvironment)
        {
            // The file name comes from SettingFileName.Value and is resolved against the content
            // root.
            var settingFilePath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);
            // A missing or unreadable file throws here, and each caller's catch handles the
            // exception.
            var settings = System.IO.File.ReadAllText(settingFilePath);
            // IOptionsSnapshot gives the options value for the current request scope.
            var version = GetVersion(versionModel.Value);

            return (settings, version);
        }

        /// <summary>
        /// Returns the configured Version; the null-forgiving operator adds no runtime check.
        /// </summary>
        string GetVersion(VersionSettingsModel versionModel)
        {
            return versionModel.Version!;
        }

        /// <summary>
        /// Wraps the settings text and schema in the single-item collection used by the read and
        /// save responses.
        /// </summary>
        ApiCollectionDto GetApiCollection(string agentSettings, string version)
        {
            return new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Version = version,
                    Items = new List<ItemDto>(1)
                    {
                        new()
                        {
                            // The schema is fetched again on each call, alongside the settings
                            // text.
                            Data = new RemoteConfigurationDto
                            {
                                Settings = agentSettings,
                                Schema = _remoteConfigJsonService.GetSchema()
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Code may be null; such errors are shown without a prefix and fall back to CONFIG-INVALID
        /// when listed first.
        /// </summary>
        private sealed record ValidationError(string? Code, string Message);
    }
}
