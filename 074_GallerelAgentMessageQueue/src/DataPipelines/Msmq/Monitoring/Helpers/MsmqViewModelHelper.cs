/*
 * Builds the data objects behind the MSMQ queue pages (message list, edit form and details) and
 * writes threshold edits back onto configuration objects. Each page method finds the MSMQ computer
 * in the current monitoring settings by name and matches an optional per-queue entry by display
 * name. Scalar thresholds then come from that entry field by field, falling back to the computer's
 * value, while the journal threshold object is taken whole. The list page fetches one page of
 * messages from the admin service, grades each row by age, and rates both the shown tab and the
 * opposite tab to choose tab icons. The page methods log failures and return them as an error
 * string beside a null model instead of throwing. The two save methods change the passed computer
 * object: one overwrites a per-queue entry and the other changes only the computer defaults that
 * parse.
 */
using Microsoft.Extensions.Options;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Extensions;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Client.Models.ViewModels;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Services;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.ViewModels;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Services.Msmq;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;

namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Helpers;

/// <summary>
/// Helper for building MSMQ-specific view models.
/// </summary>
public class MsmqViewModelHelper
{
    /// <summary>
    /// Admin service used for message listing and queue property reads.
    /// </summary>
    private readonly IMsmqAdminService msmqAdminService;
    /// <summary>
    /// Read through CurrentValue on every call, so each page request sees the latest reloaded
    /// settings.
    /// </summary>
    private readonly IOptionsMonitor<AgentSettingsModel> settings;
    private readonly ILogger<MsmqViewModelHelper> _logger;
    /// <summary>
    /// Used only by the details page, to open a per-computer connection for reading machine-wide
    /// properties.
    /// </summary>
    private readonly IMsmqConnectionFactory _connectionFactory;
    /// <summary>
    /// Format for a row's log text: {0} is the severity word ("Error" or "Warning") and {1} is the
    /// crossed threshold as a readable duration.
    /// </summary>
    private const string TimeText = "{0}: the message is older than the Monitoring threshold ({1})";

    /// <summary>
    /// All four collaborators come from the container; the helper keeps no per-request state, so
    /// one instance can serve many calls.
    /// </summary>
    public MsmqViewModelHelper(
        IMsmqAdminService msmqAdminService,
        IOptionsMonitor<AgentSettingsModel> settings,
        ILogger<MsmqViewModelHelper> logger,
        IMsmqConnectionFactory connectionFactory)
    {
        this.msmqAdminService = msmqAdminService;
        this.settings = settings;
        _logger = logger;
        _connectionFactory = connectionFactory;
    }

    /// <summary>
    /// Get the MSMQ Queue view model with messages
    /// </summary>
    public async Task<(MsmqListMessagesViewModel? ViewModel, string? ErrorMessage)> GetMsmqQueueListMessagesViewModelAsync(
        string resourceName,
        string applicationName,
        string? categoryName,
        int page = 1,
        int pageSize = 25,
        string tab = "messagequeue",
        CancellationToken ct = default)
    {
        // Any exception in the body becomes a (null, message) result. Callers must check
        // ErrorMessage rather than expect an exception.
        try
        {
            // Computer names are matched case-insensitively. With duplicate names, the first
            // configured entry wins.
            var computer = settings.CurrentValue.Monitoring.Msmqs
                .FirstOrDefault(c => string.Equals(c.Name, applicationName, StringComparison.OrdinalIgnoreCase));

            if (computer is null)
            {
                // A missing computer is an expected case, so it returns an error text without
                // logging.
                return (null, $"No MSMQ computer configuration found with name '{applicationName}'.");
            }

            // Resolve queue target once — reused for both the message and property queries
            var (displayResourceName, queueResourceName, resolvedCategoryName, resolvedTab, queueType) =
                MsmqDataService.ResolveQueueTarget(resourceName, categoryName, tab);

            // The category for the queue's own type, which is not necessarily the tab's category.
            // The property query below uses it, while the message query uses the tab-resolved
            // category.
            var queueCategoryName = MsmqDataService.GetCategoryNameForQueueType(queueType);

            // Only the requested page is fetched. The pagination object still carries the full
            // item count, which feeds the tab health and ActiveCount.
            var (pagination, messages) = await msmqAdminService.ListMessagesAsync(
                applicationName,
                queueResourceName,
                resolvedCategoryName,
                page,
                pageSize,
                ct);

            // Per-queue overrides are keyed by the display name, not by the journal path, so the
            // queue and its journal share one entry.
            var specificQueue = computer.SpecificQueues.FirstOrDefault(q =>
                string.Equals(q.Name, displayResourceName, StringComparison.OrdinalIgnoreCase));

            // Per-queue effective settings (fallback to computer values)
            var evalType = specificQueue?.EvaluationType ?? computer.EvaluationType;
            // Each override is resolved on its own. A queue entry may set only the warning time
            // and still use the computer's error time.
            var warningTimeSpan = specificQueue?.WarningTimeSpan ?? computer.WarningTimeSpan;
            var errorTimeSpan = specificQueue?.ErrorTimeSpan ?? computer.ErrorTimeSpan;

            var isSystemQueue = queueType == MsmqType.System;
            // Posting is blocked for system queues and for anything opened under the journal
            // category. The category comparison uses the caller's categoryName, not the resolved
            // one.
            var disablePost = isSystemQueue || string.Equals(
                categoryName,
                "MSMQ Journal Queue",
                StringComparison.OrdinalIgnoreCase);

            var resolvedTabKind = resolvedTab;
            // Used below to enable the transactional toggle only for remote computers.
            var isRemoteServer = IsRemoteServer(computer.ConnectionString);

            // Defaults to false when the property read fails. The page still renders; only a
            // warning is logged.
            var isTransactional = false;
            try
            {
                var queueProperties = await msmqAdminService.GetQueuePropertiesAsync(
                    applicationName,
                    displayResourceName,
                    queueCategoryName,
                    ct);

                isTransactional = queueProperties.IsTransactional;
            }
            catch (Exception transactionalEx)
            {
                _logger.LogWarning(
                    transactionalEx,
                    "Unable to read MSMQ transactional settings for queue '{QueueName}' on '{ComputerName}'.",
                    displayResourceName,
                    applicationName);
            }

            // Enrich each message with Overtime, StatusCode, LogText for display
            var utcNow = DateTime.UtcNow;
            // Gives rows a global zero-based index across pages. For example, page 3 with size 25
            // starts at 50, so rows are numbered 50 to 74.
            var startIndex = (page - 1) * pageSize;
            for (var i = 0; i < messages.Count; i++)
            {
                var msg = messages[i];
                msg.Index = startIndex + i;
                // All rows share one utcNow, so ages on one page are consistent with each other
                // and with the tab status computed next.
                EnrichMessageRow(msg, utcNow, evalType, warningTimeSpan, errorTimeSpan);
            }

            // Compute tab health for the current tab
            var currentTabStatus = EvaluateTabStatus(
                computer,
                specificQueue,
                resolvedTabKind,
                (int)pagination.TotalNumberOfItemsAvailable,
                messages,
                utcNow);

            // System queues skip the second query entirely, so their opposite tab always shows as
            // OK.
            var otherTabStatus = ResourceStatusCodeDto.OK;
            if (!isSystemQueue)
            {
                // Picks the tab that is not shown. Any value other than "journal" is treated as
                // the message-queue tab, so its opposite is "journal".
                var otherTab = string.Equals(resolvedTabKind, "journal", StringComparison.OrdinalIgnoreCase)
                    ? "messagequeue"
                    : "journal";

                // Uses the private overload, which handles a journal-category page switching back
                // to the regular queue path.
                var (_, otherQueueResourceName, otherCategoryName, _, _) = ResolveQueueTarget(displayResourceName, categoryName, otherTab, queueType);
                // Page 1 with size 1 returns the other tab's total count plus at most one message.
                // The age check in EvaluateTabStatus therefore sees only that single message for
                // this tab.
                var (otherPagination, otherMessages) = await msmqAdminService.ListMessagesAsync(
                    applicationName,
                    otherQueueResourceName,
                    otherCategoryName,
                    1,
                    1,
                    ct);

                // The other tab is rated with the same thresholds and the same clock as the
                // current tab.
                otherTabStatus = EvaluateTabStatus(
                    computer,
                    specificQueue,
                    otherTab,
                    (int)otherPagination.TotalNumberOfItemsAvailable,
                    otherMessages,
                    utcNow);
            }

            var messageQueueTabStatus = string.Empty;
            var journalTabStatus = string.Empty;
            // The shown tab gets the uncoloured icon and the other tab gets the coloured one, so a
            // problem on the hidden tab stands out.
            if (string.Equals(resolvedTabKind, "journal", StringComparison.OrdinalIgnoreCase))
            {
                journalTabStatus = MapStatusToIconNoColor(currentTabStatus);
                messageQueueTabStatus = MapStatusToIcon(otherTabStatus);
            }
            else
            {
                messageQueueTabStatus = MapStatusToIconNoColor(currentTabStatus);
                journalTabStatus = MapStatusToIcon(otherTabStatus);
            }

            // ActiveCount repeats the pagination total. IsTransactionalDisabled is raw HTML
            // attribute text: empty for remote servers, and a disabled attribute for local ones.
            var viewModel = new MsmqListMessagesViewModel
            {
                Pagination = pagination,
                QueueMessages = messages,
                CategoryName = categoryName,
                Name = displayResourceName,
                ServerName = computer.ConnectionString,
                Tab = resolvedTabKind,
                OrderIcon = "fa-sort-up",
                ActiveCount = pagination.TotalNumberOfItemsAvailable,
                MessageQueueTabStatus = messageQueueTabStatus,
                JournalTabStatus = journalTabStatus,
                IsSystemQueue = isSystemQueue,
                IsTransactional = isTransactional,
                IsTransactionalDisabled = isRemoteServer ? string.Empty : "disabled=\"disabled\"",
                DisablePost = disablePost
            };

            return (viewModel, null);
        }
        catch (Exception ex)
        {
            // Logs the caller's original resourceName, which may differ from the resolved display
            // name used elsewhere.
            _logger.LogError(
                ex,
                "Error in GetMsmqQueueListMessagesViewModelAsync for queue '{QueueName}' on '{Computer}'.",
                resourceName,
                applicationName);

            return (null, ex.Message);
        }
    }

    /// <summary>
    /// Enriches a message row with human-readable overtime and color-coded status based on the current time.
    /// </summary>
    private void EnrichMessageRow(
        ListQueueMessagesRowViewModel msg,
        DateTime utcNow,
        MsmqEvaluationType evalType,
        TimeSpan warningTimeSpan,
        TimeSpan errorTimeSpan)
    {
        // Normalises before subtracting. A Local or Unspecified DateTime is converted from local
        // time, and a Utc value is kept as it is.
        var messageTimeUtc = msg.DateTime.ToUniversalTime();
        // Overtime is the display text for the message's age. The shared TimeSpan extensions round
        // and format it.
        msg.Overtime = utcNow.Subtract(messageTimeUtc)
            .Floor(1)
            .ToReadableString(1, TimeSpanExtensions.DisplayFormat.Full);

        // With evaluation off, every row is OK with no log text, whatever its age.
        if (evalType == MsmqEvaluationType.None)
        {
            msg.StatusCode = ResourceStatusCodeDto.OK;
            msg.LogText = string.Empty;
            return;
        }

        var age = utcNow - messageTimeUtc;

        // Error is tested first, and both tests are inclusive. For example, with warning 1h and
        // error 4h, an age of 2h gives Warning, and an age of exactly 4h gives Error.
        if (age >= errorTimeSpan)
        {
            msg.StatusCode = ResourceStatusCodeDto.Error;
            // Produces text such as "Error: the message is older than the Monitoring threshold
            // (…)", with the threshold printed at zero precision.
            msg.LogText = string.Format(TimeText, "Error", errorTimeSpan.ToReadableString(0, TimeSpanExtensions.DisplayFormat.Full));
        }
        else if (age >= warningTimeSpan)
        {
            msg.StatusCode = ResourceStatusCodeDto.Warning;
            msg.LogText = string.Format(TimeText, "Warning", warningTimeSpan.ToReadableString(0, TimeSpanExtensions.DisplayFormat.Full));
        }
        else
        {
            msg.StatusCode = ResourceStatusCodeDto.OK;
            msg.LogText = string.Empty;
        }
    }

    /// <summary>
    /// Evaluates overall health of a tab from effective thresholds and its messages/count.
    /// </summary>
    private static ResourceStatusCodeDto EvaluateTabStatus(
        MsmqComputer computer,
        MsmqSpecificQueue? specificQueue,
        string? tab,
        int totalCount,
        List<ListQueueMessagesRowViewModel> messages,
        DateTime utcNow)
    {
        // Same field-by-field fallback as the list page, plus the count limits used only here.
        var evalType = specificQueue?.EvaluationType ?? computer.EvaluationType;
        var warningLimit = specificQueue?.WarningLimit ?? computer.WarningLimit;
        var errorLimit = specificQueue?.ErrorLimit ?? computer.ErrorLimit;
        var warningTimeSpan = specificQueue?.WarningTimeSpan ?? computer.WarningTimeSpan;
        var errorTimeSpan = specificQueue?.ErrorTimeSpan ?? computer.ErrorTimeSpan;

        // On the journal tab the evaluation type and count limits come from the journal threshold.
        // The age thresholds still come from the queue or computer.
        if (string.Equals(tab, "journal", StringComparison.OrdinalIgnoreCase))
        {
            var journal = specificQueue?.Journal ?? computer.Journal;
            evalType = journal.EvaluationType;
            warningLimit = journal.WarningLimit;
            errorLimit = journal.ErrorLimit;
        }

        // Starts at OK, and the two checks below can only raise it.
        var statusCode = ResourceStatusCodeDto.OK;

        // The count check applies only to Fixed and ComesFirst; Percent and None skip it. The
        // comparisons are strict. For example, with limits 100 and 500, a count of 250 gives
        // Warning, and a count of exactly 500 stays Warning.
        if (evalType is MsmqEvaluationType.Fixed or MsmqEvaluationType.ComesFirst)
        {
            if (totalCount > errorLimit)
            {
                statusCode = ResourceStatusCodeDto.Error;
            }
            else if (totalCount > warningLimit)
            {
                statusCode = ResourceStatusCodeDto.Warning;
            }
        }

        // The age check runs for every type except None, including Percent. It needs at least one
        // fetched message.
        if (evalType != MsmqEvaluationType.None && messages.Count > 0)
        {
            // Oldest among the messages passed in, which means the current page, or at most one
            // message for the opposite tab.
            var oldestMessageTime = messages.Min(m => m.DateTime.ToUniversalTime());
            var age = utcNow - oldestMessageTime;
            if (age >= errorTimeSpan)
            {
                // MaxStatus keeps whichever of the count result and the age result ranks higher by
                // enum value, so a count Error is never lowered to Warning.
                statusCode = MaxStatus(statusCode, ResourceStatusCodeDto.Error);
            }
            else if (age >= warningTimeSpan)
            {
                statusCode = MaxStatus(statusCode, ResourceStatusCodeDto.Warning);
            }
        }

        return statusCode;
    }

    /// <summary>
    /// Compares by the enum's underlying numeric order.
    /// </summary>
    private static ResourceStatusCodeDto MaxStatus(ResourceStatusCodeDto left, ResourceStatusCodeDto right)
    {
        return left >= right ? left : right;
    }

    /// <summary>
    /// Resolves the MSMQ resource/category pair when the tab mode needs to differ from the selected queue.
    /// </summary>
    private static (string displayResourceName, string queueResourceName, string? effectiveCategoryName, string effectiveTab, MsmqType queueType) ResolveQueueTarget(
        string resourceName,
        string? categoryName,
        string tab,
        MsmqType queueType)
    {
        // Any category other than the journal category uses the shared resolver unchanged.
        if (!string.Equals(categoryName, "MSMQ Journal Queue", StringComparison.OrdinalIgnoreCase))
        {
            return MsmqDataService.ResolveQueueTarget(resourceName, categoryName, tab);
        }

        // A journal-category page asking for the journal tab builds the journal path from the
        // display name and the queue type.
        if (string.Equals(tab, "journal", StringComparison.OrdinalIgnoreCase))
        {
            return (
                resourceName,
                MsmqDataService.BuildJournalResourceName(resourceName, queueType),
                "MSMQ Journal Queue",
                "journal",
                queueType);
        }

        // Switching from the journal tab back to the message queue keeps the regular queue path.
        return (
            resourceName,
            resourceName,
            MsmqDataService.GetCategoryNameForQueueType(queueType),
            tab,
            queueType);
    }

    /// <summary>
    /// Returns Font Awesome class strings with text colour classes. Any status not listed,
    /// including OK, gets the green check.
    /// </summary>
    private static string MapStatusToIcon(ResourceStatusCodeDto statusCode)
    {
        return statusCode switch
        {
            ResourceStatusCodeDto.Warning => "far fa-exclamation-triangle text-warning",
            ResourceStatusCodeDto.Error => "far fa-times-circle text-danger",
            ResourceStatusCodeDto.Unknown => "far fa-times-circle",
            _ => "far fa-check-circle text-success"
        };
    }

    /// <summary>
    /// Same glyphs as MapStatusToIcon without colour classes; used for the tab being viewed.
    /// </summary>
    private static string MapStatusToIconNoColor(ResourceStatusCodeDto statusCode)
    {
        return statusCode switch
        {
            ResourceStatusCodeDto.Warning => "far fa-exclamation-triangle",
            ResourceStatusCodeDto.Error => "far fa-times-circle",
            ResourceStatusCodeDto.Unknown => "far fa-times-circle",
            _ => "far fa-check-circle"
        };
    }

    /// <summary>
    /// Returns true if the server name refers to a remote machine (not localhost).
    /// </summary>
    private static bool IsRemoteServer(string serverName)
    {
        // A blank connection string counts as local.
        if (string.IsNullOrWhiteSpace(serverName))
            return false;

        // Only these four spellings of the local machine count as local, compared
        // case-insensitively. Any other host string is treated as remote.
        return !string.Equals(serverName, ".", StringComparison.OrdinalIgnoreCase) &&
               !string.Equals(serverName, "localhost", StringComparison.OrdinalIgnoreCase) &&
               !string.Equals(serverName, "127.0.0.1", StringComparison.OrdinalIgnoreCase) &&
               !string.Equals(serverName, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Gets Edit view model for MSMQ Queue.
    /// </summary>
    public (object? ViewModel, string? ErrorMessage) GetMsmqQueueEditViewModel(
        string resourceName,
        string applicationName,
        string? categoryName)
    {
        // Synchronous: it reads only configuration and makes no service calls.
        try
        {
            var computer = settings.CurrentValue.Monitoring.Msmqs
                .FirstOrDefault(c => string.Equals(c.Name, applicationName, StringComparison.OrdinalIgnoreCase));

            if (computer is null)
            {
                return (null, $"No MSMQ computer configuration found with name '{applicationName}'.");
            }

            // Passing a null tab is enough here, because only the display name and queue type are
            // used.
            var (displayResourceName, _, _, _, queueType) =
                MsmqDataService.ResolveQueueTarget(resourceName, categoryName, null);

            var specificQueue = computer.SpecificQueues.FirstOrDefault(q =>
                string.Equals(q.Name, displayResourceName, StringComparison.OrdinalIgnoreCase));

            // Each value is resolved on its own, so the form shows the effective mix of queue and
            // computer values.
            var evalType = specificQueue?.EvaluationType ?? computer.EvaluationType;
            var warningLimit = specificQueue?.WarningLimit ?? computer.WarningLimit;
            var errorLimit = specificQueue?.ErrorLimit ?? computer.ErrorLimit;
            var warningQuota = specificQueue?.WarningQuota ?? computer.WarningQuota;
            var errorQuota = specificQueue?.ErrorQuota ?? computer.ErrorQuota;
            var warningTimeSpan = specificQueue?.WarningTimeSpan ?? computer.WarningTimeSpan;
            var errorTimeSpan = specificQueue?.ErrorTimeSpan ?? computer.ErrorTimeSpan;

            // The journal threshold is taken as a whole: when a specific queue has a journal, that
            // object is used even if the computer's differs, with no per-field fallback.
            var journalThreshold = specificQueue?.Journal ?? computer.Journal;

            // Journal evaluation types: None and Percent, plus the currently configured journal type
            var queueTypes = new List<MsmqEvaluationType>
            {
                MsmqEvaluationType.None,
                MsmqEvaluationType.Percent
            };
            // Adds the journal's current type when it is neither None nor Percent, so the dropdown
            // can still show it as selected.
            if (!queueTypes.Contains(journalThreshold.EvaluationType))
            {
                queueTypes.Add(journalThreshold.EvaluationType);
            }

            var isRemoteServer = IsRemoteServer(computer.ConnectionString);
            // Posting is allowed only for a remote server whose queue type equals the enum's
            // default value. Every other combination disables it.
            var disablePost = !isRemoteServer || queueType != default(MsmqType);

            // Queue evaluation types
            var evalTypes = new[]
            {
                MsmqEvaluationType.None,
                MsmqEvaluationType.Fixed,
                MsmqEvaluationType.Percent,
                MsmqEvaluationType.ComesFirst
            };

            // An anonymous object, so property names must match the template exactly.
            // IsJournalTypeSupported and HasSpecificQueueConfiguration are always true here.
            var vm = new
            {
                ResourceName = displayResourceName,
                ResourceNameJsonSafe = JsonSafe(displayResourceName),
                CategoryName = categoryName,
                Name = applicationName,
                ServerName = computer.ConnectionString,
                ComputerDescription = computer.Description,
                FormatName = string.Empty,
                Tab = "Edit",
                SpecificQueueDescription = specificQueue?.Description ?? string.Empty,
                NoSpecificQueue = specificQueue is null,
                DisablePost = disablePost,
                WarningTimeSpan = warningTimeSpan,
                ErrorTimeSpan = errorTimeSpan,
                WarningLimit = warningLimit,
                ErrorLimit = errorLimit,
                WarningQuota = warningQuota,
                ErrorQuota = errorQuota,
                QueueEvaluationType = (int)evalType,
                QueueEvaluationTypes = BuildEvaluationTypeList(evalTypes, evalType),
                IsJournalTypeSupported = true,
                HasSpecificQueueConfiguration = true,
                Journal = new
                {
                    EvaluationType = (int)journalThreshold.EvaluationType,
                    EvaluationTypes = BuildEvaluationTypeList(queueTypes, journalThreshold.EvaluationType),
                    WarningLimit = journalThreshold.WarningLimit,
                    ErrorLimit = journalThreshold.ErrorLimit,
                    WarningQuota = journalThreshold.WarningQuota,
                    ErrorQuota = journalThreshold.ErrorQuota
                }
            };

            return (vm, null);
        }
        catch (Exception ex)
        {
            // Logs and returns the exception text, the same as the list page.
            _logger.LogError(ex, "Error in GetMsmqQueueEditViewModel for queue '{QueueName}' on '{Computer}'.", resourceName, applicationName);
            return (null, ex.Message);
        }
    }

    /// <summary>
    /// Gets Details view model for MSMQ Queue.
    /// </summary>
    public async Task<(object? ViewModel, string? ErrorMessage)> GetMsmqQueueDetailsViewModelAsync(
        string resourceName,
        string applicationName,
        string? categoryName,
        CancellationToken ct = default)
    {
        try
        {
            var computer = settings.CurrentValue.Monitoring.Msmqs
                .FirstOrDefault(c => string.Equals(c.Name, applicationName, StringComparison.OrdinalIgnoreCase));

            if (computer is null)
            {
                return (null, $"No MSMQ computer configuration found with name '{applicationName}'.");
            }

            var (displayResourceName, _, _, _, queueType) =
                MsmqDataService.ResolveQueueTarget(resourceName, categoryName, null);

            // Resolved from the queue type because the properties call expects the queue's own
            // category.
            var queueCategoryName = MsmqDataService.GetCategoryNameForQueueType(queueType);

            var specificQueue = computer.SpecificQueues.FirstOrDefault(q =>
                string.Equals(q.Name, displayResourceName, StringComparison.OrdinalIgnoreCase));

            var evalType = specificQueue?.EvaluationType ?? computer.EvaluationType;
            var warningLimit = specificQueue?.WarningLimit ?? computer.WarningLimit;
            var errorLimit = specificQueue?.ErrorLimit ?? computer.ErrorLimit;
            var warningQuota = specificQueue?.WarningQuota ?? computer.WarningQuota;
            var errorQuota = specificQueue?.ErrorQuota ?? computer.ErrorQuota;
            var warningTimeSpan = specificQueue?.WarningTimeSpan ?? computer.WarningTimeSpan;
            var errorTimeSpan = specificQueue?.ErrorTimeSpan ?? computer.ErrorTimeSpan;
            // Same whole-object journal resolution as the edit page.
            var journalThreshold = specificQueue?.Journal ?? computer.Journal;

            // When the read fails this stays null, so FormatName becomes empty and MessagesCount
            // becomes 0 instead of the page failing.
            QueuePropertiesViewModel? queueProperties = null;
            try
            {
                queueProperties = await msmqAdminService.GetQueuePropertiesAsync(applicationName, displayResourceName, queueCategoryName, ct);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to load queue properties for '{QueueName}' on '{Computer}'.", displayResourceName, applicationName);
            }

            object? machineProperties = null;
            // Machine-wide properties are loaded only when the page was opened under the plain
            // "MSMQ" category, compared case-insensitively.
            if (string.Equals(categoryName, "MSMQ", StringComparison.OrdinalIgnoreCase))
            {
                MsmqMachineProperties? mp = null;
                try
                {
                    // A new service is created from the computer's connection string for each
                    // request.
                    var svc = _connectionFactory.Create(computer.ConnectionString);
                    mp = await svc.GetMachinePropertiesAsync(computer.ConnectionString);
                }
                catch (Exception mpEx)
                {
                    _logger.LogWarning(mpEx, "Failed to read machine properties for MSMQ computer '{Computer}'.", applicationName);
                }

                // If the read failed, MachineProperties stays null and the template gets no
                // machine table.
                if (mp is not null)
                {
                    // Every Value is cast to object so all nine rows share one anonymous type,
                    // which the implicitly typed array requires.
                    machineProperties = new[]
                    {
                        new { Name = "Limit message storage to (KB)", Value = (object)mp.MachineQuota },
                        new { Name = "Limit journal storage to (KB)", Value = (object)mp.MachineJournalQuota },
                        new { Name = "Message files folder", Value = (object?)mp.StoreJournalPath },
                        new { Name = "Message logger folder", Value = (object?)mp.StoreLogPath },
                        new { Name = "Transaction logger folder", Value = (object?)mp.StoreXactLogPath },
                        new { Name = "Enable hardened MSMQ mode", Value = (object)(mp.Hardened_MSMQ ?? false) },
                        new { Name = "Enable secured remote receiving", Value = (object)(mp.DenyOldRemoteRead ?? false) },
                        new { Name = "Disable un-authenticated RPC calls", Value = (object)!(mp.AllowNonauthenticatedRpc ?? false) },
                        new { Name = "Disable dependent client support", Value = (object)!(mp.MQS_DepClients ?? true) }
                    };
                }
            }

            // MountMessage is always empty. The time thresholds are sent preformatted at zero
            // precision, not as TimeSpan values.
            var vm = new
            {
                ResourceName = displayResourceName,
                ResourceNameJsonSafe = JsonSafe(displayResourceName),
                CategoryName = categoryName,
                Name = applicationName,
                ServerName = computer.ConnectionString,
                ComputerDescription = computer.Description,
                FormatName = queueProperties?.FormatName ?? string.Empty,
                Tab = "Details",
                QueueProperties = queueProperties,
                MachineProperties = machineProperties,
                Queue = new
                {
                    EvaluationType = (int)evalType,
                    MessagesCount = queueProperties?.Count ?? 0,
                    WarningLimit = warningLimit,
                    ErrorLimit = errorLimit,
                    WarningQuota = warningQuota,
                    ErrorQuota = errorQuota,
                    MountMessage = string.Empty,
                },
                Time = new
                {
                    WarningTime = warningTimeSpan.ToReadableString(0, TimeSpanExtensions.DisplayFormat.Full),
                    ErrorTime = errorTimeSpan.ToReadableString(0, TimeSpanExtensions.DisplayFormat.Full),
                },
                Journal = new
                {
                    EvaluationType = (int)journalThreshold.EvaluationType,
                    MountMessage = string.Empty,
                    WarningLimit = journalThreshold.WarningLimit,
                    ErrorLimit = journalThreshold.ErrorLimit,
                    WarningQuota = journalThreshold.WarningQuota,
                    ErrorQuota = journalThreshold.ErrorQuota
                }
            };

            return (vm, null);
        }
        catch (Exception ex)
        {
            // Same (null, message) convention as the other page builders.
            _logger.LogError(ex, "Error in GetMsmqQueueDetailsViewModelAsync for queue '{QueueName}' on '{Computer}'.", resourceName, applicationName);
            return (null, ex.Message);
        }
    }

    /// <summary>
    /// Saves per-queue MSMQ evaluation settings, or creates the queue-specific entry if none exists.
    /// </summary>
    public void SaveSettingsModelWithSpecificQueue(
        MsmqSaveSpecificRequest request,
        MsmqComputer computer,
        string resourceName)
    {
        // Matching is case-insensitive, so a save for "Orders" updates an existing "orders" entry
        // instead of adding a second one.
        var queue = computer.SpecificQueues.FirstOrDefault(q =>
            string.Equals(q.Name, resourceName, StringComparison.OrdinalIgnoreCase));

        // A blank or non-numeric value leaves null, which clears the override. An integer outside
        // the named values is cast through without any check.
        MsmqEvaluationType? evalType = null;
        if (!string.IsNullOrWhiteSpace(request.MessageQueue?.EvaluationType) &&
            int.TryParse(request.MessageQueue.EvaluationType, out var evalInt))
        {
            evalType = (MsmqEvaluationType)evalInt;
        }

        // Blank or non-numeric input becomes null. For example, WarningLimit "" clears the queue's
        // value, so evaluation falls back to the computer's limit.
        int? warningLimit = int.TryParse(request.MessageQueue?.WarningLimit, out var wl) ? wl : null;
        int? errorLimit = int.TryParse(request.MessageQueue?.ErrorLimit, out var el) ? el : null;
        int? warningQuota = int.TryParse(request.MessageQueue?.WarningQuota, out var wq) ? wq : null;
        int? errorQuota = int.TryParse(request.MessageQueue?.ErrorQuota, out var eq) ? eq : null;
        // Parsed with TimeSpan.TryParse, for example "01:30:00" for 90 minutes. An unparseable
        // value clears the override.
        TimeSpan? warningTimeSpan = TimeSpan.TryParse(request.WarningTimeSpan, out var wts) ? wts : null;
        TimeSpan? errorTimeSpan = TimeSpan.TryParse(request.ErrorTimeSpan, out var ets) ? ets : null;

        MsmqEvaluationType? journalEvalType = null;
        if (!string.IsNullOrWhiteSpace(request.Journal?.EvaluationType) &&
            int.TryParse(request.Journal.EvaluationType, out var journalEvalInt))
        {
            journalEvalType = (MsmqEvaluationType)journalEvalInt;
        }

        // Only the journal's type and quotas are read from the request; the journal count limits
        // are never changed here.
        int? journalWarningQuota = int.TryParse(request.Journal?.WarningQuota, out var jwq) ? jwq : null;
        int? journalErrorQuota = int.TryParse(request.Journal?.ErrorQuota, out var jeq) ? jeq : null;

        // An existing entry has every scalar overwritten, nulls included, as well as its
        // description. Its journal fields change only when they parsed.
        if (queue is not null)
        {
            queue.Description = request.Description;
            queue.EvaluationType = evalType;
            queue.WarningLimit = warningLimit;
            queue.ErrorLimit = errorLimit;
            queue.WarningQuota = warningQuota;
            queue.ErrorQuota = errorQuota;
            queue.WarningTimeSpan = warningTimeSpan;
            queue.ErrorTimeSpan = errorTimeSpan;
            // Assumes the existing entry already has a Journal object.
            if (journalEvalType.HasValue) queue.Journal.EvaluationType = journalEvalType.Value;
            if (journalWarningQuota.HasValue) queue.Journal.WarningQuota = journalWarningQuota.Value;
            if (journalErrorQuota.HasValue) queue.Journal.ErrorQuota = journalErrorQuota.Value;
        }
        else
        {
            // A new entry gets a fresh GUID. Journal values that are missing take the type
            // defaults.
            computer.SpecificQueues.Add(new MsmqSpecificQueue
            {
                Name = resourceName,
                ConfigurationId = Guid.NewGuid(),
                Description = request.Description,
                EvaluationType = evalType,
                WarningLimit = warningLimit,
                ErrorLimit = errorLimit,
                WarningQuota = warningQuota,
                ErrorQuota = errorQuota,
                WarningTimeSpan = warningTimeSpan,
                ErrorTimeSpan = errorTimeSpan,
                Journal = new MsmqJournalThreshold
                {
                    EvaluationType = journalEvalType ?? default,
                    WarningQuota = journalWarningQuota ?? default,
                    ErrorQuota = journalErrorQuota ?? default
                }
            });

            // Keep queues sorted by name.
            computer.SpecificQueues.Sort((a, b) =>
                string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
        }

        // The method only changes the passed computer object and writes nothing itself.
        _logger.LogInformation(
            "Saved SpecificQueue overrides for queue '{QueueName}' on MSMQ computer '{ComputerName}'.",
            resourceName,
            computer.Name);
    }

    /// <summary>
    /// Applies MSMQ computer-level thresholds (not per-queue).
    /// </summary>
    public void SaveComputerDefaults(MsmqSaveSpecificRequest request, MsmqComputer computer)
    {
        // Unlike the per-queue save, blank or unparseable fields leave the current default
        // untouched, so this method can never clear a value.
        if (!string.IsNullOrWhiteSpace(request.Description))
        {
            computer.Description = request.Description;
        }

        if (!string.IsNullOrWhiteSpace(request.MessageQueue?.EvaluationType) &&
            int.TryParse(request.MessageQueue.EvaluationType, out var evalInt))
        {
            computer.EvaluationType = (MsmqEvaluationType)evalInt;
        }

        // int.TryParse returns false for null, so a missing MessageQueue section changes nothing
        // here.
        if (int.TryParse(request.MessageQueue?.WarningLimit, out var wl))
        {
            computer.WarningLimit = wl;
        }

        if (int.TryParse(request.MessageQueue?.ErrorLimit, out var el))
        {
            computer.ErrorLimit = el;
        }

        if (int.TryParse(request.MessageQueue?.WarningQuota, out var wq))
        {
            computer.WarningQuota = wq;
        }

        if (int.TryParse(request.MessageQueue?.ErrorQuota, out var eq))
        {
            computer.ErrorQuota = eq;
        }

        if (TimeSpan.TryParse(request.WarningTimeSpan, out var wts))
        {
            computer.WarningTimeSpan = wts;
        }

        if (TimeSpan.TryParse(request.ErrorTimeSpan, out var ets))
        {
            computer.ErrorTimeSpan = ets;
        }

        if (!string.IsNullOrWhiteSpace(request.Journal?.EvaluationType) &&
            int.TryParse(request.Journal.EvaluationType, out var journalEvalInt))
        {
            // As with the per-queue save, an out-of-range integer is stored as is.
            computer.Journal.EvaluationType = (MsmqEvaluationType)journalEvalInt;
        }

        // The journal count limits have no counterpart in the request and keep their current
        // values.
        if (int.TryParse(request.Journal?.WarningQuota, out var jwq))
        {
            computer.Journal.WarningQuota = jwq;
        }

        if (int.TryParse(request.Journal?.ErrorQuota, out var jeq))
        {
            computer.Journal.ErrorQuota = jeq;
        }

        _logger.LogInformation(
            "Saved default threshold settings for MSMQ computer '{ComputerName}'.",
            computer.Name);
    }

    /// <summary>
    /// Builds dropdown options in the order given, each carrying the enum name, its integer value,
    /// and "selected" on the item that matches.
    /// </summary>
    private static List<object> BuildEvaluationTypeList(
        IEnumerable<MsmqEvaluationType> types,
        MsmqEvaluationType selectedType)
    {
        return types
            .Select(t => (object)new
            {
                // The option text is the enum member name, or the number when the value is not a
                // named member.
                Text = t.ToString(),
                Value = (int)t,
                Class = string.Empty,
                Selected = t == selectedType ? "selected" : string.Empty
            })
            .ToList();
    }

    /// <summary>
    /// Escapes a name for embedding in a single-quoted script string inside HTML. The order
    /// matters: backslashes are doubled first so the backslash added before apostrophes is not
    /// doubled again. For example, C:\q "x" becomes C:\\q &amp;quot;x&amp;quot;. CRLF is replaced
    /// before lone CR or LF so it becomes one space, not two.
    /// </summary>
    private static string JsonSafe(string text)
    {
        return text
            .Replace("\\", "\\\\")
            .Replace("\r\n", " ")
            .Replace("\r", " ")
            .Replace("\n", " ")
            .Replace("'", "\\'")
            .Replace("\"", "&quot;")
            .Replace("<", "&lt;")
            .Replace(">", "&gt;");
    }
}
