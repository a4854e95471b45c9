/*
 * Serves the agent's HTTP actions for Non-Events monitoring: viewing and editing Full, Partial and
 * Monthly interval configurations, ACK/NAK diagnostics, Log View navigation, clearing failed
 * evaluations, and resetting duration statistics and AI Diagnostics state. View endpoints decode
 * their URL-encoded resource, category and application names, ask INonEventsViewModelService for a
 * view model, and wrap it with GetApiCollection together with the template names the client should
 * render. The save endpoints and ClearAllFailedInternal read the request's AgentSettingsModel
 * snapshot, edit the objects found in it in place, then call SaveAsync and ReloadConfiguration in
 * that order. The save endpoints first parse and validate a JSON string taken from
 * ActionPostRequestDto.Data. Display failures come back as 200 responses with the 'Exception'
 * template through PartialIntervalError, while save and clear failures come back as 500 responses,
 * mostly through BuildErrorResponse.
 */
using System.Text.Json.Nodes;
using System.Diagnostics;
using System.Reflection;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.NonEvents.Abstractions;
using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Helpers;
using Gallerel.Agent.NonEvents.Models.Monitoring;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.Settings.Enums;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Agent.NonEvents.Models.Requests;
using Gallerel.Agent.NonEvents.DataPipelines.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Actions;
using System.Linq;
using Gallerel.Libraries.Agent.Dtos;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Mustache;
using Gallerel.Libraries.Agent.Helpers;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.SourceGenerators.ActionControllerBase;

using Flurl;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Globalization;

namespace Gallerel.Agent.NonEvents.Controllers;

/// <summary>
/// Controller for handling various monitoring and management operations related to NonEvents.
/// Provides API endpoints for viewing, editing, and managing interval configurations.
/// </summary>
[ApiController]
public class ActionsController : ActionsControllerGenerated
{
    /// <summary>
    /// Supplies the AI Diagnostics category name that GetAIDiagnosticsDetailsViewModelAsync uses in
    /// place of a category taken from the request.
    /// </summary>
    private readonly CategoryTypeService _categoryTypes;
    /// <summary>
    /// Result object read by GetAIDiagnosticsDetailsViewModelAsync; ClearAiDiagnostics changes the
    /// instance it receives through [FromServices] instead of this field.
    /// </summary>
    private readonly AIDiagnosticsResult _aIDiagnosticsResult;
    /// <summary>
    /// Unwrapped once from the options snapshot in the constructor; ClearAiDiagnostics writes
    /// ClearTime into this same instance and saves it, and the AI Diagnostics details are built
    /// from it.
    /// </summary>
    private readonly AiDiagnosticsSettingsModel _aiDiagnosticsSettingsModel;
    private readonly IAiDiagnosticsViewModelService _aiDiagnosticsViewModelService;
    private readonly INonEventsViewModelService _viewModelService;
    /// <summary>
    /// Kept as the snapshot wrapper rather than its Value; each save reads Value, edits the objects
    /// it holds in place and hands the whole settings object to the save service.
    /// </summary>
    private readonly IOptionsSnapshot<AgentSettingsModel> _agentSettings;
    /// <summary>
    /// Used only by ReloadConfiguration, which needs the configuration root to trigger a reload
    /// after a save.
    /// </summary>
    private readonly IConfiguration _configuration;

    /// <summary>
    /// Takes the per-request settings snapshots and services; only the AI Diagnostics settings are
    /// unwrapped here, while the agent settings stay wrapped until a save needs them.
    /// </summary>
    public ActionsController(
        ILogger<ActionsController> logger,
        CategoryTypeService categoryTypes,
        IOptionsSnapshot<AiDiagnosticsSettingsModel> aiDiagnosticsSettingsModelOptions,
        AIDiagnosticsResult aIDiagnosticsResult,
        IAiDiagnosticsViewModelService aiDiagnosticsViewModelService,
        INonEventsViewModelService viewModelService,
        IOptionsSnapshot<AgentSettingsModel> agentSettingsOptions,
        IConfiguration configuration
        ) : base(logger)
    {
        _categoryTypes = categoryTypes;
        _aIDiagnosticsResult = aIDiagnosticsResult;
        _aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModelOptions.Value;
        _aiDiagnosticsViewModelService = aiDiagnosticsViewModelService;
        _viewModelService = viewModelService;
        _agentSettings = agentSettingsOptions;
        _configuration = configuration;
    }

    /// <summary>
    /// Makes every configuration provider re-read its source so that option snapshots created
    /// afterwards see the values just saved; when the injected configuration is not an
    /// IConfigurationRoot, nothing happens.
    /// </summary>
    private void ReloadConfiguration()
    {
        if (_configuration is IConfigurationRoot root)
        {
            root.Reload();
        }
    }

    /// <summary>
    /// Clears AI Diagnostics error state and enables AI Diagnostics again.
    /// </summary>
    [Route("clearaidiagnostics")]
    [HttpPost]
    public async Task<IActionResult> ClearAiDiagnostics([FromServices] AIDiagnosticsResult aIDiagnosticsResult, [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        // Any failure in the state change, save or reload is logged and answered with a plain-text
        // 500 body, not with the ApiCollectionDto error envelope that BuildErrorResponse builds.
        try
        {
            _logger.LogInformation("Clearing AI Diagnostics error state");

            // Clear the AI diagnostics error state
            aIDiagnosticsResult.IsManuallyCleared = true;
            // The result object is set to an Ok status and its analysis text is replaced with a
            // note that the user cleared it.
            aIDiagnosticsResult.StatusCode = ResourceStatusCodeDto.Ok;
            aIDiagnosticsResult.Analysis = "AI Diagnostics state manually cleared by user";

            // Update the last scan timestamp
            aIDiagnosticsResult.LastScanTimestamp = DateTime.UtcNow;

            // Record when the user manually cleared AI Diagnostics.
            _aiDiagnosticsSettingsModel.ClearTime = DateTimeOffset.Now.ToString("O");
            // ClearTime is stored in round-trip 'O' format with the local offset, such as
            // 'T14:30:00.0000000+02:00' after the date; the settings are saved before the reload
            // so the reload reads the new value.
            await saveProtectedSettingsService.SaveAsync(_aiDiagnosticsSettingsModel).ConfigureAwait(false);
            ReloadConfiguration();

            // An empty object as the single item gives the client a success body with no fields;
            // the envelope is built inline here but has the same shape GetApiCollection produces
            // for non-null data.
            var data = new { };

            var apiResponse = new ApiCollectionDto
            {
                Collection = new CollectionDto
                {
                    Items = [new ItemDto { Data = data }],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
                }
            };

            return Ok(apiResponse);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error clearing AI Diagnostics state");
            return StatusCode(500, "Failed to clear AI diagnostics state");
        }
    }

    #region View AI Diagnostics

    /// <summary>
    /// Show AI Diagnostics for a given NonEvents resource.
    /// </summary>
    [HttpGet]
    [Route("DetailsNonEvents")]
    public IActionResult DetailsNonEvents(string resourceName, string categoryName, [FromServices] IDurationStatisticsActions statistics, string? applicationName = null)
    {
        (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName ?? string.Empty);

        // A null applicationName was replaced by an empty string before decoding, so
        // StandardUrlEncoded always gets a string; the run-time stats are built for the decoded
        // resource from statistics.Current.
        try
        {
            var applications = _viewModelService.BuildAgentRunTimeStats(resourceName, statistics.Current);

            var apiResponse = GetApiCollection(applications);

            // The '_CommonScripts' template is listed first, followed by the view template, the
            // same pairing the other details and edit endpoints here use.
            apiResponse.Collection.Template = GetTemplates(["_CommonScripts", "Agent"]);

            return Ok(apiResponse);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "There is a problem presenting the run-time 'Details' for the Non-Events agent resource: '{ResourceName}'.", resourceName);

            // Display failures return 200 with the Exception template through
            // PartialIntervalError, so the client shows the message where the details view would
            // be.
            return PartialIntervalError($"There is a problem presenting the 'Details' for the Non-Events agent resource: '{resourceName}'. Please review the diagnostics file for additional information.");
        }
    }

    /// <summary>
    /// Clears the agent's accumulated Non-Events duration statistics (average/min/max per action).
    /// </summary>
    [Route("cleardurationstatistics")]
    [HttpPost]
    public IActionResult ClearDurationStatistics([FromServices] IDurationStatisticsActions durationStatisticsService)
    {
        // Only a clear request is handed to the statistics service; the reply reports success as
        // soon as RequestClear returns without throwing.
        try
        {
            _logger.LogInformation("Clearing Non-Events duration statistics");

            durationStatisticsService.RequestClear();

            var apiResponse = GetApiCollection(new ExecutedActionMessage
            {
                StatusOk = true,
                Message = "The duration statistics is now empty"
            });

            // Uses the 'Execute' template alone, as ClearAllFailedInternal does for its result
            // message.
            apiResponse.Collection.Template = GetTemplates(["Execute"]);

            return Ok(apiResponse);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error clearing Non-Events duration statistics");
            return StatusCode(500, "Failed to clear Non-Events duration statistics");
        }
    }

    /// <summary>
    /// Builds the AI Diagnostics details from the shared result and settings model. The category
    /// comes from CategoryTypeService rather than from the caller, and all three names are then
    /// decoded and null-checked by ValidateArgsAndConnection. The build is synchronous and is
    /// wrapped in Task.FromResult to fit the async override. Any exception, including a failed
    /// argument check, is turned into an error view model by BuildErrorDetails and returned instead
    /// of thrown.
    /// </summary>
    protected override async Task<object?> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName)
    {
        try
        {
            var categoryName = _categoryTypes.AiDiagnostics.Name;

            (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            _logger.LogDebug("Getting AI Diagnostics details for resource {ResourceName}", resourceName);

            var model = _aiDiagnosticsViewModelService.BuildDetails(_aIDiagnosticsResult, _aiDiagnosticsSettingsModel);

            return await Task.FromResult<object>(model);
        }
        catch (Exception exception)
        {
            return _aiDiagnosticsViewModelService.BuildErrorDetails(exception);
        }
    }

    #endregion

    /// <summary>
    /// The base list is looked up under the mapped name, so 'ACK/NAK' becomes 'AckNak', while
    /// NonEventsCategoriesActionHelper receives the original category name and adds its entries to
    /// the same list; ToList gives AddActions a mutable list to extend.
    /// </summary>
    protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
    {
        var actions = base.GetActions(MapCategoryName(categoryName)).ToList();

        NonEventsCategoriesActionHelper.AddActions(actions, categoryName);

        return actions;
    }

    /// <summary>
    /// Case-insensitive: 'ack/nak' and 'ACK/NAK' both give 'AckNak'; any other value, including an
    /// empty string, is returned unchanged.
    /// </summary>
    private static string MapCategoryName(string categoryName)
    {
        return string.Equals(categoryName, "ACK/NAK", StringComparison.OrdinalIgnoreCase) ? "AckNak" : categoryName;
    }

    /// <summary>
    /// Retrieves details for a Full Interval configuration.
    /// </summary>
    protected override async Task<object?> GetFullIntervalDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // Only the resource name is decoded, because for Full Interval it names the view itself.
        // Failures are returned as a FullIntervalViewModel with Error set rather than rethrown, so
        // the caller always gets a model.
        resourceName = UrlEncodedToString(resourceName);

        try
        {
            // The request's abort token is passed on so the build can see a client disconnect.
            var viewModel = await _viewModelService.BuildFullIntervalDetailsAsync(resourceName, HttpContext.RequestAborted).ConfigureAwait(false);

            return viewModel;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "There is a problem presenting the 'Details' for the Non-Events Full Interval configuration: '{ResourceName}'.", resourceName);

            var message = $"There is a problem presenting the 'Details' for the Non-Events Full Interval configuration: '{resourceName}'. Please review the diagnostics file for additional information.";

            return new FullIntervalViewModel
            {
                Error = new ActionError { Title = "Error", Message = message }
            };
        }
    }

    /// <summary>
    /// Retrieves edit view model for a Full Interval configuration.
    /// </summary>
    protected override async Task<object?> GetFullIntervalEditViewModelAsync(string resourceName, string applicationName)
    {
        // Mirrors the details variant: the decoded resource name, the abort token, and failures
        // returned as a FullIntervalEditViewModel carrying the error.
        resourceName = UrlEncodedToString(resourceName);

        try
        {
            var viewModel = await _viewModelService.BuildFullIntervalEditAsync(resourceName, HttpContext.RequestAborted).ConfigureAwait(false);

            return viewModel;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "There is a problem presenting the 'Edit' modal for the Non-Events Full Interval configuration: '{ResourceName}'.", resourceName);

            return new FullIntervalEditViewModel
            {
                Error = new ActionError
                {
                    Title = "Error",
                    Message = $"There is a problem presenting the 'Edit' modal for the Non-Events Full Interval configuration: '{resourceName}'. Please review the diagnostics files for additional information or contact the System Administrator"
                }
            };
        }
    }

    /// <summary>
    /// Show run-time statistics for a given Non Events 'Partial Interval' configuration resource.
    /// </summary>
    /// <param name="resourceName">The Non Events 'Partial Interval' resource name.</param>
    /// <param name="categoryName">The category name for the Non Events resource.</param>
    /// <param name="applicationName">The application/view name containing the Non Events resource.</param>
    /// <returns>IActionResult containing the current evaluation status for all 'Partial Interval' configurations.</returns>
    [HttpGet]
    [Route("DetailsPartialInterval")]
    public async Task<IActionResult> DetailsPartialInterval(string resourceName, string categoryName, string applicationName)
    {
        (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

        // Partial intervals are looked up by the decoded resource name and application (view)
        // name, because each interval belongs to a view.
        try
        {
            var viewModel = await _viewModelService.BuildPartialIntervalDetailsAsync(resourceName, applicationName, HttpContext.RequestAborted).ConfigureAwait(false);

            var apiResponse = GetApiCollection(viewModel);

            apiResponse.Collection.Template = GetTemplates(["_CommonScripts", "PartialIntervalDetails"]);

            return Ok(apiResponse);
        }
        catch (NonEventsConfigurationException ex)
        {
            // NonEventsConfigurationException carries a message shown to the user as is; any other
            // exception is replaced by a generic text naming the category and resource.
            _logger.LogError(ex, "The Non-Events '{Category}' configuration '{ResourceName}' cannot be presented.", categoryName, resourceName);

            return PartialIntervalError(ex.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "There is a problem presenting the 'Details' for the Non-Events '{Category}' configuration: '{ResourceName}'.", categoryName, resourceName);

            return PartialIntervalError($"There is a problem presenting the 'Details' for the Non-Events '{categoryName}' configuration: '{resourceName}'. Please review the diagnostics file for additional information.");
        }
    }

    /// <summary>
    /// Edit parameter values for a Non Events 'Partial Interval' configuration.
    /// </summary>
    /// <param name="resourceName">The Non Events 'Partial Interval' resource name.</param>
    /// <param name="categoryName">The category name for the Non Events resource.</param>
    /// <param name="applicationName">The application/view name containing the Non Events resource.</param>
    /// <returns>IActionResult containing the edit model for the configuration.</returns>
    [HttpGet]
    [Route("EditPartialInterval")]
    public async Task<IActionResult> EditPartialInterval(string resourceName, string categoryName, string applicationName)
    {
        (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

        try
        {
            // Same lookup and error handling as DetailsPartialInterval, but builds the edit model
            // and pairs it with the 'PartialIntervalEdit' template.
            var viewModel = await _viewModelService.BuildPartialIntervalEditAsync(resourceName, applicationName, HttpContext.RequestAborted).ConfigureAwait(false);

            var apiResponse = GetApiCollection(viewModel);

            apiResponse.Collection.Template = GetTemplates(["_CommonScripts", "PartialIntervalEdit"]);

            return Ok(apiResponse);
        }
        catch (NonEventsConfigurationException ex)
        {
            _logger.LogError(ex, "The Non-Events '{Category}' configuration '{ResourceName}' cannot be presented.", categoryName, resourceName);

            return PartialIntervalError(ex.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "There is a problem presenting the 'Edit' modal for the Non-Events '{Category}' configuration: '{ResourceName}'.", categoryName, resourceName);

            return PartialIntervalError($"There is a problem presenting the 'Edit' modal for the Non-Events '{categoryName}' configuration: '{resourceName}'. Please review the diagnostics file for additional information.");
        }
    }

    /// <summary>
    /// Save configuration for a Non Events 'Partial Interval' configuration.
    /// </summary>
    /// <param name="data">The data to be saved in format: {resourceName, applicationName, data}.</param>
    /// <returns>IActionResult containing the save result.</returns>
    [HttpPost]
    [Route("SavePartialInterval")]
    public async Task<IActionResult> SavePartialInterval([FromBody] ActionPostRequestDto data, [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        // Decoded before the try so that both catch blocks can log the resource name.
        var resourceName = UrlEncodedToString(data.ResourceName);

        try
        {
            // A missing Data string throws ArgumentNullException, which the general catch turns
            // into a 500 carrying that exception's message.
            ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

            // Data is itself a JSON string inside the posted DTO; Newtonsoft's malformed-input
            // exceptions derive from JsonException and get the generic payload message below,
            // while a literal 'null' deserializes to null and throws here.
            var posted = JsonConvert.DeserializeObject<PartialIntervalSaveData>(data.Data)
                         ?? throw new InvalidOperationException("Failed to deserialize the Partial Interval configuration data.");

            var applicationName = UrlEncodedToString(data.ApplicationName);

            // Value of the per-request snapshot; the objects found in it are edited in place and
            // the whole object is saved afterwards.
            var settings = _agentSettings.Value;

            // View names are matched exactly and case-sensitively, unlike the case-insensitive
            // interval name match below.
            var view = settings.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == applicationName)
                       ?? throw new InvalidOperationException($"Failed to find the Non-Event configuration '{applicationName}'.");

            // A blank floating time span is stored as zero, '0.00:00:00' in
            // days.hours:minutes:seconds form; otherwise the posted value is URL-decoded.
            var floatingTimeSpan = string.IsNullOrWhiteSpace(posted.FloatingTimeSpan)
                ? "0.00:00:00"
                : UrlEncodedToString(posted.FloatingTimeSpan);

            var errors = new List<string>();

            // Validation runs before anything is changed, so a rejected post leaves the settings
            // untouched; all collected errors are joined with ', ' into one 500 message.
            if (VerifyPartialInterval(view, posted, floatingTimeSpan, errors) == false)
            {
                return BuildErrorResponse("Correct the errors and retry the save operation again. " + String.Join(", ", errors));
            }

            // Only checks that a non-blank clear date parses; the value is parsed again when it is
            // assigned further down.
            if (!string.IsNullOrWhiteSpace(posted.ClearDate) && !NonEventsHelper.TryParseDate(posted.ClearDate, out var clearDate))
            {
                return BuildErrorResponse($"There is a problem to parse a valid date for value: '{posted.ClearDate}'");
            }

            // Intervals are matched case-insensitively on their resolved name; a view without a
            // TimeConfiguration gives null and takes the same 'not found' path.
            var partial = view.TimeConfiguration?.Intervals.FirstOrDefault(i =>
                          string.Equals(i.ResolveName(), resourceName, StringComparison.OrdinalIgnoreCase))
                          ?? throw new InvalidOperationException($"Failed to find the 'Partial Interval' configuration '{resourceName}'.");

            // A blank display name is filled with the resource name the client used to address
            // this interval.
            if (string.IsNullOrWhiteSpace(partial.DisplayName))
            {
                partial.DisplayName = resourceName;
            }
            partial.DaysOfWeek = posted.DaysOfWeek;
            partial.FloatingTimeSpan = floatingTimeSpan;
            // Nested objects are created when absent before assignment; any part left out of the
            // post falls back to Sunday, an empty time or a -1 threshold, replacing what was
            // configured before.
            partial.Start ??= new DayTime();
            partial.Start.DayOfWeek = posted.Start?.DayOfWeek ?? DayOfWeek.Sunday;
            partial.Start.Time = UrlEncodedToString(posted.Start?.Time);
            partial.End ??= new DayTime();
            partial.End.DayOfWeek = posted.End?.DayOfWeek ?? DayOfWeek.Sunday;
            partial.End.Time = UrlEncodedToString(posted.End?.Time);
            partial.Warning ??= new MinMax();
            // -1 is the Max value the validators treat as disabled, so an omitted threshold is
            // stored in its disabled form.
            partial.Warning.Min = posted.Warning?.Min ?? -1;
            partial.Warning.Max = posted.Warning?.Max ?? -1;
            partial.Warning.LogText = UrlEncodedToString(posted.Warning?.LogText);
            partial.Error ??= new MinMax();
            partial.Error.Min = posted.Error?.Min ?? -1;
            partial.Error.Max = posted.Error?.Max ?? -1;
            partial.Error.LogText = UrlEncodedToString(posted.Error?.LogText);
            // A blank clear date stores null; otherwise the value is parsed again and stored.
            partial.ClearDate = !string.IsNullOrWhiteSpace(posted.ClearDate) && NonEventsHelper.TryParseDate(posted.ClearDate, out var clearTime) ? clearTime : null;

            // Saved before reloading so the reload picks up the new values; the response echoes
            // the decoded resource name with a success status.
            await saveProtectedSettingsService.SaveAsync(settings).ConfigureAwait(false);
            ReloadConfiguration();

            var apiResponse = GetApiCollection(new
            {
                status = new ExecutedActionMessage { StatusOk = true },
                resource = resourceName
            });

            return Ok(apiResponse);
        }
        catch (JsonException ex)
        {
            // Logged as a warning because the problem lies in the client's payload; the response
            // body leaves out the parser's details.
            _logger.LogWarning(ex, "Invalid Partial Interval save payload.");

            return BuildErrorResponse("Invalid Partial Interval configuration payload.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving the Partial Interval configuration '{ResourceName}'.", resourceName);

            // Messages thrown above, such as the 'Failed to find' texts, reach the client
            // unchanged; an empty message falls back to a fixed text.
            return BuildErrorResponse(string.IsNullOrEmpty(ex.Message) ? "Failed to save the Partial Interval configuration." : ex.Message);
        }
    }

    /// <summary>
    /// Verifies the configured values for the 'Partial Interval' Non Events.
    /// </summary>
    /// <param name="view">Non Event view in the configuration.</param>
    /// <param name="posted">The thresholds/config posted by the web client.</param>
    /// <param name="floatingTimeSpan">The configured floating time span to be evaluated (must be larger than zero(0).</param>
    /// <param name="errors">The found configuration errors.</param>
    /// <returns>if configuration is accepted for saving or not.</returns>
    private static bool VerifyPartialInterval(NonEventView view, PartialIntervalSaveData posted, string floatingTimeSpan, List<string> errors)
    {
        // Floating time span must be properly configured for 'Sliding Window' configurations
        var isSlidingWindow = posted.Type is (int)IntervalType.SlidingWindow or (int)IntervalType.SlidingWindowMultipleDays;
        // The type sets two flags: SlidingWindow sets only isSlidingWindow, MultipleDays only
        // isMultipleDays, and SlidingWindowMultipleDays both; any other type value sets neither.
        var isMultipleDays = posted.Type is (int)IntervalType.MultipleDays or (int)IntervalType.SlidingWindowMultipleDays;

        if (isSlidingWindow)
        {
            // Parsed with the invariant culture, so '0.02:00:00' means two hours whatever the
            // server locale.
            if (TimeSpan.TryParse(floatingTimeSpan, CultureInfo.InvariantCulture, out var newFloatingTimeSpan) == false)
            {
                errors.Add($"The configuration parameter ' Time span - Sliding Window' does not contain a valid time span (value='{floatingTimeSpan}')");
            }
            else
            {
                // Check that Search time span is larger than Sliding Window time span
                var searchTimeSpan = view.TimeConfiguration?.TimeSpan;
                // When the view has no search time span, or it does not parse, this comparison is
                // skipped and the floating span is accepted. Example: a floating '0.02:00:00'
                // against a search '0.01:00:00' is rejected because 2h >= 1h, and an equal pair is
                // rejected too.
                if (TimeSpan.TryParse(searchTimeSpan, CultureInfo.InvariantCulture, out var parsedSearchTimeSpan))
                {
                    if (newFloatingTimeSpan >= parsedSearchTimeSpan)
                    {
                        errors.Add($"The Sliding Window time span ({floatingTimeSpan}) must be SMALLER than the Search time span ({searchTimeSpan}). The system needs a larger data window to properly evaluate the sliding window interval. Either enlarge the window or reduce the sliding window time span.");
                    }
                }
            }
        }

        // Both times are decoded from the post and must parse as TimeSpan values such as '08:00';
        // each one that fails adds its own error.
        var startTime = UrlEncodedToString(posted.Start?.Time);
        var endTime = UrlEncodedToString(posted.End?.Time);

        if (TimeSpan.TryParse(startTime, CultureInfo.InvariantCulture, out var parsedStartTime) == false)
        {
            errors.Add($"The configuration parameter 'Start time' does not contain a valid time span (value='{startTime}')");
        }

        if (TimeSpan.TryParse(endTime, CultureInfo.InvariantCulture, out var parsedEndTime) == false)
        {
            errors.Add($"The configuration parameter 'End time' does not contain a valid time span (value='{endTime}')");
        }

        // Multiple-day types need a non-empty first entry in DaysOfWeek; a null or empty list
        // fails here and returns at once, skipping the checks below.
        if (isMultipleDays)
        {
            if (string.IsNullOrEmpty(posted.DaysOfWeek?.FirstOrDefault()))
            {
                errors.Add(posted.Type == (int)IntervalType.SlidingWindowMultipleDays 
                    ? "You must select at least one day to be evaluated using 'Sliding Window - Multiple days' Non Events partial configuration" 
                    : "You must select at least one day to be evaluated using 'Multiple days' Non Events partial configuration");
                return false;
            }
        }

        // For single-range types, one day means the Start and End weekdays are equal; for
        // multiple-day types it means the first and last selected entries are equal, so a list
        // with a single day counts as one day.
        var onlyOneDay = !isMultipleDays ? posted.Start?.DayOfWeek == posted.End?.DayOfWeek : posted.DaysOfWeek?.First() == posted.DaysOfWeek?.Last();

        // Compared only when no error has been recorded, because a failed parse leaves its time at
        // zero. Example: on one day, start '22:00' with end '06:00' is rejected, as is '08:00' to
        // '08:00'; with different Start and End weekdays the same pairs pass.
        if (errors.Count == 0 && onlyOneDay && parsedStartTime >= parsedEndTime)
        {
            errors.Add($"Start time ({startTime}) is not allowed to be greater or equal than the end time ({endTime}) for single day evaluation using {ConfigurationTypeDescription(posted.Type)}");
            return false;
        }

        // An absent Error or Warning counts as Max -1 and Min 0, both disabled. The save is
        // refused only when both levels have Max == -1 and Min < 1; Error {Min 0, Max -1} with
        // Warning {Min 1, Max -1} passes because Warning.Min is active.
        if ((posted.Error?.Max ?? -1) == -1 && (posted.Error?.Min ?? 0) < 1)
        {
            if ((posted.Warning?.Max ?? -1) == -1 && (posted.Warning?.Min ?? 0) < 1)
            {
                errors.Add("All thresholds (Min/Max) are currently set to disabled values, which is not allowed");
            }
        }

        // True only when no check above recorded an error.
        return errors.Count == 0;
    }

    /// <summary>
    /// Only the two multiple-day types get their own text; SlidingWindow and every other value use
    /// the generic description.
    /// </summary>
    private static string ConfigurationTypeDescription(int type)
    {
        return type switch
        {
            (int)IntervalType.SlidingWindowMultipleDays => "'Partial Interval - Sliding Window - Multiple days' Non Events configuration",
            (int)IntervalType.MultipleDays => "'Partial Interval - Multiple days' Non Events configuration",
            _ => "Non Events 'Partial Interval' configuration"
        };
    }

    #region Monthly Interval

    /// <summary>
    /// Looks up the monthly interval by decoded resource and view name and shows it with the
    /// 'MonthlyIntervalDetails' template; every failure gets the same generic message, since this
    /// endpoint has no separate configuration-exception branch.
    /// </summary>
    [HttpGet]
    [Route("DetailsMonthlyInterval")]
    public async Task<IActionResult> DetailsMonthlyInterval(string resourceName, string categoryName, string applicationName)
    {
        (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

        try
        {
            var viewModel = await _viewModelService.BuildMonthlyIntervalDetailsAsync(resourceName, applicationName, HttpContext.RequestAborted).ConfigureAwait(false);

            var apiResponse = GetApiCollection(viewModel);

            apiResponse.Collection.Template = GetTemplates(["_CommonScripts", "MonthlyIntervalDetails"]);

            return Ok(apiResponse);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "There is a problem presenting the 'Details' for the Non-Events '{Category}' configuration: '{ResourceName}'.", categoryName, resourceName);

            return PartialIntervalError($"There is a problem presenting the 'Details' for the Non-Events '{categoryName}' configuration: '{resourceName}'. Please review the diagnostics file for additional information.");
        }
    }

    /// <summary>
    /// Same flow as DetailsMonthlyInterval, but for the edit model and the 'MonthlyIntervalEdit'
    /// template.
    /// </summary>
    [HttpGet]
    [Route("EditMonthlyInterval")]
    public async Task<IActionResult> EditMonthlyInterval(string resourceName, string categoryName, string applicationName, string? data = null)
    {
        (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

        // A non-blank data query value replaces resourceName as the interval to edit, and is also
        // the name used in the log and error messages.
        var effectiveResourceName = string.IsNullOrWhiteSpace(data) ? resourceName : UrlEncodedToString(data);

        try
        {
            var viewModel = await _viewModelService.BuildMonthlyIntervalEditAsync(effectiveResourceName, applicationName, HttpContext.RequestAborted).ConfigureAwait(false);

            var apiResponse = GetApiCollection(viewModel);

            apiResponse.Collection.Template = GetTemplates(["_CommonScripts", "MonthlyIntervalEdit"]);

            return Ok(apiResponse);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "There is a problem presenting the 'Edit' modal for the Non-Events '{Category}' configuration: '{ResourceName}'.", categoryName, effectiveResourceName);
            return PartialIntervalError($"There is a problem presenting the 'Edit' modal for the Non-Events '{categoryName}' configuration: '{effectiveResourceName}'. Please review the diagnostics file for additional information.");
        }
    }

    /// <summary>
    /// Same pattern as SavePartialInterval: decode and validate the post, find the interval in the
    /// named view, overwrite it in place, then save and reload.
    /// </summary>
    [HttpPost]
    [Route("SaveMonthlyInterval")]
    public async Task<IActionResult> SaveMonthlyInterval([FromBody] ActionPostRequestDto data, [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        var resourceName = UrlEncodedToString(data.ResourceName);

        try
        {
            ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

            var posted = JsonConvert.DeserializeObject<MonthlyIntervalSaveData>(data.Data)
                         ?? throw new InvalidOperationException("Failed to deserialize the Monthly Interval configuration data.");

            var applicationName = UrlEncodedToString(data.ApplicationName);

            var settings = _agentSettings.Value;

            var view = settings.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == applicationName)
                       ?? throw new InvalidOperationException($"Failed to find the Non-Event configuration '{applicationName}'.");

            var errors = new List<string>();

            // Validation runs before the interval lookup, so bad day or threshold values are
            // reported even when the name would not match.
            if (!VerifyMonthlyInterval(view, posted, errors))
            {
                return BuildErrorResponse("Correct the errors and retry the save operation again. " + string.Join(", ", errors));
            }

            // The interval is found through the posted NameFromView, compared case-insensitively
            // with the name GetMonthlyResourceName derives for each interval; data.ResourceName
            // appears only in logs and messages.
            var nameFromView = UrlEncodedToString(posted.NameFromView);

            var monthly = view.MonthlyIntervals.FirstOrDefault(m =>
                              string.Equals(NonEventsHelper.GetMonthlyResourceName(view, m), nameFromView, StringComparison.OrdinalIgnoreCase))
                          ?? throw new InvalidOperationException($"Failed to find the 'Monthly Interval' configuration '{resourceName}' in '{applicationName}'.");

            // Stays null when the post has no clear date, so saving without one removes any
            // existing clear date.
            DateTimeOffset? parsedClearDateTime = null;

            if (!string.IsNullOrWhiteSpace(posted.ClearDateTime))
            {
                if (!NonEventsHelper.TryParseDate(posted.ClearDateTime, out var clearLocal))
                {
                    return BuildErrorResponse($"Invalid date time for Clear Date Time: {posted.ClearDateTime}");
                }

                // The parsed value is given a zero offset, so it is stored as a UTC instant.
                parsedClearDateTime = new DateTimeOffset(clearLocal, TimeSpan.Zero);
            }

            monthly.Description = posted.Description;
            monthly.StartDay = posted.StartDay;
            monthly.EndDay = posted.EndDay;
            // As with partial intervals, an omitted threshold becomes -1 and omitted log text
            // becomes an empty string.
            monthly.Warning ??= new MinMax();
            monthly.Warning.Min = posted.Warning?.Min ?? -1;
            monthly.Warning.Max = posted.Warning?.Max ?? -1;
            monthly.Warning.LogText = UrlEncodedToString(posted.Warning?.LogText);
            monthly.Error ??= new MinMax();
            monthly.Error.Min = posted.Error?.Min ?? -1;
            monthly.Error.Max = posted.Error?.Max ?? -1;
            monthly.Error.LogText = UrlEncodedToString(posted.Error?.LogText);
            monthly.ClearDateTime = parsedClearDateTime;

            await saveProtectedSettingsService.SaveAsync(settings).ConfigureAwait(false);
            ReloadConfiguration();

            // The returned resource name is recomputed from the updated interval, so the client
            // gets the name the interval resolves to after this save.
            var apiResponse = GetApiCollection(new
            {
                status = new ExecutedActionMessage { StatusOk = true },
                resource = NonEventsHelper.GetMonthlyResourceName(view, monthly)
            });

            return Ok(apiResponse);
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Invalid Monthly Interval save payload.");

            return BuildErrorResponse("Invalid Monthly Interval configuration payload.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving the Monthly Interval configuration '{ResourceName}'.", resourceName);

            return BuildErrorResponse(string.IsNullOrEmpty(ex.Message) ? "Failed to save the Monthly Interval configuration." : ex.Message);
        }
    }

    /// <summary>
    /// Collects every error before returning. Day 0 is refused for either bound, and StartDay must
    /// not exceed EndDay, so 5 to 5 passes and 10 to 5 fails. The threshold rule matches
    /// VerifyPartialInterval, and each message is prefixed with the view name.
    /// </summary>
    private static bool VerifyMonthlyInterval(NonEventView view, MonthlyIntervalSaveData posted, List<string> errors)
    {
        if (posted.StartDay == 0)
        {
            errors.Add($"[{view.Name}] The configuration parameter 'Start day' is not allowed to be set to 0 for the 'Monthly Interval'");
        }

        if (posted.EndDay == 0)
        {
            errors.Add($"[{view.Name}] The configuration parameter 'End day' is not allowed to be set to 0 for the 'Monthly Interval'");
        }

        if (posted.StartDay > posted.EndDay)
        {
            errors.Add($"[{view.Name}] The configuration parameter 'End day' (value={posted.EndDay}) must be set to a value larger than 'Start day' (value={posted.StartDay}) for the 'Monthly Interval'");
        }

        if ((posted.Error?.Max ?? -1) == -1 && (posted.Error?.Min ?? 0) < 1)
        {
            if ((posted.Warning?.Max ?? -1) == -1 && (posted.Warning?.Min ?? 0) < 1)
            {
                errors.Add($"[{view.Name}] All thresholds (Min/Max) are currently set to disabled values for the 'Monthly Interval', which is not allowed");
            }
        }

        return errors.Count == 0;
    }

    #endregion

    #region ACK/NAK

    /// <summary>
    /// Show run-time statistics for a given Non Events 'ACK/NAK' configuration resource.
    /// </summary>
    /// <param name="resourceName">The Non Events 'ACK/NAK' resource name.</param>
    /// <param name="categoryName">The category name for the Non Events resource.</param>
    /// <param name="applicationName">The application/view name containing the Non Events resource.</param>
    /// <returns>IActionResult containing the current evaluation status for all 'ACK/NAK' configurations.</returns>
    [HttpGet]
    [Route("DetailsAckNak")]
    public async Task<IActionResult> DetailsAckNak(string resourceName, string categoryName, string applicationName)
    {
        (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

        // ACK/NAK details are built from the resource name alone; the decoded application name is
        // not passed to the service.
        try
        {
            var viewModel = await _viewModelService.BuildAckNakDetailsAsync(resourceName, HttpContext.RequestAborted).ConfigureAwait(false);

            var apiResponse = GetApiCollection(viewModel);

            apiResponse.Collection.Template = GetTemplates(["_CommonScripts", "AckNakDetails"]);

            return Ok(apiResponse);
        }
        catch (NonEventsConfigurationException ex)
        {
            _logger.LogError(ex, "The Non-Events '{Category}' configuration '{ResourceName}' cannot be presented.", categoryName, resourceName);

            return PartialIntervalError(ex.Message);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "There is a problem presenting the 'Details' for the Non-Events '{Category}' configuration: '{ResourceName}'.", categoryName, resourceName);

            return PartialIntervalError($"There is a problem presenting the 'Details' for the Non-Events '{categoryName}' configuration: '{resourceName}'. Please review the diagnostics file for additional information.");
        }
    }

    [HttpGet]
    [Route("ShowMissingAckNaks")]
    public async Task<IActionResult> ShowMissingAckNaks(string resourceName, string categoryName, string applicationName)
    {
        (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

        // A FlowSearchRequestException becomes a composed text that includes its Reason; any other
        // exception has its raw message appended to the generic text.
        try
        {
            var viewModel = await _viewModelService.BuildAckNakMissingAsync(resourceName, HttpContext.RequestAborted).ConfigureAwait(false);

            var apiResponse = GetApiCollection(viewModel);

            apiResponse.Collection.Template = GetTemplates(["_CommonScripts", "AckNakMissingEvents"]);

            return Ok(apiResponse);
        }
        catch (FlowSearchRequestException ex)
        {
            _logger.LogError(ex, "There is a problem presenting the missing ACK/NAKs for the Log View: '{ResourceName}'.", resourceName);

            return PartialIntervalError(EvaluationErrorText.Compose($"There is a problem presenting the missing ACK/NAKs for the Log View: '{resourceName}'", "See the agent diagnostics for details.", ex.Reason));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "There is a problem presenting the missing ACK/NAKs for the Log View: '{ResourceName}'.", resourceName);

            return PartialIntervalError($"There is a problem presenting the missing ACK/NAKs for the Log View: '{resourceName}'. Please review the diagnostics file for additional information. {ex.Message}");
        }
    }

    [HttpGet]
    [Route("ShowDelayedAckNaks")]
    public async Task<IActionResult> ShowDelayedAckNaks(string resourceName, string categoryName, string applicationName)
    {
        (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

        // Same as ShowMissingAckNaks, except that any other exception shows only its own message.
        try
        {
            var viewModel = await _viewModelService.BuildAckNakDelayedAsync(resourceName, HttpContext.RequestAborted).ConfigureAwait(false);

            var apiResponse = GetApiCollection(viewModel);

            apiResponse.Collection.Template = GetTemplates(["_CommonScripts", "AckNakDelayedEvents"]);

            return Ok(apiResponse);
        }
        catch (FlowSearchRequestException ex)
        {
            _logger.LogError(ex, "There is a problem presenting the delayed ACK/NAKs for the Log View: '{ResourceName}'.", resourceName);

            return PartialIntervalError(EvaluationErrorText.Compose($"There is a problem presenting the delayed ACK/NAKs for the Log View: '{resourceName}'", "See the agent diagnostics for details.", ex.Reason));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "There is a problem presenting the delayed ACK/NAKs for the Log View: '{ResourceName}'.", resourceName);

            return PartialIntervalError(ex.Message);
        }
    }

    [HttpGet]
    [Route("DiagnoseAckNakLogEvents")]
    public async Task<IActionResult> DiagnoseAckNakLogEvents(
        string resourceName,
        string categoryName,
        string applicationName,
        int page = 1,
        int pageSize = 0,
        string? messageType = null,
        string? endpointId = null,
        string? interchangeId = null,
        bool showNonChain = false)
    {
        (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

        try
        {
            // Paging and filter values go into the request unchanged; page defaults to 1 and
            // pageSize to 0, and BuildAckNakDiagnosticsAsync decides what they mean.
            var request = new AckNakDiagnosticsRequest(page, pageSize, messageType, endpointId, interchangeId, showNonChain);

            var viewModel = await _viewModelService.BuildAckNakDiagnosticsAsync(resourceName, request, HttpContext.RequestAborted).ConfigureAwait(false);

            var apiResponse = GetApiCollection(viewModel);

            apiResponse.Collection.Template = GetTemplates(["_CommonScripts", "AckNakDiagnoseEvents"]);

            return Ok(apiResponse);
        }
        catch (NonEventsConfigurationException ex)
        {
            // Three failure levels: configuration problems show their own message, flow search
            // failures show their Reason in a composed text, and everything else shows a generic
            // text.
            _logger.LogError(ex, "The Non-Events '{Category}' configuration '{ResourceName}' cannot be diagnosed.", categoryName, resourceName);

            return PartialIntervalError(ex.Message);
        }
        catch (FlowSearchRequestException ex)
        {
            _logger.LogError(ex, "There is a problem diagnosing the Log Events for the Log View: '{ResourceName}'.", resourceName);

            return PartialIntervalError(EvaluationErrorText.Compose($"There is a problem diagnosing the Log Events for the Log View: '{resourceName}'", "See the agent diagnostics for details.", ex.Reason));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "There is a problem diagnosing the Log Events for the Log View: '{ResourceName}'.", resourceName);

            return PartialIntervalError($"There is a problem diagnosing the Log Events for the Log View: '{resourceName}'. Please review the diagnostics file for additional information.");
        }
    }

    /// <summary>
    /// Shared by the view endpoints of every category, not only Partial Interval. It answers 200 OK
    /// with an ActionError item and the 'Exception' template, so the client renders the message as
    /// a view, whereas the save endpoints answer with a 500 through BuildErrorResponse.
    /// </summary>
    private IActionResult PartialIntervalError(string message)
    {
        var data = new ActionError
        {
            Title = "Error",
            Message = message
        };

        var apiResponse = GetApiCollection(data);
        apiResponse.Collection.Template = GetTemplates(["_CommonScripts", "Exception"]);

        return Ok(apiResponse);
    }

    /// <summary>
    /// Show the events in the Log View connected to this Non-Event configuration.
    /// </summary>
    /// <param name="resourceName">The name of the configured instance</param>
    /// <param name="categoryName">The name of category type configured</param>
    /// <param name="applicationName">The name of the application the configuration instance belongs to</param>
    /// <returns>An IActionResult containing the navigation URL to the Log View for this configuration.</returns>
    [HttpGet]
    [Route("ShowLogView")]
    public IActionResult ShowLogView(string resourceName, string categoryName, string applicationName)
    {
        // Differs from OpenLogViewNewTab only in the 'Navigate' template and the texts it passes
        // on.
        return LogViewNavigation(resourceName, categoryName, applicationName, "Navigate", "Show Log View", "There is a problem opening the Log View configuration: '{ResourceName}'.");
    }

    [HttpGet]
    [Route("OpenLogViewNewTab")]
    public IActionResult OpenLogViewNewTab(string resourceName, string categoryName, string applicationName)
    {
        return LogViewNavigation(resourceName, categoryName, applicationName, "NavigateNewTab", "Open Log View New Tab", "There is a problem opening the Log View configuration in a new tab: '{ResourceName}'.");
    }

    /// <summary>
    /// Decodes the names, picks the link builder by exact, case-sensitive category name, and packs
    /// the returned search JSON and link into two template strings for the client. An unknown
    /// category throws NotSupportedException, which, like any other failure here, is logged with
    /// logErrorMessage as the message template and returned through BuildErrorResponse.
    /// </summary>
    private IActionResult LogViewNavigation(string resourceName, string categoryName, string applicationName, string templateName, string actionDisplayName, string logErrorMessage)
    {
        try
        {
            (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

            string href;
            string jsonPayload;

            (jsonPayload, href) = categoryName switch
            {
                "Full Interval" => _viewModelService.BuildFullIntervalLogViewLink(resourceName),
                "Partial Interval" or
                    "Partial Interval - Multiple Days" or
                    "Partial Interval - Sliding Window" or
                    "Partial Interval - Sliding Window - Multiple Days" => _viewModelService.BuildPartialIntervalLogViewLink(resourceName, applicationName),
                "Monthly Interval" => _viewModelService.BuildMonthlyIntervalLogViewLink(resourceName, applicationName),
                "ACK/NAK" => _viewModelService.BuildAckNakLogViewLink(resourceName),
                _ => throw new NotSupportedException($"'{actionDisplayName}' is not yet implemented for category '{categoryName}'."),
            };

            // Single quotes in the search JSON are backslash-escaped because the JSON is wrapped
            // in single quotes; for example, the text it's becomes it\'s inside
            // {'searchJson':'...' }.
            var template = "{'searchJson':'" + jsonPayload.Replace("'", "\\'") + "' }";
            // The href is placed between the double braces exactly as the link builder returned
            // it, with no quoting or escaping added.
            var templateFunction = "{{actionApi.href.logView(" + href + ", logViewHrefSearchJson)}}";
            var apiResponse = GetApiCollection(new { resourceName, template, templateFunction });
            apiResponse.Collection.Template = GetTemplates(["_CommonScripts", templateName]);

            return Ok(apiResponse);
        }
        catch (Exception ex)
        {
            // logErrorMessage contains a {ResourceName} placeholder, filled with the decoded name,
            // or with the raw name if decoding threw.
            _logger.LogError(ex, logErrorMessage, resourceName);

            return BuildErrorResponse(ex.Message);
        }
    }

    [HttpPost]
    [Route("SaveFullInterval")]
    public async Task<IActionResult> SaveFullInterval([FromBody] ActionPostRequestDto data, [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        // Full Interval settings live on the view itself, so the view is found by the decoded
        // resource name rather than by the application name.
        try
        {
            ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

            var payload = JsonConvert.DeserializeObject<FullIntervalThresholdData>(data.Data)
                         ?? throw new InvalidOperationException("Failed to deserialize the Full Interval threshold data.");

            var errors = new List<string>();

            // The decoded TimeSpan is checked first, and nothing is changed when it fails.
            if (!VerifyFullInterval(UrlEncodedToString(payload.TimeSpan), errors))
            {
                return BuildErrorResponse("Correct errors and retry the save operation again. " + string.Join(", ", errors));
            }

            var settings = _agentSettings.Value;

            // Locate the NonEventView whose name matches the data payload.
            var resourceName = UrlEncodedToString(data.ResourceName);
            // Exact, case-sensitive match on the view name.
            var view = settings.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == resourceName)
                       ?? throw new InvalidOperationException($"Failed to find the 'Full Interval' configuration '{resourceName}'.");

            // The payload's TimeSpan is stored in decoded form, the same form that was checked
            // above.
            view.Description = payload.Description;
            view.TimeConfiguration ??= new NonEventTimeConfiguration();
            view.TimeConfiguration.TimeSpan = UrlEncodedToString(payload.TimeSpan);
            view.TimeConfiguration.Warning ??= new MinMax();
            // Unlike the partial and monthly saves, thresholds and log texts are copied exactly as
            // posted, with no -1 defaults and no URL decoding.
            view.TimeConfiguration.Warning.Min = payload.WarningMin;
            view.TimeConfiguration.Warning.Max = payload.WarningMax;
            view.TimeConfiguration.Warning.LogText = payload.WarningLogText;
            view.TimeConfiguration.Error ??= new MinMax();
            view.TimeConfiguration.Error.Min = payload.ErrorMin;
            view.TimeConfiguration.Error.Max = payload.ErrorMax;
            view.TimeConfiguration.Error.LogText = payload.ErrorLogText;

            // A non-blank ClearDateTimeUTC must parse, or the request ends with an error before
            // SaveAsync, so the edits made above are not persisted; a blank value clears
            // ClearDate.
            if (!string.IsNullOrWhiteSpace(payload.ClearDateTimeUTC))
            {
                if (!NonEventsHelper.TryParseDate(payload.ClearDateTimeUTC, out var clearDateTime))
                {
                    return BuildErrorResponse($"There is a problem to parse a valid date for value: '{payload.ClearDateTimeUTC}'");
                }

                view.ClearDate = clearDateTime;
            }
            else
            {
                view.ClearDate = null;
            }

            // Save first, then reload, as in the other save endpoints.
            await saveProtectedSettingsService.SaveAsync(settings).ConfigureAwait(false);
            ReloadConfiguration();

            var apiResponse = GetApiCollection(new ExecutedActionMessage { StatusOk = true });

            return Ok(apiResponse);
        }
        catch (JsonException ex)
        {
            _logger.LogWarning(ex, "Invalid Full Interval save payload.");

            return BuildErrorResponse("Invalid Full Interval configuration payload.");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error saving the Full Interval configuration.");

            return BuildErrorResponse(string.IsNullOrEmpty(ex.Message) ? "Failed to save the Full Interval configuration." : ex.Message);
        }
    }

    #endregion

    #region Handle ClearAll view message evaluations

    /// <summary>
    /// Generates the 'clear previously failed executions' back-end action.
    /// </summary>
    /// <param name="data">The data-set retrieved after selection of that options in the UI.</param>
    /// <returns>An IActionResult to the web client containing the result of the operation.</returns>
    [HttpPost]
    [Route("ClearAllFailed")]
    public Task<IActionResult> ClearAllFailed([FromBody] ActionPostRequestDto data, [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        // Clears up to the current moment.
        return ClearAllFailedInternal(data, false, saveProtectedSettingsService);
    }

    /// <summary>
    /// Generates the 'clear previously failed executions' up until today message back-end action.
    /// </summary>
    /// <param name="data">The data-set retrieved after selection of that options in the UI.</param>
    /// <returns>An IActionResult to the web client containing the result of the operation.</returns>
    [HttpPost]
    [Route("ClearAllFailedToday")]
    public Task<IActionResult> ClearAllFailedToday([FromBody] ActionPostRequestDto data, [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        // Clears up to the end of the current UTC day.
        return ClearAllFailedInternal(data, true, saveProtectedSettingsService);
    }

    /// <summary>
    /// Update the configuration instance with a new clear date.
    /// </summary>
    /// <param name="data">The JSON containing a single date/time posted by the web client.</param>
    /// <param name="today">A flag indicating that we are including the current day up to 23.59 PM.</param>
    /// <returns>An IActionResult containing result of the clear action.</returns>
    private async Task<IActionResult> ClearAllFailedInternal(ActionPostRequestDto data, bool today, ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        // Kept raw here so the catch block still has a name to report if decoding fails.
        var resourceName = data.ResourceName;

        try
        {
            var categoryName = data.CategoryName;
            var applicationName = data.ApplicationName;

            (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

            var settings = _agentSettings.Value;
            // Example: at 14:30 UTC, today=false gives 14:30 and today=true gives 23:59:59.9999999
            // of the same UTC day, which is the next midnight minus one tick. Both values come
            // from UtcNow, so their Kind is Utc.
            var clearDateTime = !today ? DateTime.UtcNow : DateTime.UtcNow.Date.AddDays(1).AddTicks(-1);

            // The 'u' format writes universal sortable time ending in 'Z', such as '23:59:59Z'
            // after the date; this text is returned to the client as the success message.
            var loggingInformation = $"No longer evaluating events for the Non-Events configuration: '{resourceName}' older than {clearDateTime:u} (UTC)";

            // The category is matched exactly against the decoded name; each case sets the clear
            // point on a different kind of object, and only the ACK/NAK case searches
            // AckNackViews.
            switch (categoryName)
            {
                // For Full Interval, the resource name is the view name.
                case "Full Interval":
                    {
                        // Locate the NonEventView whose name matches the data payload.
                        var view = settings.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == resourceName)
                                   ?? throw new InvalidOperationException($"Failed to find a match for the Non-Events configuration: {resourceName}, Category: {categoryName}.");
                        view.ClearDate = clearDateTime;
                        break;
                    }
                // All four partial variants share one lookup: the view by application name, then
                // the interval by its resolved name, compared case-insensitively.
                case "Partial Interval":
                case "Partial Interval - Multiple Days":
                case "Partial Interval - Sliding Window":
                case "Partial Interval - Sliding Window - Multiple Days":
                    {
                        // Locate the NonEventView whose name matches the data payload.
	                    var view = settings.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == applicationName)
                                   ?? throw new InvalidOperationException($"Failed to find a match for the Non-Events configuration: {resourceName}, Category: {categoryName}.");
                        var partialInterval = view.TimeConfiguration?.Intervals.FirstOrDefault(i => string.Equals(i.ResolveName(), resourceName, StringComparison.OrdinalIgnoreCase))
                                                    ?? throw new InvalidOperationException($"Failed to find a match for the Non-Events configuration: {resourceName}, Category: {categoryName}.");
                        partialInterval.ClearDate = clearDateTime;
                        break;
                    }
                // For Monthly Interval, the view is found by application name and the interval by
                // the name GetMonthlyResourceName gives it.
                case "Monthly Interval":
                    {
                        var monthlyView = settings.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == applicationName)
                                         ?? throw new InvalidOperationException($"Failed to find a match for the Non-Events configuration: {resourceName}, Category: {categoryName}.");
                        var monthlyInterval = monthlyView.MonthlyIntervals.FirstOrDefault(m => string.Equals(NonEventsHelper.GetMonthlyResourceName(monthlyView, m), resourceName, StringComparison.OrdinalIgnoreCase))
                                         ?? throw new InvalidOperationException($"Failed to find a match for the Non-Events configuration: {resourceName}, Category: {categoryName}.");
                        // Monthly uses DateTimeOffset
                        monthlyInterval.ClearDateTime = new DateTimeOffset(clearDateTime, TimeSpan.Zero);
                        break;
                    }
                case "ACK/NAK":
                    {
                        // ACK/NAK views are a separate list, matched on the resource name.
                        var ackNakView = settings.Monitoring.AckNackViews.FirstOrDefault(v => v.Name == resourceName)
                                         ?? throw new InvalidOperationException($"Failed to find a match for the Non-Events configuration: {resourceName}, Category: {categoryName}.");
                        // ACK/NAK uses DateTimeOffset
                        ackNakView.ClearDateTimeUTC = new DateTimeOffset(clearDateTime, TimeSpan.Zero);
                        break;
                    }
                default:
                    // Thrown for any other category and reported through the catch below.
                    throw new NotSupportedException($"Clear is not yet implemented for category '{categoryName}'.");
            }

            // The settings are saved and reloaded only after one of the cases above has updated
            // its object.
            await saveProtectedSettingsService.SaveAsync(settings).ConfigureAwait(false);

            ReloadConfiguration();

            var apiResponse = GetApiCollection(new ExecutedActionMessage() { StatusOk = true, Message = loggingInformation });
            apiResponse.Collection.Template = GetTemplates(["Execute"]);

            return Ok(apiResponse);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error clearing previously failed executions for '{ResourceName}'.", resourceName);

            // The exception message is embedded in a 500 response, so NotSupportedException and
            // the lookup failures reach the client this way.
            return BuildErrorResponse($"An error occurred when trying to clear all previously failed executions for the configuration: '{resourceName}'. Error: {ex.Message}");
        }
    }

    /// <summary>
    /// Verifies the configured values for the 'Full Interval' Non Events.
    /// </summary>
    /// <param name="timeSpan">The time span to be evaluated (must be larger than zero(0).</param>
    /// <param name="errors">The found configuration errors.</param>
    /// <returns>if configuration is accepted for saving or not.</returns>
    private static bool VerifyFullInterval(string timeSpan, List<string> errors)
    {
        // A value that does not parse gets one error; a parsed value under one second, such as
        // '00:00:00.5' or '00:00:00', gets the other. Negative spans also count as under one
        // second.
        if (TimeSpan.TryParse(timeSpan, CultureInfo.InvariantCulture, out var newTimeSpan) == false)
        {
            errors.Add($"The configuration parameter 'Search time span' does not contain a valid time span (value='{timeSpan}')");
        }
        else
            if (newTimeSpan.TotalSeconds < 1)
        {
            errors.Add($"The configuration parameter 'Search time span' must be greater than value='{timeSpan}'");
        }

        return errors.Count == 0;
    }
    #endregion

    #region Common methods for this implementation

    /// <summary>
    /// Wraps data as the single item of the collection envelope, and null data gives an empty Items
    /// list. Href is the full display URL of the current request, and Version is the file version
    /// of the assembly that holds the controller's runtime type.
    /// </summary>
    private ApiCollectionDto GetApiCollection(object? data = null)
    {
        return new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Items = data != null ? [new() { Data = data }] : [],
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
            }
        };
    }

    /// <summary>
    /// Returns a 500 whose body is the same envelope with no items and an ErrorDto with code '500',
    /// title 'Exception' and the given message.
    /// </summary>
    private ObjectResult BuildErrorResponse(string message)
    {
        var data = new ApiCollectionDto
        {
            Collection = new CollectionDto
            {
                Error = new ErrorDto
                {
                    Code = "500",
                    Title = "Exception",
                    Message = message
                },
                Items = [],
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
            }
        };

        return StatusCode(500, data);
    }

    /// <summary>
    /// Decodes all three names through StandardUrlEncoded and checks each one for null before
    /// returning them as a tuple.
    /// </summary>
    private (string resourceName, string categoryName, string applicationName) ValidateArgsAndConnection(string resourceName, string categoryName, string applicationName)
    {
        (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

        ArgumentNullException.ThrowIfNull(resourceName, $"Argument for '{nameof(resourceName)}' is missing.");
        ArgumentNullException.ThrowIfNull(categoryName, $"Argument for '{nameof(categoryName)}' is missing.");
        ArgumentNullException.ThrowIfNull(applicationName, $"Argument for '{nameof(applicationName)}' is missing.");

        return (resourceName, categoryName, applicationName);
    }

    /// <summary>
    /// Decodes the three names independently and returns them in the same order, so callers can
    /// deconstruct the result back into their own parameters.
    /// </summary>
    private (string resourceName, string categoryName, string applicationName) StandardUrlEncoded(string resourceName, string categoryName, string applicationName)
    {
        resourceName = UrlEncodedToString(resourceName);
        categoryName = UrlEncodedToString(categoryName);
        applicationName = UrlEncodedToString(applicationName);

        return (resourceName, categoryName, applicationName);
    }

    private static string UrlEncodedToString(string encodedString)
    {
        // Null or empty input gives an empty string. Otherwise Flurl decodes the percent escapes,
        // so 'ACK%2FNAK' becomes 'ACK/NAK'; passing false keeps '+' as '+' rather than turning it
        // into a space.
        return !string.IsNullOrEmpty(encodedString) ? Flurl.Url.Decode(encodedString, false) : string.Empty;
    }

    #endregion
}
