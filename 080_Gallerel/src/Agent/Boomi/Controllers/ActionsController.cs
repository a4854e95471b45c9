/*
 * Extends the generated actions controller base for the agent with category-specific action
 * descriptors, an endpoint that resets the AI diagnostics state and persists a clear time, and
 * view-model builders for the AI diagnostics and Atom detail pages. Each detail builder first
 * passes its arguments through ValidateArgsAndConnection, which URL-decodes them and null-checks
 * them. It then reads injected state (the diagnostics result, the diagnostics settings, the
 * monitored agent settings) or queries _boomiApiService for atoms, environments and attachments.
 * Exceptions in the detail builders become fallback view models instead of propagating, while the
 * clear endpoint answers 500 on failure.
 */
using Flurl;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Boomi.DataPipelines;
using Gallerel.Agent.Boomi.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.Boomi.DataPipelines.Boomi.Monitoring.Processors;
using Gallerel.Agent.Boomi.Models.ViewModels;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Dtos.Mustache;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.SourceGenerators.ActionControllerBase;

namespace Gallerel.Agent.Boomi.Controllers;


/// <summary>
/// Controller for System Action for Gallerel systems.
/// </summary>
[ApiController]
public partial class ActionsController : ActionsControllerGenerated
{
    private readonly CategoryTypeService _categoryTypes;
    /// <summary>
    /// Diagnostics result read by GetAiDiagnosticsDetailsViewModelAsync; ClearAiDiagnostics writes
    /// to the instance it receives as a method parameter, not to this field.
    /// </summary>
    private readonly AIDiagnosticsResult _aIDiagnosticsResult;
    /// <summary>
    /// Settings object captured once per controller; ClearAiDiagnostics changes its ClearTime and
    /// then saves this same object.
    /// </summary>
    private readonly AiDiagnosticsSettingsModel _aiDiagnosticsSettingsModel;
    private readonly BoomiApiService _boomiApiService;
    private readonly BoomiConnectionService _boomiConnectionService;
    /// <summary>
    /// Kept as a monitor so each request reads CurrentValue and sees the agent settings as they are
    /// at that moment.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> _agentSettingsMonitor;
    private readonly IEnumerable<IMonitorProcessor<MonitorUnionType, SourceType>> _monitorProcessors;
    private readonly BoomiFailedExecutionProcessor _failedExecutionProcessor;

    /// <summary>
    /// Initializes a new instance of the <see cref="ActionsController"/> class.
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="categoryTypes"></param>
    /// <param name="aiDiagnosticsSettingsModelOptions"></param>
    /// <param name="aIDiagnosticsResult"></param>
    /// <param name="boomiApiService"></param>
    /// <param name="boomiConnectionService"></param>
    /// <param name="agentSettingsMonitor"></param>
    /// <param name="monitorProcessors"></param>
    /// <param name="failedExecutionProcessor"></param>
    public ActionsController(
        ILogger<ActionsController> logger,
        CategoryTypeService categoryTypes,
        IOptionsSnapshot<AiDiagnosticsSettingsModel> aiDiagnosticsSettingsModelOptions,
        AIDiagnosticsResult aIDiagnosticsResult,
        BoomiApiService boomiApiService,
        BoomiConnectionService boomiConnectionService,
        IOptionsMonitor<AgentSettingsModel> agentSettingsMonitor,
        IEnumerable<IMonitorProcessor<MonitorUnionType, SourceType>> monitorProcessors,
        BoomiFailedExecutionProcessor failedExecutionProcessor) : base(logger)
    {
        _categoryTypes = categoryTypes;
        _aIDiagnosticsResult = aIDiagnosticsResult;
        // IOptionsSnapshot is resolved per scope, so the value captured here reflects the settings
        // at the start of the current request.
        _aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModelOptions.Value;
        _boomiApiService = boomiApiService;
        _boomiConnectionService = boomiConnectionService;
        _agentSettingsMonitor = agentSettingsMonitor;
        _monitorProcessors = monitorProcessors;
        _failedExecutionProcessor = failedExecutionProcessor;
    }

    /// <summary>
    /// Starts from the base list and appends extra descriptors only when categoryName matches a
    /// category ignoring case, e.g. "PROCESS" matching a Process name of "Process" adds three
    /// actions. With the default empty string nothing is added unless a category name is also
    /// empty.
    /// </summary>
    protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
    {
        var actions = base.GetActions(categoryName).ToList();

        // These three field descriptors are shared by reference across every action added below,
        // so each action asks for the same resourceName, categoryName and applicationName inputs.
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

        // The two category checks are independent ifs, so a category name may add actions from
        // both blocks if it equals both names.
        if (Compare(categoryName, _categoryTypes.Process.Name))
        {
            // ActionIds are fixed GUID literals, so the same action keeps the same id on every
            // call.
            actions.Add(new ActionDto()
            {
                ActionId = Guid.Parse("0124EC51-C447-4B08-BDEE-D068F73E49BD"),
                Name = "ExecuteProcess",
                DisplayName = "Execute process",
                Description = "Execute an integration process on a given Atom",
                Method = "POST",
                Fields = new List<FieldDto>() { resourceNameField, categoryNameField, applicationNameField }
            });

            actions.Add(new ActionDto()
            {
                ActionId = Guid.Parse("103D4F7F-4BBD-4DB3-BDEC-C61F003E802A"),
                Name = "StartProcessSchedule",
                DisplayName = "Resume schedules",
                Description = "Enable process schedule",
                Method = "POST",
                Fields = new List<FieldDto>() { resourceNameField, categoryNameField, applicationNameField }
            });

            actions.Add(new ActionDto()
            {
                ActionId = Guid.Parse("AB3D4F7F-4BBD-4DB3-BDEC-C61F003E802A"),
                Name = "StopProcessSchedule",
                DisplayName = "Stop schedules",
                Description = "Disable process schedule",
                Method = "POST",
                Fields = new List<FieldDto>() { resourceNameField, categoryNameField, applicationNameField }
            });
        }

        // Only the failed-execution category gets the ClearFailedRuns action.
        if(Compare(categoryName, _categoryTypes.ProcessFailedExecution.Name))
        {
            actions.Add(new ActionDto()
            {
                ActionId = Guid.Parse("9A510640-5D79-4329-8FB5-FEAF7B6532D0"),
                Name = "ClearFailedRuns",
                DisplayName = "Clear failed executions",
                Description = "Clear process failed runs",
                Method = "POST",
                Fields = new List<FieldDto>() { resourceNameField, categoryNameField, applicationNameField }
            });
        }


        return actions;
    }

    /// <summary>
    /// Ordinal ignore-case equality; string.Equals also returns true when both are null and false
    /// when only one is null, so a null category never throws here.
    /// </summary>
    private bool Compare(string firstString, string secondString)
    {
        return string.Equals(firstString, secondString, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Wraps the message in one item whose data has a Success property; Href is the display URL of
    /// the current request and Version is the file version of the assembly holding this controller
    /// type.
    /// </summary>
    private ApiCollectionDto CreateSuccessResponse(string message)
    {
        return new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto>(1) { new() { Data = new { Success = message } } },
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };
    }

    /// <summary>
    /// Same envelope as CreateSuccessResponse, but the single item carries an Error property
    /// instead.
    /// </summary>
    private ApiCollectionDto CreateErrorResponse(string message)
    {
        return new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = new List<ItemDto>(1) { new() { Data = new { Error = message } } },
                Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion!
            }
        };
    }

    // ============================================================================
    // BUSINESS ACTIONS
    // ============================================================================
    /// <summary>
    /// Clears the AI diagnostics state (manually reset broken state).
    /// </summary>
    [Route("clearaidiagnostics")]
    [HttpPost]
    public async Task<IActionResult> ClearAiDiagnostics(
        [FromServices] AIDiagnosticsResult aIDiagnosticsResult,
        [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        // Any exception from the state update or the save ends in the catch below, which returns a
        // plain string with status 500 rather than an ApiCollectionDto.
        try
        {
            _logger.LogInformation("Clearing AI Diagnostics error state");

            // Reset the diagnostics result
            aIDiagnosticsResult.IsManuallyCleared = true;
            // Forces the shared result back to Ok and records the reset time in UTC so the details
            // page shows a cleared state.
            aIDiagnosticsResult.StatusCode = ResourceStatusCodeDto.Ok;
            aIDiagnosticsResult.Analysis = "AI Diagnostics state manually cleared by user";
            aIDiagnosticsResult.LastScanTimestamp = DateTime.UtcNow;

            // Clear the settings Name-Value property
            var nowOffset = DateTimeOffset.Now;
            // Stored as a round-trip "O" string from local time, so the saved value keeps its UTC
            // offset.
            _aiDiagnosticsSettingsModel.ClearTime = nowOffset.ToString("O");
            // Persists the modified settings through the protected settings service; the earlier
            // in-memory changes to the result stay even if this save throws.
            await saveProtectedSettingsService.SaveAsync(_aiDiagnosticsSettingsModel).ConfigureAwait(false);

            // On success the envelope carries one item with an empty data object.
            var response = new ApiCollectionDto
            {
                Collection = new()
                {
                    Items = new(1) { new() { Data = new { } } },
                    Href = new Uri(Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(HttpContext.Request)),
                    Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetAssembly(GetType())!.Location).FileVersion!
                }
            };

            return Ok(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error clearing AI Diagnostics state");

            return StatusCode(500, "Failed to clear AI diagnostics state");
        }
    }

    /// <summary>
    /// The category is fixed to the AI diagnostics category rather than taken from the caller; only
    /// resourceName and applicationName come from the request.
    /// </summary>
    protected override async Task<object> GetAiDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName)
    {
        try
        {
            var categoryName = _categoryTypes.AiDiagnostics.Name;

            (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            _logger.LogDebug("Getting AI Diagnostics details for resource {ResourceName}", resourceName);

            // Validate AI Diagnostics configuration
            var isConfigured = ValidateAIDiagnosticsConfiguration(_aiDiagnosticsSettingsModel);
            // The analysis text is split into issues, recommendations and fix priority, which go
            // straight into the view model.
            var (issues, recommendations, fixPriority) = ParseAIAnalysis(_aIDiagnosticsResult.Analysis);

            // Status text, badge class and icon are all derived from the same StatusCode, so they
            // stay consistent with each other.
            var viewModel = new
            {
                Status = _aIDiagnosticsResult.StatusCode,
                StatusText = GetStatusText(_aIDiagnosticsResult.StatusCode),
                StatusBadgeColor = GetStatusClass(_aIDiagnosticsResult.StatusCode),
                StatusIcon = GetStatusIcon(_aIDiagnosticsResult.StatusCode),
                LastScanTimestamp = _aIDiagnosticsResult.Timestamp,
                LastScanTime = _aIDiagnosticsResult.Timestamp == default ? "Never" : GetRelativeTime(_aIDiagnosticsResult.Timestamp),
                ScanIntervalSeconds = _aiDiagnosticsSettingsModel.IntervalInSeconds,
                IsConfigured = isConfigured,
                HasAnalysis = !string.IsNullOrEmpty(_aIDiagnosticsResult.Analysis),
                Issues = issues,
                Recommendations = recommendations,
                FixPriority = fixPriority,
                RawAnalysis = _aIDiagnosticsResult.Analysis ?? "No analysis available"
            };

            // No awaited work happens before this point; Task.FromResult only fits the async
            // override signature.
            return await Task.FromResult<object>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting AI Diagnostics details");

            // Fallback model keeps the same property names as the success model so the page can
            // still render, with a fixed 300-second interval and the exception message in
            // RawAnalysis.
            return await Task.FromResult<object>(new
            {
                Status = ResourceStatusCodeDto.Error,
                StatusText = "Error",
                StatusBadgeColor = "error",
                StatusIcon = "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
                LastScanTimestamp = DateTime.UtcNow,
                LastScanTime = "Error",
                ScanIntervalSeconds = 300,
                IsConfigured = false,
                HasAnalysis = false,
                Issues = "Failed to load AI diagnostics details",
                Recommendations = string.Empty,
                FixPriority = string.Empty,
                RawAnalysis = $"Error: {ex.Message}"
            });
        }
    }

    protected override async Task<object> GetAtomDetailsViewModelAsync(string resourceName, string applicationName)
    {
        try
        {
            var categoryName = _categoryTypes.Atom.Name;

            (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            _logger.LogDebug("Getting Atom details for resource {ResourceName} in application {ApplicationName}", resourceName, applicationName);

            // Read once here so all lookups in this request use the same settings.
            var agentSettings = _agentSettingsMonitor.CurrentValue;

            // Extract account name - handle both "AccountName" and "AccountName/ComponentName" formats
            string accountName = applicationName.Contains('/')
                ? applicationName.Substring(0, applicationName.LastIndexOf('/'))
                : applicationName;

            // First account whose name matches ignoring case wins.
            var account = agentSettings.Monitoring.Accounts.FirstOrDefault(a =>
                a.Name.Equals(accountName, StringComparison.OrdinalIgnoreCase));

            // A disabled account is treated like a missing one and yields an Error view model with
            // the reason in EnvironmentName.
            if (account == null || !account.Enabled)
            {
                _logger.LogWarning("Account '{AccountName}' not found or disabled (from applicationName '{ApplicationName}')", accountName, applicationName);
                return await Task.FromResult<object>(new AtomDetailsViewModel
                {
                    AtomName = resourceName,
                    Status = "Error",
                    EnvironmentName = $"Account '{accountName}' not found or disabled"
                });
            }

            // Get all Atoms and Environments in parallel for better performance
            var atomsTask = _boomiApiService.GetAtomsAsync(account);
            var environmentsTask = _boomiApiService.GetEnvironmentsAsync(account);
            var attachmentsTask = _boomiApiService.GetEnvironmentAtomAttachmentsAsync(account);

            await Task.WhenAll(atomsTask, environmentsTask, attachmentsTask);

            // The tasks are already complete after WhenAll, so these awaits only unwrap the
            // results.
            var atoms = await atomsTask;
            var environments = await environmentsTask;
            var attachments = await attachmentsTask;

            // Create a dictionary of environmentId to BoomiEnvironment for better performance
            var environmentDict = environments.ToDictionary(e => e.Id);

            // Enrich each Atom with its assigned Environment by looking up attachments
            foreach (var atomItem in atoms)
            {
                // Each atom takes the first attachment with its Id; an atom with no attachment, or
                // one pointing at an unknown environment, keeps its Environment unchanged.
                var attachment = attachments.FirstOrDefault(a => a.AtomId == atomItem.Id);
                if (attachment != null && environmentDict.TryGetValue(attachment.EnvironmentId, out var matchedEnv))
                {
                    atomItem.Environment = matchedEnv;
                }
            }

            // Atom is matched by name ignoring case; with several same-named atoms the first one
            // in the API result is used.
            var atom = atoms.FirstOrDefault(a => a.Name.Equals(resourceName, StringComparison.OrdinalIgnoreCase));

            if (atom == null)
            {
                _logger.LogWarning("Atom '{ResourceName}' not found in Boomi API for account '{ApplicationName}'", resourceName, applicationName);
                // A missing atom returns a "Not Found" model rather than throwing.
                return await Task.FromResult<object>(new AtomDetailsViewModel
                {
                    AtomName = resourceName,
                    Status = "Not Found",
                    EnvironmentName = "Atom not found in Boomi API"
                });
            }

            // Environment is now resolved from attachments
            var environmentName = atom.Environment?.Name ?? "Not assigned";

            // Empty API fields are replaced with display defaults such as "Unknown", "Atom" or
            // "N/A", and a default DateInstalled shows "N/A" instead of the minimum date.
            var viewModel = new AtomDetailsViewModel
            {
                AtomId = atom.Id.ToString(),
                AtomName = atom.Name,
                Status = string.IsNullOrEmpty(atom.Status) ? "Unknown" : atom.Status,
                AtomType = string.IsNullOrEmpty(atom.WelcomeType) ? "Atom" : atom.WelcomeType,
                HostName = string.IsNullOrEmpty(atom.HostName) ? "N/A" : atom.HostName,
                EnvironmentName = environmentName,
                DateInstalled = atom.DateInstalled == default ? "N/A" : atom.DateInstalled.ToString("yyyy-MM-dd HH:mm:ss"),
                CurrentVersion = string.IsNullOrEmpty(atom.CurrentVersion) ? "N/A" : atom.CurrentVersion,
            };

            return await Task.FromResult<object>(viewModel);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting Atom details for resource {ResourceName}", resourceName);
            // Errors from validation, settings lookup or the API calls all end here and show the
            // exception message in EnvironmentName.
            return await Task.FromResult<object>(new AtomDetailsViewModel
            {
                AtomName = resourceName,
                Status = "Error",
                EnvironmentName = $"Error: {ex.Message}"
            });
        }
    }

    /// <summary>
    /// Decodes the provided resource, category and application identifiers and ensures they are not null.
    /// </summary>
    /// <param name="resourceName"></param>
    /// <param name="categoryName"></param>
    /// <param name="applicationName"></param>
    /// <returns>Decoded Url encoded strings and Tuple result.</returns>
    private (string resourceName, string categoryName, string applicationName) ValidateArgsAndConnection(string resourceName, string categoryName, string applicationName)
    {
        (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

        // UrlEncodedToString turns null or empty input into an empty string, so a null argument
        // reaches these checks as empty and does not throw.
        ArgumentNullException.ThrowIfNull(resourceName, "Argument for 'resourceName' is missing.");
        ArgumentNullException.ThrowIfNull(categoryName, "Argument for 'categoryName' is missing.");
        ArgumentNullException.ThrowIfNull(applicationName, "Argument for 'applicationName' is missing.");
        return (resourceName, categoryName, applicationName);
    }

    /// <summary>
    /// Decodes all three identifiers the same way and returns them in the same order as they came
    /// in.
    /// </summary>
    private (string resourceName, string categoryName, string applicationName) StandardUrlEncoded(string resourceName, string categoryName, string applicationName)
    {
        resourceName = UrlEncodedToString(resourceName);
        categoryName = UrlEncodedToString(categoryName);
        applicationName = UrlEncodedToString(applicationName);
        return (resourceName, categoryName, applicationName);
    }

    /// <summary>
    /// Converts a string from UrlEncoded to string.
    /// </summary>
    /// <param name="encodedString"></param>
    private static string UrlEncodedToString(string encodedString)
    {
        // Null and empty input both map to string.Empty, so callers never get null back.
        if (!string.IsNullOrEmpty(encodedString))
        {
            // The false argument keeps '+' as a literal plus, e.g. "My%20Atom" becomes "My Atom"
            // while "a+b" stays "a+b".
            return Flurl.Url.Decode(encodedString, false);
        }
        return string.Empty;
    }
}
