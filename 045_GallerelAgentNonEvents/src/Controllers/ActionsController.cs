using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

using Flurl;

using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

using Newtonsoft.Json;

using Gallerel.Agent.NonEvents.Abstractions;
using Gallerel.Agent.NonEvents.DataPipelines.Abstractions;
using Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.NonEvents.Exceptions;
using Gallerel.Agent.NonEvents.Extensions;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Requests;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Mustache;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;
using IntervalType = Gallerel.Agent.NonEvents.Models.Settings.PartialIntervalType;

using System.Net;

namespace Gallerel.Agent.NonEvents.Controllers;

[ApiController]
public class ActionsController : Gallerel.SourceGenerators.ActionControllerBase.ActionsControllerGenerated
{
  private readonly CategoryTypeService _categoryTypes;
  private readonly IOptionsSnapshot<AgentSettingsModel> _agentSettings;
  private readonly AIDiagnosticsResult _aIDiagnosticsResult;
  private readonly IConfiguration _configuration;
  private readonly AiDiagnosticsSettingsModel _aiDiagnosticsSettingsModel;
  private readonly IAiDiagnosticsViewModelService _aiDiagnosticsViewModelService;
  private readonly INonEventsViewModelService _viewModelService;

  public ActionsController(
    ILogger<ActionsController> logger,
    CategoryTypeService categoryTypes,
    IOptionsSnapshot<AiDiagnosticsSettingsModel> aiDiagnosticsSettingsModelOptions,
    AIDiagnosticsResult aIDiagnosticsResult,
    IAiDiagnosticsViewModelService aiDiagnosticsViewModelService,
    INonEventsViewModelService viewModelService,
    IOptionsSnapshot<AgentSettingsModel> agentSettingsOptions,
    IConfiguration configuration) : base(logger)
  {
    _categoryTypes = categoryTypes;
    _aIDiagnosticsResult = aIDiagnosticsResult;
    _aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModelOptions.Value;
    _aiDiagnosticsViewModelService = aiDiagnosticsViewModelService;
    _viewModelService = viewModelService;
    _agentSettings = agentSettingsOptions;
    _configuration = configuration;
  }

  private void ReloadConfiguration()
  {
    if (_configuration is IConfigurationRoot root)
      root.Reload();
  }

  [Route("clearaidiagnostics")]
  [HttpPost]
  public async Task<IActionResult> ClearAiDiagnostics(
    [FromServices] AIDiagnosticsResult aIDiagnosticsResult,
    [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
  {
    try
    {
      _logger.LogInformation("Clearing AI Diagnostics error state");

      aIDiagnosticsResult.IsManuallyCleared = true;
      aIDiagnosticsResult.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok;
      aIDiagnosticsResult.Analysis = "AI Diagnostics state manually cleared by user";
      aIDiagnosticsResult.LastScanTimestamp = DateTime.UtcNow;

      var clearTimeUtc = DateTimeOffset.Now;
      _aiDiagnosticsSettingsModel.ClearTime = clearTimeUtc.ToString("O");
      await saveProtectedSettingsService
        .SaveAsync(_aiDiagnosticsSettingsModel)
        .ConfigureAwait(false);
      ReloadConfiguration();

      var result = new ApiCollectionDto
      {
        Collection = new CollectionDto
        {
          Items = new (1)
          {
            new ItemDto { Data = new { AIDiagnosticsResult = "The AI Diagnostics state has been cleared" } }
          },
          Href = new Uri(HttpContext.Request.GetDisplayUrl()),
          Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
        }
      };

      return Ok(result);
    }
    catch (Exception exc)
    {
      _logger.LogError(exc, "Error clearing AI Diagnostics state");
      return StatusCode((int)HttpStatusCode.InternalServerError, "Failed to clear AI diagnostics state");
    }
  }

  [HttpGet]
  [Route("DetailsNonEvents")]
  public IActionResult DetailsNonEvents(
    string resourceName,
    string? categoryName,
    [FromServices] IDurationStatisticsActions statistics,
    string? applicationName = null)
  {
    (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName ?? string.Empty);

    try
    {
      var agentRunTimeStats = _viewModelService.BuildAgentRunTimeStats(resourceName, statistics.Current);

      var modelResult = GetApiCollection(agentRunTimeStats);
      modelResult.Collection.Template = GetTemplates(["_CommonScripts", "Agent"]);

      return Ok(modelResult);
    }
    catch (Exception e)
    {
      _logger.LogError(e, "There is a problem presenting the run-time 'Details' for the Non-Events agent resource: '{ResourceName}'.", resourceName);

      return PartialIntervalError($"There is a problem presenting the 'Details' for the Non-Events agent resource: '{resourceName}'. Please review the diagnostics file for additional information.");
    }
  }

  [Route("cleardurationstatistics")]
  [HttpPost]
  public IActionResult ClearDurationStatistics([FromServices] IDurationStatisticsActions durationStatisticsService)
  {
    try
    {
      _logger.LogInformation("Clearing Non-Events duration statistics");

      durationStatisticsService.RequestClear();

      var result = GetApiCollection(new ExecutedActionMessage
      {
        StatusOk = true,
        Message = "The duration statistics is now empty"
      });

      result.Collection.Template = GetTemplates(["Execute"]);

      return Ok(result);
    }
    catch (Exception ex)
    {
      _logger.LogError(ex, "Error clearing Non-Events duration statistics");

      return StatusCode(
        (int)HttpStatusCode.InternalServerError,
        "Failed to clear Non-Events duration statistics");
    }
  }

  protected override async Task<object?> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName)
  {
    try
    {
      var categoryName = _categoryTypes.AiDiagnostics.Name;

      (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

      _logger.LogDebug("Getting AI Diagnostics details for resource {ResourceName}", resourceName);

      var model = _aiDiagnosticsViewModelService.BuildDetails(_aIDiagnosticsResult, _aiDiagnosticsSettingsModel);

      return await Task.FromResult<object?>(model);
    }
    catch (Exception exception)
    {
      return _aiDiagnosticsViewModelService.BuildErrorDetails(exception);
    }
  }

  protected override IEnumerable<ActionDto> GetActions(string? categoryName = "")
  {
    var actions = base.GetActions(MapCategoryName(categoryName)).ToList();
    NonEventsCategoriesActionHelper.AddActions(actions, categoryName);
    return actions;
  }

  private static string? MapCategoryName(string? categoryName) =>
    string.Equals(categoryName, "ACK/NAK", StringComparison.OrdinalIgnoreCase)
      ? "AckNak"
      : categoryName;

  private bool? NamesFlag() => bool.TryParse(Request.Query["names"], out var customNames) ? customNames : null;

  protected override async Task<object?> GetFullIntervalDetailsViewModelAsync(string resourceName, string applicationName)
  {
    resourceName = UrlEncodedToString(resourceName);

    try
    {
      var names = NamesFlag();
      var model = await _viewModelService.BuildFullIntervalDetailsAsync(resourceName, names ?? false, HttpContext.RequestAborted).ConfigureAwait(false);

      model.LogApiSearch?.DetailsAction = "Details";
      model.LogApiSearch?.Expanded = names.HasValue;

      return model;
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "There is a problem presenting the 'Details' for the Non-Events Full Interval configuration: '{ResourceName}'.", resourceName);

      return new FullIntervalViewModel()
      {
        Error = new ActionError
        {
          Title = "Error",
          Message = $"There is a problem presenting the 'Details' for the Non-Events Full Interval configuration: '{resourceName}'. Please review the diagnostics file for additional information."
        }
      };
    }
  }

  protected override async Task<object?> GetFullIntervalEditViewModelAsync(string resourceName, string applicationName)
  {
    resourceName = UrlEncodedToString(resourceName);

    try
    {
      var model = await _viewModelService.BuildFullIntervalEditAsync(resourceName, HttpContext.RequestAborted).ConfigureAwait(false);

      return model;
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "There is a problem presenting the 'Edit' modal for the Non-Events Full Interval configuration: '{ResourceName}'.", resourceName);

      return new FullIntervalEditViewModel()
      {
        Error = new ActionError
        {
          Title = "Error",
          Message = $"There is a problem presenting the 'Edit' modal for the Non-Events Full Interval configuration: '{resourceName}'. Please review the diagnostics files for additional information or contact the System Administrator"
        }
      };
    }
  }

  [HttpGet]
  [Route("DetailsPartialInterval")]
  public async Task<IActionResult> DetailsPartialInterval(string resourceName, string categoryName, string applicationName, bool? names = null)
  {
    (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

    try
    {
      var model = await _viewModelService.BuildPartialIntervalDetailsAsync(resourceName, applicationName, names ?? false, HttpContext.RequestAborted).ConfigureAwait(false);

      model.LogApiSearch?.DetailsAction = nameof(DetailsPartialInterval);
      model.LogApiSearch?.Expanded = names.HasValue;

      var result = GetApiCollection(model);
      result.Collection.Template = GetTemplates(["_CommonScripts", "PartialIntervalDetails", "#LogApiSearch"]);

      return Ok(result);
    }
    catch (NonEventsConfigurationException exception)
    {
      _logger.LogError(exception, "The Non-Events '{Category}' configuration '{ResourceName}' cannot be presented.", categoryName, resourceName);

      return PartialIntervalError(exception.Message);
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "There is a problem presenting the 'Details' for the Non-Events '{Category}' configuration: '{ResourceName}'.", categoryName, resourceName);

      return PartialIntervalError($"There is a problem presenting the 'Details' for the Non-Events '{categoryName}' configuration: '{resourceName}'. Please review the diagnostics file for additional information.");
    }
  }

  [HttpGet]
  [Route("EditPartialInterval")]
  public async Task<IActionResult> EditPartialInterval(string resourceName, string categoryName, string applicationName)
  {
    (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

    try
    {
      var model = await _viewModelService.BuildPartialIntervalEditAsync(resourceName, applicationName, HttpContext.RequestAborted).ConfigureAwait(false);

      var result = GetApiCollection(model);
      result.Collection.Template = GetTemplates(["_CommonScripts", "PartialIntervalEdit"]);

      return Ok(result);
    }
    catch (NonEventsConfigurationException exception)
    {
      _logger.LogError(exception, "The Non-Events '{Category}' configuration '{ResourceName}' cannot be presented.", categoryName, resourceName);

      return PartialIntervalError(exception.Message);
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "There is a problem presenting the 'Edit' modal for the Non-Events '{Category}' configuration: '{ResourceName}'.", categoryName, resourceName);

      return PartialIntervalError($"There is a problem presenting the 'Edit' modal for the Non-Events '{categoryName}' configuration: '{resourceName}'. Please review the diagnostics file for additional information.");
    }
  }

  [HttpPost]
  [Route("SavePartialInterval")]
  public async Task<IActionResult> SavePartialInterval([FromBody] ActionPostRequestDto data, [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
  {
    var resourceName = UrlEncodedToString(data.ResourceName);

    try
    {
      ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

      var posted = JsonConvert.DeserializeObject<PartialIntervalSaveData>(data.Data) ?? throw new InvalidOperationException("Failed to deserialize the Partial Interval configuration data.");

      var applicationName = UrlEncodedToString(data.ApplicationName);

      var settings = _agentSettings.Value;
      var view = settings.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == applicationName)
        ?? throw new InvalidOperationException($"Failed to find the Non-Event configuration '{applicationName}'.");

      var floatingTimeSpan = string.IsNullOrWhiteSpace(posted.FloatingTimeSpan)
        ? "0.00:00:00"
        : UrlEncodedToString(posted.FloatingTimeSpan);

      var errorsDetected = new List<string>();
      if (!VerifyPartialInterval(view, posted, floatingTimeSpan, errorsDetected))
      {
        return BuildErrorResponse($"Correct the errors and retry the save operation again. {string.Join(", ", errorsDetected)}");
      }

      if (!string.IsNullOrWhiteSpace(posted.ClearDate) && !NonEventsHelper.TryParseDate(posted.ClearDate, out var picked))
      {
        return BuildErrorResponse($"There is a problem to parse a valid date for value: '{posted.ClearDate}'");
      }

      var partial = view.TimeConfiguration?.Intervals
          .FirstOrDefault(i => string.Equals(i.ResolveName(), resourceName, StringComparison.OrdinalIgnoreCase))
        ?? throw new InvalidOperationException($"Failed to find the 'Partial Interval' configuration '{resourceName}'.");

      if (string.IsNullOrWhiteSpace(partial.DisplayName))
        partial.DisplayName = resourceName;

      partial.DaysOfWeek = posted.DaysOfWeek;
      partial.FloatingTimeSpan = floatingTimeSpan;
      partial.Start ??= new DayTime();
      partial.Start.DayOfWeek = posted.Start?.DayOfWeek ?? DayOfWeek.Sunday;
      partial.Start.Time = UrlEncodedToString(posted.Start?.Time);
      partial.End ??= new DayTime();
      partial.End.DayOfWeek = posted.End?.DayOfWeek ?? DayOfWeek.Sunday;
      partial.End.Time = UrlEncodedToString(posted.End?.Time);
      partial.Warning ??= new MinMax();
      partial.Warning.Min = posted.Warning?.Min ?? -1;
      partial.Warning.Max = posted.Warning?.Max ?? -1;
      partial.Warning.LogText = UrlEncodedToString(posted.Warning?.LogText);
      partial.Error ??= new MinMax();
      partial.Error.Min = posted.Error?.Min ?? -1;
      partial.Error.Max = posted.Error?.Max ?? -1;
      partial.Error.LogText = UrlEncodedToString(posted.Error?.LogText);
      partial.ClearDate = !string.IsNullOrWhiteSpace(posted.ClearDate)
        && NonEventsHelper.TryParseDate(posted.ClearDate, out var clearDateTime)
        ? clearDateTime
        : null;

      await saveProtectedSettingsService.SaveAsync(settings).ConfigureAwait(false);
      ReloadConfiguration();

      return Ok(GetApiCollection(new
      {
        Status = new ExecutedActionMessage { StatusOk = true },
        resourceName
      }));
    }
    catch (JsonException jsonException)
    {
      _logger.LogWarning(jsonException, "Invalid Partial Interval save payload.");
      return BuildErrorResponse("Invalid Partial Interval configuration payload.");
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "Error saving the Partial Interval configuration '{ResourceName}'.", resourceName);
      return BuildErrorResponse(string.IsNullOrEmpty(exception.Message)
        ? "Failed to save the Partial Interval configuration."
        : exception.Message);
    }
  }

  private static bool VerifyPartialInterval(NonEventView view, PartialIntervalSaveData posted, string floatingTimeSpan, List<string> errors)
  {
    var isSlidingWindowConfiguration = posted.Type is (int)IntervalType.SlidingWindow or (int)IntervalType.SlidingWindowMultipleDays;

    var isMultipleDaysConfiguration = posted.Type is (int)IntervalType.MultipleDays or (int)IntervalType.SlidingWindowMultipleDays;

    if (isSlidingWindowConfiguration)
    {
      if (!TimeSpan.TryParse(floatingTimeSpan, CultureInfo.InvariantCulture, out var floatingTime))
      {
        errors.Add($"The configuration parameter ' Time span - Sliding Window' does not contain a valid time span (value='{floatingTimeSpan}')");
      }
      else if (TimeSpan.TryParse(view.TimeConfiguration?.TimeSpan, CultureInfo.InvariantCulture, out var durationTime) && floatingTime >= durationTime)
      {
        errors.Add($"The Sliding Window time span ({floatingTimeSpan}) must be SMALLER than the Search time span ({view.TimeConfiguration?.TimeSpan}). The system needs a larger data window to properly evaluate the sliding window interval. Either enlarge the window or reduce the sliding window time span.");
      }
    }

    var startTime = UrlEncodedToString(posted.Start?.Time);
    var endTime = UrlEncodedToString(posted.End?.Time);

    if (!TimeSpan.TryParse(startTime, CultureInfo.InvariantCulture, out var start))
    {
      errors.Add($"The configuration parameter 'Start time' does not contain a valid time span (value='{startTime}')");
    }
    else if (!NonEventsHelper.IsTimeOfDay(start))
    {
      errors.Add($"Start time '{startTime}' is not a valid time of day (00:00:00–23:59:59)");
    }

    if (!TimeSpan.TryParse(endTime, CultureInfo.InvariantCulture, out var end))
    {
      errors.Add($"The configuration parameter 'End time' does not contain a valid time span (value='{endTime}')");
    }
    else if (!NonEventsHelper.IsTimeOfDay(end))
    {
      errors.Add($"End time '{endTime}' is not a valid time of day (00:00:00–23:59:59)");
    }

    if (isMultipleDaysConfiguration)
    {
      if (string.IsNullOrEmpty(posted.DaysOfWeek?.First()))
      {
        errors.Add(posted.Type == (int)IntervalType.SlidingWindowMultipleDays
          ? $"You must select at least one day to be evaluated using 'Sliding Window - Multiple days' Non Events partial configuration"
          : $"You must select at least one day to be evaluated using 'Multiple days' Non Events partial configuration");
        return false;
      }
    }

    var singleDayEvaluation = isMultipleDaysConfiguration || posted.Start?.DayOfWeek == posted.End?.DayOfWeek;

    if (errors.Count == 0 && singleDayEvaluation && start >= end)
    {
      var evaluationKind = isMultipleDaysConfiguration
        ? "single day evaluation of each selected day"
        : "single day evaluation";
      errors.Add($"Start time ({startTime}) is not allowed to be greater or equal than the end time ({endTime}) for {evaluationKind} using {ConfigurationTypeDescription(posted.Type)}");
      return false;
    }

    // Verify that not all thresholds are disabled
    if ((posted.Error?.Max ?? -1) == -1 && (posted.Error?.Min ?? 0) < 1 &&
        (posted.Warning?.Max ?? -1) == -1 && (posted.Warning?.Min ?? 0) < 1)
    {
      errors.Add($"All thresholds (Min/Max) are currently set to disabled values, which is not allowed");
    }

    return errors.Count == 0;
  }

  private static string ConfigurationTypeDescription(int type) => type switch
  {
    (int)IntervalType.SlidingWindowMultipleDays => "'Partial Interval - Sliding Window - Multiple days' Non Events configuration",
    (int)IntervalType.MultipleDays => "'Partial Interval - Multiple days' Non Events configuration",
    _ => "Non Events 'Partial Interval' configuration"
  };

  [HttpGet]
  [Route("DetailsMonthlyInterval")]
  public async Task<IActionResult> DetailsMonthlyInterval(string resourceName, string categoryName, string applicationName, bool? names = null)
  {
    (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

    try
    {
      var model = await _viewModelService.BuildMonthlyIntervalDetailsAsync(resourceName, applicationName, names ?? false, HttpContext.RequestAborted).ConfigureAwait(false);

      model.LogApiSearch?.DetailsAction = nameof(DetailsMonthlyInterval);
      model.LogApiSearch?.Expanded = names.HasValue;

      var result = GetApiCollection(model);
      result.Collection.Template = GetTemplates(["_CommonScripts", "MonthlyIntervalDetails", "#LogApiSearch"]);

      return Ok(result);
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "There is a problem presenting the 'Details' for the Non-Events '{Category}' configuration: '{ResourceName}'.", categoryName, resourceName);

      return PartialIntervalError($"There is a problem presenting the 'Details' for the Non-Events '{categoryName}' configuration: '{resourceName}'. Please review the diagnostics file for additional information.");
    }
  }

  [HttpGet]
  [Route("EditMonthlyInterval")]
  public async Task<IActionResult> EditMonthlyInterval(string resourceName, string categoryName, string applicationName, string? data = null)
  {
    (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

    var effectiveResourceName = string.IsNullOrWhiteSpace(data)
      ? resourceName
      : UrlEncodedToString(data);

    try
    {
      var model = await _viewModelService.BuildMonthlyIntervalEditAsync(effectiveResourceName, applicationName, HttpContext.RequestAborted).ConfigureAwait(false);

      var result = GetApiCollection(model);
      result.Collection.Template = GetTemplates(["_CommonScripts", "MonthlyIntervalEdit"]);

      return Ok(result);
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "There is a problem presenting the 'Edit' modal for the Non-Events '{Category}' configuration: '{ResourceName}'.", categoryName, effectiveResourceName);

      return PartialIntervalError($"There is a problem presenting the 'Edit' modal for the Non-Events '{categoryName}' configuration: '{effectiveResourceName}'. Please review the diagnostics file for additional information.");
    }
  }

  [HttpPost]
  [Route("SaveMonthlyInterval")]
  public async Task<IActionResult> SaveMonthlyInterval([FromBody] ActionPostRequestDto data, [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService, [FromServices] ISettingsValidationService validationService)
  {
    var resourceName = UrlEncodedToString(data.ResourceName);

    try
    {
      ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

      var posted = JsonConvert.DeserializeObject<MonthlyIntervalSaveData>(data.Data) ?? throw new InvalidOperationException("Failed to deserialize the Monthly Interval configuration data.");

      var applicationName = UrlEncodedToString(data.ApplicationName);

      var settings = _agentSettings.Value;
      // Validate the posted bounds against the parent view first, then apply them to the child entity.
      var view = settings.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == applicationName)
        ?? throw new InvalidOperationException($"Failed to find the Non-Event configuration '{applicationName}'.");

      var errors = validationService.ValidateMonthlyInterval(view, new MonthlyInterval
      {
        StartDay = posted.StartDay,
        EndDay = posted.EndDay,
        Warning = posted.Warning,
        Error = posted.Error
      });
      if (errors.Count > 0)
      {
        return BuildErrorResponse($"Correct the errors and retry the save operation again. {string.Join(" ", errors.Select(e => e.Message))}");
      }

      var nameFromView = UrlEncodedToString(posted.NameFromView);
      var monthly = view.MonthlyIntervals
        .FirstOrDefault(m => string.Equals(NonEventsHelper.GetMonthlyResourceName(view, m), nameFromView, StringComparison.OrdinalIgnoreCase))
        ?? throw new InvalidOperationException($"Failed to find the 'Monthly Interval' configuration '{resourceName}' in '{applicationName}'.");

      DateTimeOffset? clearDateTimeOffset = null;

      if (!string.IsNullOrWhiteSpace(posted.ClearDateTime))
      {
        if (!NonEventsHelper.TryParseDate(posted.ClearDateTime, out var picked))
        {
          return BuildErrorResponse($"Invalid date time for Clear Date Time: {posted.ClearDateTime}");
        }

        clearDateTimeOffset = new DateTimeOffset(picked, TimeSpan.Zero); // force UTC
      }

      monthly.Description = posted.Description;
      monthly.StartDay = posted.StartDay;
      monthly.EndDay = posted.EndDay;
      monthly.Warning ??= new MinMax();
      monthly.Warning.Min = posted.Warning?.Min ?? -1;
      monthly.Warning.Max = posted.Warning?.Max ?? -1;
      monthly.Warning.LogText = UrlEncodedToString(posted.Warning?.LogText);
      monthly.Error ??= new MinMax();
      monthly.Error.Min = posted.Error?.Min ?? -1;
      monthly.Error.Max = posted.Error?.Max ?? -1;
      monthly.Error.LogText = UrlEncodedToString(posted.Error?.LogText);

      monthly.ClearDateTime = clearDateTimeOffset;

      await saveProtectedSettingsService.SaveAsync(settings).ConfigureAwait(false);
      ReloadConfiguration();

      return Ok(GetApiCollection(new
      {
        Status = new ExecutedActionMessage { StatusOk = true },
        resourceName = NonEventsHelper.GetMonthlyResourceName(view, monthly)
      }));
    }
    catch (JsonException jsonException)
    {
      _logger.LogWarning(jsonException, "Invalid Monthly Interval save payload.");
      return BuildErrorResponse("Invalid Monthly Interval configuration payload.");
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "Error saving the Monthly Interval configuration '{ResourceName}'.", resourceName);
      return BuildErrorResponse(string.IsNullOrEmpty(exception.Message)
        ? "Failed to save the Monthly Interval configuration."
        : exception.Message);
    }
  }

  [HttpGet]
  [Route("DetailsAckNak")]
  public async Task<IActionResult> DetailsAckNak(string resourceName, string categoryName, string applicationName, bool? names = null)
  {
    (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

    try
    {
      var model = await _viewModelService.BuildAckNakDetailsAsync(resourceName, names ?? false, HttpContext.RequestAborted).ConfigureAwait(false);

      model.LogApiSearch?.DetailsAction = nameof(DetailsAckNak);
      model.LogApiSearch?.Expanded = names.HasValue;

      var result = GetApiCollection(model);
      result.Collection.Template = GetTemplates(["_CommonScripts", "AckNakDetails", "#LogApiSearch"]);

      return Ok(result);
    }
    catch (NonEventsConfigurationException exception)
    {
      _logger.LogError(exception, "The Non-Events '{Category}' configuration '{ResourceName}' cannot be presented.", categoryName, resourceName);

      return PartialIntervalError(exception.Message);
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "There is a problem presenting the 'Details' for the Non-Events '{Category}' configuration: '{ResourceName}'.", categoryName, resourceName);

      return PartialIntervalError($"There is a problem presenting the 'Details' for the Non-Events '{categoryName}' configuration: '{resourceName}'. Please review the diagnostics file for additional information.");
    }
  }

  [HttpGet]
  [Route("ShowMissingAckNaks")]
  public async Task<IActionResult> ShowMissingAckNaks(string resourceName, string categoryName, string applicationName, int page = 1, int pageSize = 0)
  {
    (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

    try
    {
      var model = await _viewModelService.BuildAckNakMissingAsync(
        resourceName,
        new AckNakPageRequest(page, pageSize),
        HttpContext.RequestAborted).ConfigureAwait(false);

      var result = GetApiCollection(model);
      result.Collection.Template = GetTemplates(["_CommonScripts", "AckNakMissingEvents"]);

      return Ok(result);
    }
    catch (FlowSearchRequestException exception)
    {
      _logger.LogError(exception, "There is a problem presenting the missing ACK/NAKs for the Log View: '{ResourceName}'.", resourceName);

      return PartialIntervalError(EvaluationErrorText.Compose(
        $"There is a problem presenting the missing ACK/NAKs for the Log View: '{resourceName}'",
        genericTrailer: "See the agent diagnostics for details.",
        reason: exception.Reason));
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "There is a problem presenting the missing ACK/NAKs for the Log View: '{ResourceName}'.", resourceName);

      return PartialIntervalError($"There is a problem presenting the missing ACK/NAKs for the Log View: '{resourceName}'. Please review the diagnostics file for additional information. {exception.Message}");
    }
  }

  [HttpGet]
  [Route("ShowDelayedAckNaks")]
  public async Task<IActionResult> ShowDelayedAckNaks(string resourceName, string categoryName, string applicationName, int page = 1, int pageSize = 0)
  {
    (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

    try
    {
      var model = await _viewModelService.BuildAckNakDelayedAsync(
        resourceName,
        new AckNakPageRequest(page, pageSize),
        HttpContext.RequestAborted).ConfigureAwait(false);

      var result = GetApiCollection(model);
      result.Collection.Template = GetTemplates(["_CommonScripts", "AckNakDelayedEvents"]);

      return Ok(result);
    }
    catch (FlowSearchRequestException exception)
    {
      _logger.LogError(exception, "There is a problem presenting the delayed ACK/NAKs for the Log View: '{ResourceName}'.", resourceName);

      return PartialIntervalError(EvaluationErrorText.Compose(
        $"There is a problem presenting the delayed ACK/NAKs for the Log View: '{resourceName}'",
        genericTrailer: "See the agent diagnostics for details.",
        reason: exception.Reason));
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "There is a problem presenting the delayed ACK/NAKs for the Log View: '{ResourceName}'.", resourceName);

      return PartialIntervalError(exception.Message);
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
      var request = new AckNakDiagnosticsRequest(page, pageSize, messageType, endpointId, interchangeId, showNonChain);
      var model = await _viewModelService.BuildAckNakDiagnosticsAsync(
        resourceName,
        request,
        HttpContext.RequestAborted).ConfigureAwait(false);

      var result = GetApiCollection(model);
      result.Collection.Template = GetTemplates(["_CommonScripts", "AckNakDiagnoseEvents"]);

      return Ok(result);
    }
    catch (NonEventsConfigurationException exception)
    {
      _logger.LogError(exception, "The Non-Events '{Category}' configuration '{ResourceName}' cannot be diagnosed.", categoryName, resourceName);

      return PartialIntervalError(exception.Message);
    }
    catch (FlowSearchRequestException exception)
    {
      _logger.LogError(exception, "There is a problem diagnosing the Log Events for the Log View: '{ResourceName}'.", resourceName);

      return PartialIntervalError(EvaluationErrorText.Compose(
        $"There is a problem diagnosing the Log Events for the Log View: '{resourceName}'",
        genericTrailer: "See the agent diagnostics for details.",
        reason: exception.Reason));
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "There is a problem diagnosing the Log Events for the Log View: '{ResourceName}'.", resourceName);

      return PartialIntervalError($"There is a problem diagnosing the Log Events for the Log View: '{resourceName}'. Please review the diagnostics file for additional information.");
    }
  }

  [HttpGet]
  [Route("DiagnoseNonEventLogEvents")]
  public async Task<IActionResult> DiagnoseNonEventLogEvents(
    string resourceName,
    string categoryName,
    string applicationName,
    [FromServices] IDurationStatisticsActions statistics,
    [FromServices] INonEventDiagnosticsService diagnostics,
    int rows = 0)
  {
    (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

    try
    {
      var model = await diagnostics.BuildNonEventDiagnosticsAsync(resourceName, categoryName, applicationName, rows, statistics.Current, HttpContext.RequestAborted).ConfigureAwait(false);

      var result = GetApiCollection(model);
      result.Collection.Template = GetTemplates(["_CommonScripts", "NonEventDiagnoseEvents"]);

      return Ok(result);
    }
    catch (NonEventsConfigurationException exception)
    {
      _logger.LogError(exception, "The Non-Events '{Category}' configuration '{ResourceName}' cannot be diagnosed.", categoryName, resourceName);

      return PartialIntervalError(exception.Message);
    }
    catch (FlowSearchRequestException exception)
    {
      _logger.LogError(exception, "There is a problem diagnosing the Log Events for the '{Category}' configuration: '{ResourceName}'.", categoryName, resourceName);

      return PartialIntervalError(EvaluationErrorText.Compose(
        $"There is a problem diagnosing the Log Events for the '{categoryName}' configuration: '{resourceName}'",
        genericTrailer: "See the agent diagnostics for details.",
        reason: exception.Reason));
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "There is a problem diagnosing the Log Events for the '{Category}' configuration: '{ResourceName}'.", categoryName, resourceName);

      return PartialIntervalError($"There is a problem diagnosing the Log Events for the '{categoryName}' configuration: '{resourceName}'. Please review the diagnostics file for additional information.");
    }
  }

  private IActionResult PartialIntervalError(string message)
  {
    var model = GetApiCollection(new ActionError { Title = "Error", Message = message });

    model.Collection.Template = GetTemplates(["_CommonScripts", "Exception"]);

    return Ok(model);
  }

  [HttpGet]
  [Route("ShowLogView")]
  public IActionResult ShowLogView(string resourceName, string categoryName, string applicationName)
  {
    return LogViewNavigation(resourceName, categoryName, applicationName,
      "Navigate", "Show Log View",
      "There is a problem opening the Log View configuration: '{ResourceName}'.");
  }

  [HttpGet]
  [Route("OpenLogViewNewTab")]
  public IActionResult OpenLogViewNewTab(string resourceName, string categoryName, string applicationName)
  {
    return LogViewNavigation(resourceName, categoryName, applicationName,
      "NavigateNewTab", "Open Log View New Tab",
      "There is a problem opening the Log View configuration in a new tab: '{ResourceName}'.");
  }

  private IActionResult LogViewNavigation(string resourceName, string categoryName, string applicationName,
    string templateName, string actionDisplayName, string logErrorMessage)
  {
    try
    {
      (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

      (var searchJson, var expanded) = categoryName switch
      {
        "Full Interval" => _viewModelService.BuildFullIntervalLogViewLink(resourceName),
        "Partial Interval" or "Partial Interval - Multiple Days" or "Partial Interval - Sliding Window" or "Partial Interval - Sliding Window - Multiple Days" =>
            _viewModelService.BuildPartialIntervalLogViewLink(resourceName, applicationName),
        "Monthly Interval" => _viewModelService.BuildMonthlyIntervalLogViewLink(resourceName, applicationName),
        "ACK/NAK" => _viewModelService.BuildAckNakLogViewLink(resourceName),
        _ => throw new NotSupportedException($"'{actionDisplayName}' is not yet implemented for category '{categoryName}'.")
      };

      var result = GetApiCollection(new
      {
        Name = resourceName,
        LogViewIdHrefQuery = $@"{{'searchJson':'{searchJson.Replace("'", @"\'")}' }}", // escape single quotes so the template's {{...}} keep parsing correctly
        LogViewIdHref = $"{{{{actionApi.href.logView({expanded}, logViewHrefSearchJson)}}}}", // doubled braces yield the literal Mustache expression that the UI resolves later
      });

      result.Collection.Template = GetTemplates(["_CommonScripts", templateName]);

      return Ok(result);
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, logErrorMessage, resourceName);
      return BuildErrorResponse(exception.Message);
    }
  }

  [HttpPost]
  [Route("SaveFullInterval")]
  public async Task<IActionResult> SaveFullInterval([FromBody] ActionPostRequestDto data, [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService, [FromServices] ISettingsValidationService settingsValidationService)
  {
    try
    {
      ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

      var threshold = JsonConvert.DeserializeObject<FullIntervalThresholdData>(data.Data) ?? throw new InvalidOperationException("Failed to deserialize the Full Interval threshold data.");

      var errors = new List<string>();
      if (!VerifyFullInterval(UrlEncodedToString(threshold.TimeSpan), errors))
      {
        return BuildErrorResponse($"Correct errors and retry the save operation again. {string.Join(", ", errors)}");
      }

      var settings = _agentSettings.Value;
      var resourceName = UrlEncodedToString(data.ResourceName);
      var view = settings.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == resourceName)
        ?? throw new InvalidOperationException($"Failed to find the 'Full Interval' configuration '{resourceName}'.");

      view.Description = threshold.Description;
      view.TimeConfiguration ??= new NonEventTimeConfiguration();
      view.TimeConfiguration.TimeSpan = UrlEncodedToString(threshold.TimeSpan);
      view.TimeConfiguration.Warning ??= new MinMax();
      view.TimeConfiguration.Warning.Min = threshold.WarningMin;
      view.TimeConfiguration.Warning.Max = threshold.WarningMax;
      view.TimeConfiguration.Warning.LogText = threshold.WarningLogText;
      view.TimeConfiguration.Error ??= new MinMax();
      view.TimeConfiguration.Error.Min = threshold.ErrorMin;
      view.TimeConfiguration.Error.Max = threshold.ErrorMax;
      view.TimeConfiguration.Error.LogText = threshold.ErrorLogText;

      if (!string.IsNullOrWhiteSpace(threshold.ClearDateTimeUTC))
      {
        if (!NonEventsHelper.TryParseDate(threshold.ClearDateTimeUTC, out var picked))
        {
          return BuildErrorResponse($"There is a problem to parse a valid date for value: '{threshold.ClearDateTimeUTC}'");
        }

        view.ClearDate = picked;
      }
      else
      {
        view.ClearDate = null;
      }

      var detailedErrors = settingsValidationService.ValidateNonEventView(view, settings.Monitoring.IntervalInSeconds);
      if (detailedErrors.Count > 0)
      {
        _logger.LogWarning("Refused the Full Interval edit of '{ResourceName}'. {Errors}", resourceName, string.Join(" ", detailedErrors.Select(e => e.ToString(" "))));

        return BuildErrorResponse($"Correct errors and retry the save operation again. {string.Join(", ", detailedErrors.Select(e => $"{e.Code}: {e.Message}"))}");
      }

      await saveProtectedSettingsService.SaveAsync(settings).ConfigureAwait(false);
      ReloadConfiguration();

      return Ok(GetApiCollection(new ExecutedActionMessage { StatusOk = true }));
    }
    catch (JsonException jsonException)
    {
      _logger.LogWarning(jsonException, "Invalid Full Interval save payload.");
      return BuildErrorResponse("Invalid Full Interval configuration payload.");
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "Error saving the Full Interval configuration.");
      return BuildErrorResponse(string.IsNullOrEmpty(exception.Message)
        ? "Failed to save the Full Interval configuration."
        : exception.Message);
    }
  }

  [HttpPost]
  [Route("ClearAllFailed")]
  public Task<IActionResult> ClearAllFailed(
    [FromBody] ActionPostRequestDto data,
    [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService,
    [FromServices] TimeProvider timeProvider) => ClearAllFailedInternal(data, today: false, saveProtectedSettingsService, timeProvider);

  [HttpPost]
  [Route("ClearAllFailedToday")]
  public Task<IActionResult> ClearAllFailedToday(
    [FromBody] ActionPostRequestDto data,
    [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService,
    [FromServices] TimeProvider timeProvider) => ClearAllFailedInternal(data, today: true, saveProtectedSettingsService, timeProvider);

  private async Task<IActionResult> ClearAllFailedInternal(
    ActionPostRequestDto data,
    bool today,
    ISaveProtectedSettingsService saveProtectedSettingsService,
    TimeProvider timeProvider)
  {
    var resourceName = data.ResourceName;

    try
    {
      (resourceName, var categoryName, var applicationName) = StandardUrlEncoded(resourceName, data.CategoryName, data.ApplicationName);

      var settings = _agentSettings.Value;

      // "Today" clears up to the end of the agent's local day, otherwise up to now.
      var cycle = CycleClock.FromTimeProvider(timeProvider);
      var clearTime = today ? cycle.EndOfHostDay : cycle.LocalNow;
      var clearTimeText = clearTime.ToString("yyyy-MM-dd HH:mm:ss zzz", CultureInfo.InvariantCulture) + " (agent local time)";

      var message = $"No longer evaluating events for the Non-Events configuration: '{resourceName}' older than {clearTimeText}";

      switch (categoryName)
      {
        case "Full Interval":
        {
          var view = settings.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == resourceName)
            ?? throw new InvalidOperationException($"Failed to find a match for the Non-Events configuration: {resourceName}, Category: {categoryName}.");

          view.ClearDate = clearTime;
          break;
        }

        case "Partial Interval":
        case "Partial Interval - Multiple Days":
        case "Partial Interval - Sliding Window":
        case "Partial Interval - Sliding Window - Multiple Days":
        {
          var view = settings.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == applicationName)
            ?? throw new InvalidOperationException($"Failed to find a match for the Non-Events configuration: {resourceName}, Category: {categoryName}.");

          var partial = view.TimeConfiguration?.Intervals.FirstOrDefault(i => string.Equals(i.ResolveName(), resourceName, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"Failed to find a match for the Non-Events configuration: {resourceName}, Category: {categoryName}.");

          partial.ClearDate = clearTime;
          break;
        }

        case "Monthly Interval":
        {
          var monthlyView = settings.Monitoring.NonEventViews.FirstOrDefault(v => v.Name == applicationName)
            ?? throw new InvalidOperationException($"Failed to find a match for the Non-Events configuration: {resourceName}, Category: {categoryName}.");

          var monthly = monthlyView.MonthlyIntervals.FirstOrDefault(
              m => string.Equals(NonEventsHelper.GetMonthlyResourceName(monthlyView, m), resourceName, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException($"Failed to find a match for the Non-Events configuration: {resourceName}, Category: {categoryName}.");

          monthly.ClearDateTime = clearTime;

          var nextPeriod = _viewModelService.BuildMonthlyIntervalNextPeriod(resourceName, applicationName);
          message = $"The monthly Monitoring configuration: '{resourceName}' now ignores Warnings and Errors until the next period: {nextPeriod}.\r\nClear Date Time: {clearTimeText}";
          break;
        }

        case "ACK/NAK":
        {
          var view = settings.Monitoring.AckNackViews.FirstOrDefault(v => v.Name == resourceName)
            ?? throw new InvalidOperationException($"Failed to find a match for the Non-Events configuration: {resourceName}, Category: {categoryName}.");

          view.ClearDateTimeUTC = clearTime.ToUniversalTime();
          break;
        }

        default:
          throw new NotSupportedException($"Clear is not yet implemented for category '{categoryName}'.");
      }

      await saveProtectedSettingsService.SaveAsync(settings).ConfigureAwait(false);
      ReloadConfiguration();

      var result = GetApiCollection(new ExecutedActionMessage { StatusOk = true, Message = message });
      result.Collection.Template = GetTemplates(["Execute"]);

      return Ok(result);
    }
    catch (Exception exception)
    {
      _logger.LogError(exception, "Error clearing previously failed executions for '{ResourceName}'.", resourceName);
      return BuildErrorResponse($"An error occurred when trying to clear all previously failed executions for the configuration: '{resourceName}'. Error: {exception.Message}");
    }
  }

  private static bool VerifyFullInterval(string timeSpan, List<string> errors)
  {
    if (!TimeSpan.TryParse(timeSpan, CultureInfo.InvariantCulture, out var duration))
    {
      errors.Add($"The configuration parameter 'Search time span' does not contain a valid time span (value='{timeSpan}')");
    }
    else
    {
      if (duration.TotalSeconds < 1)
        errors.Add($"The configuration parameter 'Search time span' must be greater than value='{timeSpan}'");
    }

    return errors.Count == 0;
  }

  private ApiCollectionDto GetApiCollection(object? data = null)
  {
    return new ApiCollectionDto
    {
      Collection = new CollectionDto
      {
        Items = data != null ? [new ItemDto { Data = data }] : [],
        Href = new Uri(HttpContext.Request.GetDisplayUrl()),
        Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion
      }
    };
  }

  private ObjectResult BuildErrorResponse(string message)
  {
    const int statusCode = StatusCodes.Status500InternalServerError;

    var apiCollection = new ApiCollectionDto
    {
      Collection = new CollectionDto
      {
        Error = new ErrorDto
        {
          Code = statusCode.ToString(),
          Title = "Exception",
          Message = message
        },
        Items = new List<ItemDto>(),
        Href = new Uri(HttpContext.Request.GetDisplayUrl()),
        Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(this.GetType())!.Location).FileVersion
      }
    };

    return StatusCode(statusCode, apiCollection);
  }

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

  [return: NotNullIfNotNull("encodedString")]
  private static string? UrlEncodedToString(string? encodedString) => !string.IsNullOrEmpty(encodedString) ? Flurl.Url.Decode(encodedString, false) : string.Empty;
}
