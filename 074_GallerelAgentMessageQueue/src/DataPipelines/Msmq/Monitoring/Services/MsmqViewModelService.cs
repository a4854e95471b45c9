/*
 * Builds the view models that an MSMQ monitoring UI renders for a queue's message list, its edit
 * form and its details page, and writes threshold edits back into a settings computer object. Each
 * read method finds the configured computer by name in the current monitoring settings and
 * resolves the queue target through the data service. Every threshold is then taken from the
 * per-queue override, falling back to the computer default one field at a time. The list path
 * loads a page of messages through the admin service and grades each row by age and then by queue
 * depth. It also grades the opposite tab (journal or message queue) from a one-row fetch, so both
 * tab icons carry a status. Read methods catch every exception and return a null model with the
 * message; the two save methods throw ArgumentException on bad input and otherwise only change the
 * objects passed to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.MessageQueue.Abstractions.Msmq;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Extensions;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models.ViewModels;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.ViewModels;
using Gallerel.Agent.MessageQueue.Logging;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Services.Msmq;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Services;

/// <summary>
/// Has no state of its own besides the injected services, and reads settings through CurrentValue
/// on each call, so a settings reload is seen by the next request.
/// </summary>
public class MsmqViewModelService : IMsmqViewModelService
{
    /// <summary>
    /// Age message template: {0} receives "Error" or "Warning" and {1} the threshold span formatted
    /// with ToReadableString(0); EnrichMessageRow fills it.
    /// </summary>
    private const string TimeText = "{0}: the message is older than the Monitoring threshold ({1})";
    /// <summary>
    /// Depth message template: {0} receives "Error" or "Warning" and {1} the integer limit that was
    /// exceeded; ApplyCountThreshold fills it and appends it to each row's log text.
    /// </summary>
    private const string CountText = "{0}: the queue depth is above the threshold value of {1} messages";

    /// <summary>
    /// Stores the injected services without null checks, so a missing dependency only fails when a
    /// method that uses it runs.
    /// </summary>
    public MsmqViewModelService(
        IMsmqAdminService msmqAdminService,
        IOptionsMonitor<AgentSettingsModel> settings,
        ILogger<MsmqViewModelService> logger,
        IMsmqDataService msmqDataService,
        IMsmqConnectionFactory connectionFactory)
    {
        this.msmqAdminService = msmqAdminService;
        this.settings = settings;
        this.logger = logger;
        this.msmqDataService = msmqDataService;
        this.connectionFactory = connectionFactory;
    }

    /// <summary>
    /// Returns (model, null) on success and (null, message) on any failure, including an unknown
    /// computer name. The page is 1-based: page 3 with pageSize 25 asks for the 51st to 75th
    /// messages. Rows are first graded by age, then raised by queue depth, and then both tabs get
    /// an aggregate status for their icons.
    /// </summary>
    public async Task<(MsmqListMessagesViewModel ListMessagesViewModel, string Error)> GetMsmqQueueListMessagesViewModelAsync(
        string resourceName, string applicationName, string categoryName,
        int page = 1, int pageSize = 25, string tab = "messagequeue", CancellationToken ct = default)
    {
        try
        {
            // Computer names are matched case-insensitively, and when two entries share a name the
            // first one wins.
            var computer = this.settings.CurrentValue.Monitoring.Msmqs.FirstOrDefault(c =>
                string.Equals(c.Name, applicationName, StringComparison.OrdinalIgnoreCase));

            if (computer is null)
            {
                // An unknown computer is reported through the error slot rather than by throwing,
                // so the outer catch is not involved.
                return (null, $"No MSMQ server configuration found with name '{applicationName}'.");
            }

            // The target separates the base queue name, used for display and override lookup, from
            // the effective name and category that are actually listed, which differ when the
            // journal tab is requested.
            var queueTarget = this.msmqDataService.ResolveQueueTarget(resourceName, categoryName, tab);
            var displayResourceName = queueTarget.BaseQueueName;
            // The category is derived from the queue type rather than from the caller's
            // categoryName, so the properties lookup below addresses the base queue even while a
            // journal is shown.
            var queueCategoryName = this.msmqDataService.GetCategoryNameForQueueType(queueTarget.QueueType);

            // TotalNumberOfItemsAvailable in the returned pagination is the whole queue's count;
            // the returned list holds only the requested page.
            var (pagination, messages) = await this.msmqAdminService.ListMessagesAsync(
                applicationName, queueTarget.EffectiveQueueName, queueTarget.EffectiveCategoryName, page, pageSize, ct);

            // Overrides are keyed by the base queue name, so a queue and its journal share one
            // override entry.
            var specificQueue = computer.SpecificQueues.FirstOrDefault(q =>
                string.Equals(q.Name, displayResourceName, StringComparison.OrdinalIgnoreCase));

            // Each value falls back independently: an override that sets only WarningLimit still
            // takes its ErrorLimit, time spans and evaluation type from the computer.
            var evalType = specificQueue?.EvaluationType ?? computer.EvaluationType;
            var warningLimit = specificQueue?.WarningLimit ?? computer.WarningLimit;
            var errorLimit = specificQueue?.ErrorLimit ?? computer.ErrorLimit;
            var warningTimeSpan = specificQueue?.WarningTimeSpan ?? computer.WarningTimeSpan;
            var errorTimeSpan = specificQueue?.ErrorTimeSpan ?? computer.ErrorTimeSpan;
            var resolvedTab = queueTarget.EffectiveTab;
            // The connection string is what is tested as the server name; an empty one counts as
            // local.
            var isRemoteServer = IsRemoteServer(computer.ConnectionString);

            // Stays null when the properties cannot be read; null is shown as non-transactional
            // and keeps the toggle unlocked.
            bool? isTransactional = null;
            try
            {
                var queueProperties = await this.msmqAdminService.GetQueuePropertiesAsync(
                    applicationName,
                    displayResourceName,
                    queueCategoryName,
                    ct);

                isTransactional = queueProperties.IsTransactional;
            }
            catch (Exception exception)
            {
                // A failed properties read only logs a warning, so the message list still renders.
                this.logger.LogWarning(
                    exception,
                    "Unable to read MSMQ transactional settings for queue '{QueueName}' on '{ComputerName}'.",
                    LogSanitizer.SanitizeForHtmlLogging(displayResourceName),
                    LogSanitizer.SanitizeForHtmlLogging(applicationName));
            }

            // Captured once so that every row, the current tab and the other tab are all judged
            // against the same instant.
            var utcNow = DateTime.UtcNow;
            var skip = (page - 1) * pageSize;

            for (int i = 0; i < messages.Count; i++)
            {
                var msg = messages[i];
                // Index is the position across the whole queue, not within the page: on page 2
                // with pageSize 25 the first row gets 25.
                msg.Index = skip + i;
                EnrichMessageRow(msg, utcNow, evalType, warningTimeSpan, errorTimeSpan);
            }

            // Runs after age grading because it only raises statuses; e.g. a row at WARNING by age
            // stays WARNING when the count is under both limits, and becomes ERROR when the count
            // passes errorLimit.
            ApplyCountThreshold(messages, evalType, (int)pagination.TotalNumberOfItemsAvailable, warningLimit, errorLimit);

            var isSystemQueue = queueTarget.QueueType == MsmqType.System;
            // Posting is turned off for system queues and for anything opened under the journal
            // category.
            var disablePost = isSystemQueue || string.Equals(categoryName, "MSMQ Journal Queue", StringComparison.OrdinalIgnoreCase);
            // Age grading inside uses only the rows on the current page, while the depth test uses
            // the full total.
            var currentTabStatus = EvaluateTabStatus(
                computer,
                specificQueue,
                resolvedTab,
                (int)pagination.TotalNumberOfItemsAvailable,
                messages,
                utcNow);

            // System queues have no second tab, so their other icon always shows OK.
            var otherTabStatus = ResourceStatusCodeDto.OK;
            if (!isSystemQueue)
            {
                // Anything that is not "journal", including an unrecognised tab name, makes the
                // journal the other tab.
                var otherTab = string.Equals(resolvedTab, "journal", StringComparison.OrdinalIgnoreCase)
                    ? "messagequeue"
                    : "journal";

                // Uses this class's own resolver, passing the queue type found above, so that a
                // request made under the journal category can be switched back to the base queue.
                var otherTarget = ResolveQueueTarget(displayResourceName, categoryName, otherTab, queueTarget.QueueType);
                // One row on page 1 is enough here: the total count drives the depth test and that
                // single row is the only one aged.
                var (otherPagination, otherMessages) = await this.msmqAdminService.ListMessagesAsync(
                    applicationName, otherTarget.EffectiveQueueName, otherTarget.EffectiveCategoryName, 1, 1, ct);

                for (var i = 0; i < otherMessages.Count; i++)
                {
                    // Rows of the other tab get the same message-queue age thresholds before
                    // EvaluateTabStatus takes their maximum.
                    EnrichMessageRow(otherMessages[i], utcNow, evalType, warningTimeSpan, errorTimeSpan);
                }

                ApplyCountThreshold(otherMessages, evalType, (int)otherPagination.TotalNumberOfItemsAvailable, warningLimit, errorLimit);
                otherTabStatus = EvaluateTabStatus(
                    computer,
                    specificQueue,
                    otherTab,
                    (int)otherPagination.TotalNumberOfItemsAvailable,
                    otherMessages,
                    utcNow);
            }

            // The two statuses are placed into the journal and message-queue slots according to
            // which tab is currently open.
            var messageQueueTabStatus = string.Empty;
            var journalTabStatus = string.Empty;
            if (string.Equals(resolvedTab, "journal", StringComparison.OrdinalIgnoreCase))
            {
                // Journal is open: the current status goes to the journal icon and the other
                // status to the message-queue icon.
                journalTabStatus = MapStatusToIcon(currentTabStatus);
                messageQueueTabStatus = MapStatusToIcon(otherTabStatus);
            }
            else
            {
                // Any non-journal tab is treated as the message queue for icon placement.
                messageQueueTabStatus = MapStatusToIcon(currentTabStatus);
                journalTabStatus = MapStatusToIcon(otherTabStatus);
            }

            // IsTransactionalDisabled is a ready-made HTML attribute string, and an empty string
            // leaves the control enabled.
            var viewModel = new MsmqListMessagesViewModel
            {
                Pagination = pagination,
                QueueMessages = messages,
                CategoryName = categoryName,
                Name = displayResourceName,
                ServerName = computer.ConnectionString,
                Tab = resolvedTab,
                OrderIcon = "fa-sort-up",
                ActiveCount = pagination.TotalNumberOfItemsAvailable,
                MessageQueueTabStatus = messageQueueTabStatus,
                JournalTabStatus = journalTabStatus,
                IsSystemQueue = isSystemQueue,
                IsTransactional = isTransactional ?? false,
                IsTransactionalDisabled = ShouldLockTransactionalToggle(categoryName, isRemoteServer, isTransactional) ? "disabled=\"disabled\"" : string.Empty,
                DisablePost = disablePost
            };

            return (viewModel, null);
        }
        catch (Exception exception)
        {
            // Queue and computer names are passed through LogSanitizer before logging; the caller
            // receives only the exception message.
            this.logger.LogError(
                exception,
                "Error in GetMsmqQueueListMessagesViewModelAsync for queue '{QueueName}' on '{Computer}'.",
                LogSanitizer.SanitizeForHtmlLogging(resourceName),
                LogSanitizer.SanitizeForHtmlLogging(applicationName));

            return (null, exception.Message);
        }
    }

    /// <summary>
    /// Overwrites the row's StatusCode and LogText every time. Example: warning 1h, error 4h,
    /// message sent 2h ago gives WARNING; sent 5h ago gives ERROR with the error text.
    /// </summary>
    private static void EnrichMessageRow(
        ListQueueMessagesRowViewModel msg,
        DateTime utcNow,
        MsmqEvaluationType evalType,
        TimeSpan warningTimeSpan,
        TimeSpan errorTimeSpan)
    {
        // ToUniversalTime treats a Local or Unspecified kind as local time, so stored times are
        // compared in UTC with utcNow.
        var dt = msg.DateTime.ToUniversalTime();
        // The displayed age is set before the evaluation-type check, so rows show it even when
        // monitoring is off.
        msg.Overtime = utcNow.Subtract(dt).Floor(1).ToReadableString(1);

        // With evaluation type None, age is not graded and any earlier status or log text is
        // cleared.
        if (evalType == MsmqEvaluationType.None)
        {
            msg.StatusCode = ResourceStatusCodeDto.OK;
            msg.LogText = string.Empty;
            return;
        }

        var elapsed = utcNow - dt;

        // Error is tested first so an age past both limits reports ERROR; both comparisons are
        // inclusive, so an age exactly equal to a threshold already counts.
        if (elapsed >= errorTimeSpan)
        {
            msg.StatusCode = ResourceStatusCodeDto.ERROR;
            msg.LogText = string.Format(TimeText, "Error", errorTimeSpan.ToReadableString(0));
        }
        else if (elapsed >= warningTimeSpan)
        {
            msg.StatusCode = ResourceStatusCodeDto.WARNING;
            msg.LogText = string.Format(TimeText, "Warning", warningTimeSpan.ToReadableString(0));
        }
        else
        {
            msg.StatusCode = ResourceStatusCodeDto.OK;
            msg.LogText = string.Empty;
        }
    }

    /// <summary>
    /// Only Fixed and ComesFirst grade by depth. Comparisons are strict: with warning 100 and error
    /// 500, a total of 100 changes nothing, 101 gives WARNING and 501 gives ERROR on every row.
    /// </summary>
    private static void ApplyCountThreshold(
        List<ListQueueMessagesRowViewModel> messages,
        MsmqEvaluationType evalType,
        int totalCount,
        int warningLimit,
        int errorLimit)
    {
        if (evalType is not (MsmqEvaluationType.Fixed or MsmqEvaluationType.ComesFirst))
        {
            return;
        }

        ResourceStatusCodeDto countStatus;
        string countLog;

        if (totalCount > errorLimit)
        {
            countStatus = ResourceStatusCodeDto.ERROR;
            countLog = string.Format(CountText, "Error", errorLimit);
        }
        else if (totalCount > warningLimit)
        {
            countStatus = ResourceStatusCodeDto.WARNING;
            countLog = string.Format(CountText, "Warning", warningLimit);
        }
        else
        {
            // When the count is within both limits the rows keep their age-based status and text
            // untouched.
            return;
        }

        foreach (var msg in messages)
        {
            // MaxStatus keeps whichever of the age and depth statuses is more severe.
            msg.StatusCode = MaxStatus(msg.StatusCode, countStatus);
            // The depth message is appended on a new line after any age message instead of
            // replacing it.
            msg.LogText = string.IsNullOrEmpty(msg.LogText)
                ? countLog
                : msg.LogText + "\n" + countLog;
        }
    }

    /// <summary>
    /// Evaluates the monitoring status for a specific tab based on count and age thresholds.
    /// </summary>
    private static ResourceStatusCodeDto EvaluateTabStatus(
        MsmqComputer computer,
        MsmqSpecificQueue specificQueue,
        string tab,
        int totalCount,
        List<ListQueueMessagesRowViewModel> messages,
        DateTime utcNow)
    {
        // Determine thresholds — journal tab uses dedicated journal values
        var evalType = specificQueue?.EvaluationType ?? computer.EvaluationType;
        // These queue-level values are used for the message-queue tab; the journal branch below
        // replaces only the evaluation type and count limits.
        var warningLimit = specificQueue?.WarningLimit ?? computer.WarningLimit;
        var errorLimit = specificQueue?.ErrorLimit ?? computer.ErrorLimit;
        var warningTimeSpan = specificQueue?.WarningTimeSpan ?? computer.WarningTimeSpan;
        var errorTimeSpan = specificQueue?.ErrorTimeSpan ?? computer.ErrorTimeSpan;

        if (string.Equals(tab, "journal", StringComparison.OrdinalIgnoreCase))
        {
            // The journal tab takes its evaluation type and count limits from the journal
            // threshold, but its time spans still come from the queue.
            var journal = specificQueue?.Journal ?? computer.Journal;
            evalType = journal.EvaluationType;
            warningLimit = journal.WarningLimit;
            errorLimit = journal.ErrorLimit;
        }

        // Starts from the worst row status already set by the row grading, or OK when no rows were
        // loaded; Max relies on the enum's numeric order.
        var highestRowStatus = messages.Count > 0
            ? messages.Max(m => m.StatusCode)
            : ResourceStatusCodeDto.OK;

        // When the total passes a limit, the result is set to that level outright; when the total
        // is within limits, the row-based value stands.
        if (evalType is MsmqEvaluationType.Fixed or MsmqEvaluationType.ComesFirst)
        {
            if (totalCount > errorLimit)
            {
                highestRowStatus = ResourceStatusCodeDto.ERROR;
            }
            else if (totalCount > warningLimit)
            {
                highestRowStatus = ResourceStatusCodeDto.WARNING;
            }
        }

        // Ages only the oldest of the loaded rows and raises through MaxStatus. Example: error
        // span 4h and oldest row 5h old gives ERROR whatever the count result was.
        if (evalType != MsmqEvaluationType.None && messages.Count > 0)
        {
            var oldest = messages.Min(m => m.DateTime.ToUniversalTime());
            var age = utcNow - oldest;
            if (age >= errorTimeSpan)
            {
                highestRowStatus = MaxStatus(highestRowStatus, ResourceStatusCodeDto.ERROR);
            }
            else if (age >= warningTimeSpan)
            {
                highestRowStatus = MaxStatus(highestRowStatus, ResourceStatusCodeDto.WARNING);
            }
        }

        return highestRowStatus;
    }

    /// <summary>
    /// Returns whichever value has the greater underlying number; callers rely on a greater value
    /// meaning a more severe status.
    /// </summary>
    private static ResourceStatusCodeDto MaxStatus(
        ResourceStatusCodeDto left,
        ResourceStatusCodeDto right)
    {
        return left < right ? right : left;
    }

    /// <summary>
    /// For categories other than the journal category this defers to the data service. Opened from
    /// the journal category, the journal tab builds the journal's name from the base name and queue
    /// type, and any other tab points back at the base queue under its own category.
    /// </summary>
    private MsmqQueueTarget ResolveQueueTarget(
        string resourceName,
        string categoryName,
        string tab,
        MsmqType queueType)
    {
        if (!string.Equals(categoryName, "MSMQ Journal Queue", StringComparison.OrdinalIgnoreCase))
        {
            return this.msmqDataService.ResolveQueueTarget(resourceName, categoryName, tab);
        }

        if (string.Equals(tab, "journal", StringComparison.OrdinalIgnoreCase))
        {
            return new MsmqQueueTarget(
                resourceName,
                this.msmqDataService.BuildJournalResourceName(resourceName, queueType),
                "MSMQ Journal Queue",
                "journal",
                queueType);
        }

        return new MsmqQueueTarget(
            resourceName,
            resourceName,
            this.msmqDataService.GetCategoryNameForQueueType(queueType),
            tab,
            queueType);
    }

    /// <summary>
    /// UNAVAILABLE shares the error icon, and every other value, OK included, falls through to the
    /// success icon.
    /// </summary>
    private static string MapStatusToIcon(ResourceStatusCodeDto statusCode)
    {
        return statusCode switch
        {
            ResourceStatusCodeDto.WARNING => "far fa-exclamation-triangle text-warning",
            ResourceStatusCodeDto.ERROR => "far fa-times-circle text-danger",
            ResourceStatusCodeDto.UNAVAILABLE => "far fa-times-circle text-danger",
            _ => "far fa-check-circle text-success"
        };
    }

    private static bool IsRemoteServer(string serverName)
    {
        if (string.IsNullOrWhiteSpace(serverName))
        {
            return false;
        }

        return !string.Equals(serverName, ".", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(serverName, "localhost", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(serverName, "127.0.0.1", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(serverName, "::1", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(serverName, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Unknown transactional state never locks the toggle. Once known, a public queue is always
    /// locked; otherwise only a local transactional queue is locked, so a remote queue or a local
    /// non-transactional one stays editable.
    /// </summary>
    private static bool ShouldLockTransactionalToggle(string categoryName, bool isRemoteServer, bool? isTransactional)
    {
        if (isTransactional is null)
        {
            return false;
        }

        if (string.Equals(categoryName, "MSMQ Public Queue", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return !isRemoteServer && isTransactional.Value;
    }

    /// <summary>
    /// Builds the edit form synchronously from settings alone, with no call to the MSMQ server;
    /// FormatName is therefore always empty here.
    /// </summary>
    public (object ViewModel, string Error) GetMsmqQueueEditViewModel(
        string resourceName, string applicationName, string categoryName)
    {
        try
        {
            var computer = this.settings.CurrentValue.Monitoring.Msmqs.FirstOrDefault(c =>
                string.Equals(c.Name, applicationName, StringComparison.OrdinalIgnoreCase));

            if (computer is null)
            {
                return (null, $"No MSMQ server configuration found with name '{applicationName}'.");
            }

            // A null tab is passed because the form only needs the base name and queue type.
            var queueTarget = this.msmqDataService.ResolveQueueTarget(resourceName, categoryName, null);
            var displayResourceName = queueTarget.BaseQueueName;
            var specificQueue = computer.SpecificQueues.FirstOrDefault(q =>
                string.Equals(q.Name, displayResourceName, StringComparison.OrdinalIgnoreCase));

            var evalType = specificQueue?.EvaluationType ?? computer.EvaluationType;
            var warningLimit = specificQueue?.WarningLimit ?? computer.WarningLimit;
            var errorLimit = specificQueue?.ErrorLimit ?? computer.ErrorLimit;
            var warningQuota = specificQueue?.WarningQuota ?? computer.WarningQuota;
            var errorQuota = specificQueue?.ErrorQuota ?? computer.ErrorQuota;
            var warningTimeSpan = specificQueue?.WarningTimeSpan ?? computer.WarningTimeSpan;
            var errorTimeSpan = specificQueue?.ErrorTimeSpan ?? computer.ErrorTimeSpan;

            // Journal threshold: per-queue override falls back to computer journal defaults
            var journal = specificQueue?.Journal ?? computer.Journal;

            // Journal evaluation types exclude Fixed and ComesFirst (only quota percent thresholds)
            var journalEvalTypes = new List<MsmqEvaluationType> { MsmqEvaluationType.None, MsmqEvaluationType.Percent };
            // The currently stored journal type is added when it is not None or Percent, so the
            // dropdown can still show the saved value as selected.
            if (!journalEvalTypes.Contains(journal.EvaluationType))
            {
                journalEvalTypes.Add(journal.EvaluationType);
            }

            // Journal toggle: locked unless the queue is a system queue on a remote server
            bool isRemoteServer = IsRemoteServer(computer.ConnectionString);
            // Example: a local system queue, or a remote private queue, gets a disabled journal
            // toggle; only a system queue on a remote server leaves it enabled.
            bool isJournalDisabled = !isRemoteServer || queueTarget.QueueType != MsmqType.System;

            // The message-queue dropdown always offers all four evaluation types in this fixed
            // order.
            var allEvalTypes = new[] { MsmqEvaluationType.None, MsmqEvaluationType.Fixed, MsmqEvaluationType.Percent, MsmqEvaluationType.ComesFirst };

            // An anonymous object is returned as object, so consumers reach its members by name;
            // renaming a property changes what they receive.
            var vm = new
            {
                Name = displayResourceName,
                NameJsonSafe = JsonSafe(displayResourceName),
                CategoryName = categoryName,
                ServerName = applicationName,
                ComputerConnectionString = computer.ConnectionString,
                ComputerDescription = computer.Description,
                FormatName = string.Empty,
                Tab = "Edit",
                SpecificQueueDescription = specificQueue?.Description ?? string.Empty,
                IsOverrideDisabled = specificQueue is null,
                IsJournalDisabled = isJournalDisabled,
                // Message Queue thresholds (resolved: per-queue override > computer defaults)
                ResolvedEvaluationType = (int)evalType,
                EvaluationTypeList = BuildEvaluationTypeList(allEvalTypes, evalType),
                ResolvedWarningLimit = warningLimit,
                ResolvedErrorLimit = errorLimit,
                ResolvedWarningQuota = warningQuota,
                ResolvedErrorQuota = errorQuota,
                ResolvedWarningTimeSpan = warningTimeSpan,
                ResolvedErrorTimeSpan = errorTimeSpan,
                IsMessageQueueThresholdEnabled = true,
                IsJournalThresholdEnabled = true,
                // Journal thresholds (resolved: per-queue override > computer defaults)
                ResolvedJournalEvaluationType = (int)journal.EvaluationType,
                ResolvedJournalWarningLimit = journal.WarningLimit,
                ResolvedJournalErrorLimit = journal.ErrorLimit,
                ResolvedJournalWarningQuota = journal.WarningQuota,
                ResolvedJournalErrorQuota = journal.ErrorQuota,
                JournalEvaluationTypeList = BuildEvaluationTypeList(journalEvalTypes, journal.EvaluationType)
            };

            return (vm, null);
        }
        catch (Exception exception)
        {
            this.logger.LogError(
                exception,
                "Error in GetMsmqQueueEditViewModel for queue '{QueueName}' on '{Computer}'.",
                LogSanitizer.SanitizeForHtmlLogging(resourceName),
                LogSanitizer.SanitizeForHtmlLogging(applicationName));

            return (null, exception.Message);
        }
    }

    /// <summary>
    /// Like the edit model, but it also reads live queue properties from the server, or machine
    /// properties when the category is the top-level "MSMQ".
    /// </summary>
    public async Task<(object ViewModel, string Error)> GetMsmqQueueDetailsViewModelAsync(
        string resourceName, string applicationName, string categoryName, CancellationToken ct = default)
    {
        try
        {
            var computer = this.settings.CurrentValue.Monitoring.Msmqs.FirstOrDefault(c =>
                string.Equals(c.Name, applicationName, StringComparison.OrdinalIgnoreCase));

            if (computer is null)
            {
                return (null, $"No MSMQ server configuration found with name '{applicationName}'.");
            }

            var queueTarget = this.msmqDataService.ResolveQueueTarget(resourceName, categoryName, null);
            var displayResourceName = queueTarget.BaseQueueName;
            // The category comes from the queue type, so the properties lookup targets the base
            // queue.
            var queueCategoryName = this.msmqDataService.GetCategoryNameForQueueType(queueTarget.QueueType);

            var specificQueue = computer.SpecificQueues.FirstOrDefault(q =>
                string.Equals(q.Name, displayResourceName, StringComparison.OrdinalIgnoreCase));

            var evalType = specificQueue?.EvaluationType ?? computer.EvaluationType;
            var warningLimit = specificQueue?.WarningLimit ?? computer.WarningLimit;
            var errorLimit = specificQueue?.ErrorLimit ?? computer.ErrorLimit;
            var warningQuota = specificQueue?.WarningQuota ?? computer.WarningQuota;
            var errorQuota = specificQueue?.ErrorQuota ?? computer.ErrorQuota;
            var warningTimeSpan = specificQueue?.WarningTimeSpan ?? computer.WarningTimeSpan;
            var errorTimeSpan = specificQueue?.ErrorTimeSpan ?? computer.ErrorTimeSpan;
            var journalThreshold = specificQueue?.Journal ?? computer.Journal;

            // For MSMQ (top-level), skip FormatName lookup — no specific queue to look up
            QueuePropertiesViewModel queueProperties = null;
            if (!string.Equals(categoryName, "MSMQ", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // On failure queueProperties stays null, which later yields an empty
                    // FormatName and ResolvedMessages of 0.
                    queueProperties = await this.msmqAdminService.GetQueuePropertiesAsync(
                        applicationName, displayResourceName, queueCategoryName, ct);
                }
                catch (Exception exception)
                {
                    this.logger.LogWarning(exception,
                        "Failed to load queue properties for '{QueueName}' on '{Computer}'.",
                        LogSanitizer.SanitizeForHtmlLogging(displayResourceName),
                        LogSanitizer.SanitizeForHtmlLogging(applicationName));
                }
            }

            // For MSMQ (top-level), load machine-level properties from the server.
            object machineProperties = null;
            if (string.Equals(categoryName, "MSMQ", StringComparison.OrdinalIgnoreCase))
            {
                MsmqMachineProperties machineData = null;
                try
                {
                    // A connection service is created for each call from the computer's connection
                    // string.
                    var connectionService = this.connectionFactory.Create(computer.ConnectionString);
                    machineData = await connectionService.GetMachinePropertiesAsync(computer.ConnectionString, ct);
                }
                catch (Exception exception)
                {
                    this.logger.LogWarning(exception,
                        "Failed to read machine properties for MSMQ server '{Server}'.",
                        LogSanitizer.SanitizeForHtmlLogging(applicationName));
                }

                // If the read failed, MachineProperties stays null in the model.
                if (machineData is not null)
                {
                    // Each value is cast to object so all entries share one anonymous type and fit
                    // one array. Null flags use defaults: AllowNonauthenticatedRpc null shows
                    // "Disable un-authenticated RPC calls" as true, and MQS_DepClients null shows
                    // dependent client support as not disabled.
                    machineProperties = new[]
                    {
                        new { Key = "Limit message storage to (KB)", Value = (object)machineData.MachineQuota },
                        new { Key = "Limit journal storage to (KB)", Value = (object)machineData.MachineJournalQuota },
                        new { Key = "Message files folder", Value = (object)machineData.StoreJournalPath },
                        new { Key = "Message logger folder", Value = (object)machineData.StoreLogPath },
                        new { Key = "Transaction logger folder", Value = (object)machineData.StoreXactLogPath },
                        new { Key = "Enable hardened MSMQ mode", Value = (object)(machineData.Hardened_MSMQ ?? false) },
                        new { Key = "Enable secured remote receiving", Value = (object)(machineData.DenyOldRemoteRead ?? false) },
                        new { Key = "Disable un-authenticated RPC calls", Value = (object)!(machineData.AllowNonauthenticatedRpc ?? false) },
                        new { Key = "Disable dependent client support", Value = (object)(!(machineData.MQS_DepClients ?? true)) }
                    };
                }
            }

            // Time spans are sent as readable text here, unlike the edit model, which sends raw
            // TimeSpan values; ResolvedWarningAge and ResolvedJournalInUse are always empty.
            var vm = new
            {
                Name = displayResourceName,
                NameJsonSafe = JsonSafe(displayResourceName),
                CategoryName = categoryName,
                ServerName = applicationName,
                ComputerConnectionString = computer.ConnectionString,
                ComputerDescription = computer.Description,
                FormatName = queueProperties?.FormatName ?? string.Empty,
                Tab = "Details",
                QueueProperties = queueProperties,
                MachineProperties = machineProperties,
                ResolvedEvaluationType = (int)evalType,
                ResolvedMessages = queueProperties?.Count ?? 0,
                ResolvedWarningLimit = warningLimit,
                ResolvedErrorLimit = errorLimit,
                ResolvedWarningQuota = warningQuota,
                ResolvedErrorQuota = errorQuota,
                ResolvedWarningAge = string.Empty,
                ResolvedWarningTimeSpan = warningTimeSpan.ToReadableString(0),
                ResolvedErrorTimeSpan = errorTimeSpan.ToReadableString(0),
                ResolvedJournalEvaluationType = (int)journalThreshold.EvaluationType,
                ResolvedJournalInUse = string.Empty,
                ResolvedJournalWarningLimit = journalThreshold.WarningLimit,
                ResolvedJournalErrorLimit = journalThreshold.ErrorLimit,
                ResolvedJournalWarningQuota = journalThreshold.WarningQuota,
                ResolvedJournalErrorQuota = journalThreshold.ErrorQuota
            };

            return (vm, null);
        }
        catch (Exception exception)
        {
            this.logger.LogError(
                exception,
                "Error in GetMsmqQueueDetailsViewModelAsync for queue '{QueueName}' on '{Computer}'.",
                LogSanitizer.SanitizeForHtmlLogging(resourceName),
                LogSanitizer.SanitizeForHtmlLogging(applicationName));

            return (null, exception.Message);
        }
    }

    /// <summary>
    /// Parses the request, validates it fully, and only then changes the computer, so a thrown
    /// ArgumentException leaves the settings object untouched. Text that does not parse as a number
    /// becomes null without an error: "abc" as WarningLimit is simply stored as null under None,
    /// but fails the required check under Fixed.
    /// </summary>
    public void SaveSettingsModelWithSpecificQueue(
        MsmqSaveSpecificRequest request,
        MsmqComputer computer,
        string resourceName,
        MsmqType queueType)
    {
        var specificQueue = computer.SpecificQueues.FirstOrDefault(q =>
            string.Equals(q.Name, resourceName, StringComparison.OrdinalIgnoreCase));

        MsmqEvaluationType? msgEvalType = null;
        // The parsed number is cast to the enum as it stands; blank or non-numeric text leaves the
        // type null.
        if (!string.IsNullOrWhiteSpace(request.MessageQueue?.EvaluationType) &&
            int.TryParse(request.MessageQueue.EvaluationType, out var msgEvalI))
        {
            msgEvalType = (MsmqEvaluationType)msgEvalI;
        }

        var warningLimit = int.TryParse(request.MessageQueue?.WarningLimit, out var wl) ? wl : (int?)null;
        var errorLimit = int.TryParse(request.MessageQueue?.ErrorLimit, out var el) ? el : (int?)null;
        var warningQuota = int.TryParse(request.MessageQueue?.WarningQuota, out var wq) ? wq : (int?)null;
        var errorQuota = int.TryParse(request.MessageQueue?.ErrorQuota, out var eq) ? eq : (int?)null;
        // TimeSpan.TryParse returns false for null or blank input, so an empty field becomes null
        // rather than zero.
        var warningTimeSpan = TimeSpan.TryParse(request.WarningTimeSpan, out var wts) ? wts : (TimeSpan?)null;
        var errorTimeSpan = TimeSpan.TryParse(request.ErrorTimeSpan, out var ets) ? ets : (TimeSpan?)null;

        MsmqEvaluationType? journalEvalType = null;
        if (!string.IsNullOrWhiteSpace(request.Journal?.EvaluationType) &&
            int.TryParse(request.Journal.EvaluationType, out var jEvalI))
        {
            journalEvalType = (MsmqEvaluationType)jEvalI;
        }

        var journalWarningQuota = int.TryParse(request.Journal?.WarningQuota, out var jwq) ? jwq : (int?)null;
        var journalErrorQuota = int.TryParse(request.Journal?.ErrorQuota, out var jeq) ? jeq : (int?)null;

        // TimeSpan validation
        if (!string.IsNullOrWhiteSpace(request.WarningTimeSpan) && warningTimeSpan is null)
        {
            // Only non-blank text that fails to parse is rejected; blank text is allowed and means
            // no value.
            throw new ArgumentException("Warning Timespan is not a valid timespan. Use the format days.hours:minutes:seconds, or '0' for zero.");
        }

        if (!string.IsNullOrWhiteSpace(request.ErrorTimeSpan) && errorTimeSpan is null)
        {
            throw new ArgumentException("Error Timespan is not a valid timespan. Use the format days.hours:minutes:seconds, or '0' for zero.");
        }

        // Conditionally validate Message Queue thresholds based on evaluation type
        if (msgEvalType is MsmqEvaluationType.Fixed or MsmqEvaluationType.ComesFirst)
        {
            // A null here covers both a missing field and one that did not parse as an integer.
            if (warningLimit is null)
            {
                throw new ArgumentException("Warning Limit is required for the selected evaluation type.");
            }

            if (errorLimit is null)
            {
                throw new ArgumentException("Error Limit is required for the selected evaluation type.");
            }
        }

        // ComesFirst falls under both this check and the previous one, so it needs limits and
        // quotas alike.
        if (msgEvalType is MsmqEvaluationType.Percent or MsmqEvaluationType.ComesFirst)
        {
            if (warningQuota is null)
            {
                throw new ArgumentException("Warning Quota is required for the selected evaluation type.");
            }

            if (errorQuota is null)
            {
                throw new ArgumentException("Error Quota is required for the selected evaluation type.");
            }
        }

        // Conditionally validate Journal thresholds based on evaluation type
        if (journalEvalType is MsmqEvaluationType.Percent or MsmqEvaluationType.ComesFirst)
        {
            // Journal count limits are not read from the request, so only the quota fields are
            // validated for the journal.
            if (journalWarningQuota is null)
            {
                throw new ArgumentException("Journal Warning Quota is required for the selected evaluation type.");
            }

            if (journalErrorQuota is null)
            {
                throw new ArgumentException("Journal Error Quota is required for the selected evaluation type.");
            }
        }

        // Every validation check has already passed at this point.
        if (specificQueue is not null)
        {
            // Update existing override — null fields mean "revert to computer default"
            if (queueType != MsmqType.None)
            {
                // MsmqType.None keeps whatever category the override already had.
                specificQueue.QueueCategory = queueType;
            }

            specificQueue.Description = request.Description;
            specificQueue.EvaluationType = msgEvalType;
            specificQueue.WarningLimit = warningLimit;
            specificQueue.ErrorLimit = errorLimit;
            specificQueue.WarningQuota = warningQuota;
            specificQueue.ErrorQuota = errorQuota;
            specificQueue.WarningTimeSpan = warningTimeSpan;
            specificQueue.ErrorTimeSpan = errorTimeSpan;

            // Unlike the message-queue fields, journal values are overwritten only when they
            // parsed, so blank journal inputs keep the earlier journal settings; this path expects
            // the existing override to have a Journal object.
            if (journalEvalType.HasValue)
            {
                specificQueue.Journal.EvaluationType = journalEvalType.Value;
            }

            if (journalWarningQuota.HasValue)
            {
                specificQueue.Journal.WarningQuota = journalWarningQuota.Value;
            }

            if (journalErrorQuota.HasValue)
            {
                specificQueue.Journal.ErrorQuota = journalErrorQuota.Value;
            }
        }
        else
        {
            // Create new override
            computer.SpecificQueues.Add(new MsmqSpecificQueue
            {
                Name = resourceName,
                ConfigurationId = Guid.NewGuid(),
                QueueCategory = queueType == MsmqType.None ? null : queueType,
                Description = request.Description,
                EvaluationType = msgEvalType,
                WarningLimit = warningLimit,
                ErrorLimit = errorLimit,
                WarningQuota = warningQuota,
                ErrorQuota = errorQuota,
                WarningTimeSpan = warningTimeSpan,
                ErrorTimeSpan = errorTimeSpan,
                Journal = new MsmqJournalThreshold
                {
                    EvaluationType = journalEvalType ?? MsmqEvaluationType.None,
                    WarningQuota = journalWarningQuota ?? 0,
                    ErrorQuota = journalErrorQuota ?? 0
                }
            });

            // Keeps the list ordered case-insensitively by name; only needed when a new entry is
            // added, since updates never change a name.
            computer.SpecificQueues.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
        }

        // Logged only after the change has been applied, since every failure path throws earlier.
        this.logger.LogInformation(
            "Saved SpecificQueue overrides for queue '{QueueName}' on MSMQ server '{ComputerName}'.",
            resourceName,
            computer.Name);
    }

    /// <summary>
    /// Partial update: any field that is blank or does not parse keeps the computer's current
    /// value, unlike the specific-queue save, which clears it to null.
    /// </summary>
    public void SaveComputerDefaults(MsmqSaveSpecificRequest request, MsmqComputer computer)
    {
        // Validate TimeSpan fields first
        if (!string.IsNullOrWhiteSpace(request.WarningTimeSpan) &&
            !TimeSpan.TryParse(request.WarningTimeSpan, out _))
        {
            throw new ArgumentException("Warning Timespan is not a valid timespan. Use the format days.hours:minutes:seconds, or '0' for zero.");
        }

        if (!string.IsNullOrWhiteSpace(request.ErrorTimeSpan) &&
            !TimeSpan.TryParse(request.ErrorTimeSpan, out _))
        {
            throw new ArgumentException("Error Timespan is not a valid timespan. Use the format days.hours:minutes:seconds, or '0' for zero.");
        }

        // Determine evaluation type (use request value, falling back to current computer value for validation)
        var effectiveMsgEval = computer.EvaluationType;
        // Validation uses the requested type when given, else the stored one, so submitting only
        // new limits is still checked against the current mode.
        if (!string.IsNullOrWhiteSpace(request.MessageQueue?.EvaluationType) &&
            int.TryParse(request.MessageQueue.EvaluationType, out var msgEvalIV))
        {
            effectiveMsgEval = (MsmqEvaluationType)msgEvalIV;
        }

        // Conditionally validate Message Queue thresholds
        if (effectiveMsgEval is MsmqEvaluationType.Fixed or MsmqEvaluationType.ComesFirst)
        {
            // These checks test only for blank text; a non-numeric limit passes here and then
            // leaves the stored value unchanged below.
            if (string.IsNullOrWhiteSpace(request.MessageQueue?.WarningLimit))
            {
                throw new ArgumentException("Warning Limit is required for the selected evaluation type.");
            }

            if (string.IsNullOrWhiteSpace(request.MessageQueue?.ErrorLimit))
            {
                throw new ArgumentException("Error Limit is required for the selected evaluation type.");
            }
        }

        if (effectiveMsgEval is MsmqEvaluationType.Percent or MsmqEvaluationType.ComesFirst)
        {
            if (string.IsNullOrWhiteSpace(request.MessageQueue?.WarningQuota))
            {
                throw new ArgumentException("Warning Quota is required for the selected evaluation type.");
            }

            if (string.IsNullOrWhiteSpace(request.MessageQueue?.ErrorQuota))
            {
                throw new ArgumentException("Error Quota is required for the selected evaluation type.");
            }
        }

        // Apply validated values
        if (!string.IsNullOrWhiteSpace(request.Description))
        {
            // A blank description is ignored, so this path cannot clear an existing description.
            computer.Description = request.Description;
        }

        if (!string.IsNullOrWhiteSpace(request.MessageQueue?.EvaluationType) &&
            int.TryParse(request.MessageQueue.EvaluationType, out var msgEvalI))
        {
            computer.EvaluationType = (MsmqEvaluationType)msgEvalI;
        }

        if (int.TryParse(request.MessageQueue?.WarningLimit, out var msgWarn))
        {
            computer.WarningLimit = msgWarn;
        }

        if (int.TryParse(request.MessageQueue?.ErrorLimit, out var msgErr))
        {
            computer.ErrorLimit = msgErr;
        }

        if (int.TryParse(request.MessageQueue?.WarningQuota, out var msgWQ))
        {
            computer.WarningQuota = msgWQ;
        }

        if (int.TryParse(request.MessageQueue?.ErrorQuota, out var msgEQ))
        {
            computer.ErrorQuota = msgEQ;
        }

        // A valid time span overwrites the stored one; blank input was allowed above and keeps the
        // old value.
        if (TimeSpan.TryParse(request.WarningTimeSpan, out var wTs))
        {
            computer.WarningTimeSpan = wTs;
        }

        if (TimeSpan.TryParse(request.ErrorTimeSpan, out var eTs))
        {
            computer.ErrorTimeSpan = eTs;
        }

        if (!string.IsNullOrWhiteSpace(request.Journal?.EvaluationType) &&
            int.TryParse(request.Journal.EvaluationType, out var jEvalI))
        {
            // Journal values follow the same rule as the others: applied only when they parse,
            // with no required-field checks for the journal.
            computer.Journal.EvaluationType = (MsmqEvaluationType)jEvalI;
        }

        if (int.TryParse(request.Journal?.WarningQuota, out var jwq))
        {
            computer.Journal.WarningQuota = jwq;
        }

        if (int.TryParse(request.Journal?.ErrorQuota, out var jeq))
        {
            computer.Journal.ErrorQuota = jeq;
        }

        this.logger.LogInformation(
            "Saved default threshold settings for MSMQ server '{ComputerName}'.",
            computer.Name);
    }

    /// <summary>
    /// Produces one option per type in input order; OptionName is the enum name, OptionValue its
    /// integer, Disabled is always empty, and Selected holds the "selected" attribute text for the
    /// chosen type only.
    /// </summary>
    private static List<object> BuildEvaluationTypeList(
        IEnumerable<MsmqEvaluationType> types,
        MsmqEvaluationType selectedType)
    {
        return types.Select(t => new
        {
            OptionName = t.ToString(),
            OptionValue = (int)t,
            Disabled = string.Empty,
            Selected = t == selectedType ? "selected" : string.Empty
        }).Cast<object>().ToList();
    }

    /// <summary>
    /// Order matters: backslashes are doubled first so the backslash added before quotes is not
    /// doubled again, and "\r\n" is replaced before lone "\r" so a Windows line break becomes one
    /// space, not two. Example: a'b"c becomes a\'b&amp;quot;c. A null name throws, which the
    /// calling methods' catch turns into an error result.
    /// </summary>
    private static string JsonSafe(string text) => text
        .Replace("\\", "\\\\")
        .Replace("\r\n", " ")
        .Replace("\r", " ")
        .Replace("\n", " ")
        .Replace("'", "\\'")
        .Replace("\"", "&quot;")
        .Replace("<", "&lt;")
        .Replace(">", "&gt;");

    /// <summary>
    /// Used by the list and details paths for message paging and queue properties; the edit path
    /// and the two save methods do not use it.
    /// </summary>
    private readonly IMsmqAdminService msmqAdminService;
    private readonly IOptionsMonitor<AgentSettingsModel> settings;
    private readonly ILogger<MsmqViewModelService> logger;
    private readonly IMsmqDataService msmqDataService;
    private readonly IMsmqConnectionFactory connectionFactory;
}
