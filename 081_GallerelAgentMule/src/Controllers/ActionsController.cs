/*
 * Serves the agent's Mule action endpoints and its AI diagnostics view. GetActions tells callers
 * which actions each category offers, and the POST and GET handlers carry those actions out or
 * build detail view models. Each handler first runs ValidateArgsAndConnection and then finds the
 * configured runtime, either in the Mules list by the server part of the application name or in
 * the Mules4 list through names held in RuntimeStateStore. It takes the environment from the
 * second '/' segment of the resource name and calls IMuleHelperService. GetApiCollection wraps
 * results in a one-item collection whose Template names the view, so a reported remote failure
 * still returns HTTP 200.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Mule.Controllers;

/// <remarks>
/// Initializes a new instance of the <see cref="ActionsController"/> class.
/// </remarks>
[ApiController]
public class ActionsController(
    ILogger<ActionsController> logger,
    CategoryTypeService categoryTypes,
    IOptionsSnapshot<AiDiagnosticsSettingsModel> aiDiagnosticsSettingsModelOptions,
    AIDiagnosticsResult aIDiagnosticsResult,
    IOptionsSnapshot<AgentSettingsModel> agentSettings, // Mule specific
    IMuleHelperService muleHelperService, // Mule specific
    RuntimeStateStore runtimeState // DI: dynamic application-mapping discoveries
    ) : ActionsControllerGenerated(logger)
{
    /// <summary>
    /// Supplies the category names that decide which actions GetActions appends and which category
    /// each handler passes to ValidateArgsAndConnection; its GetCategories list is the set of
    /// accepted category names.
    /// </summary>
    private readonly CategoryTypeService _categoryTypes = categoryTypes
    ;
    /// <summary>
    /// The shared diagnostics state that GetAIDiagnosticsDetailsViewModelAsync reads to build its
    /// view: status code, timestamp and analysis text.
    /// </summary>
    private readonly AIDiagnosticsResult _aIDiagnosticsResult = aIDiagnosticsResult;
    /// <summary>
    /// Read from the options snapshot once, when the controller is built. ClearAiDiagnostics
    /// changes ClearTime on this same object and then saves it, so the saved value is the one held
    /// here.
    /// </summary>
    private readonly AiDiagnosticsSettingsModel _aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModelOptions.Value;

    /// <summary>
    /// Only this dependency is checked for null at construction. Value is read again at each use to
    /// get Monitoring.Mules, which is matched by server name and addressed by Address, and
    /// Monitoring.Mules4, which is matched by runtime name.
    /// </summary>
    private readonly IOptionsSnapshot<AgentSettingsModel> _agentSettings = agentSettings ?? throw new ArgumentNullException(nameof(agentSettings));
    /// <summary>
    /// Every remote operation goes through this service, including the lookups, start and stop
    /// calls, logs, metrics and id resolution.
    /// </summary>
    private readonly IMuleHelperService _muleHelperSvc = muleHelperService;
    /// <summary>
    /// Maps runtime and application names to numeric application ids and CloudHub 2.0 ids, and
    /// finds the Mules4 runtime name that owns a server or application.
    /// </summary>
    private readonly RuntimeStateStore _runtimeState = runtimeState;

    /// <summary>
    /// Gets all actions for the agent
    /// </summary>
    /// <param name="categoryName">If category are set then get all actions for the category</param>
    /// <returns>List of Action</returns>
    protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
    {
        // The base list comes first and is copied into a List, so the category actions below are
        // appended after it rather than replacing it.
        var actions = base.GetActions(categoryName).ToList();

        // These field descriptors are shared by every action below; each action asks for the same
        // three inputs, which arrive in ActionPostRequestDto.
        var resourceNameField = new FieldDto()
        {
            Name = "resourceName",
            FieldType = FieldTypeDto.String,
            Description = "Name of the resource"
        };

        var categoryNameField = new FieldDto()
        {
            Name = "categoryName",
            FieldType = FieldTypeDto.String,
            Description = "Name of the category"
        };

        var applicationNameField = new FieldDto()
        {
            Name = "applicationName",
            FieldType = FieldTypeDto.String,
            Description = "Name of the application"
        };

        var endPointName = new FieldDto()
        {
            Name = "endPointName",
            FieldType = FieldTypeDto.String,
            Description = "Name of the endpoint"
        };

        // Each category is tested in its own if, so the result holds the base actions plus the
        // actions of any category whose name matches categoryName. A name that matches no category
        // adds nothing. The ActionId GUIDs are literal constants, so a given action has the same
        // id on every call.
        if (Common.Compare(categoryName, _categoryTypes.Application.Name, true))
        {
            // Name comes from nameof, so it always equals the handler method's name; renaming
            // StartMuleApplication changes the action name that is published here.
            actions.Add(new ActionDto()
            {
                ActionId = Guid.Parse("32F39612-EEC8-44C5-A0C9-6C766C9531A1"),
                Name = nameof(StartMuleApplication),
                DisplayName = "Start",
                Description = "Start the Mule application",
                Method = HttpMethods.Post,
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });

            actions.Add(new ActionDto()
            {
                ActionId = Guid.Parse("32F39612-EEC8-44C5-A0C9-694084AF09DB"),
                Name = nameof(StopMuleApplication),
                DisplayName = "Stop",
                Description = "Stop the Mule application",
                Method = HttpMethods.Post,
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });
        }

        // Mule_Application actions go to StartAction and StopAction, which choose between the
        // CloudHub and hybrid paths at call time, plus a GET Details action.
        if (Common.Compare(categoryName, _categoryTypes.Mule_Application.Name, true))
        {
            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("1706C1AA-1C1C-42D5-94DA-82AAC9B462AA"),
                Name = nameof(StartAction),
                DisplayName = "Start",
                Description = "Start the Mule application",
                Method = HttpMethods.Post,
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });

            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("867A8649-C235-4285-AFF0-F24B93EB89D3"),
                Name = nameof(StopAction),
                DisplayName = "Stop",
                Description = "Stop the Mule application",
                Method = HttpMethods.Post,
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });

            // This Name is a string literal rather than nameof, so it does not follow a rename of
            // the ApplicationDetails method.
            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("5B5164E2-7309-4952-B079-31542627C5B9"),
                Name = "ApplicationDetails",
                DisplayName = "Details",
                Description = "Display the Mule application details.",
                Method = HttpMethods.Get,
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });
        }

        // Both server actions end in ActionHybridMuleServer; Restart passes true and Stop passes
        // false.
        if (Common.Compare(categoryName, _categoryTypes.Mule_Server.Name, true))
        {
            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("D17C9898-0664-49C0-8E83-1FAB56EE284D"),
                Name = nameof(RestartHybridMuleServer),
                DisplayName = "Restart",
                Description = "Restart the Mule server.",
                Method = HttpMethods.Post,
                Fields = [resourceNameField, categoryNameField, applicationNameField],
            });

            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("EB2723D2-1CBE-4B21-AFA7-88D5AEEA94C2"),
                Name = nameof(StopHybridMuleServer),
                DisplayName = "Stop",
                Description = "Stop the Mule server",
                Method = HttpMethods.Post,
                Fields = [resourceNameField, categoryNameField, applicationNameField],
            });
        }

        // Flow start and stop go through ActionHybridMuleFlow, which resolves the runtime,
        // application id, flow id and environment before calling the helper.
        if (Common.Compare(categoryName, _categoryTypes.Mule_Flow.Name, true))
        {
            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("18EC754B-B3AE-4155-850F-57A93B22F3EA"),
                Name = nameof(StartHybridMuleFlow),
                DisplayName = "Start",
                Description = "Start Mule application flow",
                Method = HttpMethods.Post,
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });

            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("B915B586-58A9-4517-A533-B934B6671CCF"),
                Name = nameof(StopHybridMuleFlow),
                DisplayName = "Stop",
                Description = "Stop Mule application flow",
                Method = HttpMethods.Post,
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });
        }

        // For endpoints, the resource name is URL-encoded before it is handed to the helper.
        if (Common.Compare(categoryName, _categoryTypes.EndPoint.Name, true))
        {
            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("93c3367b-39cb-467c-accf-164005db8cdc"),
                Name = nameof(ConnectMuleEndPoint),
                DisplayName = "Connect",
                Description = "Connect the Mule endpoint",
                Method = HttpMethods.Post,
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });

            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("72cfc2e0-4a45-4345-8070-02b1c03bac44"),
                Name = nameof(DisconnectMuleEndPoint),
                DisplayName = "Disconnect",
                Description = "Disconnect the Mule endpoint",
                Method = HttpMethods.Post,
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });
        }

        // Connector actions look up the Mules runtime by the server part of the application name
        // and pass the resource name as the connector name.
        if (Common.Compare(categoryName, _categoryTypes.Connector.Name, true))
        {
            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("67736ecc-18b8-48bc-8b6c-da4d67fb1e5c"),
                Name = nameof(StartMuleConnector),
                DisplayName = "Start",
                Description = "Start the Mule connector",
                Method = HttpMethods.Post,
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });

            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("0156adf5-18b1-468e-a52a-4f4a6a6ec928"),
                Name = nameof(StopMuleConnector),
                DisplayName = "Stop",
                Description = "Stop the Mule connector",
                Method = HttpMethods.Post,
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });
        }

        // Server offers only a Restart action, and its Name is a string literal.
        if (Common.Compare(categoryName, _categoryTypes.Server.Name, true))
        {
            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("d5791cf1-09d1-47ae-9f9c-8e557245884d"),
                Name = "RestartMuleServer",
                DisplayName = "Restart",
                Description = "Restart Mule server",
                Method = HttpMethods.Post,
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });
        }

        // The one Flow action clears statistics through the Mules runtime address.
        if (Common.Compare(categoryName, _categoryTypes.Flow.Name, true))
        {
            actions.Add(new ActionDto
            {
                ActionId = Guid.Parse("0ad23ce3-e9b7-464f-b2aa-cd9e887a5290"),
                Name = nameof(ClearFlowStatistics),
                DisplayName = "Clear Statistics",
                Description = "Clear Flow Statistics",
                Method = HttpMethods.Post,
                Fields = [resourceNameField, categoryNameField, applicationNameField]
            });
        }

        // The list is returned even when no category matched, which leaves only the base actions.
        return actions;
    }

    /// <summary>
    /// Clears the current AI Diagnostics error state, reverting to the last known good result.
    /// This allows administrators to manually clear alert counters in the Gallerel monitoring Portal.
    /// </summary>
    /// <returns>Success response</returns>
    [Route("clearaidiagnostics")]
    [HttpPost]
    public async Task<IActionResult> ClearAiDiagnostics(
        [FromServices] AIDiagnosticsResult aIDiagnosticsResult,
        [FromServices] Gallerel.Libraries.SettingsProtection.ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        // Any failure below is logged and rethrown, so the caller gets the exception rather than
        // an Ok result.
        try
        {
            _logger.LogInformation("Clearing AI Diagnostics error state");

            // Mark as manually cleared (this will be returned as Ok status)
            aIDiagnosticsResult.IsManuallyCleared = true;
            // The result is changed in memory before the settings are saved. If SaveAsync throws,
            // the in-memory state stays cleared while the stored ClearTime keeps its old value.
            aIDiagnosticsResult.StatusCode = ResourceStatusCodeDto.Ok;
            // The analysis text is replaced, so any AI analysis that was there before is lost
            // after a clear.
            aIDiagnosticsResult.Analysis = "AI Diagnostics state manually cleared by user";
            aIDiagnosticsResult.LastScanTimestamp = DateTime.UtcNow;

            // Reset clear time to now to prevent old errors in historical logs from being picked up
            var clearTimestamp = DateTimeOffset.Now;
            // The round-trip "O" format keeps the local offset, so the stored text parses back to
            // the same instant.
            _aiDiagnosticsSettingsModel.ClearTime = clearTimestamp.ToString("O");

            // Persist the updated clear time
            await saveProtectedSettingsService.SaveAsync(_aiDiagnosticsSettingsModel).ConfigureAwait(false);

            // Return Ok status
            var result = new ApiCollectionDto()
            {
                Collection = new()
                {
                    Items =
                    [
                        new()
                        {
                            // The item carries an empty object; the response only confirms the
                            // clear. Unlike GetApiCollection, the version lookup here has no
                            // fallback for a null assembly or a null FileVersion.
                            Data = new { }
                        }
                    ],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                }
            };

            // A successful clear returns 200 with the one-item collection built above.
            return Ok(result);
        }
        catch (Exception ex)
        {
            // The exception is logged with its stack and then rethrown unchanged, so the client
            // still sees the failure.
            _logger.LogError(ex, "Error clearing AI Diagnostics state");
            throw;
        }
    }

    /// <summary>
    /// Gets AI Diagnostics-specific details with AI configuration status and analysis.
    /// </summary>
    /// <param name="resourceName">Name of the resource</param>
    /// <param name="applicationName">Name of the application</param>
    /// <returns>AI Diagnostics-specific resource details with AI configuration status and analysis</returns>
    protected override async Task<dynamic> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName)
    {
        try
        {
            // The category is fixed to AiDiagnostics, so validation checks only that resourceName
            // is present and well formed and that applicationName, if given, is well formed.
            var categoryName = _categoryTypes.AiDiagnostics.Name;

            (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(
                resourceName, categoryName, applicationName);

            // Logged at debug level because this runs on every details request.
            _logger.LogDebug("Getting AI Diagnostics details for resource {ResourceName}", resourceName);

            // Check AI configuration status
            bool isAiConfigured = ValidateAIDiagnosticsConfiguration(_aiDiagnosticsSettingsModel);

            // Parse analysis if available
            var (whatWentWrong, whyItMatters, nextSteps) = ParseAIAnalysis(_aIDiagnosticsResult.Analysis);

            // Format result for display
            var resultViewModel = new
            {
                StatusCode = _aIDiagnosticsResult.StatusCode,
                StatusText = GetStatusText(_aIDiagnosticsResult.StatusCode),
                StatusClass = GetStatusClass(_aIDiagnosticsResult.StatusCode),
                StatusIcon = GetStatusIcon(_aIDiagnosticsResult.StatusCode),
                Timestamp = _aIDiagnosticsResult.Timestamp,
                TimestampFormatted = _aIDiagnosticsResult.Timestamp == default
                    ? "Never"
                    : GetRelativeTime(_aIDiagnosticsResult.Timestamp),
                IntervalInSeconds = _aiDiagnosticsSettingsModel.IntervalInSeconds,
                IsAiConfigured = isAiConfigured,
                HasAnalysis = !string.IsNullOrEmpty(_aIDiagnosticsResult.Analysis),
                WhatWentWrong = whatWentWrong,
                WhyItMatters = whyItMatters,
                NextSteps = nextSteps,
                RawAnalysis = _aIDiagnosticsResult.Analysis ?? "No analysis available"
            };

            // No asynchronous work happens here; the anonymous object is returned as dynamic. A
            // default Timestamp is shown as "Never", and a null Analysis as "No analysis
            // available".
            return await Task.FromResult(resultViewModel);
        }
        catch (Exception ex)
        {
            // The exception is logged and rethrown, so a parsing or validation failure reaches the
            // caller.
            _logger.LogError(ex, "Error getting AI Diagnostics details");
            throw;
        }
    }


    /// <summary>
    /// Decodes all three values first, so percent-encoded input such as %0A becomes a real newline
    /// before the character checks and is rejected. A null argument comes back from decoding as an
    /// empty string, so the IsNullOrWhiteSpace checks are what reject it. Throws
    /// ArgumentNullException for a blank resource or category, ArgumentException for bad characters
    /// or an unknown category, and returns the decoded values.
    /// </summary>
    private (string resourceName, string categoryName, string applicationName) ValidateArgsAndConnection(string resourceName, string categoryName, string applicationName)
    {
        (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

        // By this point the value is never null, because decoding turned null into an empty
        // string.
        ArgumentNullException.ThrowIfNull(resourceName, "Argument for 'resourceName' is missing.");

        ArgumentNullException.ThrowIfNull(categoryName, "Argument for 'categoryName' is missing.");

        // Whitespace-only input such as "   " is rejected here together with empty input.
        if (string.IsNullOrWhiteSpace(resourceName))
        {
            throw new ArgumentNullException(nameof(resourceName), "Argument for 'resourceName' is missing.");
        }

        if (string.IsNullOrWhiteSpace(categoryName))
        {
            throw new ArgumentNullException(nameof(categoryName), "Argument for 'categoryName' is missing.");
        }

        // Additional security validation
        ValidateParameterCharacters(resourceName, nameof(resourceName));
        ValidateParameterCharacters(categoryName, nameof(categoryName));

        // applicationName is optional, so it is checked for characters only when it is not blank.
        if (!string.IsNullOrWhiteSpace(applicationName))
        {
            ValidateParameterCharacters(applicationName, nameof(applicationName));
        }

        // Validate category exists
        ValidateCategoryName(categoryName);

        // Callers that discard this tuple with "_ =" go on using the raw, undecoded request
        // values.
        return (resourceName, categoryName, applicationName);
    }

    /// <summary>
    /// Expects a non-null value. It rejects a NUL character, any CR or LF, and the exact substring
    /// "&lt;script&gt;" in any letter case, so "&lt;SCRIPT&gt;" fails while text without that exact
    /// substring passes.
    /// </summary>
    private void ValidateParameterCharacters(string value, string parameterName)
    {
        // Check for dangerous characters that could be used for injection
        if (value.Contains('\0'))
        {
            // Thrown as ArgumentException with the parameter name, so the caller can tell which
            // input failed.
            throw new ArgumentException($"Invalid characters in {parameterName}: null character not allowed", parameterName);
        }

        if (value.Contains('\n') || value.Contains('\r'))
        {
            throw new ArgumentException($"Invalid characters in {parameterName}: newline characters not allowed", parameterName);
        }

        // Prevent XSS and injection patterns
        if (value.Contains("<script>", StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException($"Invalid characters in {parameterName}: potential XSS detected", parameterName);
        }
    }

    /// <summary>
    /// The category must match one of GetCategories by name, ignoring case. On failure the message
    /// lists every valid name joined by ", ", for example "Unknown category 'x'. Valid categories
    /// are: A, B".
    /// </summary>
    private void ValidateCategoryName(string categoryName)
    {
        var validCategories = _categoryTypes.GetCategories();
        // Compared with OrdinalIgnoreCase, so "mule_flow" and "MULE_FLOW" are both accepted when a
        // category is named "Mule_Flow".
        var isValidCategory = validCategories.Any(c => c.Name.Equals(categoryName, StringComparison.OrdinalIgnoreCase));

        if (!isValidCategory)
        {
            var availableCategories = string.Join(", ", validCategories.Select(c => c.Name));
            throw new ArgumentException($"Unknown category '{categoryName}'. Valid categories are: {availableCategories}", nameof(categoryName));
        }
    }

    /// <summary>
    /// Decodes the three values independently and returns them in the same order.
    /// </summary>
    private (string resourceName, string categoryName, string applicationName) StandardUrlEncoded(string resourceName, string categoryName, string applicationName)
    {
        resourceName = UrlEncodedToString(resourceName);
        categoryName = UrlEncodedToString(categoryName);
        applicationName = UrlEncodedToString(applicationName);

        return (resourceName, categoryName, applicationName);
    }

    /// <summary>
    /// Uri.UnescapeDataString decodes %XX sequences but leaves '+' alone, so "a%2Fb" becomes "a/b"
    /// (which changes later Split('/') results) and "a+b" stays "a+b". Null or empty input gives
    /// string.Empty.
    /// </summary>
    private string UrlEncodedToString(string encodedString) => !string.IsNullOrEmpty(encodedString) ? Uri.UnescapeDataString(encodedString) : string.Empty;

    /// <summary>
    /// Validates AI configuration completeness based on provider requirements
    /// </summary>
    private bool ValidateAIDiagnosticsConfiguration(AiDiagnosticsSettingsModel settings)
    {
        // A disabled setting is never counted as configured, whatever the other fields hold.
        if (!settings.Enabled) return false;
        // Every provider needs a deployment or model name.
        if (string.IsNullOrWhiteSpace(settings.DeploymentOrModel)) return false;

        // The provider is lower-cased before matching and defaults to "azure" when null, so
        // "OpenAI" matches "openai" and a missing provider needs both Endpoint and ApiKey.
        var provider = settings.Provider?.ToLowerInvariant() ?? "azure";

        // Each provider requires a different set of fields, and any other provider string yields
        // false. For example, "ollama" with an Endpoint and no ApiKey is true, and "openai" with
        // an Endpoint but no ApiKey is false.
        return provider switch
        {
            // Azure OpenAI requires: endpoint + apiKey + deploymentOrModel
            "azure" or "azureopenai" =>
                !string.IsNullOrWhiteSpace(settings.Endpoint) &&
                !string.IsNullOrWhiteSpace(settings.ApiKey),

            // OpenAI (public) requires: apiKey + modelId (no endpoint)
            "openai" => !string.IsNullOrWhiteSpace(settings.ApiKey),

            // Ollama (local) requires: endpoint (no apiKey)
            "ollama" => !string.IsNullOrWhiteSpace(settings.Endpoint),

            // Unknown provider
            _ => false
        };
    }

    /// <summary>
    /// Parses AI analysis text into structured components
    /// </summary>
    private (string whatWentWrong, string whyItMatters, string nextSteps) ParseAIAnalysis(string analysis)
    {
        // Empty or null analysis yields three empty strings, and the view then shows empty
        // sections.
        if (string.IsNullOrEmpty(analysis))
            return (string.Empty, string.Empty, string.Empty);

        /* Example format from AI:
         * What went wrong: Connection timeout to database server XYZ.
         * Impact: Application cannot process requests, affecting 50+ endpoints.
         * Next steps: Check database connectivity, verify firewall rules, and restart connection pool.
         */

        var lines = analysis.Split('\n', StringSplitOptions.RemoveEmptyEntries);

        // These hold the finished sections; SetSection fills them only when a section is flushed.
        string whatWentWrong = string.Empty, whyItMatters = string.Empty, nextSteps = string.Empty;
        // Holds "what", "why" or "next" once a section is active; it is never reset to empty
        // afterwards.
        var currentSection = string.Empty;
        // Collects the lines of the active section until the next header or the end of the text.
        var currentContent = new System.Text.StringBuilder();

        // Splitting on '\n' leaves any '\r', and Trim removes it. Whitespace-only lines survive
        // the split and are appended as empty lines inside a section.
        foreach (var line in lines)
        {
            // Headers are matched on the trimmed line, so leading spaces before "Impact:" do not
            // stop it from being recognized.
            var trimmedLine = line.Trim();

            // Headers match as prefixes, ignoring case. A new header first flushes the previous
            // section, and a repeated header of the same kind overwrites the earlier text.
            if (trimmedLine.StartsWith("What went wrong:", StringComparison.OrdinalIgnoreCase) ||
                trimmedLine.StartsWith("Problem:", StringComparison.OrdinalIgnoreCase) ||
                trimmedLine.StartsWith("Issue:", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(currentSection))
                    SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);

                currentSection = "what";
                currentContent.Clear();
                // The line starts with the header, so the first ':' is the header's own. For
                // "Impact: app down" the kept text is "app down".
                currentContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
            }
            else if (trimmedLine.StartsWith("Why it matters:", StringComparison.OrdinalIgnoreCase) ||
                trimmedLine.StartsWith("Impact:", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(currentSection))
                    SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);

                currentSection = "why";
                currentContent.Clear();
                // Same step for the why section; text on the header line after the colon starts
                // the section.
                currentContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
            }
            else if (trimmedLine.StartsWith("Next steps:", StringComparison.OrdinalIgnoreCase) ||
                trimmedLine.StartsWith("Recommendations:", StringComparison.OrdinalIgnoreCase) ||
                trimmedLine.StartsWith("Actions:", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(currentSection))
                    SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);

                currentSection = "next";
                currentContent.Clear();
                // Same step for the next section; "Recommendations:" and "Actions:" are read the
                // same way as "Next steps:".
                currentContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
            }
            else if (!string.IsNullOrEmpty(currentSection))
            {
                // A line with no header goes to the active section, so a multi-line section keeps
                // its line breaks.
                currentContent.AppendLine(trimmedLine);
            }
            else if (string.IsNullOrEmpty(whatWentWrong) && !string.IsNullOrEmpty(trimmedLine))
            {
                // If no section headers detected yet, assume first content is "what went wrong"
                currentSection = "what";
                // Only text seen before any header gets here. Once it sets "what", later lines
                // take the branch above. For "Disk full\nImpact: writes fail\nNext steps: free
                // space" the result is ("Disk full", "writes fail", "free space").
                currentContent.AppendLine(trimmedLine);
            }
        }

        // Set final section
        if (!string.IsNullOrEmpty(currentSection))
            SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);

        // Without the flush above, the last section in the text would never be stored.
        return (whatWentWrong, whyItMatters, nextSteps);
    }

    /// <summary>
    /// Gets human-readable status text from statusCodes enumeration
    /// </summary>
    private string GetStatusText(ResourceStatusCodeDto statusCode)
    {
        // Ok is shown as "Healthy"; any value not listed is shown as "Unknown".
        return statusCode switch
        {
            ResourceStatusCodeDto.Ok => "Healthy",
            ResourceStatusCodeDto.Warning => "Warning",
            ResourceStatusCodeDto.Error => "Error",
            ResourceStatusCodeDto.Unavailable => "Unavailable",
            _ => "Unknown"
        };
    }

    /// <summary>
    /// Sets section content in variables
    /// </summary>
    private void SetSection(string section, string content, ref string whatWentWrong, ref string whyItMatters, ref string nextSteps)
    {
        // An unrecognized section key is ignored and leaves all three outputs unchanged.
        switch (section)
        {
            case "what": whatWentWrong = content; break;
            case "why": whyItMatters = content; break;
            case "next": nextSteps = content; break;
        }
    }

    /// <summary>
    /// Gets CSS class for status display
    /// </summary>
    private string GetStatusClass(ResourceStatusCodeDto statusCode)
    {
        // Unavailable and any value not listed share the "error" class.
        return statusCode switch
        {
            ResourceStatusCodeDto.Ok => "healthy",
            ResourceStatusCodeDto.Warning => "warning",
            ResourceStatusCodeDto.Error => "error",
            ResourceStatusCodeDto.Unavailable => "error",
            _ => "error"
        };
    }

    /// <summary>
    /// Gets Font Awesome icon for status
    /// </summary>
    private string GetStatusIcon(ResourceStatusCodeDto statusCode)
    {
        // Returns raw HTML markup for the view to insert; Unavailable and any value not listed
        // share the same question-circle icon.
        return statusCode switch
        {
            ResourceStatusCodeDto.Ok => "<i class=\"fas fa-fw fa-check-circle\"></i>",
            ResourceStatusCodeDto.Warning => "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
            ResourceStatusCodeDto.Error => "<i class=\"fas fa-fw fa-times-circle\"></i>",
            ResourceStatusCodeDto.Unavailable => "<i class=\"fas fa-fw fa-question-circle\"></i>",
            _ => "<i class=\"fas fa-fw fa-question-circle\"></i>"
        };
    }

    /// <summary>
    /// Gets formatted relative time string
    /// </summary>
    private string GetRelativeTime(DateTime timestamp)
    {
        // The timestamp is treated as UTC. A future timestamp gives a negative span and falls
        // under the first test as "Just now".
        var timeAgo = DateTime.UtcNow - timestamp;

        if (timeAgo.TotalMinutes < 1)
            return "Just now";
        // The count is truncated by the int cast, so 59.9 minutes reads "59 minutes ago" and
        // exactly one gives the singular "minute".
        if (timeAgo.TotalMinutes < 60)
            return $"{(int)timeAgo.TotalMinutes} minute{(((int)timeAgo.TotalMinutes) == 1 ? "" : "s")} ago";
        // For example, 90 minutes is 1.5 hours and shows "1 hour ago".
        if (timeAgo.TotalHours < 24)
            return $"{(int)timeAgo.TotalHours} hour{(((int)timeAgo.TotalHours) == 1 ? "" : "s")} ago";
        // For example, 3 days and 2 hours shows "3 days ago".
        if (timeAgo.TotalDays < 7)
            return $"{(int)timeAgo.TotalDays} day{(((int)timeAgo.TotalDays) == 1 ? "" : "s")} ago";

        // Seven days or older shows an absolute time: abbreviated month, day, year and 24-hour
        // time, in the invariant culture so month names do not change with the server locale.
        return timestamp.ToString("MMM dd, yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
    }


    /// <summary>
    /// Details for a Mule application
    /// </summary>
    /// <param name="resourceName">Resource name</param>
    /// <param name="applicationName">Application name</param>
    /// <returns>Details for a Mule application</returns>
    [Route("applicationdetails")]
    [HttpGet]
    public IActionResult ApplicationDetails(string resourceName, string applicationName)
    {
        (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, _categoryTypes.Application.Name, applicationName);

        // The first '/' segment is used as the Mules4 runtime name. A name without '/' gives an
        // empty segment, no runtime is found, and UseCloudHub2 is taken as false.
        var (firstPart, _, _) = SplitApplicationNameOn(resourceName, '/');

        // Test if this is a cloudhub application
        var muleApp = _agentSettings.Value.Monitoring?.Mules4?.FirstOrDefault(x => Common.Compare(x.Name, firstPart, true));
        // For a name shaped a/b/c/d, segment c is compared with the CloudHub constant, or with the
        // CloudHub 2.0 constant when that runtime has UseCloudHub2. Fewer than three segments
        // makes CheckIfCloudHub throw.
        var isCloudHub = CheckIfCloudHub(resourceName, muleApp?.UseCloudHub2 ?? false);

        // The hybrid path validates again under Mule_Application, so both Application and
        // Mule_Application must be valid categories for this endpoint to work.
        var result = isCloudHub
            ? DetailsCloudHubMuleApplications(resourceName, applicationName, muleApp?.UseCloudHub2 ?? false)
            : DetailsHybridMuleApplications(resourceName, applicationName);

        // Either path returns an ApiCollectionDto, which is sent with 200.
        return Ok(result);
    }

    /// <summary>
    /// Details for a Mule flow
    /// </summary>
    /// <param name="resourceName">Resource name</param>
    /// <param name="applicationName">Application name</param>
    /// <returns>Details for a Mule flow</returns>
    protected override Task<dynamic> GetMuleFlowDetailsViewModelAsync(string resourceName, string applicationName)
    {
        (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, _categoryTypes.Mule_Flow.Name, applicationName);

        // The first segment names the Mules4 runtime; Split leaves the whole name there when it
        // has no '/'.
        var parts = resourceName.Split('/');
        var configName = parts[0];

        // Monitoring and Mules4 are read without null checks, so both must be configured. A null
        // runtime gives a null environment and an application id of 0 below.
        var muleObject = _agentSettings.Value.Monitoring.Mules4.FirstOrDefault(m => Common.Compare(m.Name, configName, true));

        var environment = GetMuleEnvironment(resourceName, muleObject);

        var applicationId = GetMuleApplicationId(applicationName, muleObject);

        // The flow id comes from the helper, which derives it from the resource name and the
        // runtime.
        var flowId = _muleHelperSvc.GetMuleFlowId(resourceName, muleObject);

        // All flows of the application are fetched, and the one with the matching id is picked
        // out.
        var muleFlows = _muleHelperSvc.GetHybridFlows(muleObject, environment, applicationId);

        var muleFlow = muleFlows.FirstOrDefault(flo => flo.Id == flowId);

        if (muleFlow != null)
        {
            // Two forms of each time are stored: the local round-trip ISO text and the
            // offset-bearing default ToString, which follows the current culture.
            muleFlow.FormattedLocalTimeCreated = muleFlow.TimeCreatedDateTimeOffset.LocalDateTime.ToString("O");
            muleFlow.FormattedUTCTimeCreated = muleFlow.TimeCreatedDateTimeOffset.ToString();

            muleFlow.FormattedLocalTimeUpdated = muleFlow.TimeUpdatedDateTimeOffset.LocalDateTime.ToString("O");
            muleFlow.FormattedUTCTimeUpdated = muleFlow.TimeUpdatedDateTimeOffset.ToString();

            // A match is returned as a bare view model, while the not-found case below is wrapped
            // in an ApiCollectionDto.
            return Task.FromResult<dynamic>(new MuleHybridFlowDetailsViewModel(muleFlow, applicationName));
        }


        // When no deployed flow has the id, an informational message is returned instead of an
        // error.
        var apiCollection = GetApiCollection(
                new { Title = "Information", Message = "The Mule flow '" + resourceName + "' does not match with any of the deployed flows." }
            );

        apiCollection.Collection.Template = GetTemplates([
            "InformationView"
        ]);

        return Task.FromResult<dynamic>(apiCollection);
    }

    /// <summary>
    /// Details for a Mule Server
    /// </summary>
    /// <param name="resourceName">Resource name</param>
    /// <param name="applicationName">Application name</param>
    /// <returns>Details for a Mule Server</returns>
    protected override Task<dynamic> GetMuleServerDetailsViewModelAsync(string resourceName, string applicationName)
    {
        (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, _categoryTypes.Mule_Server.Name, applicationName);

        // The runtime comes from the discovered server-to-runtime mapping and may be null.
        var muleObject = GetMuleObjectByServerName(resourceName);

        // The server id is resolved by the helper from the resource name and the runtime.
        var serverId = _muleHelperSvc.GetMuleServerId(resourceName, muleObject);

        var environment = GetMuleEnvironment(resourceName, muleObject);

        // Servers in the environment are listed and matched by id; a null environment is passed
        // through to the helper unchanged.
        var muleServer = _muleHelperSvc.GetHybridsServers(muleObject, environment).FirstOrDefault(x => x.Id == serverId);

        if (muleServer != null)
        {
            // Same dual local and UTC formatting as for flows, applied to the creation and update
            // times.
            muleServer.FormattedLocalTimeCreated = muleServer.TimeCreatedDateTimeOffset.LocalDateTime.ToString("O");
            muleServer.FormattedUTCTimeCreated = muleServer.TimeCreatedDateTimeOffset.ToString();

            muleServer.FormattedLocalTimeUpdated = muleServer.TimeUpdatedDateTimeOffset.LocalDateTime.ToString("O");
            muleServer.FormattedUTCTimeUpdated = muleServer.TimeUpdatedDateTimeOffset.ToString();

            return Task.FromResult<dynamic>(new MuleHybridServerDetailsViewModel(muleServer));
        }

        // No matching server leads to the InformationView message rather than an exception.
        var apiCollection = GetApiCollection(
                new { Title = "Information", Message = $"The Mule server '{resourceName}' does not match with any of the deployed server." }
            );

        apiCollection.Collection.Template = GetTemplates([
            "InformationView"
        ]);

        return Task.FromResult<dynamic>(apiCollection);
    }

    /// <summary>
    /// The environment is the second '/' segment of the resource name, matched against the
    /// runtime's Environments ignoring case. For "rt/Sandbox/server" it is "Sandbox". The result is
    /// null when the runtime or its Environments are null, when nothing matches, or when the name
    /// has no '/'.
    /// </summary>
    private AnypointEnvironment GetMuleEnvironment(string resourceName, Mule4Object muleObject)
    {
        var (firstPart, secondPart, lastPart) = SplitApplicationNameOn(resourceName, '/');

        var environment = muleObject?.Environments?.FirstOrDefault(env =>
            string.Equals(env.Environment, secondPart, StringComparison.OrdinalIgnoreCase));

        return environment;
    }

    /// <summary>
    /// Throws a plain Exception for empty input. A name without the separator gives three empty
    /// strings, not the whole name as the first part. "a/b/c/d" gives ("a","b","c") and drops d;
    /// "a/b" gives ("a","b","").
    /// </summary>
    private (string firstPart, string secondPart, string lastPart) SplitApplicationNameOn(string applicationName, char splitOn)
    {
        if (string.IsNullOrEmpty(applicationName))
        {
            throw new Exception("Application name can not be empty or null.");
        }

        if (!applicationName.Contains(splitOn))
        {
            return ("", "", "");
        }

        var split = applicationName.Split(splitOn);

        var firstPart = split.Length > 0 ? split[0] : "";
        var secondPart = split.Length > 1 ? split[1] : "";
        var lastPart = split.Length > 2 ? split[2] : "";

        return (firstPart, secondPart, lastPart);
    }

    /// <summary>
    /// Returns 0 when there is no runtime. Otherwise the id comes from the discovery store, keyed
    /// by the runtime name and the application name.
    /// </summary>
    private int GetMuleApplicationId(string applicationName, Mule4Object muleObject)
    {
        if (muleObject is null)
        {
            return 0;
        }

        return _runtimeState.GetApplicationId(muleObject.Name, applicationName);
    }

    /// <summary>
    /// Success is a 200 or 202 answer; any other status shows as an alert whose title is the status
    /// name.
    /// </summary>
    private static void GetHybridStandardErrors(ApiResponse response, ref string title, ref string message, ref string templatename)
    {
        // Both 200 and 202 count as success and leave the caller's text untouched.
        if (response.StatusCode is HttpStatusCode.OK or HttpStatusCode.Accepted)
        {
            return;
        }

        // The title is the enum name, so a 404 shows the title "NotFound" and the raw response
        // body as its message.
        title = response.StatusCode.ToString();
        message = response.Body;
        templatename = "InfoAlert";
    }

    /// <summary>
    /// A null or empty name throws NullReferenceException. The third '/' segment is compared with
    /// the CloudHub 1.0 or 2.0 constant, and a name with fewer than three segments throws
    /// IndexOutOfRangeException at parts[2].
    /// </summary>
    private bool CheckIfCloudHub(string resourceName, bool isCLoudHub20 = false)
    {
        if (string.IsNullOrEmpty(resourceName))
        {
            throw new NullReferenceException("Resource should not be empty");
        }

        var parts = resourceName.Split('/');

        return Common.Compare(parts[2], isCLoudHub20 ? Models.Constants.CloudHub20Name : Models.Constants.CloudHubName, true);
    }

    /// <summary>
    /// Details for a Mule application
    /// </summary>
    /// <param name="resourceName">Resource name</param>
    /// <param name="applicationName">Application name</param>
    /// <returns>Details for a Mule application</returns>
    protected override Task<dynamic> GetApplicationDetailsViewModelAsync(string resourceName, string applicationName)
    {
        (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, _categoryTypes.Application.Name, applicationName);
        // The helper splits the application name into the Mule application and server parts, and
        // the server part selects the Mules runtime.
        var (muleApplicationName, serverName) = _muleHelperSvc.GetApplicationAndServerName(applicationName);
        // The Mules list is read null-safely; when nothing matches, empty addresses are passed to
        // the helper below.
        var muleObject = _agentSettings.Value.Monitoring?.Mules?.FirstOrDefault(m => Common.Compare(m.Name, serverName, true));
        // The flows decide the outcome, so an application that has no flows gets the informational
        // message.
        var muleFlows = _muleHelperSvc.GetFlows(muleApplicationName ?? string.Empty, muleObject?.Address ?? string.Empty);
        // The application is matched with ==, which is case-sensitive, so it can be null while
        // flows exist; it is then handed to the view model as null.
        var muleApplication = _muleHelperSvc.GetApplications(muleObject?.Address ?? string.Empty).FirstOrDefault(a => a.Name == muleApplicationName);

        // With flows, a bare view model is returned. Without them, a bare anonymous message with
        // no ApiCollection wrapper and no template is returned.
        if (muleFlows.Count > 0)
        {
            return Task.FromResult<dynamic>(new MuleApplicationDetailsViewModel(muleApplication, serverName, muleFlows));
        }

        return Task.FromResult<dynamic>(new { Title = "Information", Message = $"The Mule application '{muleApplicationName}' on server '{serverName}' has no flows." });
    }

    /// <summary>
    /// Builds the CloudHub detail view. The 2.0 path throws when an id or the application is
    /// missing, while the 1.0 path returns InformationView for a missing application. Events are
    /// formatted and sorted in both paths.
    /// </summary>
    private ApiCollectionDto DetailsCloudHubMuleApplications(string resourceName, string applicationName, bool isCloudhub2)
    {
        // The runtime comes from the application-name discovery and may be null; its Name then
        // becomes an empty string in the 2.0 lookup.
        var muleObject = GetMuleObjectByApplicationName(applicationName);

        var (_, serverName) = _muleHelperSvc.GetApplicationAndServerName(resourceName);

        // Unlike the hybrid path, a missing environment here stops the request with an exception.
        var environment = GetMuleEnvironment(resourceName, muleObject) ?? throw new Exception("Failed to match resource name with one of the configured environments.");

        // This placeholder is replaced in both branches before it is used.
        CloudHubsApplication application = new CloudHubsApplication();

        var events = new List<Event>();

        var apiCollection = new ApiCollectionDto();

        if (isCloudhub2)
        {
            // The 2.0 id exists only once discovery has recorded it for this runtime and
            // application pair.
            var cloudhub2ApplicationId = _runtimeState.GetCloudhub2ApplicationId(muleObject?.Name ?? string.Empty, applicationName);

            if (string.IsNullOrEmpty(cloudhub2ApplicationId))
            {
                throw new NullReferenceException("Unable to find the cloudhub 2.0 Application Id to perform the operation.");
            }

            // Fetched by the discovered id. A null result throws, because the log query below
            // needs its SpecificationId.
            application = _muleHelperSvc.GetCloudHub2ApplicationsById(cloudhub2ApplicationId, muleObject, environment);

            if (application is null)
            {
                throw new NullReferenceException("Unable to find the cloudhub 2.0 Application to perform the operation.");
            }

            // Local round-trip and offset-bearing forms of the last update time, as for flows and
            // servers.
            application.FormattedLocalLastUpdateTime = application.LastUpdateDateTimeOffset.LocalDateTime.ToString("O");
            application.FormattedUTCLastUpdateTime = application.LastUpdateDateTimeOffset.ToString();

            // The log query needs the application's SpecificationId; an empty string is sent when
            // it has none.
            var cloudHuCloudhub2ApplicationLogs = _muleHelperSvc.GetCloudhub2ApplicationLogs(cloudhub2ApplicationId, application.SpecificationId ?? string.Empty, muleObject, environment);

            // Each 2.0 log entry becomes one Event; see GetCloudHub2EventsFromLogs.
            events = GetCloudHub2EventsFromLogs(cloudHuCloudhub2ApplicationLogs);

            foreach (var @event in events)
            {
                // Each event gets the same pair of local and UTC timestamp strings.
                @event.FormattedLocalTimeStamp = @event.DateTimeOffsetStamp.LocalDateTime.ToString("O");
                @event.FormattedUTCTimeStamp = @event.DateTimeOffsetStamp.ToString();
            }

            // Events are sorted newest first by TimeStamp, which is a string here, so the ordering
            // is textual.
            events = events.OrderByDescending(e => e.TimeStamp).ToList();
        }
        else
        {
            // CloudHub 1.0 applications are looked up by name. A miss returns the informational
            // view instead of throwing.
            application = _muleHelperSvc.GetApplicationsByName(applicationName, muleObject, environment);

            if (application is null)
            {
                apiCollection = GetApiCollection(
                new { Title = "Information", Message = "The Mule application '" + applicationName + "' on cloud Hub is not exists." }
            );

                apiCollection.Collection.Template = GetTemplates([
                    "InformationView"
                ]);
                // This early return skips the details template and the log fetch.
                return apiCollection;
            }

            application.FormattedLocalLastUpdateTime = application.LastUpdateDateTimeOffset.LocalDateTime.ToString("O");
            application.FormattedUTCLastUpdateTime = application.LastUpdateDateTimeOffset.ToString();

            // Logs are fetched by application name; a null list gives no events.
            var applicationLogs = _muleHelperSvc.GetApplicationLogs(applicationName, muleObject, environment);

            // Each log entry contributes at most one Event.
            events = GetEventsFromLogs(applicationLogs);

            foreach (var @event in events)
            {
                @event.FormattedLocalTimeStamp = @event.DateTimeOffsetStamp.LocalDateTime.ToString("O");
                @event.FormattedUTCTimeStamp = @event.DateTimeOffsetStamp.ToString();
            }

            // Same newest-first textual sort as in the 2.0 branch.
            events = events.OrderByDescending(e => e.TimeStamp).ToList();
        }

        // Both branches end in the same view model and template; only where the application and
        // events come from differs.
        apiCollection = GetApiCollection(
            new MuleCloudHubApplicationDetailsViewModel(application, events)
            );

        apiCollection.Collection.Template = GetTemplates([
                "CloudHubMuleApplicationDetails"
            ]);

        return apiCollection;
    }

    private ApiCollectionDto DetailsHybridMuleApplications(string resourceName, string applicationName)
    {
        (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, _categoryTypes.Mule_Application.Name, applicationName);

        // A hybrid resource is "mule/environment/server/application": the server is the third part.
        var serverName = resourceName.Split('/') is { Length: > 2 } parts ? parts[2] : resourceName;

        // The runtime comes from the application-name discovery. A null runtime gives a null
        // environment and an application id of 0.
        var muleObject = GetMuleObjectByApplicationName(applicationName);

        // The environment is the second segment of the resource name; it is not required here and
        // may be null.
        var environment = GetMuleEnvironment(resourceName, muleObject);

        // This id picks the flows, the application and the metrics below.
        var applicationId = GetMuleApplicationId(applicationName, muleObject);

        // Flows are fetched before the application is known, so they are requested even when the
        // application turns out not to exist.
        var muleFlows = _muleHelperSvc.GetHybridFlows(muleObject, environment, applicationId);

        // The application is matched by numeric id among all hybrid applications in the
        // environment.
        var muleApplication = _muleHelperSvc.GetHybridsApplications(muleObject, environment).FirstOrDefault(app => app.Id == applicationId);

        // The monitoring query's answer for this one application; null when it failed.
        var meatrics = _muleHelperSvc.GetApplicationPerformance(applicationId, muleObject, environment);

        // Metrics are taken from the first application in the monitoring answer; a null answer or
        // an empty list leaves Metrics null.
        if (muleApplication != null)
        {
            var apiCollection = GetApiCollection(
            new MuleHybridApplicationDetailsViewModel(muleApplication, serverName, muleFlows) { Metrics = meatrics?.Applications?.FirstOrDefault()?.Metrics }
            );

            apiCollection.Collection.Template = GetTemplates([
                "HybridMuleApplicationDetails"
            ]);

            return apiCollection;
        }

        // No application with the id leads to InformationView, with the server name taken from the
        // resource name.
        var apiCollection2 = GetApiCollection(
            new { Title = "Information", Message = $"The Mule application '{applicationName}' on server '{serverName}' is not exists." }
           );

        apiCollection2.Collection.Template = GetTemplates([
            "InformationView"
        ]);

        return apiCollection2;
    }

    /// <summary>
    /// Start Mule Application.
    /// </summary>
    /// <param name="data">Data</param>
    /// <returns>Result based on action</returns>
    [Route("startmuleapplication")]
    [HttpPost]
    public IActionResult StartMuleApplication([FromBody] ActionPostRequestDto data)
    {
        // A missing request body throws before validation runs.
        ArgumentNullException.ThrowIfNull(data, nameof(data));

        // Validation runs under the Application category; its decoded values are discarded, so
        // data keeps the raw request values.
        _ = ValidateArgsAndConnection(data.ResourceName, _categoryTypes.Application.Name, data.ApplicationName);

        // Called outside the try, so a failure here is not logged by this handler.
        var (muleApplicationName, serverName) = _muleHelperSvc.GetApplicationAndServerName(data.ApplicationName);

        try
        {
            // Runtimes in the Mules list are matched on the server part of the name.
            var muleObject = _agentSettings.Value.Monitoring?.Mules?.FirstOrDefault(m => Common.Compare(m.Name, serverName, true));

            // Without a matching runtime, an empty name or address is passed and the helper's bool
            // result decides the message.
            var result = _muleHelperSvc.StartApplication(muleApplicationName ?? string.Empty, muleObject?.Address ?? string.Empty);

            // A true result gives "ExecuteAction"; false gives the "Exception" template. Both are
            // returned with HTTP 200.
            if (result)
            {
                var apiCollection = GetApiCollection(new { Title = "Success", Message = "The Mule application '" + muleApplicationName + "' is now started" });

                apiCollection.Collection.Template = GetTemplates([
                    "ExecuteAction"
                    ]);

                return Ok(apiCollection);
            }

            var apiCollectionNotOk = GetApiCollection(new { Title = "Failure", Message = "Failed to start the Mule application '" + muleApplicationName + "'" });

            apiCollectionNotOk.Collection.Template = GetTemplates([
                        "Exception"
                    ]);

            return Ok(apiCollectionNotOk);
        }
        catch (Exception exp)
        {
            // Exceptions thrown by the helper are logged with the application name and then
            // rethrown.
            _logger.LogError(exp, "Failed to start Mule application '{muleApplicationName}'", muleApplicationName);
            throw;
        }
    }

    /// <summary>
    /// Stop Mule Application.
    /// </summary>
    /// <param name="data">Data</param>
    /// <returns>Result based on action</returns>
    [Route("stopmuleapplication")]
    [HttpPost]
    public IActionResult StopMuleApplication([FromBody] ActionPostRequestDto data)
    {
        // Mirrors StartMuleApplication; only the helper call and the message text differ.
        ArgumentNullException.ThrowIfNull(data, nameof(data));

        _ = ValidateArgsAndConnection(data.ResourceName, _categoryTypes.Application.Name, data.ApplicationName);

        var (muleApplicationName, serverName) = _muleHelperSvc.GetApplicationAndServerName(data.ApplicationName);

        try
        {
            // Matched by the server part of the application name, as in the start path.
            var muleObject = _agentSettings.Value.Monitoring?.Mules?.FirstOrDefault(m => Common.Compare(m.Name, serverName, true));

            // A false result produces the Failure message below, still with HTTP 200.
            var result = _muleHelperSvc.StopApplication(muleApplicationName ?? string.Empty, muleObject?.Address ?? string.Empty);

            if (result)
            {
                var apiCollection = GetApiCollection(new { Title = "Success", Message = "The Mule application '" + muleApplicationName + "' is now stopped" });

                apiCollection.Collection.Template = GetTemplates([
                    "ExecuteAction"
                    ]);

                return Ok(apiCollection);
            }

            var apiCollectionNotOk = GetApiCollection(new { Title = "Failure", Message = "Failed to stop the Mule application '" + muleApplicationName + "'" });

            apiCollectionNotOk.Collection.Template = GetTemplates([
                        "Exception"
                    ]);

            return Ok(apiCollectionNotOk);
        }
        catch (Exception exp)
        {
            _logger.LogError(exp, "Failed to stop Mule application '{muleApplicationName}'", muleApplicationName);
            throw;
        }
    }

    /// <summary>
    /// Start Mule application.
    /// </summary>
    /// <param name="data">Data</param>
    /// <returns>Result based on action</returns>
    [Route("startaction")]
    [HttpPost]
    public IActionResult StartAction([FromBody] ActionPostRequestDto data)
    {
        // Validation runs under Mule_Application, which is the category GetActions lists
        // StartAction under.
        ArgumentNullException.ThrowIfNull(data, nameof(data));

        _ = ValidateArgsAndConnection(data.ResourceName, _categoryTypes.Mule_Application.Name, data.ApplicationName);

        // The runtime comes from the discovery store and may be null.
        var muleObject = GetMuleObjectByApplicationName(data.ApplicationName);

        // A null environment is not rejected here; it is passed to the helper as is.
        var environment = GetMuleEnvironment(data.ResourceName, muleObject);

        // The CloudHub branch requires a discovered CloudHub 2.0 id unless the runtime has
        // UseCloudHub2 set to false, so a missing discovery throws before the 2.0 call is reached.
        if (CheckIfCloudHub(data.ResourceName, muleObject?.UseCloudHub2 ?? false))
        {
            // Read even for CloudHub 1.0, where it goes unused.
            var cloudhub2ApplicationId = _runtimeState.GetCloudhub2ApplicationId(muleObject?.Name ?? string.Empty, data.ApplicationName);

            // muleObject?.UseCloudHub2 is null for a missing runtime, and null is not false, so a
            // missing runtime with no discovered id also throws here.
            if (muleObject?.UseCloudHub2 != false && string.IsNullOrEmpty(cloudhub2ApplicationId))
            {
                throw new NullReferenceException("Unable to find the cloudhub 2.0 Id to perform the operation.");
            }

            // Only an explicit true uses the 2.0 call by id. A runtime with UseCloudHub2 false
            // uses the 1.0 call by application name.
            if (muleObject?.UseCloudHub2 == true)
            {
                _muleHelperSvc.CloudHub2StartStopApplication(cloudhub2ApplicationId, muleObject, environment, true);
            }
            else
            {
                _muleHelperSvc.CloudHubStartStopApplication(data.ApplicationName, muleObject, environment, true);
            }

            // The CloudHub branch reports success whenever the helper call returns without
            // throwing; its result is not read.
            var apiCollection = GetApiCollection(new { Title = "Success", Message = "The Mule application '" + data.ApplicationName + "' is now started" });

            apiCollection.Collection.Template = GetTemplates([
                    "ExecuteAction"
                    ]);

            return Ok(apiCollection);
        }
        else
        {
            // The hybrid path needs the numeric application id, which is 0 when no runtime was
            // found.
            var applicationId = GetMuleApplicationId(data.ApplicationName, muleObject);

            // Returns an ApiResponse whose status code GetHybridStandardErrors checks below.
            var result = _muleHelperSvc.HybridStartStopApplication(applicationId, muleObject, environment, true);

            var title = "Success";
            var message = "The Mule application '" + data.ApplicationName + "' is now started";
            var templatename = "ExecuteAction";

            // Only a 200 or 202 response keeps the success text; any other status replaces
            // title, message and template with the response status and body.
            GetHybridStandardErrors(result, ref title, ref message, ref templatename);

            var apiCollection = GetApiCollection(new { Title = title, Message = message });

            // The template is "ExecuteAction" on success or "InfoAlert" after an error status.
            apiCollection.Collection.Template = GetTemplates([templatename]);

            return Ok(apiCollection);
        }
    }

    /// <summary>
    /// Stop Mule application.
    /// </summary>
    /// <param name="data">Data</param>
    /// <returns>Result based on action</returns>
    [Route("stopaction")]
    [HttpPost]
    public IActionResult StopAction([FromBody] ActionPostRequestDto data)
    {
        // Same flow as StartAction with false passed to the helpers, so each branch asks for a
        // stop.
        ArgumentNullException.ThrowIfNull(data, nameof(data));

        _ = ValidateArgsAndConnection(data.ResourceName, _categoryTypes.Mule_Application.Name, data.ApplicationName);

        // The runtime comes from the application-name discovery, as in StartAction.
        var muleObject = GetMuleObjectByApplicationName(data.ApplicationName);

        var environment = GetMuleEnvironment(data.ResourceName, muleObject);

        // Same CloudHub test on the third segment of the resource name.
        if (CheckIfCloudHub(data.ResourceName, muleObject?.UseCloudHub2 ?? false))
        {
            // The 2.0 id is read for both CloudHub variants but used only by the 2.0 call.
            var cloudhub2ApplicationId = _runtimeState.GetCloudhub2ApplicationId(muleObject?.Name ?? string.Empty, data.ApplicationName);

            // A null runtime counts as not false here, so it needs a discovered 2.0 id as well.
            if (muleObject?.UseCloudHub2 != false && string.IsNullOrEmpty(cloudhub2ApplicationId))
            {
                throw new NullReferenceException("Unable to find the cloudhub 2.0 Id to perform the operation.");
            }

            // An explicit true picks the 2.0 stop; anything else uses the 1.0 call by name.
            if (muleObject?.UseCloudHub2 == true)
            {
                _muleHelperSvc.CloudHub2StartStopApplication(cloudhub2ApplicationId, muleObject, environment, false);
            }
            else
            {
                _muleHelperSvc.CloudHubStartStopApplication(data.ApplicationName, muleObject, environment, false);
            }

            // Success is reported for either CloudHub variant whenever no exception was thrown.
            var apiCollection = GetApiCollection(new { Title = "Success", Message = "The Mule application '" + data.ApplicationName + "' is now stopped" });

            apiCollection.Collection.Template = GetTemplates([
                    "ExecuteAction"
                    ]);

            return Ok(apiCollection);
        }
        else
        {
            // An application id of 0 is passed through when no runtime matched.
            var applicationId = GetMuleApplicationId(data.ApplicationName, muleObject);

            // The stop request's status code decides the message below.
            var result = _muleHelperSvc.HybridStartStopApplication(applicationId, muleObject, environment, false);

            var title = "Success";
            var message = "The Mule application '" + data.ApplicationName + "' is now stopped";
            var templatename = "ExecuteAction";

            // Same rule as the start path: anything but 200 or 202 is shown as an InfoAlert that
            // carries the response body.
            GetHybridStandardErrors(result, ref title, ref message, ref templatename);

            var apiCollection = GetApiCollection(new { Title = title, Message = message });

            // "InfoAlert" replaces "ExecuteAction" when the status is neither 200 nor 202.
            apiCollection.Collection.Template = GetTemplates([templatename]);

            return Ok(apiCollection);
        }
    }

    /// <summary>
    /// Restart Mule server.
    /// </summary>
    /// <param name="data">Data</param>
    /// <returns>Result based on action</returns>
    [Route("restarthybridmuleserver")]
    [HttpPost]
    public IActionResult RestartHybridMuleServer([FromBody] ActionPostRequestDto data)
    {
        ArgumentNullException.ThrowIfNull(data, nameof(data));
        // true means restart, not start; the shared method has no separate start path.
        return ActionHybridMuleServer(data, true);
    }

    /// <summary>
    /// Stop Mule server.
    /// </summary>
    /// <param name="data">Data</param>
    /// <returns>Result based on action</returns>
    [Route("stophybridmuleserver")]
    [HttpPost]
    public IActionResult StopHybridMuleServer([FromBody] ActionPostRequestDto data)
    {
        ArgumentNullException.ThrowIfNull(data, nameof(data));
        // false selects the stop path in the shared method.
        return ActionHybridMuleServer(data, false);
    }

    private IActionResult ActionHybridMuleServer(ActionPostRequestDto data, bool switchOn)
    {
        // GetHybridStandardErrors overwrites this when the response status is neither 200 nor 202.
        var templatename = "ExecuteAction";

        try
        {
            // Validation sits inside the try, so its exceptions are logged here before being
            // rethrown.
            _ = ValidateArgsAndConnection(data.ResourceName, _categoryTypes.Mule_Server.Name, data.ApplicationName);

            // The runtime must be found through the server discovery, otherwise
            // InvalidOperationException is thrown.
            var muleObject = GetMuleObjectByServerName(data.ResourceName) ?? throw new InvalidOperationException($"Mule server not found: {data.ResourceName}");
            // The server id is resolved by the helper from the resource name and the runtime.
            var serverId = _muleHelperSvc.GetMuleServerId(data.ResourceName, muleObject);
            // A null environment is not rejected here and goes to the helper unchanged.
            var environment = GetMuleEnvironment(data.ResourceName, muleObject);

            if (switchOn)
            {
                var title = "Success";
                var message = "The Mule server is now restarted";
                // The restart status decides between the success text and the status name with the
                // response body.
                var result = _muleHelperSvc.RestartServer(serverId, muleObject, environment);

                GetHybridStandardErrors(result, ref title, ref message, ref templatename);

                var apiCollection = GetApiCollection(new { Title = title, Message = message });

                apiCollection.Collection.Template = GetTemplates([templatename]);

                return Ok(apiCollection);
            }

            {
                var title = "Success";
                var message = "The Mule server is now stopped";
                // The stop request is checked with the same 200 or 202 rule.
                var result = _muleHelperSvc.StopServer(serverId, muleObject, environment);

                GetHybridStandardErrors(result, ref title, ref message, ref templatename);

                var apiCollection = GetApiCollection(new { Title = title, Message = message });

                apiCollection.Collection.Template = GetTemplates([templatename]);

                return Ok(apiCollection);
            }
        }
        catch (Exception exp)
        {
            // Logged and rethrown for both restart and stop requests.
            _logger.LogError(exp, "Error stopping Mule server: {ResourceName}", data.ResourceName);
            throw;
        }
    }

    #region Connectors

    /// <summary>
    /// Start Mule Connector.
    /// </summary>
    /// <param name="data">Data</param>
    /// <returns>Result based on action</returns>
    [Route("startmuleconnector")]
    [HttpPost]
    public IActionResult StartMuleConnector([FromBody] ActionPostRequestDto data)
    {
        // Connectors use the Mules list, matched by the server part of the application name.
        ArgumentNullException.ThrowIfNull(data, nameof(data));

        // Validation runs under the Connector category.
        _ = ValidateArgsAndConnection(data.ResourceName, _categoryTypes.Connector.Name, data.ApplicationName);

        // The helper splits the application name into the Mule application and server parts.
        var (muleApplicationName, serverName) = _muleHelperSvc.GetApplicationAndServerName(data.ApplicationName);

        try
        {
            // Looked up null-safely, but a missing runtime is rejected on the next line.
            var muleObject = _agentSettings.Value.Monitoring?.Mules?.FirstOrDefault(m => Common.Compare(m.Name, serverName, true));

            // Thrown inside the try, so the missing-runtime case is logged before it reaches the
            // caller.
            _ = muleObject ?? throw new InvalidOperationException($"Mule server not found: {data.ResourceName}");

            // The connector is named by data.ResourceName exactly as received, with no decoding.
            var result = _muleHelperSvc.StartConnector(muleApplicationName ?? string.Empty, data.ResourceName, muleObject.Address ?? string.Empty);

            // A true result gives "ExecuteAction"; false gives "Exception", still returned with
            // 200.
            if (result)
            {
                var apiCollection = GetApiCollection(new { Title = "Success", Message = "The Mule connector '" + data.ResourceName + "' is now started" });

                apiCollection.Collection.Template = GetTemplates([
                    "ExecuteAction"
                    ]);

                return Ok(apiCollection);
            }

            var apiCollectionNotOk = GetApiCollection(new { Title = "Failure", Message = "Failed to start the Mule connector '" + data.ResourceName + "'" });

            apiCollectionNotOk.Collection.Template = GetTemplates([
                        "Exception"
                    ]);

            return Ok(apiCollectionNotOk);
        }
        catch (Exception exp)
        {
            // Logged with the connector name and rethrown.
            _logger.LogError(exp, "Failed to start Mule connector '{connectorName}'", data.ResourceName);
            throw;
        }
    }

    /// <summary>
    /// Stop Mule Connector.
    /// </summary>
    /// <param name="data">Data</param>
    /// <returns>Result based on action</returns>
    [Route("stopmuleconnector")]
    [HttpPost]
    public IActionResult StopMuleConnector([FromBody] ActionPostRequestDto data)
    {
        // Same steps as StartMuleConnector, with the stop call.
        ArgumentNullException.ThrowIfNull(data, nameof(data));

        _ = ValidateArgsAndConnection(data.ResourceName, _categoryTypes.Connector.Name, data.ApplicationName);

        var (muleApplicationName, serverName) = _muleHelperSvc.GetApplicationAndServerName(data.ApplicationName);

        try
        {
            // The runtime is looked up by the server part of the application name.
            var muleObject = _agentSettings.Value.Monitoring?.Mules?.FirstOrDefault(m => Common.Compare(m.Name, serverName, true));

            // A missing runtime is rejected here and logged by the catch below.
            _ = muleObject ?? throw new InvalidOperationException($"Mule server not found: {data.ResourceName}");

            // The connector is again named by the raw resource name.
            var result = _muleHelperSvc.StopConnector(muleApplicationName ?? string.Empty, data.ResourceName, muleObject.Address ?? string.Empty);

            // A false result produces the Failure message with the "Exception" template.
            if (result)
            {
                var apiCollection = GetApiCollection(new { Title = "Success", Message = "The Mule connector '" + data.ResourceName + "' is now stopped" });

                apiCollection.Collection.Template = GetTemplates([
                    "ExecuteAction"
                    ]);

                return Ok(apiCollection);
            }

            var apiCollectionNotOk = GetApiCollection(new { Title = "Failure", Message = "Failed to stop the Mule connector '" + data.ResourceName + "'" });

            apiCollectionNotOk.Collection.Template = GetTemplates([
                        "Exception"
                    ]);

            return Ok(apiCollectionNotOk);
        }
        catch (Exception exp)
        {
            _logger.LogError(exp, "Failed to stop Mule connector '{connectorName}'", data.ResourceName);
            throw;
        }
    }

    #endregion

    #region EndPoints

    /// <summary>
    /// Connect Mule endpoint.
    /// </summary>
    /// <param name="data">Data</param>
    /// <returns>Result based on action</returns>
    [Route("connectmuleendpoint")]
    [HttpPost]
    public IActionResult ConnectMuleEndPoint([FromBody] ActionPostRequestDto data)
    {
        // Endpoint actions validate under the EndPoint category.
        ArgumentNullException.ThrowIfNull(data, nameof(data));

        // The decoded values are discarded, so data.ResourceName below is the raw request value.
        _ = ValidateArgsAndConnection(data.ResourceName, _categoryTypes.EndPoint.Name, data.ApplicationName);

        // The server part of the application name selects the Mules runtime.
        var (muleApplicationName, serverName) = _muleHelperSvc.GetApplicationAndServerName(data.ApplicationName);

        try
        {
            // Looked up null-safely; a missing runtime is rejected on the next line.
            var muleObject = _agentSettings.Value.Monitoring?.Mules?.FirstOrDefault(m => Common.Compare(m.Name, serverName, true));

            // Thrown inside the try, so it is logged before being rethrown.
            _ = muleObject ?? throw new InvalidOperationException($"Mule server not found: {data.ResourceName}");

            // WebUtility.UrlEncode encodes the name as received, turning '/' into %2F, ':' into
            // %3A and a space into '+'.
            var result = _muleHelperSvc.ConnectEndPoint(muleApplicationName ?? string.Empty, System.Net.WebUtility.UrlEncode(data.ResourceName), muleObject.Address ?? string.Empty);

            if (result)
            {
                // The success text names the application, while the failure text names the
                // endpoint.
                var apiCollection = GetApiCollection(new { Title = "Success", Message = "The Mule application '" + muleApplicationName + "' is now connected" });

                apiCollection.Collection.Template = GetTemplates([
                    "ExecuteAction"
                    ]);

                return Ok(apiCollection);
            }

            var apiCollectionNotOk = GetApiCollection(new { Title = "Failure", Message = "Failed to connect the Mule endpoint '" + data.ResourceName + "'" });

            apiCollectionNotOk.Collection.Template = GetTemplates([
                        "Exception"
                    ]);

            return Ok(apiCollectionNotOk);
        }
        catch (Exception exp)
        {
            _logger.LogError(exp, "Failed to connect Mule endpoint '{endpointName}'", data.ResourceName);
            throw;
        }
    }

    /// <summary>
    /// Disconnect Mule endpoint.
    /// </summary>
    /// <param name="data">Data</param>
    /// <returns>Result based on action</returns>
    [Route("disconnectmuleendpoint")]
    [HttpPost]
    public IActionResult DisconnectMuleEndPoint([FromBody] ActionPostRequestDto data)
    {
        // Mirrors ConnectMuleEndPoint with the disconnect call.
        ArgumentNullException.ThrowIfNull(data, nameof(data));

        _ = ValidateArgsAndConnection(data.ResourceName, _categoryTypes.EndPoint.Name, data.ApplicationName);

        // The server part of the application name again selects the runtime.
        var (muleApplicationName, serverName) = _muleHelperSvc.GetApplicationAndServerName(data.ApplicationName);

        try
        {
            // The runtime comes from the Mules list; a miss is rejected on the next line.
            var muleObject = _agentSettings.Value.Monitoring?.Mules?.FirstOrDefault(m => Common.Compare(m.Name, serverName, true));

            // A missing runtime is logged by the catch below and rethrown.
            _ = muleObject ?? throw new InvalidOperationException($"Mule server not found: {data.ResourceName}");

            // The endpoint name is URL-encoded in the same way as for connect.
            var result = _muleHelperSvc.DisconnectEndPoint(muleApplicationName ?? string.Empty, System.Net.WebUtility.UrlEncode(data.ResourceName), muleObject.Address ?? string.Empty);

            // A false result shows the Failure message with the "Exception" template.
            if (result)
            {
                var apiCollection = GetApiCollection(new { Title = "Success", Message = "The Mule application '" + muleApplicationName + "' is now disconnected" });

                apiCollection.Collection.Template = GetTemplates([
                    "ExecuteAction"
                    ]);

                return Ok(apiCollection);
            }

            var apiCollectionNotOk = GetApiCollection(new { Title = "Failure", Message = "Failed to disconnect the Mule endpoint '" + data.ResourceName + "'" });

            apiCollectionNotOk.Collection.Template = GetTemplates([
                        "Exception"
                    ]);

            return Ok(apiCollectionNotOk);
        }
        catch (Exception exp)
        {
            _logger.LogError(exp, "Failed to disconnect Mule endpoint '{endpointName}'", data.ResourceName);
            throw;
        }
    }

    #endregion

    #region Flows

    /// <summary>
    /// Clear statistics for a Mule flow.
    /// </summary>
    /// <param name="data">Data</param>
    /// <returns>Result based on action</returns>
    [Route("clearflowstatistics")]
    [HttpPost]
    public IActionResult ClearFlowStatistics([FromBody] ActionPostRequestDto data)
    {
        // Statistics are cleared through the Mules list, validated under the Flow category.
        ArgumentNullException.ThrowIfNull(data, nameof(data));

        _ = ValidateArgsAndConnection(data.ResourceName, _categoryTypes.Flow.Name, data.ApplicationName);

        // The helper supplies the application name and the server part used for the lookup.
        var (muleApplicationName, serverName) = _muleHelperSvc.GetApplicationAndServerName(data.ApplicationName);

        try
        {
            // As in the other Mule 3.x actions, the runtime is looked up by the server part of the
            // application name.
            var muleObject = _agentSettings.Value.Monitoring?.Mules?.FirstOrDefault(m => Common.Compare(m.Name, serverName, true));

            // A missing runtime becomes InvalidOperationException, which is logged and rethrown.
            _ = muleObject ?? throw new InvalidOperationException($"Mule server not found: {data.ResourceName}");

            // The flow name is URL-encoded before it is sent, as for endpoints.
            var result = _muleHelperSvc.ClearFlowStatistics(muleApplicationName ?? string.Empty, System.Net.WebUtility.UrlEncode(data.ResourceName), muleObject.Address ?? string.Empty);

            // A true result reports the cleared flow; false returns the Failure message with 200.
            if (result)
            {
                var apiCollection = GetApiCollection(new { Title = "Success", Message = $"Successfully cleared statistics for flow '{data.ResourceName}' on '{muleApplicationName}'" });

                apiCollection.Collection.Template = GetTemplates([
                    "ExecuteAction"
                    ]);

                return Ok(apiCollection);
            }

            var apiCollectionNotOk = GetApiCollection(new { Title = "Failure", Message = "Failed to clear statistics for flow '" + data.ResourceName + "'" });

            apiCollectionNotOk.Collection.Template = GetTemplates([
                        "Exception"
                    ]);

            return Ok(apiCollectionNotOk);
        }
        catch (Exception exp)
        {
            // Logged with the flow name and rethrown.
            _logger.LogError(exp, "Failed to clear flow statistics for '{flowName}'", data.ResourceName);
            throw;
        }
    }

    #endregion

    /// <summary>
    /// Start Mule flow.
    /// </summary>
    /// <param name="data">Data</param>
    /// <returns>Result based on action</returns>
    [Route("starthybridmuleflow")]
    [HttpPost]
    public IActionResult StartHybridMuleFlow([FromBody] ActionPostRequestDto data)
    {
        ArgumentNullException.ThrowIfNull(data, nameof(data));

        // ActionHybridMuleFlow returns an ApiCollectionDto, and it is wrapped in Ok here, so
        // success and error-status results both return 200.
        return Ok(ActionHybridMuleFlow(data, true));
    }

    /// <summary>
    /// Stop Mule flow.
    /// </summary>
    /// <param name="data">Data</param>
    /// <returns>Result based on action</returns>
    [Route("stophybridmuleflow")]
    [HttpPost]
    public IActionResult StopHybridMuleFlow([FromBody] ActionPostRequestDto data)
    {
        ArgumentNullException.ThrowIfNull(data, nameof(data));

        // false selects StopFlow in the shared method.
        return Ok(ActionHybridMuleFlow(data, false));
    }

    /// <summary>
    /// Both the runtime and the environment must resolve, or InvalidOperationException is thrown.
    /// Validation runs before the try, so its exceptions are not logged here.
    /// </summary>
    private ApiCollectionDto ActionHybridMuleFlow(ActionPostRequestDto data, bool switchOn)
    {
        // This and the title below are replaced by GetHybridStandardErrors when the status is
        // neither 200 nor 202.
        var templatename = "ExecuteAction";
        var title = "Success";

        _ = ValidateArgsAndConnection(data.ResourceName, _categoryTypes.Mule_Flow.Name, data.ApplicationName);

        try
        {
            // The runtime comes from the application-name discovery and is required.
            var muleObject = GetMuleObjectByApplicationName(data.ApplicationName) ?? throw new InvalidOperationException($"Mule server not found: {data.ApplicationName}");
            // The application id is resolved from the discovery store for this runtime.
            var applicationId = GetMuleApplicationId(data.ApplicationName, muleObject);
            // The flow id is resolved by the helper from the resource name and the runtime.
            var flowId = _muleHelperSvc.GetMuleFlowId(data.ResourceName, muleObject);
            // Unlike the detail views, a missing environment is an error here.
            var environment = GetMuleEnvironment(data.ResourceName, muleObject) ?? throw new InvalidOperationException($"Environment not found for: {data.ResourceName}");
            // The current flow is fetched before any start or stop request is sent.
            var muleFlow = _muleHelperSvc.GetHybridFlowById(muleObject, environment, applicationId, flowId);
            var currentStatus = muleFlow?.DesiredStatus;

            if (switchOn)
            {
                var message = $"The Mule flow {data.ResourceName} in application {data.ApplicationName} is now started";

                // The start request's ApiResponse status decides which text is shown.
                var result = _muleHelperSvc.StartFlow(applicationId, flowId, muleObject, environment);

                GetHybridStandardErrors(result, ref title, ref message, ref templatename);

                var apiCollection = GetApiCollection(new { Title = title, Message = message });

                apiCollection.Collection.Template = GetTemplates([templatename]);

                return apiCollection;
            }
            else
            {
                var message = $"The Mule flow {data.ResourceName} in application {data.ApplicationName} is now stopped";

                // The stop request's ApiResponse status decides which text is shown.
                var result = _muleHelperSvc.StopFlow(applicationId, flowId, muleObject, environment);

                GetHybridStandardErrors(result, ref title, ref message, ref templatename);

                var apiCollection = GetApiCollection(new { Title = title, Message = message });

                apiCollection.Collection.Template = GetTemplates([templatename]);

                return apiCollection;
            }
        }
        catch (Exception exp)
        {
            // Puts "start" or "stop" into the log message.
            var requestType = switchOn == true ? "start" : "stop";
            _logger.LogError(exp, "Failed to {action} Mule flow '{flowName}'", requestType, data.ResourceName);
            throw;
        }
    }

    /// <summary>
    /// Returns an empty list for null input. Each log entry adds its single Events object when it
    /// is not null, so entries without events are skipped.
    /// </summary>
    private List<Event> GetEventsFromLogs(List<CloudHubLogs> logs)
    {
        var events = new List<Event>();
        if (logs is null)
        {
            return events;
        }
        foreach (var log in logs)
        {
            if (log.Events is not null)
            {
                events.Add(log.Events);
            }
        }

        return events;
    }

    /// <summary>
    /// Expects a non-null list; each entry becomes one Event. A null Context leaves LoggerName and
    /// ThreadName null, and ThreadName takes Context.Class.
    /// </summary>
    private List<Event> GetCloudHub2EventsFromLogs(List<CloudHub2LogEntry> logs)
    {
        var events = new List<Event>();

        foreach (var log in logs)
        {
            events.Add(new Event()
            {
                TimeStamp = log.Timestamp.ToString(),
                Message = log.Message,
                Priority = log.LogLevel,
                LoggerName = log.Context?.Logger,
                ThreadName = log.Context?.Class
            });
        }

        return events;
    }

    /// <summary>
    /// Builds the one-item collection every handler returns. Null data becomes an empty object, and
    /// Href is the current request's display URL, so a request context is needed. Version is the
    /// file version of the assembly holding the controller's runtime type, with fallbacks to the
    /// executing assembly and then to an empty string.
    /// </summary>
    private ApiCollectionDto GetApiCollection(dynamic data = null)
    {
        return new ApiCollectionDto()
        {
            Collection = new()
            {
                Items =
                [
                    new()
                    {
                        Data = data ?? new { }
                    }
                ],
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo
                .GetVersionInfo(Assembly.GetAssembly(GetType())?.Location
                ?? Assembly.GetExecutingAssembly().Location)
                .FileVersion ?? string.Empty
            }
        };
    }

    /// <summary>
    /// Finds the Mule4Object that owns the given server name, using the dynamic discoveries.
    /// Returns null when no discovery matches.
    /// </summary>
    private Mule4Object GetMuleObjectByServerName(string resourceName)
    {
        // The store maps the server resource name to a runtime name. The config lookup then
        // returns null if that name is absent from Mules4, and Monitoring and Mules4 are read
        // without null checks.
        var matchingName = _runtimeState.FindMule4NameByServer(resourceName);
        if (matchingName is not null)
            return _agentSettings.Value.Monitoring.Mules4.FirstOrDefault(m => Common.Compare(m.Name, matchingName, true));

        return null;
    }

    /// <summary>
    /// Finds the Mule4Object that owns the given application name, using the dynamic discoveries.
    /// Returns null when no discovery matches.
    /// </summary>
    private Mule4Object GetMuleObjectByApplicationName(string applicationName)
    {
        // Resolves the runtime by the discovered owner of the application name, then finds that
        // name in Mules4 ignoring case.
        var matchingName = _runtimeState.FindMule4NameByApplication(applicationName);
        if (matchingName is not null)
            return _agentSettings.Value.Monitoring.Mules4.FirstOrDefault(m => Common.Compare(m.Name, matchingName, true));

        return null;
    }
}
