using Azure.ResourceManager.CosmosDB;
using Azure.ResourceManager.CosmosDB.Models;
using Azure.ResourceManager.Resources;
using Flurl;
using Gallerel.Agent.Azure.Common;
using Gallerel.Agent.Azure.Models.Actions;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Services.Actions;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Templates.AdditionalParameters;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;
using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Agent.Azure.Controllers;

/// <summary>
/// Azure controller for executing action operations and retrieving action-related view models.
/// </summary>
public partial class ActionsController
    : Gallerel.SourceGenerators.ActionControllerBase.ActionsControllerGenerated
{
    // ==================== Azure-Specific Action Endpoints ====================

    /// <summary>
    /// Runs or triggers an Azure WebJob.
    /// </summary>
    [Route("runwebjob")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> RunWebJob([FromBody] ActionPostRequestDto data)
    {
        try
        {
            _logger.LogInformation("RunWebJob action requested for category '{CategoryName}', resource '{ResourceName}'",
                data.CategoryName, data.ResourceName);

            // The application name is split into parts. Index 1 is the resource group and index 2
            // is the site name. ElementAtOrDefault gives null for a short name, so the check below
            // rejects it and no index exception is thrown.
            var (parts, subscriptionSettings) = AgentHelper.ParseApplicationName(data.ApplicationName, _agentSettings);
            var resourceGroupName = parts.ElementAtOrDefault(1);
            var siteName = parts.ElementAtOrDefault(2);

            WebJobActionResult result;
            // Only the triggered web job category can be run. Any other category is rejected
            // before Azure is called.
            switch (data.CategoryName)
            {
                case "Web Job - Triggered":
                    if (subscriptionSettings is null || string.IsNullOrWhiteSpace(resourceGroupName) || string.IsNullOrWhiteSpace(siteName))
                    {
                        throw new ArgumentException("Invalid ApplicationName: unable to resolve subscription from display-name 3-part Application for RunWebJob operation.");
                    }

                    result = await _webJobActionService.RunAsync(
                        data.ResourceName,
                        subscriptionSettings.SubscriptionId,
                        resourceGroupName,
                        siteName);
                    break;

                default:
                    throw new ArgumentException($"Category '{data.CategoryName}' does not support the RunWebJob action.");
            }

            // A failed run returns 400 with the service's error message, or its general message if
            // that is null. The cache is left as it was in that case.
            if (!result.Success)
            {
                return BadRequestWithError("Run Failed", result.ErrorMessage ?? result.Message);
            }

            // The cache is cleared only after a successful run, so details read later reflect the
            // state after the job.
            await InvalidateAzureActionCacheAsync();
            return OkExecuteAction(result);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error executing RunWebJob action for category '{CategoryName}'", data.CategoryName);
            return StatusCode(500, ex.Message);
        }
    }

    /// <summary>
    /// Gets updated Web Site or Web Site - Function App details on sync.
    /// </summary>
    [Route("websitedetailsonsync")]
    [HttpPost]
    public async Task<ActionResult<ApiCollectionDto>> WebSiteDetailsOnSync([FromBody] ActionPostRequestDto data)
    {
        try
        {
            _logger.LogInformation("WebSiteDetailsOnSync action requested for category '{CategoryName}', resource '{ResourceName}'",
                data.CategoryName, data.ResourceName);

            // Each category has its own view-model builder. An unknown category throws, and that
            // exception becomes a 500 below.
            object viewModel = data.CategoryName switch
            {
                "Web Site - Function App" => await GetWebSiteFunctionAppDetailsViewModelAsync(data.ResourceName, data.ApplicationName),
                "Web Site - Web App" => await GetWebSiteWebAppDetailsViewModelAsync(data.ResourceName, data.ApplicationName),
                _ => throw new ArgumentException($"Category '{data.CategoryName}' does not support the WebSiteDetailsOnSync action."),
            };

            _logger.LogDebug("WebSiteDetailsOnSync completed for '{ResourceName}'",
                data.ResourceName);
            var apiCollection = CreateWebSiteDetailsApiCollection(viewModel);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error executing WebSiteDetailsOnSync action for category '{CategoryName}'", data.CategoryName);
            return StatusCode(500, ex.Message);
        }
    }

    /// <summary>
    /// Gets AI Diagnostics details view model.
    /// </summary>
    protected override async Task<object?> GetAIDiagnosticsDetailsViewModelAsync(string? resourceName, string? applicationName)
    {
        try
        {
            // The category name passed to validation comes from the configured AiDiagnostics
            // category type, not from the caller. Only resourceName and applicationName come from
            // the request.
            var categoryName = _categoryTypes.AiDiagnostics.Name;

            (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            _logger.LogDebug("Getting AI Diagnostics details for resource {ResourceName}",
                resourceName);
            var isConfigured = ValidateAIDiagnosticsConfiguration(_aiDiagnosticsSettingsModel);

            // Parse AI analysis into structured sections
            var (problem, impact, nextSteps) = ParseAIAnalysis(_aIDiagnosticsResult.Analysis);

            var viewModel = new
            {
                StatusCode = _aIDiagnosticsResult.StatusCode,
                StatusText = GetStatusText(_aIDiagnosticsResult.StatusCode),
                StatusClass = GetStatusClass(_aIDiagnosticsResult.StatusCode),
                StatusIcon = GetStatusIcon(_aIDiagnosticsResult.StatusCode),
                Timestamp = _aIDiagnosticsResult.Timestamp,
                // Format relative timestamp manually for server-side generation
                TimestampRelative = _aIDiagnosticsResult.Timestamp != default(DateTime)
                    ? GetRelativeTime(_aIDiagnosticsResult.Timestamp)
                    : "Never",
                IntervalSeconds = _aiDiagnosticsSettingsModel.GetIntervalInSeconds(),
                IsConfigured = isConfigured,
                HasAIAnalysis = !string.IsNullOrEmpty(_aIDiagnosticsResult.Analysis),
                WhatWentWrong = problem,
                WhyItMatters = impact,
                NextSteps = nextSteps,
                FullAnalysis = _aIDiagnosticsResult.Analysis ?? "No analysis available"
            };

            // The view model is built synchronously. Task.FromResult only fits the async override
            // signature.
            return await Task.FromResult(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting AI Diagnostics details");
            return await System.Threading.Tasks.Task.FromResult<object>(new
            {
                StatusCode = ResourceStatusCodeDto.Failure,
                StatusText = "Error",
                StatusClass = "error",
                StatusIcon = "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
                Timestamp = DateTime.UtcNow,
                TimestampRelative = "Error",
                IntervalSeconds = 300,
                IsConfigured = false,
                HasAIAnalysis = false,
                WhatWentWrong = "Failed to load AI diagnostics details",
                WhyItMatters = string.Empty,
                NextSteps = string.Empty,
                FullAnalysis = "Error: " + ex.Message
            });
        }
    }


    /// <summary>
    /// The values are decoded before the null checks. UrlEncodedToString turns null into an empty
    /// string, so these checks never fire, and empty input passes through as empty strings.
    /// </summary>
    private (string?, string?, string?) ValidateArgsAndConnection(string? resourceName, string? categoryName, string? applicationName)
    {
        (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

        ArgumentNullException.ThrowIfNull(resourceName, "Argument for 'resourceName' is missing.");
        ArgumentNullException.ThrowIfNull(categoryName, "Argument for 'categoryName' is missing.");
        ArgumentNullException.ThrowIfNull(applicationName, "Argument for 'applicationName' is missing.");

        return (resourceName, categoryName, applicationName);
    }

    private (string?, string?, string?) StandardUrlEncoded(string? resourceName, string? categoryName, string? applicationName)
    {
        resourceName = UrlEncodedToString(resourceName);
        categoryName = UrlEncodedToString(categoryName);
        applicationName = UrlEncodedToString(applicationName);

        return (resourceName, categoryName, applicationName);
    }

    private static string UrlEncodedToString(string? encodedString)
    {
        // Decode the URL string
        return !string.IsNullOrEmpty(encodedString) ? Flurl.Url.Decode(encodedString, false) : string.Empty;
    }

    /// <summary>
    /// Parses a named field value from a JSON envelope string.
    /// </summary>
    /// <param name="jsonData">JSON envelope string.</param>
    /// <param name="fieldName">Field name to parse.</param>
    /// <param name="defaultValue">Default when parsing fails.</param>
    /// <returns>Parsed field value.</returns>
    private static string ParseDataField(string jsonData, string fieldName, string defaultValue = "")
    {
        return AgentHelper.ParseDataField(jsonData, fieldName, defaultValue);
    }

    /// <summary>
    /// Parses a nullable integer from string safely.
    /// </summary>
    /// <param name="value">Raw string value.</param>
    /// <returns>Nullable integer.</returns>
    private static int? ParseNullableInt(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        // Parsing uses InvariantCulture so the result does not depend on the server locale. Text
        // that is not a whole number, or that overflows int, returns null instead of throwing.
        return int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var parsed)
            ? parsed
            : null;
    }

    /// <summary>
    /// Builds a standard API collection response.
    /// </summary>
    /// <param name="data">Payload object.</param>
    /// <param name="templates">Template names.</param>
    /// <returns>API collection DTO.</returns>
    private ApiCollectionDto BuildApiCollection(object? data, params string[] templates)
    {
        return new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items =
                [
                    new ItemDto
                    {
                        Data = data
                    }
                ],
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Template = GetTemplates(templates.ToList())
            }
        };
    }

    /// <summary>
    /// Builds a standard exception API collection.
    /// </summary>
    /// <param name="title">Exception title.</param>
    /// <param name="message">Exception message.</param>
    /// <returns>Error API collection.</returns>
    private ApiCollectionDto ReturnExceptionApiCollection(string title, string message)
    {
        // The _showException flag marks this payload as an error view. TryGetExceptionView looks
        // for that flag by reflection.
        var apiExceptionReturn = BuildApiCollection(new
        {
            _showException = true,
            Title = title,
            Message = message
        });

        // The template list set by BuildApiCollection is replaced, so the client renders this
        // payload with the Exception template.
        apiExceptionReturn.Collection.Template = GetTemplates(["Exception"]);
        return apiExceptionReturn;
    }

    /// <summary>
    /// Tries to extract exception-view metadata from a view model.
    /// </summary>
    /// <param name="viewModel">Action view model.</param>
    /// <param name="title">Exception title.</param>
    /// <param name="message">Exception message.</param>
    /// <returns><c>true</c> when the view model is an exception payload.</returns>
    private static bool TryGetExceptionView(object? viewModel, out string title, out string message)
    {
        title = string.Empty;
        message = string.Empty;

        if (viewModel is null)
        {
            return false;
        }

        // The payload is usually an anonymous type, so it is read by reflection. Only a boolean
        // true counts as an exception. A missing flag, or one of another type, is treated as a
        // normal payload.
        var type = viewModel.GetType();
        var isException = type.GetProperty("_showException")?.GetValue(viewModel);
        if (isException is true)
        {
            // A missing or null Title or Message becomes an empty string, never null.
            title = type.GetProperty("Title")?.GetValue(viewModel)?.ToString() ?? string.Empty;
            message = type.GetProperty("Message")?.GetValue(viewModel)?.ToString() ?? string.Empty;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Creates a successful execute API collection result.
    /// </summary>
    /// <param name="data">Execution result payload.</param>
    /// <returns>Action result containing the API collection.</returns>
    private ActionResult<ApiCollectionDto> OkExecuteAction(object? data)
    {
        var apiCollection = BuildApiCollection(data, "ExecuteAction");

        return Ok(apiCollection);
    }

    /// <summary>
    /// Like <see cref="OkExecuteAction"/>, for data whose members differ only in case (IsSuccess beside
    /// isSuccess): System.Text.Json matches member and constructor parameter names without case and
    /// refuses such a type, so its members are written as a map, each under its own name.
    /// </summary>
    private ActionResult<ApiCollectionDto> OkExecuteActionByMemberName(object data) =>
        OkExecuteAction(data.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(data)));

    /// <summary>
    /// Extracts data from JSON envelope format, handling nested data properties.
    /// </summary>
    /// <param name="jsonData">The JSON data from the envelope</param>
    /// <returns>The extracted data as a string</returns>
    private static string UnwrapNestedData(string jsonData)
    {
        return AgentHelper.UnwrapNestedData(jsonData);
    }

    /// <summary>
    /// Parses a UTC timestamp string using round-trip format.
    /// </summary>
    /// <param name="value">Timestamp string value.</param>
    /// <returns>Parsed UTC timestamp or <c>null</c>.</returns>
    private static DateTime? ParseUtcDateTime(string value)
    {
        return AgentHelper.ParseUtcDateTime(value);
    }

    private static object CreateStorageActionResult(StorageActionResult result)
    {
        return AgentHelper.CreateStorageActionResult(result);
    }

    /// <summary>
    /// Returns a BadRequest response with a standardized error ApiCollection.
    /// </summary>
    /// <param name="title">The error title.</param>
    /// <param name="message">The error message.</param>
    /// <returns>Bad Request result wrapping an ApiCollection.</returns>
    private ActionResult<ApiCollectionDto> BadRequestWithError(string title, string message)
    {
        // The error response uses the ExecuteAction template, like a successful action, so the
        // same client view can show either outcome. Items are left unset.
        var apiCollection = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Error = new ErrorDto
                {
                    Code = "400",
                    Title = title,
                    Message = message
                },
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Template = GetTemplates(["ExecuteAction"])
            }
        };

        return BadRequest(apiCollection);
    }

    /// <summary>
    /// Validates AI Diagnostics configuration.
    /// </summary>
    /// <param name="settings">AI Diagnostics settings</param>
    /// <returns>True if configuration is valid</returns>
    private bool ValidateAIDiagnosticsConfiguration(AiDiagnosticsSettingsModel settings)
    {
        // A disabled setup is reported as not configured, whatever values are present.
        if (!settings.Enabled)
        {
            return false;
        }

        // Deployment or Model is always required
        if (string.IsNullOrWhiteSpace(settings.DeploymentOrModel))
        {
            return false;
        }

        // Check provider-specific requirements
        var provider = settings.Provider?.ToLowerInvariant() ?? "azure";
        return provider switch
        {
            "azure" or "azureopenai" =>
                // Azure OpenAI requires both Endpoint and ApiKey
                !string.IsNullOrWhiteSpace(settings.Endpoint) &&
                !string.IsNullOrWhiteSpace(settings.ApiKey),

            "openai" =>
                // OpenAI only requires ApiKey (no endpoint needed)
                !string.IsNullOrWhiteSpace(settings.ApiKey),

            "ollama" =>
                // Ollama only requires Endpoint (no API key needed for local)
                !string.IsNullOrWhiteSpace(settings.Endpoint),

            _ => false
        };
    }

    /// <summary>
    /// Parses AI analysis into structured sections (Problem, Impact, Next Steps).
    /// </summary>
    /// <param name="analysis">Raw AI analysis text</param>
    /// <returns>Tuple of parsed sections</returns>
    private (string WhatWentWrong, string WhyItMatters, string NextSteps) ParseAIAnalysis(string? analysis)
    {
        if (string.IsNullOrEmpty(analysis))
        {
            return (string.Empty, string.Empty, string.Empty);
        }

        // Blank lines vanish in the split, so a section's text is the joined non-empty lines that
        // follow its header, up to the next header.
        var lines = analysis.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        var problem = string.Empty;
        var impact = string.Empty;
        var nextSteps = string.Empty;

        var currentSection = string.Empty;
        var currentContent = new System.Text.StringBuilder();

        foreach (var line in lines)
        {
            var trimmedLine = line.Trim();

            // Detect section headers
            if (trimmedLine.StartsWith("What went wrong:", StringComparison.OrdinalIgnoreCase)
                || trimmedLine.StartsWith("Problem:", StringComparison.OrdinalIgnoreCase)
                || trimmedLine.StartsWith("Issue:", StringComparison.OrdinalIgnoreCase))
            {
                // Save previous section
                if (!string.IsNullOrEmpty(currentSection))
                {
                    SetSection(currentSection, currentContent.ToString().Trim(), ref problem, ref impact, ref nextSteps);
                }
                currentSection = "what";
                currentContent.Clear();
                // Only the text after the first colon is kept, so "Problem: Disk full" stores
                // "Disk full". A header with nothing after the colon starts its section with an
                // empty line, which the later Trim removes.
                currentContent.AppendLine(trimmedLine[(trimmedLine.IndexOf(':') + 1)..].Trim());
            }
            else if (trimmedLine.StartsWith("Why it matters:", StringComparison.OrdinalIgnoreCase)
                     || trimmedLine.StartsWith("Impact:", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(currentSection))
                {
                    SetSection(currentSection, currentContent.ToString().Trim(), ref problem, ref impact, ref nextSteps);
                }
                currentSection = "why";
                currentContent.Clear();
                currentContent.AppendLine(trimmedLine[(trimmedLine.IndexOf(':') + 1)..].Trim());
            }
            else if (trimmedLine.StartsWith("Next steps:", StringComparison.OrdinalIgnoreCase)
                     || trimmedLine.StartsWith("Recommendations:", StringComparison.OrdinalIgnoreCase)
                     || trimmedLine.StartsWith("Actions:", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(currentSection))
                {
                    SetSection(currentSection, currentContent.ToString().Trim(), ref problem, ref impact, ref nextSteps);
                }
                currentSection = "next";
                currentContent.Clear();
                currentContent.AppendLine(trimmedLine[(trimmedLine.IndexOf(':') + 1)..].Trim());
            }
            else if (!string.IsNullOrEmpty(currentSection))
            {
                // Continue current section
                currentContent.AppendLine(trimmedLine);
            }
            else if (string.IsNullOrEmpty(problem) && !string.IsNullOrEmpty(trimmedLine))
            {
                // If no section marker found, treat first content as problem
                currentSection = "what";
                currentContent.AppendLine(trimmedLine);
            }
        }

        // Save last section
        if (!string.IsNullOrEmpty(currentSection))
        {
            SetSection(currentSection, currentContent.ToString().Trim(), ref problem, ref impact, ref nextSteps);
        }

        return (problem, impact, nextSteps);
    }

    /// <summary>
    /// Gets status text from status code.
    /// </summary>
    private string GetStatusText(ResourceStatusCodeDto statusCode)
    {
        return statusCode switch
        {
            ResourceStatusCodeDto.Success => "Healthy",
            ResourceStatusCodeDto.Warning => "Warning",
            ResourceStatusCodeDto.Failure => "Error",
            ResourceStatusCodeDto.Unavailable => "Unavailable",
            _ => "Unknown"
        };
    }

    /// <summary>
    /// Sets section content based on marker type.
    /// </summary>
    private void SetSection(string section, string content, ref string problem, ref string impact, ref string nextSteps)
    {
        // A header repeated later in the text overwrites the earlier content for that part. Any
        // section name other than "what", "why" or "next" is ignored.
        switch (section)
        {
            case "what":
                problem = content;
                break;
            case "why":
                impact = content;
                break;
            case "next":
                nextSteps = content;
                break;
        }
    }

    /// <summary>
    /// Gets CSS class for status code.
    /// </summary>
    private string GetStatusClass(ResourceStatusCodeDto statusCode)
    {
        // Failed, Unavailable and unknown codes all share the "error" class. Only text and icon
        // tell them apart.
        return statusCode switch
        {
            ResourceStatusCodeDto.Success => "healthy",
            ResourceStatusCodeDto.Warning => "warning",
            _ => "error"
        };
    }

    /// <summary>
    /// Gets icon HTML for status code.
    /// </summary>
    private string GetStatusIcon(ResourceStatusCodeDto statusCode)
    {
        return statusCode switch
        {
            ResourceStatusCodeDto.Success => "<i class=\"fas fa-fw fa-check-circle\"></i>",
            ResourceStatusCodeDto.Warning => "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
            ResourceStatusCodeDto.Failure => "<i class=\"fas fa-fw fa-times-circle\"></i>",
            ResourceStatusCodeDto.Unavailable => "<i class=\"fas fa-fw fa-question-circle\"></i>",
            _ => "<i class=\"fas fa-fw fa-question-circle\"></i>"
        };
    }

    /// <summary>
    /// Gets relative time string from DateTime.
    /// </summary>
    private string GetRelativeTime(DateTime timestamp)
    {
        // A timestamp in the future gives a negative span, which is under a minute, so it shows
        // "Just now". Timestamp is compared with UtcNow, so it is expected in UTC.
        var timeSpan = DateTime.UtcNow - timestamp;

        if (timeSpan.TotalMinutes < 1)
        {
            return "Just now";
        }

        if (timeSpan.TotalMinutes < 60)
        {
            // The value is cut down, not rounded. For example, 90 seconds gives 1.5 minutes and
            // shows "1 minute ago", while 59.9 minutes shows "59 minutes ago".
            return $"{(int)timeSpan.TotalMinutes} minute{((int)timeSpan.TotalMinutes == 1 ? "" : "s")} ago";
        }

        if (timeSpan.TotalHours < 24)
        {
            return $"{(int)timeSpan.TotalHours} hour{((int)timeSpan.TotalHours == 1 ? "" : "s")} ago";
        }

        if (timeSpan.TotalDays < 7)
        {
            return $"{(int)timeSpan.TotalDays} day{((int)timeSpan.TotalDays == 1 ? "" : "s")} ago";
        }

        // At 7 days or more, an absolute date in InvariantCulture is shown, for example "Mar 05,
        // 2024 14:30", so the output does not depend on the server locale.
        return timestamp.ToString("MMM dd, yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
    }

    #region Function App Action Overrides

    /// <summary>
    /// Gets Function details for the action popup view.
    /// </summary>
    protected override async Task<object?> GetFunctionDetailsViewModelAsync(string? resourceName, string? applicationName)
    {
        _logger.LogDebug("Getting Function details for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        // The cache key is built from the method name, the category, the resource and the
        // application. The null-forgiving operators pass the values on unchecked, so null handling
        // is left to the service.
        return await GetCachedAzureActionAsync(
            nameof(GetFunctionDetailsViewModelAsync),
            categoryFamily: "functions",
            resourceName: resourceName,
            applicationName: applicationName,
            factory: _ => _functionActionService.GetDetailsViewModelAsync(
                resourceName!,
                applicationName!));
    }

    /// <summary>
    /// Gets Function edit view for the action popup.
    /// </summary>
    protected override async Task<object?> GetFunctionEditViewModelAsync(string? resourceName, string? applicationName)
    {
        _logger.LogDebug("Getting Function edit view for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        return await GetCachedAzureActionAsync(
            nameof(GetFunctionEditViewModelAsync),
            categoryFamily: "functions",
            resourceName: resourceName,
            applicationName: applicationName,
            factory: _ => _functionActionService.GetEditViewModelAsync(
                resourceName!,
                applicationName!));
    }

    #endregion

    #region Cosmos DB Action Overrides

    /// <summary>
    /// Gets Cosmos DB details for the action popup view.
    /// </summary>
    protected override async Task<object?> GetCosmosDBDetailsViewModelAsync(string? resourceName, string? applicationName)
    {
        _logger.LogDebug("Getting Cosmos DB details for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        return await GetCachedAzureActionAsync(
            nameof(GetCosmosDBDetailsViewModelAsync),
            categoryFamily: "cosmosdb",
            resourceName: resourceName,
            applicationName: applicationName,
            factory: _ => _cosmosDBActionService.GetDetailsViewModelAsync(
                resourceName!,
                applicationName!));
    }

    /// <summary>
    /// Gets Cosmos DB Update view for the action popup.
    /// </summary>
    protected override async Task<object?> GetCosmosDBEditViewModelAsync(string? resourceName, string? applicationName)
    {
        _logger.LogDebug("Getting Cosmos DB edit view for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        // Keep Update view cache bypass
        return await _cosmosDBActionService.GetEditViewModelAsync(
            resourceName!,
            applicationName!);
    }

    /// <summary>
    /// Gets Cosmos DB Create Container view for the action popup.
    /// </summary>
    protected override async Task<object?> GetCosmosDBCreateContainerViewModelAsync(string? resourceName, string? applicationName)
    {
        _logger.LogDebug("Getting Cosmos DB create-container view for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        return await GetCachedAzureActionAsync(
            nameof(GetCosmosDBCreateContainerViewModelAsync),
            categoryFamily: "cosmosdb",
            resourceName: resourceName,
            applicationName: applicationName,
            factory: _ => _cosmosDBActionService.GetCreateContainerViewModelAsync(
                resourceName!,
                applicationName!));
    }

    /// <summary>
    /// Gets Cosmos DB Throughput Settings view for the action popup.
    /// </summary>
    protected override async Task<object?> GetCosmosDBThroughputViewModelAsync(string? resourceName, string? applicationName)
    {
        _logger.LogDebug("Getting Cosmos DB throughput for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        return await GetCachedAzureActionAsync(
            nameof(GetCosmosDBThroughputViewModelAsync),
            categoryFamily: "cosmosdb",
            resourceName: resourceName,
            applicationName: applicationName,
            factory: _ => _cosmosDBActionService.GetThroughputViewModelAsync(
                resourceName!,
                applicationName!));
    }

    /// <summary>
    /// Gets Cosmos DB Keys view for the action popup.
    /// </summary>
    protected override async Task<object?> GetCosmosDBKeysViewModelAsync(string? resourceName, string? applicationName)
    {
        _logger.LogDebug("Getting Cosmos DB keys for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        return await GetCachedAzureActionAsync(
            nameof(GetCosmosDBKeysViewModelAsync),
            categoryFamily: "cosmosdb",
            resourceName: resourceName,
            applicationName: applicationName,
            factory: _ => _cosmosDBActionService.GetKeysViewModelAsync(
                resourceName!,
                applicationName!));
    }

    /// <summary>
    /// Gets Cosmos DB Query view for the action popup.
    /// </summary>
    protected override async Task<object?> GetCosmosDBQueryViewModelAsync(string? resourceName, string? applicationName)
    {
        _logger.LogDebug("Getting Cosmos DB query view for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        return await GetCachedAzureActionAsync(
            nameof(GetCosmosDBQueryViewModelAsync),
            categoryFamily: "cosmosdb",
            resourceName: resourceName,
            applicationName: applicationName,
            factory: _ => _cosmosDBActionService.GetQueryViewModelAsync(
                resourceName!,
                applicationName!));
    }

    /// <summary>
    /// Gets Cosmos DB container details with pagination support.
    /// </summary>
    protected override async Task<object?> GetCosmosDBContainerDetailsViewModelAsync(
        string? resourceName,
        string? applicationName,
        CosmosContainerDetailsPaginationParameters paginationParameters)
    {
        _logger.LogDebug("Getting Cosmos DB container details for {ResourceName} in {ApplicationName} (page: {Page})",
            resourceName, applicationName, paginationParameters.Page);

        // Include page in cache key to differentiate cached pages
        var cacheVariant = $"{nameof(GetCosmosDBContainerDetailsViewModelAsync)}:{paginationParameters.Page}";

        return await GetCachedAzureActionAsync(
            cacheVariant,
            categoryFamily: "cosmosdb",
            resourceName: resourceName,
            applicationName: applicationName,
            factory: _ => _cosmosDBActionService.GetContainerDetailsViewModelAsync(
                resourceName!,
                applicationName!,
                paginationParameters.Page));
    }

    /// <summary>
    /// Gets Cosmos DB System container post view for the action popup.
    /// </summary>
    protected override async Task<object?> GetCosmosDBContainerPostViewModelAsync(string? resourceName, string? applicationName)
    {
        _logger.LogDebug("Getting Cosmos DB container post view for {ResourceName} in {ApplicationName}",
            resourceName, applicationName);

        return await GetCachedAzureActionAsync(
            nameof(GetCosmosDBContainerPostViewModelAsync),
            categoryFamily: "cosmosdb",
            resourceName: resourceName,
            applicationName: applicationName,
            factory: _ => _cosmosDBActionService.GetContainerPostViewModelAsync(
                resourceName!,
                applicationName!));
    }

    #endregion
}
