/*
 * Turns portal action requests into Azure operations. Stop, Enable and Disable first split the
 * application name into parts and a subscription, then pick a web job, web site, container app or
 * function service by the category string. The Cosmos DB actions read their inputs from the
 * request's data payload, checking each field at the top level and then inside a nested "data"
 * field, and pass the raw application name to the Cosmos DB service. Every action treats a result
 * with Success false as a bad request. Only on success does it evict the Azure action cache and
 * then return the result, and any thrown exception becomes a 500 response.
 */
using Microsoft.AspNetCore.Mvc;

using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Services.Actions;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.SourceGenerators.ActionControllerBase;

namespace Gallerel.Agent.Azure.Controllers;

/// <summary>
/// ActionsController handles execution of command actions for Azure resources.
/// </summary>
public partial class ActionsController : ActionsControllerGenerated
{
    #region Stop

    /// <summary>
    /// Action for 'Stop' execution.
    /// </summary>
    /// <param name="data">Data with infor for the action execution.</param>
    [Route("stop")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> Stop([FromBody] ActionPostRequestDto data)
    {
        // Any exception from parsing, from the services or from the category checks below ends in
        // the single catch at the bottom of this method.
        try
        {
            _logger.LogInformation("Stop action requested for category '{CategoryName}', resource '{ResourceName}'", 
                data.CategoryName, data.ResourceName);

            // Index 1 of parts is read as the resource group and index 2 as the site or agent
            // name; subscription may come back null, and each branch checks it before use.
            var (parts, subscription) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);
            // The lengths are checked one at a time, so a two-part name such as ["x", "rg1"] gives
            // resourceGroupName "rg1" and agentName null. That is enough for the web site and
            // container app branches, but the web job branch will reject it.
            var resourceGroupName = parts.Length > 1 ? parts[1] : null;
            var agentName = parts.Length > 2 ? parts[2] : null;

            // Declared as object because the branches return different result types; the failure
            // checks after the switch test the runtime type.
            object result;
            switch (data.CategoryName)
            {
                // The switch compares the category with exact, case-sensitive string equality, so
                // any other spelling falls through to the default branch.
                case "Web Job - Continuous":
                    // Use injected IWebJobActionService via constructor
                    if (subscription != null && !string.IsNullOrWhiteSpace(resourceGroupName) && !string.IsNullOrWhiteSpace(agentName))
                    {
                        // A web job needs all three values (subscription, resource group and site
                        // name from parts[2]) because the job is addressed inside its host site.
                        var webJobResult = await _webJobActionService.StopAsync(
                            resourceName: data.ResourceName,
                            subscriptionId: subscription.SubscriptionId,
                            resourceGroupName: resourceGroupName,
                            siteName: agentName);

                        result = webJobResult;
                    }
                    else
                    {
                        // This exception goes to the catch below and is answered with a 500 and
                        // this message, not a 400.
                        throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for WebJob stop operation.");
                    }
                    break;
                // Function apps and web apps share one branch; only the subscription and resource
                // group are required, and agentName is not used.
                case "Web Site - Function App":
                case "Web Site - Web App":
                    // Web Site stop: use injected IWebJobActionService.StopWebSiteAsync via constructor
                    if (subscription != null && !string.IsNullOrWhiteSpace(resourceGroupName))
                    {
                        // The arguments are positional in the order subscription, resource group,
                        // resource name, which differs from the named order used for web job
                        // StopAsync; keep this order if the call changes.
                        var webSiteResult = await _webJobActionService.StopWebSiteAsync(subscription.SubscriptionId, resourceGroupName, data.ResourceName);
                        result = webSiteResult;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name Application for Web Site stop operation.");
                    }
                    break;

                // Container apps are stopped through a separate service but need the same
                // subscription and resource group as web sites.
                case "Container App":
                    // Container App stop: use injected IContainerAppActionService via constructor
                    if (subscription != null && !string.IsNullOrWhiteSpace(resourceGroupName))
                    {
                        var containerAppResult = await _containerAppActionService.StopAsync(data.ResourceName, subscription.SubscriptionId, resourceGroupName);
                        result = containerAppResult;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name Application for Container App stop operation.");
                    }
                    break;

                // Categories not listed, such as "Function", are rejected here, so Stop never
                // reaches a service for them.
                default:
                    throw new ArgumentException($"Category '{data.CategoryName}' does not support the Stop action.");
            }

            // Enforce success/failure semantics: check result.Success and return BadRequest on false
            if (result is WebJobActionResult dtoResult && !dtoResult.Success)
            {
                // ErrorMessage is preferred, and Message is used only when ErrorMessage is null.
                return BadRequestWithError(
                    "Stop Failed",
                    dtoResult.ErrorMessage ?? dtoResult.Message);
            }

            // Container App: same check as WebJob/WebSite — return non-200 on failure so no success toast appears
            if (result is ContainerAppDetailsResult containerResult && !containerResult.Success)
            {
                // A result that is neither WebJobActionResult nor ContainerAppDetailsResult passes
                // both checks and goes on to the OK path.
                return BadRequestWithError(
                    "Stop Failed",
                    containerResult.ErrorMessage ?? containerResult.Message);
            }

            // Force an Azure-scoped refresh when this agent wrote new state, so the Portal's next GET picks up
            // the fresh value instead of being served from a stale cached result.
            await InvalidateAzureActionCacheAsync();

            // Reached only after the failure checks and after the cache eviction has finished, so
            // a failed stop never clears the cache.
            return OkExecuteAction(result);
        }
        catch (Exception e)
        {
            // The category is logged again here so failed calls can be matched to the request log
            // line above.
            _logger.LogError(e, "Error executing Stop action for category '{CategoryName}'", data.CategoryName);
            // Returns the full exception message; the Cosmos DB actions below return only
            // FirstLine of it.
            return StatusCode(500, e.Message);
        }
    }

    #endregion

    #region Enable

    /// <summary>
    /// Action for 'Enable' execution.
    /// </summary>
    /// <param name="data">Data with infor for the action execution.</param>
    [Route("enable")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> Enable([FromBody] ActionPostRequestDto data)
    {
        // Enable follows the same parse, dispatch, check, evict and reply order as Stop, but only
        // for the "Function" category.
        try
        {
            _logger.LogInformation("Enable action requested for category '{CategoryName}', resource '{ResourceName}'", 
                data.CategoryName, data.ResourceName);

            // Same parsing as Stop; subscription may be null and is checked in the branch.
            var (parts, subscription) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);
            // Unlike Stop, both names need at least three parts: a two-part name such as ["x",
            // "rg1"] leaves both resourceGroupName and agentName null.
            var resourceGroupName = parts.Length >= 3 ? parts[1] : null;
            var agentName = parts.Length >= 3 ? parts[2] : null;

            object result;
            switch (data.CategoryName)
            {
                case "Function":
                    // Only the subscription is tested here; the resource group and function app
                    // name are passed to the service as they are.
                    if (subscription != null)
                    {
                        // Named arguments bind agentName (parts[2]) to functionAppName and the
                        // resource name to the function itself.
                        var enableResult = await _functionActionService.EnableAsync(data.ResourceName, functionAppName: agentName, subscriptionId: subscription.SubscriptionId, resourceGroupName: resourceGroupName);
                        result = enableResult;
                    }
                    else
                    {
                        // Thrown inside the try, so the caller receives a 500 with this text.
                        throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for Function enable operation.");
                    }
                    break;

                default:
                    throw new ArgumentException($"Category '{data.CategoryName}' does not support the Enable action.");
            }

            // Enforce success/failure semantics: check result.Success and return BadRequest on false
            if (result is FunctionActionResult fnResult && !fnResult.Success)
            {
                // Only FunctionActionResult is checked, and it is the only type this switch can
                // assign.
                return BadRequestWithError(
                    "Enable Failed",
                    fnResult.ErrorMessage ?? fnResult.Message);
            }

            // Evict so the next refresh fetches the fresh state — otherwise the portal shows a stale Enable/Disable button.
            await InvalidateAzureActionCacheAsync();

            // The cache is evicted before replying so the next refresh reads the new enabled
            // state.
            return OkExecuteAction(result);
        }
        catch (Exception e)
        {
            // Logged with the category only; the resource name appears in the earlier information
            // log.
            _logger.LogError(e, "Error executing Enable action for category '{CategoryName}'", data.CategoryName);
            return StatusCode(500, e.Message);
        }
    }

    #endregion

    #region Disable

    /// <summary>
    /// Action for 'Disable' execution.
    /// </summary>
    /// <param name="data">Data with infor for the action execution.</param>
    [Route("disable")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> Disable([FromBody] ActionPostRequestDto data)
    {
        // Mirrors Enable step for step, calling DisableAsync instead.
        try
        {
            _logger.LogInformation("Disable action requested for category '{CategoryName}', resource '{ResourceName}'", 
                data.CategoryName, data.ResourceName);

            var (parts, subscription) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);
            // Needs at least three parts, just as Enable does; shorter names give null group and
            // app names.
            var resourceGroupName = parts.Length >= 3 ? parts[1] : null;
            var agentName = parts.Length >= 3 ? parts[2] : null;

            object result;
            switch (data.CategoryName)
            {
                case "Function":
                    // The same subscription-only test as Enable.
                    if (subscription != null)
                    {
                        // Same argument binding as EnableAsync, so both actions address the same
                        // function.
                        var disableResult = await _functionActionService.DisableAsync(data.ResourceName, functionAppName: agentName, subscriptionId: subscription.SubscriptionId, resourceGroupName: resourceGroupName);
                        result = disableResult;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for Function disable operation.");
                    }
                    break;

                default:
                    throw new ArgumentException($"Category '{data.CategoryName}' does not support the Disable action.");
            }

            // Enforce success/failure semantics: check result.Success and return BadRequest on false
            if (result is FunctionActionResult fnDisableResult && !fnDisableResult.Success)
            {
                // A failed disable returns before the cache eviction, so cached state is kept.
                return BadRequestWithError(
                    "Disable Failed",
                    fnDisableResult.ErrorMessage ?? fnDisableResult.Message);
            }

            // Clear the cache so the next refresh reflects the new Enable state.
            await InvalidateAzureActionCacheAsync();

            return OkExecuteAction(result);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error executing Disable action for category '{CategoryName}'", data.CategoryName);
            return StatusCode(500, e.Message);
        }
    }
    #endregion

    #region Cosmos DB actions

    /// <summary>Saves throughput or autoscale max throughput for a container on a Cosmos DB component.</summary>
    [Route("savecosmosthroughput")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> SaveCosmosThroughput([FromBody] ActionPostRequestDto data)
    {
        // Every field below is read before the category is checked, so an unsupported category
        // still parses the payload before it is rejected.
        try
        {
            _logger.LogInformation("SaveCosmosThroughput action requested for category '{CategoryName}', resource '{ResourceName}'",
                data.CategoryName, data.ResourceName);

            // Top-level value first; an empty or whitespace result triggers the nested lookup. For
            // a payload whose "data" field holds {"container":"orders"}, the result is "orders".
            var container = ParseDataField(data.Data, "container");
            if (string.IsNullOrWhiteSpace(container))
            {
                // The nested "data" value is itself parsed as a payload and searched for the same
                // key.
                var inner = ParseDataField(data.Data, "data");
                container = ParseDataField(inner, "container");
            }

            // The fallback runs when the top-level value yields no integer, which covers both a
            // missing field and text that does not parse.
            var throughput = ParseNullableInt(ParseDataField(data.Data, "throughput"));
            if (!throughput.HasValue)
            {
                var inner = ParseDataField(data.Data, "data");
                throughput = ParseNullableInt(ParseDataField(inner, "throughput"));
            }

            // Autoscale max throughput follows the same two-level lookup; either value may stay
            // null and is passed to the service that way.
            var autoscale = ParseNullableInt(ParseDataField(data.Data, "autoscaleMaxThroughput"));
            if (!autoscale.HasValue)
            {
                var inner = ParseDataField(data.Data, "data");
                autoscale = ParseNullableInt(ParseDataField(inner, "autoscaleMaxThroughput"));
            }

            // Typed as CosmosDBActionResult, so Success is read directly without the type checks
            // used by Stop.
            CosmosDBActionResult result;
            switch (data.CategoryName)
            {
                case "Cosmos DB":
                    // The application name is passed unparsed; unlike Stop, this controller does
                    // not resolve a subscription for Cosmos DB actions.
                    result = await _cosmosDBActionService.SaveThroughputAsync(data.ResourceName, data.ApplicationName, container, throughput, autoscale);
                    break;

                default:
                    throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveCosmosThroughput action.");
            }

            // A failure returns before the cache eviction, leaving cached state unchanged.
            if (!result.Success)
                return BadRequestWithError("Throughput Update Failed", result.ErrorMessage ?? result.Message);

            // Runs only after a successful save so the next portal read shows the new throughput.
            await InvalidateAzureActionCacheAsync();
            return OkExecuteAction(result);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error executing SaveCosmosThroughput action for category '{CategoryName}'", data.CategoryName);
            // Only the first line of the exception message is returned to the caller, while the
            // full exception goes to the log.
            return StatusCode(500, FirstLine(e.Message));
        }
    }

    /// <summary>Executes a saved Cosmos DB query and returns its columns and rows.</summary>
    [Route("executecosmosquery")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> ExecuteCosmosQuery([FromBody] ActionPostRequestDto data)
    {
        try
        {
            _logger.LogInformation("ExecuteCosmosQuery action requested for category '{CategoryName}', resource '{ResourceName}'",
                data.CategoryName, data.ResourceName);

            // Unlike the other Cosmos actions, the category is checked before any payload parsing.
            if (data.CategoryName != "Cosmos DB")
                throw new ArgumentException($"Category '{data.CategoryName}' does not support the ExecuteCosmosQuery action.");

            // Try top-level first, then fall back to the nested data field.
            var queryName = ParseDataField(data.Data, "queryName");
            if (string.IsNullOrWhiteSpace(queryName))
            {
                var outerData = ParseDataField(data.Data, "data");
                queryName = ParseDataField(outerData, "queryName");
            }

            // Container uses the same fallback; each lookup parses the nested "data" field again.
            var container = ParseDataField(data.Data, "container");
            if (string.IsNullOrWhiteSpace(container))
            {
                var outerData2 = ParseDataField(data.Data, "data");
                container = ParseDataField(outerData2, "container");
            }

            // queryName and container may still be empty after both lookups and are passed on as
            // they are. The successful result is wrapped in an anonymous object with columns, rows
            // and raw JSON instead of the service result itself.
            var result = await _cosmosDBActionService.ExecuteSavedQueryAsync(
                data.ResourceName, data.ApplicationName, queryName, container);

            // Query execution changes nothing, so unlike the other actions this one never evicts
            // the cache.
            if (!result.Success)
                return BadRequestWithError("Cosmos Query Failed", result.ErrorMessage ?? result.Message);

            // Return columns and rows as a table-ready response.
            return OkExecuteAction(new
            {
                success = true,
                isQueryResult = true,
                description = result.Message,
                hasErrors = result.Rows.Count > 0,
                columns = result.Columns,
                rows = result.Rows,
                rawJson = result.RawJson
            });
        }
        catch (Exception e)
        {
            // Uses the same logging and first-line error reply as the other Cosmos DB actions.
            _logger.LogError(e, "Error executing ExecuteCosmosQuery action for category '{CategoryName}'", data.CategoryName);
            return StatusCode(500, FirstLine(e.Message));
        }
    }

    /// <summary>Posts a JSON document to a Cosmos DB container. Only available for Cosmos DB – Container components.</summary>
    [Route("postcosmosdocument")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> PostCosmosDocument([FromBody] ActionPostRequestDto data)
    {
        try
        {
            _logger.LogInformation("PostCosmosDocument action requested for category '{CategoryName}', resource '{ResourceName}'",
                data.CategoryName, data.ResourceName);

            // The document is handled as text from the payload, with the same top-level then
            // nested lookup.
            var document = ParseDataField(data.Data, "document");
            if (string.IsNullOrWhiteSpace(document))
            {
                var inner = ParseDataField(data.Data, "data");
                document = ParseDataField(inner, "document");
            }

            CosmosDBActionResult result;
            switch (data.CategoryName)
            {
                // Only the "Cosmos DB - Container" category is accepted here, while most other
                // Cosmos actions accept "Cosmos DB".
                case "Cosmos DB - Container":
                    // The resource name and raw application name tell the service which container
                    // receives the document.
                    result = await _cosmosDBActionService.PostDocumentAsync(data.ResourceName, data.ApplicationName, document);
                    break;

                default:
                    throw new ArgumentException($"Category '{data.CategoryName}' does not support the PostCosmosDocument action.");
            }

            if (!result.Success)
                return BadRequestWithError("Post Failed", result.ErrorMessage ?? result.Message);

            // Evicted after a successful post so the container's next refresh is read fresh.
            await InvalidateAzureActionCacheAsync();
            return OkExecuteAction(result);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error executing PostCosmosDocument action for category '{CategoryName}'", data.CategoryName);
            return StatusCode(500, FirstLine(e.Message));
        }
    }

    /// <summary>Creates a new container on a Cosmos DB component.</summary>
    [Route("createcosmoscontainer")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> CreateCosmosContainer([FromBody] ActionPostRequestDto data)
    {
        try
        {
            _logger.LogInformation("CreateCosmosContainer action requested for category '{CategoryName}', resource '{ResourceName}'",
                data.CategoryName, data.ResourceName);

            // Container name, partition key, throughput and autoscale each use their own top-level
            // then nested lookup, so values may come from different levels.
            var containerName = ParseDataField(data.Data, "containerName");
            if (string.IsNullOrWhiteSpace(containerName))
            {
                var inner = ParseDataField(data.Data, "data");
                containerName = ParseDataField(inner, "containerName");
            }

            // The partition key is passed as text; an empty value after both lookups is still sent
            // to the service.
            var partitionKey = ParseDataField(data.Data, "partitionKey");
            if (string.IsNullOrWhiteSpace(partitionKey))
            {
                var inner = ParseDataField(data.Data, "data");
                partitionKey = ParseDataField(inner, "partitionKey");
            }

            // Throughput and autoscale are optional integers; null for either is forwarded to
            // CreateContainerAsync.
            var throughput = ParseNullableInt(ParseDataField(data.Data, "throughput"));
            if (!throughput.HasValue)
            {
                var inner = ParseDataField(data.Data, "data");
                throughput = ParseNullableInt(ParseDataField(inner, "throughput"));
            }

            var autoscale = ParseNullableInt(ParseDataField(data.Data, "autoscaleMaxThroughput"));
            if (!autoscale.HasValue)
            {
                var inner = ParseDataField(data.Data, "data");
                autoscale = ParseNullableInt(ParseDataField(inner, "autoscaleMaxThroughput"));
            }

            CosmosDBActionResult result;
            switch (data.CategoryName)
            {
                case "Cosmos DB":
                    // All six values go to the service in this order; the controller does not
                    // check them further.
                    result = await _cosmosDBActionService.CreateContainerAsync(data.ResourceName, data.ApplicationName, containerName, partitionKey, throughput, autoscale);
                    break;

                default:
                    throw new ArgumentException($"Category '{data.CategoryName}' does not support the CreateCosmosContainer action.");
            }

            if (!result.Success)
                return BadRequestWithError("Create Container Failed", result.ErrorMessage ?? result.Message);

            // The new container should appear on the next refresh, so the cache is cleared after
            // success.
            await InvalidateAzureActionCacheAsync();
            return OkExecuteAction(result);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error executing CreateCosmosContainer action for category '{CategoryName}'", data.CategoryName);
            return StatusCode(500, FirstLine(e.Message));
        }
    }

    /// <summary>Deletes a container from a Cosmos DB component.</summary>
    [Route("deletecosmoscontainer")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> DeleteCosmosContainer([FromBody] ActionPostRequestDto data)
    {
        try
        {
            _logger.LogInformation("DeleteCosmosContainer action requested for category '{CategoryName}', resource '{ResourceName}'",
                data.CategoryName, data.ResourceName);

            // Only the container name is needed, with the usual nested fallback.
            var containerName = ParseDataField(data.Data, "containerName");
            if (string.IsNullOrWhiteSpace(containerName))
            {
                var inner = ParseDataField(data.Data, "data");
                containerName = ParseDataField(inner, "containerName");
            }

            CosmosDBActionResult result;
            switch (data.CategoryName)
            {
                case "Cosmos DB":
                    // The name is passed even when empty; whether that fails is decided by the
                    // service result checked below.
                    result = await _cosmosDBActionService.DeleteContainerAsync(data.ResourceName, data.ApplicationName, containerName);
                    break;

                default:
                    throw new ArgumentException($"Category '{data.CategoryName}' does not support the DeleteCosmosContainer action.");
            }

            if (!result.Success)
                return BadRequestWithError("Delete Container Failed", result.ErrorMessage ?? result.Message);

            // Evicted after success so the deleted container is no longer served from cache.
            await InvalidateAzureActionCacheAsync();
            return OkExecuteAction(result);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error executing DeleteCosmosContainer action for category '{CategoryName}'", data.CategoryName);
            return StatusCode(500, FirstLine(e.Message));
        }
    }

    /// <summary>Regenerates the requested master key of a Cosmos DB account.</summary>
    [Route("regeneratekey")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> RegenerateKey([FromBody] ActionPostRequestDto data)
    {
        try
        {
            _logger.LogInformation("RegenerateKey action requested for category '{CategoryName}', resource '{ResourceName}'",
                data.CategoryName, data.ResourceName);

            // The key kind is read as text with the usual two-level lookup and is not checked
            // here.
            var keyKind = ParseDataField(data.Data, "keyKind");
            if (string.IsNullOrWhiteSpace(keyKind))
            {
                var inner = ParseDataField(data.Data, "data");
                keyKind = ParseDataField(inner, "keyKind");
            }

            CosmosDBActionResult result;
            switch (data.CategoryName)
            {
                case "Cosmos DB":
                    // The regenerate call is made for "Cosmos DB" only; other categories throw
                    // before any service call.
                    result = await _cosmosDBActionService.RegenerateKeyAsync(data.ResourceName, data.ApplicationName, keyKind);
                    break;

                default:
                    throw new ArgumentException($"Category '{data.CategoryName}' does not support the RegenerateKey action.");
            }

            if (!result.Success)
                return BadRequestWithError("Regenerate Key Failed", result.ErrorMessage ?? result.Message);

            // Cache eviction follows a successful regeneration, just as for the write actions
            // above.
            await InvalidateAzureActionCacheAsync();
            return OkExecuteAction(result);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error executing RegenerateKey action for category '{CategoryName}'", data.CategoryName);
            return StatusCode(500, FirstLine(e.Message));
        }
    }

    /// <summary>Updates the description on Cosmos DB components.</summary>
    [Route("savecosmosdescription")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> SaveCosmosDescription([FromBody] ActionPostRequestDto data)
    {
        try
        {
            _logger.LogInformation("SaveCosmosDescription action requested for category '{CategoryName}', resource '{ResourceName}'",
                data.CategoryName, data.ResourceName);

            // Unlike the other fields, the fallback runs only on null, so an empty or whitespace
            // description at the top level is kept and sent to the service.
            var description = ParseDataField(data.Data, "description");
            if (description is null)
            {
                var inner = ParseDataField(data.Data, "data");
                description = ParseDataField(inner, "description");
            }

            CosmosDBActionResult result;
            switch (data.CategoryName)
            {
                case "Cosmos DB":
                    // The description may still be null if neither level supplies it.
                    result = await _cosmosDBActionService.SaveDescriptionAsync(data.ResourceName, data.ApplicationName, description);
                    break;

                default:
                    throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveCosmosDescription action.");
            }

            if (!result.Success)
                return BadRequestWithError("Save Failed", result.ErrorMessage ?? result.Message);

            await InvalidateAzureActionCacheAsync();
            return OkExecuteAction(result);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error executing SaveCosmosDescription action for category '{CategoryName}'", data.CategoryName);
            return StatusCode(500, FirstLine(e.Message));
        }
    }

    /// <summary>Updates evaluation and thresholds on Cosmos DB - Script components.</summary>
    [Route("savecosmosscript")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> SaveCosmosScript([FromBody] ActionPostRequestDto data)
    {
        try
        {
            _logger.LogInformation("SaveCosmosScript action requested for category '{CategoryName}', resource '{ResourceName}'",
                data.CategoryName, data.ResourceName);

            // The payload level is chosen once: if "evaluation" is present at the top level, all
            // four fields are read there, otherwise all are read from the nested "data" field. The
            // fields are never mixed between levels.
            var payloadSource = !string.IsNullOrWhiteSpace(ParseDataField(data.Data, "evaluation")) ? data.Data : ParseDataField(data.Data, "data");

            CosmosDBActionResult result;
            switch (data.CategoryName)
            {
                case "Cosmos DB - Script":
                    // The thresholds are passed as text, not parsed to numbers as throughput is.
                    result = await _cosmosDBActionService.SaveScriptAsync(
                        data.ResourceName,
                        data.ApplicationName,
                        ParseDataField(payloadSource, "containerName"),
                        ParseDataField(payloadSource, "evaluation"),
                        ParseDataField(payloadSource, "warningThreshold"),
                        ParseDataField(payloadSource, "errorThreshold"));
                    break;

                default:
                    throw new ArgumentException($"Category '{data.CategoryName}' does not support the SaveCosmosScript action.");
            }

            if (!result.Success)
                return BadRequestWithError("Save Failed", result.ErrorMessage ?? result.Message);

            // Evicted after a successful save so the script's new evaluation and thresholds are
            // shown on the next refresh.
            await InvalidateAzureActionCacheAsync();
            return OkExecuteAction(result);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error executing SaveCosmosScript action for category '{CategoryName}'", data.CategoryName);
            return StatusCode(500, FirstLine(e.Message));
        }
    }
    #endregion Cosmos DB actions
}
