/*
 * The agent's actions over the generated ActionsControllerGenerated: the view models of the AI
 * Diagnostics and Queue Manager details, the Local Queue threshold edit and its save, and the
 * message list of a local queue, browsed through the pooled IBM MQ connection. A queue's resource
 * carries the queue manager's Manager name as its application name, so that name finds the queue
 * manager's settings.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

using Newtonsoft.Json;

using Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Models.Actions;
using Gallerel.Agent.IBM.Models.Settings;
using Gallerel.Agent.IBM.Models.ViewModels;
using Gallerel.Agent.IBM.Services.Connection;
using Gallerel.Agent.IBM.Services.Operations;
using Gallerel.Agent.IBM.Settings;
using Gallerel.Agent.IBM.Templates.AdditionalParameters;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.SourceGenerators.ActionControllerBase;

namespace Gallerel.Agent.IBM.Controllers;

/// <summary>
/// Each hook the generated base calls returns its view model as Task&lt;object&gt;: anonymous
/// objects for the views, and ListMessagesViewModel for the message list. Only the save writes
/// settings back.
/// </summary>
[ApiController]
public class ActionsController : ActionsControllerGenerated
{
    /// <summary>
    /// This is the snapshot of this request. SaveLocalQueueAsync edits a queue manager inside it
    /// and then saves this whole object.
    /// </summary>
    private readonly AgentSettingsModel _agentSettings;
    private readonly AiDiagnosticsSettingsModel _aiDiagnosticsSettings;
    private readonly AIDiagnosticsResult _aiDiagnosticsResult;
    /// <summary>
    /// Gives the queue manager connection that the message browse runs on.
    /// </summary>
    private readonly IBMMQConnectionService _connectionService;
    private readonly IBMMQMessageService _messageService;
    /// <summary>
    /// Persists _agentSettings after SaveLocalQueueAsync has changed it.
    /// </summary>
    private readonly ISaveProtectedSettingsService _saveSettingsService;

    /// <summary>
    /// The .Value of each option is read here, so every method in this request works on the same
    /// settings objects.
    /// </summary>
    public ActionsController(
        ILogger<ActionsController> logger,
        IOptionsSnapshot<AgentSettingsModel> agentSettings,
        IOptionsSnapshot<AiDiagnosticsSettingsModel> aiDiagnosticsSettings,
        AIDiagnosticsResult aiDiagnosticsResult,
        IBMMQConnectionService connectionService,
        IBMMQMessageService messageService,
        ISaveProtectedSettingsService saveSettingsService) : base(logger)
    {
        _agentSettings = agentSettings.Value;
        _aiDiagnosticsSettings = aiDiagnosticsSettings.Value;
        _aiDiagnosticsResult = aiDiagnosticsResult;
        _connectionService = connectionService;
        _messageService = messageService;
        _saveSettingsService = saveSettingsService;
    }

    /// <summary>
    /// Ignores resourceName and applicationName, since the diagnostics are agent-wide. A default
    /// timestamp shows as "Never" instead of a date, and empty analysis text is replaced by a
    /// placeholder.
    /// </summary>
    protected override Task<object> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName)
    {
        object viewModel = new
        {
            Enabled = _aiDiagnosticsSettings.Enabled,
            Provider = _aiDiagnosticsSettings.Provider,
            IntervalInSeconds = _aiDiagnosticsSettings.GetIntervalInSeconds(),
            StatusCode = _aiDiagnosticsResult.StatusCode,
            StatusText = _aiDiagnosticsResult.StatusCode.ToString(),
            LastRun = _aiDiagnosticsResult.Timestamp == default ? "Never" : _aiDiagnosticsResult.Timestamp.ToString("u"),
            LastScan = _aiDiagnosticsResult.LastScanTimestamp == default ? "Never" : _aiDiagnosticsResult.LastScanTimestamp.ToString("u"),
            _aiDiagnosticsResult.LastScanResult,
            Analysis = string.IsNullOrEmpty(_aiDiagnosticsResult.Analysis) ? "No analysis available" : _aiDiagnosticsResult.Analysis,
            _aiDiagnosticsResult.IsManuallyCleared
        };

        // Nothing here is awaited, so the model is wrapped in a finished task.
        return Task.FromResult(viewModel);
    }

    /// <summary>
    /// When no queue manager matches applicationName, FindQueueManager throws KeyNotFoundException.
    /// Enums and time spans are sent as their ToString text.
    /// </summary>
    protected override Task<object> GetQueueManagerDetailsViewModelAsync(string resourceName, string applicationName)
    {
        var config = FindQueueManager(applicationName);

        object viewModel = new
        {
            resourceName,
            applicationName,
            config.Name,
            config.Description,
            config.Server,
            config.Port,
            config.Manager,
            config.Channel,
            config.UseSSL,
            config.AuthenticationEnabled,
            EvaluationType = config.EvaluationType.ToString(),
            config.WarningLimit,
            config.ErrorLimit,
            config.WarningQuota,
            config.ErrorQuota,
            WarningTimeSpan = config.WarningTimeSpan.ToString(),
            ErrorTimeSpan = config.ErrorTimeSpan.ToString(),
            SpecificQueues = config.SpecificQueues.Select(q => new
            {
                q.Name,
                q.Description,
                EvaluationType = q.EvaluationType.ToString(),
                q.WarningLimit,
                q.ErrorLimit,
                WarningTimeSpan = q.WarningTimeSpan.ToString(),
                ErrorTimeSpan = q.ErrorTimeSpan.ToString()
            }).ToList()
        };

        return Task.FromResult(viewModel);
    }

    protected override Task<object> GetLocalQueueEditViewModelAsync(string resourceName, string applicationName)
    {
        var config = FindQueueManager(applicationName);
        // The queue's own entry, or null when it has no thresholds of its own.
        var specificQueue = FindSpecificQueue(config, resourceName);
        // Limits come from the specific queue when there is one, else from the queue manager. A
        // queue missing from SpecificQueues shows the manager's values, with
        // useQueueManagerDefaults set to true and an empty description.
        QuotaTimeLimit limits = (QuotaTimeLimit?)specificQueue ?? config;

        // EvaluationTypeOptions has one entry per EvaluationType value. Only the current type
        // carries "selected", so the edit form can render a preselected choice.
        object viewModel = new
        {
            resourceName,
            applicationName,
            config.Manager,
            config.Server,
            config.Port,
            config.Channel,
            useQueueManagerDefaults = specificQueue == null,
            fields = new
            {
                description = specificQueue?.Description ?? string.Empty,
                evaluationType = (int)limits.EvaluationType,
                EvaluationTypeOptions = Enum.GetValues<EvaluationType>().Select(e => new
                {
                    Value = (int)e,
                    Text = e.ToString(),
                    Selected = e == limits.EvaluationType ? "selected" : string.Empty
                }).ToList(),
                warningLimit = limits.WarningLimit,
                errorLimit = limits.ErrorLimit,
                warningQuota = limits.WarningQuota,
                errorQuota = limits.ErrorQuota,
                warningTimeSpan = limits.WarningTimeSpan.ToString(),
                errorTimeSpan = limits.ErrorTimeSpan.ToString()
            }
        };

        return Task.FromResult(viewModel);
    }

    protected override async Task<object> GetLocalQueueListMessagesViewModelAsync(string resourceName, string applicationName, ListMessagesPaginationParameters listmessagespaginationparameters)
    {
        var config = FindQueueManager(applicationName);
        // The message rows are judged against the same thresholds the edit form shows.
        QuotaTimeLimit limits = (QuotaTimeLimit?)FindSpecificQueue(config, resourceName) ?? config;
        // Missing parameters give page 1 with 25 items, and zero or negative values are raised to
        // 1.
        int page = Math.Max(1, listmessagespaginationparameters?.Page ?? 1);
        int pageSize = Math.Max(1, listmessagespaginationparameters?.NumberOfItems ?? 25);

        var queueManager = await _connectionService.ConnectAsync(config, HttpContext.RequestAborted);
        // The browse asks for page * pageSize messages, enough to reach the end of the requested
        // page. For example, page 3 of 25 asks for 75. TotalItems and TotalPages below count only
        // what this browse returned.
        var messages = await _messageService.BrowseMessagesAsync(queueManager, resourceName, page * pageSize, HttpContext.RequestAborted);

        // Every row's age is measured from this one instant, so rows are judged consistently.
        var now = DateTime.UtcNow;
        // TotalPages rounds up, so 60 messages at 25 per page give 3 pages, and no messages still
        // give 1. The rows are sorted oldest first. Page 3 of 25 skips 50 rows and takes the next
        // 25.
        return new ListMessagesViewModel
        {
            Name = resourceName,
            CategoryName = "Local Queue",
            ApplicationName = applicationName,
            Tab = listmessagespaginationparameters?.Tab ?? string.Empty,
            Server = config.Server,
            Manager = config.Manager,
            Description = config.Description,
            WarningLimit = limits.WarningLimit,
            ErrorLimit = limits.ErrorLimit,
            WarningTimeSpan = limits.WarningTimeSpan.ToString(),
            ErrorTimeSpan = limits.ErrorTimeSpan.ToString(),
            Sort = Order.ASC,
            CurrentPage = page,
            PageSize = pageSize,
            TotalItems = messages.Count,
            TotalPages = Math.Max(1, (messages.Count + pageSize - 1) / pageSize),
            Messages = messages.OrderBy(m => m.PutDateTime).Skip((page - 1) * pageSize).Take(pageSize)
                .Select(m => CreateRow(m, limits, now)).ToList()
        };
    }

    /// <summary>
    /// Saves the thresholds of one queue as a specific queue of its queue manager.
    /// </summary>
    protected override async Task<object> SaveLocalQueueAsync(ActionPostRequestDto data)
    {
        // A body that deserializes to null is rejected before any settings are touched.
        var thresholds = JsonConvert.DeserializeObject<QueueThresholdsConfigData>(data.Data ?? string.Empty)
            ?? throw new ArgumentException("No queue thresholds were posted.");
        var config = FindQueueManager(data.ApplicationName);

        // On the first save of a queue with no entry, a new specific queue is added to its
        // manager. From then on the queue uses its own thresholds instead of the manager's.
        var specificQueue = FindSpecificQueue(config, data.ResourceName);
        if (specificQueue == null)
        {
            specificQueue = new SpecificQueue { Name = data.ResourceName };
            config.SpecificQueues.Add(specificQueue);
        }

        specificQueue.Description = thresholds.Description;
        specificQueue.EvaluationType = thresholds.EvaluationType;
        specificQueue.WarningLimit = thresholds.WarningLimit;
        specificQueue.ErrorLimit = thresholds.ErrorLimit;
        specificQueue.WarningQuota = thresholds.WarningQuota;
        specificQueue.ErrorQuota = thresholds.ErrorQuota;
        // A blank time span is stored as zero, which CreateRow treats as no age limit. Text
        // TimeSpan.Parse cannot read throws here, before SaveAsync runs.
        specificQueue.WarningTimeSpan = string.IsNullOrWhiteSpace(thresholds.WarningTimeSpan) ? TimeSpan.Zero : TimeSpan.Parse(thresholds.WarningTimeSpan);
        specificQueue.ErrorTimeSpan = string.IsNullOrWhiteSpace(thresholds.ErrorTimeSpan) ? TimeSpan.Zero : TimeSpan.Parse(thresholds.ErrorTimeSpan);

        // Writes the whole agent settings, including the changed queue manager.
        await _saveSettingsService.SaveAsync(_agentSettings);

        // The saved queue entry is returned as the action's result.
        return specificQueue;
    }

    /// <summary>
    /// Matching ignores case, and the first of several matching managers wins. When Monitoring is
    /// null or nothing matches, KeyNotFoundException is thrown.
    /// </summary>
    private QueueManager FindQueueManager(string applicationName)
    {
        return _agentSettings.Monitoring?.QueueManagers.FirstOrDefault(q => string.Equals(q.Manager, applicationName, StringComparison.OrdinalIgnoreCase))
            ?? throw new KeyNotFoundException($"Queue manager '{applicationName}' is not configured.");
    }

    /// <summary>
    /// Queue names are compared without regard to case, and the first match is returned.
    /// </summary>
    private static SpecificQueue? FindSpecificQueue(QueueManager config, string queueName)
    {
        return config.SpecificQueues.FirstOrDefault(q => string.Equals(q.Name, queueName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A message older than the error (or warning) time span of the queue's thresholds is marked
    /// Error (or Warning); a zero time span sets no limit.
    /// </summary>
    private static ListMessagesRowViewModel CreateRow(MessageInfo message, QuotaTimeLimit limits, DateTime now)
    {
        // Age is the time between the message's put time and the list's shared now.
        var age = now - message.PutDateTime;
        // Error is checked first, so a message past both limits is Error. With a warning limit of
        // 00:10:00 and an error limit of 01:00:00, a 45-minute-old message is Warning and a
        // 2-hour-old one is Error. A zero span skips that level.
        var (status, logText) = limits.ErrorTimeSpan > TimeSpan.Zero && age > limits.ErrorTimeSpan
            ? (ResourceStatusCodeDto.ERROR, $"The message is older than the error threshold of {limits.ErrorTimeSpan}")
            : limits.WarningTimeSpan > TimeSpan.Zero && age > limits.WarningTimeSpan
                ? (ResourceStatusCodeDto.WARNING, $"The message is older than the warning threshold of {limits.WarningTimeSpan}")
                : (ResourceStatusCodeDto.OK, string.Empty);

        // MessageId is hex text decoded into bytes. Overtime shows as days.hh:mm:ss, so 1 day 2 h
        // 3 min 4 s gives "1.02:03:04", and Size is the message length in bytes.
        return new ListMessagesRowViewModel
        {
            MessageId = Convert.FromHexString(message.MessageId),
            StatusCode = status,
            LogText = logText,
            DateTime = message.PutDateTime,
            Time = message.PutDateTime.ToString("yyyy-MM-dd HH:mm:ss"),
            UTCOffSet = "UTC",
            Overtime = age.ToString(@"d\.hh\:mm\:ss"),
            Size = $"{message.MessageLength} B",
            Persistence = message.Persistence,
            Format = message.Format ?? string.Empty,
            User = message.ApplicationIdData ?? string.Empty,
            PutApplicationName = message.PutApplicationName ?? string.Empty
        };
    }
}
