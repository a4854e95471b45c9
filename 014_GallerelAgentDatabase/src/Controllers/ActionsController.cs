using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

using Flurl;

using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Database.DataPipelines.AiDiagnostics;
using Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.Database.Services;
using Gallerel.Agent.Database.Settings;
using Gallerel.Agent.Database.Settings.Database;
using Gallerel.Agent.Database.Templates.AdditionalParameters;
using Gallerel.Agent.Database.Utilities;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Agent.Dtos.Mustache;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.SourceGenerators.ActionControllerBase;



namespace Gallerel.Agent.Database.Controllers
{
    /// <summary>
    /// Controller for the agent's operator actions on monitored database resources. It extends the
    /// generated base with database-specific action entries, view models and POST/GET endpoints.
    /// Most endpoints return 200 with an ApiCollectionDto whose template (CommonSuccess,
    /// CommonError, Exception and so on) tells the caller whether the action worked, rather than
    /// signalling failure through the HTTP status.
    /// </summary>
    [ApiController]
    public class ActionsController : ActionsControllerGenerated
    {
        /// <summary>
        /// Injected AI diagnostics result that the details view reads from.
        /// </summary>
        private readonly AIDiagnosticsResult _aIDiagnosticsResult;
        private readonly CategoryTypeService _categoryTypes;
        private readonly AiDiagnosticsSettingsModel _aiDiagnosticsSettingsModel;
        private readonly IOptionsSnapshot<AgentSettingsModel> _agentSettings;
        private readonly ActionsHelperService _actionsHelper;

        //-:cnd:noEmit
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionsController"/> class.
        /// </summary>
        /// <param name="logger">The logger instance.</param>
        /// <param name="categoryTypes">The service that handles category types and operations.</param>
        /// <param name="aiDiagnosticsSettingsModelOptions">The AI diagnostics settings model options.</param>
        /// <param name="aIDiagnosticsResult">The AI diagnostics result service.</param>
        /// <param name="agentSettings">The agent settings options.</param>
        /// <param name="actionsHelper">The actions helper service.</param>
        public ActionsController(
            ILogger<ActionsController> logger,
            CategoryTypeService categoryTypes,
            IOptionsSnapshot<AiDiagnosticsSettingsModel> aiDiagnosticsSettingsModelOptions,
            AIDiagnosticsResult aIDiagnosticsResult,
            IOptionsSnapshot<AgentSettingsModel> agentSettings,
            ActionsHelperService actionsHelper)
            : base(logger)
        {
            _aIDiagnosticsResult = aIDiagnosticsResult;
            // IOptionsSnapshot gives a value per request scope, so this instance is fixed for the
            // life of the controller. ClearAiDiagnostics changes it and saves it.
            _aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModelOptions.Value;
            _categoryTypes = categoryTypes;
            // Only agentSettings gets a null guard. The other dependencies are stored as they are
            // given.
            _agentSettings = agentSettings ?? throw new ArgumentNullException(nameof(agentSettings));
            _actionsHelper = actionsHelper;

        }
        //+:cnd:noEmit

        /// <summary>
        /// Gets a collection of actions for a specified category.
        /// </summary>
        /// <param name="categoryName">The name of the category to get actions for.</param>
        /// <returns>A collection of action DTOs.</returns>
        protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
        {
            // Base actions come first and the category-specific ones are appended after them, so
            // the base entries keep their order in the list.
            var actions = base.GetActions(categoryName).ToList();

            // Add database-specific operations
            var resourceNameField = new FieldDto
            {
                Name = "resourceName",
                FieldType = FieldTypeDto.Hidden,
                Description = "Name of the resource"
            };

            var categoryNameField = new FieldDto
            {
                Name = "categoryName",
                FieldType = FieldTypeDto.Hidden,
                Description = "Name of the category"
            };

            var applicationNameField = new FieldDto
            {
                Name = "applicationName",
                FieldType = FieldTypeDto.Hidden,
                Description = "Name of the application"
            };

            // Category matching here goes through AgentHelper.Compare. Shrink and Terminate
            // instead use a plain == on the category name.
            if (AgentHelper.Compare(categoryName, CategoryTypeService.SqlServerSizeChecks.Name))
            {
                // The ActionId values are fixed GUIDs that identify each action to the caller, so
                // changing one changes the action's identity.
                actions.Add(new ActionDto
                {
                    ActionId = Guid.Parse("556ABB73-6970-4FC6-A173-5E2D946BA7BF"),
                    Name = "Shrink",
                    DisplayName = "Shrink",
                    Description = "Start a background task and try to perform a 'DBCC SHRINKDATABASE' operation. NOTE: To be operational, the Service account in use must be part of the built in sysadmin role.",
                    Method = "POST",
                    Fields = new List<FieldDto> { resourceNameField, categoryNameField, applicationNameField }
                });
            }

            // All five SQL job actions post the same three hidden fields. The matching endpoints
            // are routed by the lowercase action name: clear, start, stop, enable and disable.
            if (AgentHelper.Compare(categoryName, CategoryTypeService.SqlServerJobs.Name))
            {
                actions.Add(new ActionDto
                {
                    ActionId = Guid.Parse("809EF780-A3EA-420A-B3AE-EDA7B0D426C7"),
                    Name = "Clear",
                    DisplayName = "Ignore job failure",
                    Description = "Ignore the last failed run until the next time it executes",
                    Method = "POST",
                    Fields = new List<FieldDto> { resourceNameField, categoryNameField, applicationNameField }
                });

                actions.Add(new ActionDto
                {
                    ActionId = Guid.Parse("CD2BC254-787D-4D14-8580-BF2E06D4E8D2"),
                    Name = "Start",
                    DisplayName = "Start",
                    Description = "Start the SQL Job",
                    Method = "POST",
                    Fields = new List<FieldDto> { resourceNameField, categoryNameField, applicationNameField }
                });

                actions.Add(new ActionDto
                {
                    ActionId = Guid.Parse("477AE2C7-9EDE-494C-8F9D-5BB0008E017A"),
                    Name = "Stop",
                    DisplayName = "Stop",
                    Description = "Stop the SQL Job",
                    Method = "POST",
                    Fields = new List<FieldDto> { resourceNameField, categoryNameField, applicationNameField }
                });

                actions.Add(new ActionDto
                {
                    ActionId = Guid.Parse("8544EF98-BBCF-4D73-9FB5-1CA79DB88584"),
                    Name = "Enable",
                    DisplayName = "Enable",
                    Description = "Enable the SQL Job",
                    Method = "POST",
                    Fields = new List<FieldDto> { resourceNameField, categoryNameField, applicationNameField }
                });

                actions.Add(new ActionDto
                {
                    ActionId = Guid.Parse("F3393477-2201-400F-97EA-06935BC7F961"),
                    Name = "Disable",
                    DisplayName = "Disable",
                    Description = "Disable the SQL Job",
                    Method = "POST",
                    Fields = new List<FieldDto> { resourceNameField, categoryNameField, applicationNameField }
                });
            }

            // All three SSIS categories share this clear entry and its ActionId. Only the Name
            // changes, and it selects the route: ssisprojectlog_clear for projects and
            // ssispackageclear for packages and entry-point packages.
            if (AgentHelper.Compare(categoryName, CategoryTypeService.SsisProject.Name) ||
                AgentHelper.Compare(categoryName, CategoryTypeService.SsisPackage.Name) ||
                AgentHelper.Compare(categoryName, CategoryTypeService.SsisEntryPointPackage.Name))
            {
                // The Name must match an existing route name. SSISProjectLog_Clear and
                // SSISPackageClear below are the two endpoints it can point to.
                actions.Add(new ActionDto
                {
                    ActionId = Guid.Parse("D4B2C3D5-E5F6-4A5B-8C9D-1E2F3A4B5C1D"),
                    Name = AgentHelper.Compare(categoryName, CategoryTypeService.SsisProject.Name) ? "SSISProjectLog_Clear" : "SSISPackageClear",
                    DisplayName = "Clear",
                    Description = "Clears the error state",
                    Method = "POST",
                    Fields = new List<FieldDto> { resourceNameField, categoryNameField, applicationNameField }
                });
            }

            // Uses the same category test as the block above. The entry points at the GET route
            // viewssisexecutions, and its description changes between project and package wording.
            if (AgentHelper.Compare(categoryName, CategoryTypeService.SsisProject.Name) ||
                AgentHelper.Compare(categoryName, CategoryTypeService.SsisPackage.Name) ||
                AgentHelper.Compare(categoryName, CategoryTypeService.SsisEntryPointPackage.Name))
            {
                // Method is GET here, so the three hidden fields reach ViewSSISExecutions as query
                // parameters rather than as a request body.
                actions.Add(new ActionDto
                {
                    ActionId = Guid.Parse("A5A2C3D5-E5F6-4A5B-8C9D-1E2F3A4B5C53"),
                    Name = "ViewSSISExecutions",
                    DisplayName = "View executions",
                    Description = AgentHelper.Compare(categoryName, CategoryTypeService.SsisProject.Name) ? "List all executions for this SSIS project" : "List all executions for this SSIS package",
                    Method = "GET",
                    Fields = new List<FieldDto> { resourceNameField, categoryNameField, applicationNameField }
                });
            }

            // When categoryName matches none of the tests, only the base actions are returned.
            return actions;
        }

        /// <summary>
        /// Executes an action to clear AI Diagnostics state.
        /// </summary>
        /// <returns>An <see cref="IActionResult"/> containing the operation result.</returns>
        [Route("clearaidiagnostics")]
        [HttpPost]
        public async Task<IActionResult> ClearAiDiagnostics(
            [FromServices] AIDiagnosticsResult aIDiagnosticsResult,
            [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
        {
            // Any exception in this method becomes a plain 500 with a fixed message rather than an
            // ApiCollectionDto.
            try
            {
                // The cleared state is written to the shared result object first, so the details
                // view shows Healthy from then on.
                _logger.LogInformation("Clearing AI Diagnostics error state");

                // Clear the cached result
                aIDiagnosticsResult.IsManuallyCleared = true;
                // The status is forced to Healthy and the analysis text is replaced. Any earlier
                // analysis is lost from the in-memory result.
                aIDiagnosticsResult.StatusCode = ResourceStatusCodeDto.Healthy;
                // This text has no section header, so ParseAIAnalysis puts it all into
                // WhatWentWrong.
                aIDiagnosticsResult.Analysis = "AI Diagnostics state manually cleared by user";
                // LastScanTimestamp is set here, but Timestamp (which the details view shows) is
                // not.
                aIDiagnosticsResult.LastScanTimestamp = DateTime.UtcNow;

                // Record the time of the clear and persist the settings
                var now = DateTimeOffset.Now;
                // Round-trip "O" format on local time, so the saved string carries the machine's
                // UTC offset.
                _aiDiagnosticsSettingsModel.ClearTime = now.ToString("O");
                // Runs after the in-memory result has already been cleared. If the save throws,
                // the catch returns 500 but the result object stays cleared.
                await saveProtectedSettingsService.SaveAsync(_aiDiagnosticsSettingsModel).ConfigureAwait(false);

                // Built inline rather than through GetApiCollection. The single empty item keeps
                // the collection shape the templates expect.
                var apiCollectionDto = new ApiCollectionDto
                {
                    Collection = new CollectionDto
                    {
                        Items = new List<ItemDto>(1) { new ItemDto { Data = new { } } },
                        Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                        Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType()).Location).FileVersion
                    }
                };

                // The response is 200 with one empty data item.
                return Ok(apiCollectionDto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error clearing AI Diagnostics state");
                return StatusCode(500, "Failed to clear AI diagnostics state");
            }
        }

        /// <summary>
        /// Gets AI Diagnostics details view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the AI diagnostics details view model.</returns>
        protected override async Task<object> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName)
        {
            try
            {
                // The AI diagnostics category name comes from the injected service instance,
                // unlike the other views, which use static category entries.
                var categoryName = _categoryTypes.AiDiagnostics.Name;

                (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

                // resourceName is only logged here. The view model below does not depend on it.
                _logger.LogDebug("Getting AI Diagnostics details for resource {ResourceName}", resourceName);

                // Create the view model with AI diagnostics data
                var isValidConfiguration = ValidateAIDiagnosticsConfiguration(_aiDiagnosticsSettingsModel);

                // Parse structured analysis into separate sections
                var (whatWentWrong, whyItMatters, nextSteps) = ParseAIAnalysis(_aIDiagnosticsResult.Analysis);

                // Every field comes from the shared AIDiagnosticsResult and the settings snapshot.
                // The error view model below keeps the same property names so the template can
                // render either one.
                var viewModel = new
                {
                    StatusCode = _aIDiagnosticsResult.StatusCode,
                    Status = GetStatusText(_aIDiagnosticsResult.StatusCode),
                    StatusClass = GetStatusClass(_aIDiagnosticsResult.StatusCode),
                    StatusIcon = GetStatusIcon(_aIDiagnosticsResult.StatusCode),
                    Timestamp = _aIDiagnosticsResult.Timestamp,
                    RelativeTime = _aIDiagnosticsResult.Timestamp == default ? "Never" : GetRelativeTime(_aIDiagnosticsResult.Timestamp),
                    CheckingIntervalSeconds = _aiDiagnosticsSettingsModel.IntervalInSeconds,
                    HasValidConfiguration = isValidConfiguration,
                    HasAnalysis = !string.IsNullOrEmpty(_aIDiagnosticsResult.Analysis),
                    WhatWentWrong = whatWentWrong,
                    WhyItMatters = whyItMatters,
                    NextSteps = nextSteps,
                    RawAnalysis = _aIDiagnosticsResult.Analysis ?? "No analysis available"
                };

                // The work is synchronous. Task.FromResult only wraps the result to fit the async
                // override.
                return await Task.FromResult(viewModel);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting AI Diagnostics details");

                // Return error state view model
                var errorViewModel = new
                {
                    StatusCode = ResourceStatusCodeDto.Error,
                    Status = "Error",
                    StatusClass = "error",
                    StatusIcon = "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
                    Timestamp = DateTime.UtcNow,
                    RelativeTime = "Error",
                    CheckingIntervalSeconds = 300,
                    HasValidConfiguration = false,
                    HasAnalysis = false,
                    WhatWentWrong = "Failed to load AI diagnostics details",
                    WhyItMatters = string.Empty,
                    NextSteps = string.Empty,
                    RawAnalysis = $"Error: {ex.Message}"
                };

                return await Task.FromResult(errorViewModel);
            }
        }

        /// <summary>
        /// Validates the arguments and connection, and returns standardized parameters.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="categoryName">The name of the category.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>A tuple containing the validated resource name, category name, and application name.</returns>
        private (string, string, string) ValidateArgsAndConnection(string resourceName, string categoryName, string applicationName)
        {
            (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

            // UrlEncodedToString never returns null, so after decoding these checks see
            // string.Empty rather than null.
            ArgumentNullException.ThrowIfNull(resourceName, "Argument for 'resourceName' is missing.");
            ArgumentNullException.ThrowIfNull(categoryName, "Argument for 'categoryName' is missing.");
            ArgumentNullException.ThrowIfNull(applicationName, "Argument for 'applicationName' is missing.");

            return (resourceName, categoryName, applicationName);
        }

        /// <summary>
        /// Applies the same decoding to each of the three names and keeps their order in the tuple.
        /// </summary>
        private (string resourceName, string categoryName, string applicationName) StandardUrlEncoded(string resourceName, string categoryName, string applicationName)
        {
            resourceName = UrlEncodedToString(resourceName);
            categoryName = UrlEncodedToString(categoryName);
            applicationName = UrlEncodedToString(applicationName);
            return (resourceName, categoryName, applicationName);
        }


        /// <summary>
        /// Null or empty input becomes string.Empty, so callers always get a non-null string.
        /// </summary>
        private static string UrlEncodedToString(string encodedString)
        {
            if (!string.IsNullOrEmpty(encodedString))
            {
                // The second argument, false, keeps '+' as a literal plus rather than a space.
                // Only %XX escapes are decoded: "Db%20One+2" becomes "Db One+2".
                return Flurl.Url.Decode(encodedString, false);
            }

            return string.Empty;
        }

        /// <summary>
        /// Validate AI diagnostics configuration.
        /// </summary>
        /// <param name="settings">Settings for validation.</param>
        /// <returns>A general statement on the validation of the supplied settings.</returns>
        private bool ValidateAIDiagnosticsConfiguration(AiDiagnosticsSettingsModel settings)
        {
            // A disabled feature counts as not configured, whatever else is set.
            if (!settings.Enabled)
            {
                return false;
            }

            // Check if model/deployment is configured
            if (string.IsNullOrWhiteSpace(settings.DeploymentOrModel))
            {
                return false;
            }

            // A null provider is treated as "azure", and the match ignores case. "azure" and
            // "azureopenai" need both an endpoint and an API key, "openai" needs only a key, and
            // "ollama" needs only an endpoint. Any other provider name is reported as not
            // configured.
            return (settings.Provider?.ToLowerInvariant() ?? "azure") switch
            {
                "azure" or "azureopenai" => !string.IsNullOrWhiteSpace(settings.Endpoint) && !string.IsNullOrWhiteSpace(settings.ApiKey),
                "openai" => !string.IsNullOrWhiteSpace(settings.ApiKey),
                "ollama" => !string.IsNullOrWhiteSpace(settings.Endpoint),
                _ => false
            };
        }

        /// <summary>
        /// Parses AI analysis text and extracts structured sections.
        /// </summary>
        /// <param name="analysis">The AI analysis text.</param>
        /// <returns>A tuple containing the parsed sections.</returns>
        private (string whatWentWrong, string whyItMatters, string nextSteps) ParseAIAnalysis(string analysis)
        {
            if (string.IsNullOrEmpty(analysis))
            {
                return (string.Empty, string.Empty, string.Empty);
            }

            // Splits on '\n' only. A trailing '\r' is removed by the Trim below.
            // RemoveEmptyEntries drops empty lines, but lines holding only spaces still get
            // through and become empty after trimming.
            var lines = analysis.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            var whatWentWrong = string.Empty;
            var whyItMatters = string.Empty;
            var nextSteps = string.Empty;
            // "what", "why" or "next" while a section is being collected. Empty means no header or
            // first line has been seen yet.
            var currentSection = string.Empty;
            var currentContent = new StringBuilder();

            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();

                // Check for section headers
                if (trimmedLine.StartsWith("What went wrong:", StringComparison.OrdinalIgnoreCase) ||
                    trimmedLine.StartsWith("Problem:", StringComparison.OrdinalIgnoreCase) ||
                    trimmedLine.StartsWith("Issue:", StringComparison.OrdinalIgnoreCase))
                {
                    // Flushes the previous section before starting a new one. A header that
                    // appears twice overwrites the earlier content for that section.
                    if (!string.IsNullOrEmpty(currentSection))
                    {
                        SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                    }

                    currentSection = "what";
                    currentContent.Clear();
                    // The text after the first colon on the header line starts the section.
                    // "Issue: Disk full" starts it with "Disk full". Every matched prefix contains
                    // a colon, so IndexOf never returns -1 here.
                    currentContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
                }
                else if (trimmedLine.StartsWith("Why it matters:", StringComparison.OrdinalIgnoreCase) ||
                         trimmedLine.StartsWith("Impact:", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(currentSection))
                    {
                        SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                    }

                    currentSection = "why";
                    currentContent.Clear();
                    currentContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
                }
                else if (trimmedLine.StartsWith("Next steps:", StringComparison.OrdinalIgnoreCase) ||
                         trimmedLine.StartsWith("Recommendations:", StringComparison.OrdinalIgnoreCase) ||
                         trimmedLine.StartsWith("Actions:", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(currentSection))
                    {
                        SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                    }

                    currentSection = "next";
                    currentContent.Clear();
                    currentContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
                }
                else if (!string.IsNullOrEmpty(currentSection))
                {
                    // Add content to current section
                    currentContent.AppendLine(trimmedLine);
                }
                else if (string.IsNullOrEmpty(whatWentWrong) && !string.IsNullOrEmpty(trimmedLine))
                {
                    // If no explicit section headers found, treat first non-empty line as "what went wrong"
                    currentSection = "what";
                    // With no header yet, the first line opens a "what" section. Because
                    // currentSection is then set, all later non-header lines are appended to it,
                    // until a header switches sections.
                    currentContent.AppendLine(trimmedLine);
                }
            }

            // Set final section
            if (!string.IsNullOrEmpty(currentSection))
            {
                // Flushes the last open section, which would otherwise be lost. Section content is
                // trimmed, so trailing newlines from AppendLine are removed.
                SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
            }

            return (whatWentWrong, whyItMatters, nextSteps);
        }

        /// <summary>
        /// Gets status text based on status code.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <returns>The status text.</returns>
        private string GetStatusText(ResourceStatusCodeDto statusCode)
        {
            // Any enum value not listed here shows as "Unknown".
            return statusCode switch
            {
                ResourceStatusCodeDto.Healthy => "Healthy",
                ResourceStatusCodeDto.Warning => "Warning",
                ResourceStatusCodeDto.Error => "Error",
                ResourceStatusCodeDto.Unavailable => "Unavailable",
                _ => "Unknown"
            };
        }

        /// <summary>
        /// Sets the appropriate section based on the section identifier.
        /// </summary>
        /// <param name="section">The section identifier.</param>
        /// <param name="content">The content to set.</param>
        /// <param name="whatWentWrong">Reference to what went wrong section.</param>
        /// <param name="whyItMatters">Reference to why it matters section.</param>
        /// <param name="nextSteps">Reference to next steps section.</param>
        private void SetSection(string section, string content, ref string whatWentWrong, ref string whyItMatters, ref string nextSteps)
        {
            // Any other section id is ignored, and all three references stay unchanged.
            switch (section)
            {
                case "what":
                    whatWentWrong = content;
                    break;
                case "why":
                    whyItMatters = content;
                    break;
                case "next":
                    nextSteps = content;
                    break;
            }
        }

        /// <summary>
        /// Gets CSS class based on status code.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <returns>The CSS class.</returns>
        private string GetStatusClass(ResourceStatusCodeDto statusCode)
        {
            // Unavailable and any unlisted value share the "error" class.
            return statusCode switch
            {
                ResourceStatusCodeDto.Healthy => "healthy",
                ResourceStatusCodeDto.Warning => "warning",
                _ => "error"
            };
        }

        /// <summary>
        /// Gets Font Awesome icon based on status code.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <returns>The Font Awesome icon HTML.</returns>
        private string GetStatusIcon(ResourceStatusCodeDto statusCode)
        {
            // Unavailable and unlisted values share the question-circle icon.
            return statusCode switch
            {
                ResourceStatusCodeDto.Healthy => "<i class=\"fas fa-fw fa-check-circle\"></i>",
                ResourceStatusCodeDto.Warning => "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
                ResourceStatusCodeDto.Error => "<i class=\"fas fa-fw fa-times-circle\"></i>",
                ResourceStatusCodeDto.Unavailable => "<i class=\"fas fa-fw fa-question-circle\"></i>",
                _ => "<i class=\"fas fa-fw fa-question-circle\"></i>"
            };
        }

        /// <summary>
        /// Gets relative time string from DateTime.
        /// </summary>
        /// <param name="timestamp">The timestamp to convert.</param>
        /// <returns>A relative time string.</returns>
        private string GetRelativeTime(DateTime timestamp)
        {
            // The timestamp is compared with UtcNow, so it is taken to be UTC. A future timestamp
            // gives a negative span and shows "Just now".
            var timeSpan = DateTime.UtcNow - timestamp;

            // Whole units are truncated, not rounded. 59.9 minutes shows "59 minutes ago", 90
            // minutes shows "1 hour ago", and 30 hours shows "1 day ago". From 7 days on, the
            // fixed invariant-culture date is shown instead.
            return timeSpan.TotalMinutes switch
            {
                < 1 => "Just now",
                < 60 => $"{(int)timeSpan.TotalMinutes} minute{((int)timeSpan.TotalMinutes == 1 ? "" : "s")} ago",
                _ => timeSpan.TotalHours < 24
                    ? $"{(int)timeSpan.TotalHours} hour{((int)timeSpan.TotalHours == 1 ? "" : "s")} ago"
                    : timeSpan.TotalDays < 7
                        ? $"{(int)timeSpan.TotalDays} day{((int)timeSpan.TotalDays == 1 ? "" : "s")} ago"
                        : timestamp.ToString("MMM dd, yyyy HH:mm", CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// Gets SQL jobs details view model asynchronously.
        /// </summary>
        /// 
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the SQL jobs details view model.</returns>
        protected override Task<object> GetSQLJobsDetailsViewModelAsync(string resourceName, string applicationName)
        {
            (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, CategoryTypeService.SqlServerJobs.Name, applicationName);

            // The helper returns a success flag. On failure, the error text is wrapped in the
            // CommonError template rather than thrown.
            var (success, viewModel, error) = _actionsHelper.GetSQLJobsDetailsViewModel(_agentSettings.Value, resourceName, applicationName);

            if (!success)
            {
                // A null error falls back to a generic message so the template always has a
                // paragraph.
                return Task.FromResult<object>(ReturnErrorApiCollection(new { Heading = "Error", Paragraph = error ?? "An unknown error occurred", Success = false, Debug = false, ValidationErrors = new List<object>() }));
            }

            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Gets SQL jobs listing view model asynchronously.
        /// </summary>
        /// 
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the SQL jobs listing view model.</returns>
        protected override Task<object> GetSQLJobsListViewModelAsync(string resourceName, string applicationName)
        {
            (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, CategoryTypeService.SqlServerJobs.Name, applicationName);

            // The helper's result is passed through unchanged, with no success check.
            return Task.FromResult(_actionsHelper.GetSQLJobsListViewModel(_agentSettings.Value, resourceName, applicationName));
        }

        /// <summary>
        /// Gets Azure SQL size checks edit view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the Azure SQL size checks edit view model.</returns>
        protected override Task<object> GetAzureSQLSizeChecksEditViewModelAsync(string resourceName, string applicationName)
        {
            (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, CategoryTypeService.AzureSqlSizeChecks.Name, applicationName);

            return Task.FromResult(_actionsHelper.GetAzureSQLSizeChecksEditViewModel(_agentSettings.Value, resourceName, applicationName));
        }

        /// <summary>
        /// Gets PostgreSQL statement details view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the PostgreSQL statement details view model.</returns>
        protected override Task<object> GetPostgreSQLSQLStatementsDetailsViewModelAsync(string resourceName, string applicationName)
        {
            // The statement views pass resourceName and applicationName to the helper as received,
            // without the URL decoding the other views apply.
            return Task.FromResult(_actionsHelper.GetStatementDetails(_agentSettings.Value, resourceName, applicationName, CategoryTypeService.PostgreSqlStatements.Name));
        }

        /// <summary>
        /// Gets Azure SQL statement details view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the Azure SQL statement details view model.</returns>
        protected override Task<object> GetAzureSQLStatementsDetailsViewModelAsync(string resourceName, string applicationName)
        {
            return Task.FromResult(_actionsHelper.GetStatementDetails(_agentSettings.Value, resourceName, applicationName, CategoryTypeService.AzureSqlStatements.Name));
        }

        /// <summary>
        /// Gets SQL statement details view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the SQL statement details view model.</returns>
        protected override Task<object> GetSQLStatementsDetailsViewModelAsync(string resourceName, string applicationName)
        {
            return Task.FromResult(_actionsHelper.GetStatementDetails(_agentSettings.Value, resourceName, applicationName, CategoryTypeService.SqlServerStatements.Name));
        }

        /// <summary>
        /// Gets PostgreSQL statement list action scripts view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the PostgreSQL statement list action scripts view model.</returns>
        protected override Task<object> GetPostgreSQLSQLStatementsListActionScriptsViewModelAsync(string resourceName, string applicationName)
        {
            return Task.FromResult(_actionsHelper.GetStatementActionScripts(_agentSettings.Value, resourceName, applicationName, CategoryTypeService.PostgreSqlStatements.Name));
        }

        /// <summary>
        /// Gets SQL statement list action scripts view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the SQL statement list action scripts view model.</returns>
        protected override Task<object> GetSQLStatementsListActionScriptsViewModelAsync(string resourceName, string applicationName)
        {
            return Task.FromResult(_actionsHelper.GetStatementActionScripts(_agentSettings.Value, resourceName, applicationName, CategoryTypeService.SqlServerStatements.Name));
        }

        /// <summary>
        /// Gets Azure SQL statement list action scripts view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the Azure SQL statement list action scripts view model.</returns>
        protected override Task<object> GetAzureSQLStatementsListActionScriptsViewModelAsync(string resourceName, string applicationName)
        {
            return Task.FromResult(_actionsHelper.GetStatementActionScripts(_agentSettings.Value, resourceName, applicationName, CategoryTypeService.AzureSqlStatements.Name));
        }

        /// <summary>
        /// Gets SQL backups edit view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the SQL backups edit view model.</returns>
        protected override Task<object> GetSQLBackupsEditViewModelAsync(string resourceName, string applicationName)
        {
            (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, CategoryTypeService.SqlServerBackups.Name, applicationName);

            return Task.FromResult(_actionsHelper.GetSQLBackupsEditViewModel(_agentSettings.Value, resourceName, applicationName));
        }

        /// <summary>
        /// Gets SQL size checks edit view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the SQL size checks edit view model.</returns>
        protected override Task<object> GetSQLSizeChecksEditViewModelAsync(string resourceName, string applicationName)
        {
            // Validate arguments and retrieve SQL settings
            (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, CategoryTypeService.SqlServerSizeChecks.Name, applicationName);

            return Task.FromResult(_actionsHelper.GetSQLSizeChecksEditViewModel(_agentSettings.Value, resourceName, applicationName));
        }

        /// <summary>
        /// Gets SQL instance details view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the SQL instance details view model.</returns>
        protected override Task<object> GetSQLInstanceDetailsViewModelAsync(string resourceName, string applicationName)
        {
            (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, CategoryTypeService.SqlServerInstance.Name, applicationName);

            return Task.FromResult(_actionsHelper.GetSQLInstanceDetailsViewModel(_agentSettings.Value, resourceName, applicationName));
        }

        /// <summary>
        /// Gets SQL instance view log view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource to retrieve.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <param name="pagination">Additional parameters for the request (e.g. page number). NOTE: Should be decorated with [FromQuery]-attribute.</param>
        /// <returns>The view models.</returns>
        protected override Task<object> GetSQLInstanceViewSqlServerLogViewModelAsync(string resourceName, string applicationName, SqlServerPaginationParameters pagination)
        {
            (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, CategoryTypeService.SqlServerInstance.Name, applicationName);

            // A missing pagination object passes a null page to the helper.
            return Task.FromResult(_actionsHelper.GetSQLInstanceViewSqlServerLogViewModel(_agentSettings.Value, resourceName, applicationName, pagination?.Page));
        }

        /// <summary>
        /// Gets SQL blocking edit view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the SQL blocking edit view model.</returns>
        protected override Task<object> GetSQLBlockingEditViewModelAsync(string resourceName, string applicationName)
        {
            (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, CategoryTypeService.SqlServerBlocking.Name, applicationName);

            return Task.FromResult(_actionsHelper.GetSQLBlockingEditViewModel(_agentSettings.Value, resourceName, applicationName));
        }

        /// <summary>
        /// Gets SQL blocking list view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the SQL blocking list view model.</returns>
        protected override Task<object> GetSQLBlockingListViewModelAsync(string resourceName, string applicationName)
        {
            (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, CategoryTypeService.SqlServerBlocking.Name, applicationName);

            return Task.FromResult(_actionsHelper.GetSQLBlockingListViewModel(_agentSettings.Value, resourceName, applicationName));
        }

        /// <summary>
        /// Gets SQL server agent details view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the SQL server agent details view model.</returns>
        protected override Task<object> GetSQLServerAgentDetailsViewModelAsync(string resourceName, string applicationName)
        {
            (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, CategoryTypeService.SqlServerAgent.Name, applicationName);

            return Task.FromResult(_actionsHelper.GetSQLServerAgentDetailsViewModel(_agentSettings.Value, resourceName, applicationName));
        }

        /// <summary>
        /// Gets SQL jobs edit view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the SQL jobs edit view model.</returns>
        protected override Task<object> GetSQLJobsEditViewModelAsync(string resourceName, string applicationName)
        {
            (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, CategoryTypeService.SqlServerJobs.Name, applicationName);

            // Same success-flag handling as the jobs details view.
            var (success, viewModel, error) = _actionsHelper.GetSQLJobsEditViewModel(_agentSettings.Value, resourceName, applicationName);

            if (!success)
            {
                return Task.FromResult<object>(ReturnErrorApiCollection(new { Heading = "Error", Paragraph = error ?? "An unknown error occurred", Success = false, Debug = false, ValidationErrors = new List<object>() }));
            }

            return Task.FromResult(viewModel);
        }

        /// <summary>
        /// Gets SQL jobs start at step view model asynchronously.
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>An <see cref="object"/> containing the SQL jobs start at step view model.</returns>
        protected override Task<object> GetSQLJobsStartAtStepViewModelAsync(string resourceName, string applicationName)
        {
            (resourceName, _, applicationName) = ValidateArgsAndConnection(resourceName, CategoryTypeService.SqlServerJobs.Name, applicationName);

            return Task.FromResult(_actionsHelper.GetSQLJobsStartAtStepViewModel(_agentSettings.Value, resourceName, applicationName));
        }


        /// <summary>
        /// Executes an action to clear SSIS Package.
        /// </summary>
        /// <param name="data">Data for action.</param>
        /// <param name="saveProtectedSettingsService">Service to save settings.</param>
        /// <returns>An <see cref="IActionResult"/> containing the operation result.</returns>
        [HttpPost]
        [Route("ssispackageclear")]
        public async Task<IActionResult> SSISPackageClear([FromBody] ActionPostRequestDto data, [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
        {
            try
            {
                // Body fields are used as posted, with no URL decoding.
                _actionsHelper.ValidateArgs(data.ResourceName, data.CategoryName, data.ApplicationName);

                // Call the helper service to clear the SSIS package
                (bool success, string title, string message, string error) = _actionsHelper.ClearSSISPackage(_agentSettings.Value, data.ResourceName, data.ApplicationName);

                if (success)
                {
                    // Settings are saved only on success, since the clear changes state held in
                    // the agent settings.
                    await saveProtectedSettingsService.SaveAsync(_agentSettings.Value).ConfigureAwait(false);
                    var apiCollectionDto = GetApiCollection(new { Heading = title, Paragraph = message });
                    apiCollectionDto.Collection.Template = GetTemplates(new List<string> { "Execute" });
                    return Ok(apiCollectionDto);
                }

                // A helper failure still returns 200, with the title and error text under the
                // Execute template.
                var apiCollectionDtoFailure = GetApiCollection(new { Heading = title, Paragraph = error });
                apiCollectionDtoFailure.Collection.Template = GetTemplates(new List<string> { "Execute" });
                return Ok(apiCollectionDtoFailure);
            }
            catch (Exception ex)
            {
                // Exceptions become a 500 with an anonymous heading and paragraph body rather than
                // an ApiCollectionDto. A null body would make this line throw as well, because
                // data is read here.
                return StatusCode(500, new { Heading = "Exception", Paragraph = $"Failed to clear SSIS Package alarm '{data.ResourceName}'.\r\n{ex.Message}" });
            }
        }

        /// <summary>
        /// Executes an action to clear SSIS Project state.
        /// </summary>
        /// <param name="data">Data for action.</param>
        /// <param name="saveProtectedSettingsService">Service to save settings.</param>
        /// <returns>An <see cref="IActionResult"/> containing the operation result.</returns>
        [HttpPost]
        [Route("ssisprojectlog_clear")]
        public async Task<IActionResult> SSISProjectLog_Clear(
            [FromBody] ActionPostRequestDto data,
            [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
        {
            try
            {
                _actionsHelper.ValidateArgs(data.ResourceName, data.CategoryName, data.ApplicationName);

                // Call the helper service to clear the SSIS project state
                (bool success, string title, string message, string error) = _actionsHelper.ClearSSISProjectLog(_agentSettings.Value, data.ResourceName, data.ApplicationName);

                if (success)
                {
                    // Same save-on-success rule as the package clear.
                    await saveProtectedSettingsService.SaveAsync(_agentSettings.Value).ConfigureAwait(false);
                    var apiCollectionDto = GetApiCollection(new { Heading = title, Paragraph = message });
                    apiCollectionDto.Collection.Template = GetTemplates(new List<string> { "Execute" });
                    return Ok(apiCollectionDto);
                }

                var apiCollectionDtoFailure = GetApiCollection(new { Heading = title, Paragraph = error });
                apiCollectionDtoFailure.Collection.Template = GetTemplates(new List<string> { "Execute" });
                return Ok(apiCollectionDtoFailure);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new { Heading = "Exception", Paragraph = $"Failed to clear SSIS Project alarm '{data.ResourceName}'.\r\n{ex.Message}" });
            }
        }

        /// <summary>
        /// Get SSIS event overview statistics.
        /// </summary>
        /// <param name="data">Action post request containing execution ID.</param>
        /// <returns>SSIS event overview results.</returns>
        [HttpPost]
        [Route("getssiseventoverview")]
        public IActionResult GetSSISEventOverview([FromBody] ActionPostRequestDto data)
        {
            _actionsHelper.ValidateArgs(data.ResourceName, data.CategoryName, data.ApplicationName);
            // The Data field carries the request details, such as the execution id, and must be
            // present.
            ArgumentNullException.ThrowIfNull(data.Data, "Data");

            // This call passes only the application name and Data to the helper. ResourceName is
            // checked but not forwarded.
            var (success, viewModel, error) = _actionsHelper.GetSSISEventOverview(_agentSettings.Value, data.ApplicationName, data.Data);

            if (success)
            {
                var apiCollectionDto = GetApiCollection(viewModel);
                return Ok(apiCollectionDto);
            }

            var apiCollectionDtoFailure = ReturnErrorApiCollection(new { Heading = "Get SSIS Event Overview", Paragraph = error, Success = false, Debug = false, ValidationErrors = new List<object>() });
            return Ok(apiCollectionDtoFailure);
        }

        /// <summary>
        /// Get SSIS event messages.
        /// </summary>
        /// <param name="data">Action post request containing execution ID and optional filters.</param>
        /// <returns>SSIS event messages results.</returns>
        [HttpPost]
        [Route("getssiseventmessages")]
        public IActionResult GetSSISEventMessages([FromBody] ActionPostRequestDto data)
        {
            _actionsHelper.ValidateArgs(data.ResourceName, data.CategoryName, data.ApplicationName);
            ArgumentNullException.ThrowIfNull(data.Data, "Data");

            var (success, viewModel, error) = _actionsHelper.GetSSISEventMessages(_agentSettings.Value, data.ApplicationName, data.Data);

            if (success)
            {
                var apiCollectionDto = GetApiCollection(viewModel);
                return Ok(apiCollectionDto);
            }

            var apiCollectionDtoFailure = ReturnErrorApiCollection(new { Heading = "Get SSIS Event Messages", Paragraph = error, Success = false, Debug = false, ValidationErrors = new List<object>() });
            return Ok(apiCollectionDtoFailure);
        }

        /// <summary>
        /// Get SSIS executions view.
        /// </summary>
        /// <param name="resourceName">Search string. (NOT USED)</param>
        /// <param name="categoryName">SQL category name.</param>
        /// <param name="applicationName">Selected Microsoft SQL Server instance.</param>
        /// <param name="data">Additional parameters.</param>
        /// <returns>The results of the request.</returns>
        [HttpGet]
        [Route("viewssisexecutions")]
        public IActionResult ViewSSISExecutions(
            [FromQuery] string resourceName,
            [FromQuery] string categoryName,
            [FromQuery] string applicationName,
            [FromQuery] string data = null)
        {
            try
            {
                (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

                var (success, viewModel, error) = _actionsHelper.GetSSISExecutionsView(_agentSettings.Value, resourceName, categoryName, applicationName, data);

                if (success)
                {
                    var apiCollectionDto = GetApiCollection(viewModel);
                    // Both templates are sent. The shared scripts template is listed first, ahead
                    // of the executions view.
                    apiCollectionDto.Collection.Template = GetTemplates(new List<string> { "_CommonScripts", "SSISViewExecutions" });
                    return Ok(apiCollectionDto);
                }

                var apiCollectionDtoFailure = ReturnErrorApiCollection(new { Heading = "View SSIS Executions", Paragraph = error, Success = false, Debug = false, ValidationErrors = new List<object>() });

                return Ok(apiCollectionDtoFailure);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and returned as a 200 with the Exception template, not as
                // a 500.
                var debug = string.Format(CultureInfo.InvariantCulture, "Action failed for resource '{0}'.\r\n{1}", resourceName, ex.Message);
                _logger.LogError(ex, debug);

                // Return exception view
                return Ok(ReturnExceptionApiCollection("View SSIS Executions: Failure", debug));
            }
        }

        /// <summary>
        /// Save a new Description on a statement.
        /// </summary>
        /// <param name="data">New description data.</param>
        /// <param name="saveProtectedSettingsService">Helper to save Settings.</param>
        /// <returns>The result of the save operation.</returns>
        [HttpPost]
        [Route("savedescription")]
        public async Task<IActionResult> SaveDescription(
            [FromBody] ActionPostRequestDto data,
            [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)

        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            ArgumentNullException.ThrowIfNull(data.Data, "Data");
            _actionsHelper.ValidateArgs(data.ResourceName, data.CategoryName, data.ApplicationName);

            // Deserialize data.Data
            var statement = JsonSerializer.Deserialize<SqlStatement>(data.Data, _actionsHelper.GetJsonSerializerOptions()) ?? throw new ArgumentException("Invalid data format", nameof(data));

            // Save the updated statement description
            _actionsHelper.SaveStatementDescription(_agentSettings.Value, data.ResourceName, data.CategoryName, data.ApplicationName, statement.Description);

            // The description changes agent settings, so they are saved on every call. There is no
            // success flag to check.
            await saveProtectedSettingsService.SaveAsync(_agentSettings.Value).ConfigureAwait(false);

            var apiCollectionDto = GetApiCollection(new { Heading = "Save Description", Paragraph = "The description of the statement was successfully saved", Success = false, Debug = false, ValidationErrors = new List<object>() });
            apiCollectionDto.Collection.Template = GetTemplates(new List<string> { "CommonSuccess" });
            return Ok(apiCollectionDto);
        }

        /// <summary>
        /// Save new data.
        /// </summary>
        /// <param name="data">New data.</param>
        /// <param name="saveProtectedSettingsService">Service to encrypt passwords.</param>
        /// <returns>The result of the request.</returns>
        [HttpPost]
        [Route("savedata")]
        public async Task<IActionResult> SaveData([FromBody] ActionPostRequestDto data, [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            ArgumentNullException.ThrowIfNull(data.Data, "Data");
            _actionsHelper.ValidateArgs(data.ResourceName, data.CategoryName, data.ApplicationName);

            (bool success, string heading, string paragraph, string errorParagraph) = _actionsHelper.SaveData(_agentSettings.Value, data);

            if (success)
            {
                await saveProtectedSettingsService.SaveAsync(_agentSettings.Value).ConfigureAwait(false);
                var apiCollectionDto = GetApiCollection(new { Heading = heading, Paragraph = paragraph, Success = false, Debug = false, ValidationErrors = new List<object>() });
                apiCollectionDto.Collection.Template = GetTemplates(new List<string> { "CommonSuccess" });
                return Ok(apiCollectionDto);
            }
            else
                return Ok(ReturnErrorApiCollection(new { Heading = "Save Data Failed", Paragraph = errorParagraph, Success = false, Debug = false, ValidationErrors = new List<object>() }));
        }

        /// <summary>
        /// Execute DBCC SHRINKDATABASE on a specified SQL resource.
        /// </summary>
        /// <param name="data">Data that contains resourceName, categoryName and applicationName.</param>
        /// <returns>The result of the request.</returns>
        [HttpPost]
        [Route("shrink")]
        public IActionResult Shrink([FromBody] ActionPostRequestDto data)
        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            _actionsHelper.ValidateArgs(data.ResourceName, data.CategoryName, data.ApplicationName);

            try
            {
                // Exact, case-sensitive comparison. A category name that differs only in case gets
                // a 400 here.
                if (data.CategoryName != CategoryTypeService.SqlServerSizeChecks.Name)
                {
                    return BadRequest(new { Heading = "Invalid Category", Paragraph = $"Shrink operation is only supported for {CategoryTypeService.SqlServerSizeChecks.Name} category" });
                }

                // Use the helper service to handle the business logic
                (bool success, string error) = _actionsHelper.ShrinkDatabase(_agentSettings.Value, data.ResourceName, data.ApplicationName);

                // Success only means the background task was started. The shrink result itself is
                // not reported.
                if (success)
                {
                    var apiCollectionDto = GetApiCollection(new
                    {
                        Heading = "Shrink Database",
                        Paragraph = $"A background task has been started to perform a 'DBCC SHRINKDATABASE' operation on database '{data.ResourceName}'. NOTE: To be operational, the Service account in use must be part of the built in sysadmin role.",
                        Success = false,
                        Debug = false,
                        ValidationErrors = new List<object>()
                    });
                    apiCollectionDto.Collection.Template = GetTemplates(new List<string> { "CommonSuccess" });
                    return Ok(apiCollectionDto);
                }

                return Ok(ReturnErrorApiCollection(new
                {
                    Heading = "Shrink Database Failed",
                    Paragraph = error,
                    Success = false,
                    Debug = false,
                    ValidationErrors = new List<object>()
                }));
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into a 200 CommonError response.
                _logger.LogError(ex, "Error initiating shrink operation for database '{DatabaseName}'", data.ResourceName);
                var apiCollectionDto = ReturnErrorApiCollection(new
                {
                    Heading = "Shrink Database Failed",
                    Paragraph = $"Failed to initiate shrink operation for database '{data.ResourceName}'. Error: {ex.Message}",
                    Success = false,
                    Debug = false,
                    ValidationErrors = new List<object>()
                });
                return Ok(apiCollectionDto);
            }
        }

        /// <summary>
        /// Terminate a blocking process.
        /// </summary>
        /// <param name="data">Data that contains SPID and connection string name.</param>
        /// <returns>The result of the request.</returns>
        [HttpPost]
        [Route("terminate")]
        public IActionResult Terminate([FromBody] ActionPostRequestDto data)
        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            _actionsHelper.ValidateArgs(data.ResourceName, data.CategoryName, data.ApplicationName);

            try
            {
                // Terminate is allowed only for the blocking category. Any other category gets a
                // 400.
                if (data.CategoryName != CategoryTypeService.SqlServerBlocking.Name)
                {
                    return BadRequest(new { Heading = "Invalid Category", Paragraph = $"Terminate operation is only supported for {CategoryTypeService.SqlServerBlocking.Name} category" });
                }

                // Data must hold the SPID as an integer string. Empty or non-numeric input gets a
                // 400 before any connection is made.
                if (string.IsNullOrEmpty(data.Data) || !int.TryParse(data.Data, out int spid))
                {
                    return BadRequest(new { Heading = "Invalid SPID", Paragraph = "The provided Server Process ID (SPID) is not valid" });
                }

                // Use the helper service to handle the business logic
                (bool success, string error) = _actionsHelper.TerminateBlockingProcess(_agentSettings.Value, data.ApplicationName, spid);

                if (success)
                {
                    var apiCollectionDto = GetApiCollection(new
                    {
                        Heading = "Terminate Blocking Process",
                        Paragraph = $"The blocking by process with SPID '{spid}' was successfully terminated",
                        Success = false,
                        Debug = false,
                        ValidationErrors = new List<object>()
                    });
                    apiCollectionDto.Collection.Template = GetTemplates(new List<string> { "CommonSuccess" });
                    return Ok(apiCollectionDto);
                }
                else
                {
                    // Return appropriate error response based on failure type
                    if (error?.Contains("Cannot connect") == true)
                    {
                        return StatusCode(500, new { Heading = "Connection Failed", Paragraph = error });
                    }
                    else
                    {
                        return Ok(ReturnErrorApiCollection(new
                        {
                            Heading = "Terminate Process Failed",
                            Paragraph = error,
                            Success = false,
                            Debug = false,
                            ValidationErrors = new List<object>()
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error terminating blocking process for '{ResourceName}'", data.ResourceName);
                var apiCollectionDto = ReturnErrorApiCollection(new
                {
                    Heading = "Terminate Process Failed",
                    Paragraph = $"Failed to terminate the blocking process. Error: {ex.Message}",
                    Success = false,
                    Debug = false,
                    ValidationErrors = new List<object>()
                });
                return Ok(apiCollectionDto);
            }
        }

        /// <summary>
        /// Start SQL Job at a sepcific step. 
        /// </summary>
        /// <param name="data">Data that contains the job and the step to start at.</param>
        /// <returns>The result of the request.</returns>
        [HttpPost]
        [Route("startsqljobat")]
        public IActionResult StartSqlJobAt([FromBody] ActionPostRequestDto data)
        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            ArgumentNullException.ThrowIfNull(data, "Data");
            _actionsHelper.ValidateArgs(data.ResourceName, data.CategoryName, data.ApplicationName);

            (bool success, int? stepId, string errorParagraph) = _actionsHelper.SqlJobStartAtStep(_agentSettings.Value, data.ResourceName, data.ApplicationName, data.Data);
            if (success)
            {
                var apiCollectionDto = GetApiCollection(new { Heading = "Success", Paragraph = $"The SQL Job was successfully started at step {stepId}", Success = false, Debug = false, ValidationErrors = new List<object>() });
                apiCollectionDto.Collection.Template = GetTemplates(new List<string> { "CommonSuccess" });
                return Ok(apiCollectionDto);
            }
            else
                return Ok(ReturnErrorApiCollection(new { Heading = "Error", Paragraph = errorParagraph, Success = false, Debug = false, ValidationErrors = new List<object>() }));
        }

        /// <summary>
        /// Start a SQL Job.
        /// </summary>
        /// <param name="data">Data that contains jobname.</param>
        /// <returns>The result of the request.</returns>
        [HttpPost]
        [Route("start")]
        public IActionResult Start([FromBody] ActionPostRequestDto data)
        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            _actionsHelper.ValidateArgs(data.ResourceName, data.CategoryName, data.ApplicationName);

            try
            {
                (bool success, string jobName, string stepId, string paragraph) = _actionsHelper.StartSqlJob(_agentSettings.Value, data.ResourceName, data.ApplicationName);
                if (success)
                {
                    var apiCollectionDto = GetApiCollection(new { Heading = "Success", Paragraph = $"The SQL Job '{jobName}' was successfully started at step: {stepId}", Success = false, Debug = false, ValidationErrors = new List<object>() });
                    apiCollectionDto.Collection.Template = GetTemplates(new List<string> { "CommonSuccess" });
                    return Ok(apiCollectionDto);
                }

                return Ok(ReturnErrorApiCollection(new { Heading = "Error", Paragraph = paragraph, Success = false, Debug = false, ValidationErrors = new List<object>() }));
            }
            catch (Exception ex)
            {
                // The log message holds the job name directly rather than as a structured
                // placeholder.
                var debug = $"Failed to start SQL Job {data.ResourceName}, an error occurred while trying to start SQL Job";
                _logger.LogError(ex, debug);
                var apiCollectionDto = ReturnErrorApiCollection(new { Heading = "Exception", Paragraph = ex.Message, Success = false, Debug = false, ValidationErrors = new List<object>() });
                return Ok(apiCollectionDto);
            }
        }

        /// <summary>
        /// Stop a SQL Job.
        /// </summary>
        /// <param name="data">Data that contains jobname.</param>
        /// <returns>The result of the request.</returns>
        [HttpPost]
        [Route("stop")]
        public IActionResult Stop([FromBody] ActionPostRequestDto data)
        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            _actionsHelper.ValidateArgs(data.ResourceName, data.CategoryName, data.ApplicationName);

            try
            {
                (bool success, string message) = _actionsHelper.StopSqlJob(_agentSettings.Value, data.ResourceName, data.ApplicationName);
                if (success)
                {
                    // Success and failure both use GetApiCollection. The template alone,
                    // ExecuteAction or Exception, tells them apart.
                    var apiCollectionDto = GetApiCollection(new { Heading = "SQL Job stop: Success", Paragraph = $"The SQL Job '{data.ResourceName}' was successfully stopped" });
                    apiCollectionDto.Collection.Template = GetTemplates(new List<string> { "ExecuteAction" });
                    return Ok(apiCollectionDto);
                }

                var apiCollectionDto2 = GetApiCollection(new { Heading = "SQL Job stop: Failure", Paragraph = message });
                apiCollectionDto2.Collection.Template = GetTemplates(new List<string> { "Exception" });
                return Ok(apiCollectionDto2);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to stop SQL Job '{JobName}'", data.ResourceName);
                var apiCollectionDtoEx = GetApiCollection(new { Heading = "SQL Job stop: Failure", Paragraph = "Failed to stop the SQL Job '" + data.ResourceName + "', please review the diagnostics file for additional information. Exception: " + ex.Message });
                apiCollectionDtoEx.Collection.Template = GetTemplates(new List<string> { "Exception" });
                return Ok(apiCollectionDtoEx);
            }
        }

        /// <summary>
        /// Enable a SQL Job.
        /// </summary>
        /// <param name="data">Data that contains jobname.</param>
        /// <returns>The result of the request.</returns>
        [HttpPost]
        [Route("enable")]
        public IActionResult Enable([FromBody] ActionPostRequestDto data)
        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            _actionsHelper.ValidateArgs(data.ResourceName, data.CategoryName, data.ApplicationName);

            // No result is checked and no settings are saved. Success is always reported unless
            // the helper throws.
            _actionsHelper.EnableSqlJob(_agentSettings.Value, data.ResourceName, data.ApplicationName);

            var apiCollectionDtoSucc = GetApiCollection(new { Heading = "Success", Paragraph = $"The SQL Job '{data.ResourceName}' is now Enabled" });
            apiCollectionDtoSucc.Collection.Template = GetTemplates(new List<string> { "ExecuteAction" });
            return Ok(apiCollectionDtoSucc);
        }

        /// <summary>
        /// Disable a SQL Job.
        /// </summary>
        /// <param name="data">Data that contains jobname.</param>
        /// <returns>The result of the request.</returns>
        [HttpPost]
        [Route("disable")]
        public IActionResult Disable([FromBody] ActionPostRequestDto data)
        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            _actionsHelper.ValidateArgs(data.ResourceName, data.CategoryName, data.ApplicationName);

            // Same handling as Enable: success is always reported unless the helper throws, and
            // settings are not saved.
            _actionsHelper.DisableSqlJob(_agentSettings.Value, data.ResourceName, data.ApplicationName);

            var apiCollectionDtoSucc = GetApiCollection(new { Heading = "Success", Paragraph = $"The SQL Job '{data.ResourceName}' is now Disabled" });
            apiCollectionDtoSucc.Collection.Template = GetTemplates(new List<string> { "ExecuteAction" });
            return Ok(apiCollectionDtoSucc);
        }

        /// <summary>
        /// Clear SQL Job.
        /// </summary>
        /// <param name="data">Data that contains jobname.</param>
        /// <param name="saveProtectedSettingsService">Service to save Passwords.</param>
        /// <returns>The result of the request.</returns>
        [HttpPost]
        [Route("clear")]
        public async Task<IActionResult> Clear([FromBody] ActionPostRequestDto data, [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            _actionsHelper.ValidateArgs(data.ResourceName, data.CategoryName, data.ApplicationName);

            // The ignore state lives in agent settings, so it is saved straight after.
            _actionsHelper.ClearSqlJob(_agentSettings.Value, data.ResourceName, data.ApplicationName);

            // This is saved unconditionally, since ClearSqlJob returns no result.
            await saveProtectedSettingsService.SaveAsync(_agentSettings.Value).ConfigureAwait(false);

            var apiCollectionDto = GetApiCollection(new { Heading = "Success", Paragraph = $"The System now Ignores any previous failures until the SQL Job '{data.ResourceName}' runs again" });
            apiCollectionDto.Collection.Template = GetTemplates(new List<string> { "InformationAction" });
            return Ok(apiCollectionDto);
        }

        /// <summary>
        /// Execute an Action Script via the API.
        /// </summary>
        /// <param name="data">Data for the action.</param>
        /// <returns>The result of the request.</returns>
        [HttpPost]
        [Route("executeactionscript")]
        public IActionResult ExecuteActionScript([FromBody] ActionPostRequestDto data)
        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            _actionsHelper.ValidateArgs(data.ResourceName, data.CategoryName, data.ApplicationName);

            // Call the helper service to execute the action script
            (bool success, object viewModel, string error) = _actionsHelper.ExecuteActionScript(
                _agentSettings.Value,
                data.ResourceName,
                data.CategoryName,
                data.ApplicationName,
                data.Data);

            if (success)
            {
                // On success the helper's view model is returned with no template set.
                var apiCollectionDto = GetApiCollection(viewModel);
                return Ok(apiCollectionDto);
            }
            else
            {
                return Ok(ReturnErrorApiCollection(new { Heading = "Execute Action Script", Paragraph = error ?? "An unknown error occurred", Success = false, Debug = false, ValidationErrors = new List<object>() }));
            }
        }

        /// <summary>
        /// Wraps a message in the CommonError template. A null message gives an empty data object.
        /// </summary>
        private ApiCollectionDto ReturnErrorApiCollection(object message = null)
        {
            var apiCollectionError = GetApiCollection(message);
            apiCollectionError.Collection.Template = GetTemplates(new List<string> { "CommonError" });
            return apiCollectionError;
        }

        /// <summary>
        /// Wraps a heading and paragraph in the Exception template.
        /// </summary>
        private ApiCollectionDto ReturnExceptionApiCollection(string title, string message)
        {
            var apiCollectionError = GetApiCollection(new { Heading = title, Paragraph = message });
            apiCollectionError.Collection.Template = GetTemplates(new List<string> { "Exception" });
            return apiCollectionError;
        }

        /// <summary>
        /// Every response is a single-item collection holding the current request URL and this
        /// assembly's file version.
        /// </summary>
        private ApiCollectionDto GetApiCollection(object data = null)
        {
            return new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = new List<ItemDto>(1) { new ItemDto { Data = data ?? new { } } }, // Return{} to allow {{#ApiCollection.Items}} in mustache template
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location ?? Assembly.GetExecutingAssembly().Location).FileVersion ?? string.Empty
                }
            };
        }
    }
}
