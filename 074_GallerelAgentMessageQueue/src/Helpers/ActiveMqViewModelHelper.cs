/*
 * Builds the view models for one broker queue's edit screen and message-list screen, and writes
 * edited queue thresholds back into the broker settings. Both builders URL-encode the incoming
 * names first. They then look up an optional per-queue entry in broker.SpecificQueues and fall
 * back to the broker's own thresholds for any value that entry does not set. The list builder
 * fetches all messages, optionally drops non-text ones, evaluates each message's age against the
 * effective limits, then sorts and pages the rows. The save method parses the submitted strings
 * and either updates the matching queue entry or appends a new one to the same SpecificQueues
 * list.
 */
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Models;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Agent.MessageQueue.Templates.AdditionalParameters;
using Gallerel.Agent.MessageQueue.ViewModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Mustache;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.Agent.MessageQueue.Helpers;

/// <summary>
///     Defines the <see cref="ActiveMqViewModelHelper" />
///     Provides helper methods for building ViewModels and managing queue messages for ActiveMQ brokers.
/// </summary>
public class ActiveMqViewModelHelper
{
    /// <summary>
    ///     See <see cref="_categoryTypes" />
    /// </summary>
    private readonly CategoryTypeService _categoryTypes;

    /// <summary>
    ///     See <see cref="_logger" />
    /// </summary>
    private readonly ILogger<ActiveMqViewModelHelper> _logger;

    /// <summary>
    ///     See <see cref="_messageHelper" />
    /// </summary>
    private readonly ActiveMQMessagesHelper _messageHelper;

    /// <summary>
    ///     See <see cref="_messageQueueHelper" />
    /// </summary>
    private readonly MessageQueueHelper _messageQueueHelper;

    /// <summary>
    ///     See <see cref="_evaluationTypes" />
    /// </summary>
    private readonly List<ActiveMqEvaluationType> _evaluationTypes;

    /// <summary>
    ///     See <see cref="_queueEvaluationHelper" />
    /// </summary>
    private readonly ActiveMqQueueEvaluationHelper _queueEvaluationHelper;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ActiveMqViewModelHelper" /> class.
    /// </summary>
    public ActiveMqViewModelHelper(
        CategoryTypeService categoryTypes,
        ActiveMQMessagesHelper messageHelper,
        ActiveMqQueueEvaluationHelper queueEvaluationHelper,
        MessageQueueHelper messageQueueHelper,
        ILogger<ActiveMqViewModelHelper> logger)
    {
        _categoryTypes = categoryTypes;
        _messageHelper = messageHelper;
        _queueEvaluationHelper = queueEvaluationHelper;
        _messageQueueHelper = messageQueueHelper;
        // Only None and Fixed are offered as choices on the edit screen, in this order, and
        // GetEvaluationTypes renders them in this order.
        _evaluationTypes = [
            ActiveMqEvaluationType.None,
            ActiveMqEvaluationType.Fixed
        ];
        _logger = logger;
    }
    /// <summary>
    ///     Gets a ViewModel containing the specified ActiveMQ Broker Queue and it's settings.
    /// </summary>
    /// <param name="resourceName"></param>
    /// <param name="applicationName"></param>
    /// <param name="broker"></param>
    public (ActiveMqEditVm configurationSet, string errorMessage) GetActiveMqQueueEditViewModelAsync(string resourceName, string applicationName, ActiveMqBroker broker)
    {
        var transportCategoryName = _categoryTypes.ActiveMqQueue.Name;

        // The three names are passed by ref, so the queue lookup and every view model field below
        // use whatever values StandardUrlEncoded leaves in them, not the raw arguments.
        _messageQueueHelper.StandardUrlEncoded(ref resourceName, ref transportCategoryName, ref applicationName);

        try
        {
            // Matches with ==, an exact case-sensitive ordinal comparison. SpecificQueues is
            // dereferenced directly here, so a null list throws and ends in the catch below.
            var configurationSet = broker.SpecificQueues.FirstOrDefault(sq => sq.Name == resourceName); // Try to find the specific queue in the broker settings

            // IsNew is true when the broker has no entry for this queue yet. Every threshold and
            // the evaluation type take the queue entry's value when present, otherwise the
            // broker's value.
            var viewModel = new ActiveMqEditVm
            {
                IsNew = configurationSet == null,
                ActionName = "Edit",
                IsEditMode = true,
                Title = "Edit",
                Name = resourceName,
                ConnectionString = broker.ConnectionString,
                IsAuthenticated = broker.UseAuthentication,
                CategoryName = transportCategoryName,
                ApplicationName = applicationName,
                Address = broker.ConnectionString,  // Full endpoint address, including queue name
                ConfigurationDescription = broker.Description,  // Add broker description for breadcrumb
                Description = configurationSet?.Description ?? string.Empty,  // Resource-specific description
                WarningTimeSpan = configurationSet?.WarningTimeSpan ?? broker.WarningTimeSpan,
                ErrorTimeSpan = configurationSet?.ErrorTimeSpan ?? broker.ErrorTimeSpan,
                WarningLimit = configurationSet?.WarningLimit ?? broker.WarningLimit,
                ErrorLimit = configurationSet?.ErrorLimit ?? broker.ErrorLimit,
                EvaluationTypes = GetEvaluationTypes(_evaluationTypes, configurationSet?.EvaluationType ?? broker.EvaluationType),
                EvaluationType = (int)(configurationSet?.EvaluationType ?? broker.EvaluationType)
            };

            // A null error string marks success; on failure the view model is null and the string
            // carries the exception message.
            return (viewModel, null);
        }
        catch (Exception ex)
        {
            // Logs with a structured template so the method name is a named property of the log
            // entry.
            _logger.LogError(ex, "Error in {MethodName}", nameof(GetActiveMqQueueEditViewModelAsync));
            return (null, ex.Message);
        }

    }

    /// <summary>
    ///     Optionally excludes non-text messages from the result list.
    /// </summary>
    /// <param name="messages"></param>
    /// <param name="hideNonTextMessages"></param>
    public static List<QueueMessage> SelectListedMessages(List<QueueMessage> messages, bool hideNonTextMessages)
    {
        // When not hiding, the caller's list instance itself is returned; when hiding, a new
        // filtered list is built and the input is left unchanged.
        return hideNonTextMessages ? messages.Where(m => m.IsTextMessage).ToList() : messages;
    }

    /// <summary>
    ///     Gets a ViewModel containing the specified Queue and it's settings.
    /// </summary>
    /// <param name="resourceName"></param>
    /// <param name="applicationName"></param>
    /// <param name="paginationparameters"></param>
    /// <param name="broker"></param>
    public (ListMessagesViewModel listMessagesViewModel, string errorMessage) GetActiveMqQueueListMessagesViewModelAsync(string resourceName, string applicationName, ActiveMqPaginationParameters paginationparameters, ActiveMqBroker broker)
    {
        var transportCategoryName = _categoryTypes.ActiveMqQueue.Name;

        _messageQueueHelper.StandardUrlEncoded(ref resourceName, ref transportCategoryName, ref applicationName);

        try
        {
            var queueDescription = string.Empty;
            // Falls back to 25 rows when the parameters are null, the count is null, or it is zero
            // or negative. For example, NumberOfItems = 0 gives pageSize 25. The page number falls
            // back to 1 by the same rule.
            var pageSize = paginationparameters?.NumberOfItems > 0 ? paginationparameters.NumberOfItems.Value : 25;
            var page = paginationparameters?.Page > 0 ? paginationparameters.Page.Value : 1;

            // Always use the broker's resolved defaults as the queue-level fallback.
            // This ensures the UI always displays the effective thresholds (specific queue overrides win).
            var effectiveLimits = GetLimitsFromSettings(broker);

            // Unlike the edit builder, this uses a null-conditional, so a null SpecificQueues list
            // simply means no override. string.Compare with ignoreCase false is case-sensitive.
            var specificQueue = broker.SpecificQueues?.FirstOrDefault(q => string.Compare(q.Name, resourceName, false) == 0);
            if (specificQueue != null)
            {
                queueDescription = specificQueue.Description;
                // Each threshold the queue entry leaves null keeps the broker value already in
                // effectiveLimits.
                effectiveLimits = GetLimitsFromSpecificQueue(specificQueue, effectiveLimits);
            }

            var viewModel = new ListMessagesViewModel
            {
                ActionName = "ListMessages",
                IsEditMode = false,
                Title = "List messages",
                CategoryName = transportCategoryName,
                Description = queueDescription,
                ConfigurationDescription = broker.Description,
                ApplicationName = applicationName,
                Tab = "Active",
                Name = resourceName,
                Address = broker.ConnectionString,  // Full endpoint address (e.g. tcp://broker:61616)
                Sort = ListMessagesViewModel.Order.ASC,

                // ViewModel data limitations for visual effect
                WarningLimit = effectiveLimits.WarningLimit,
                ErrorLimit = effectiveLimits.ErrorLimit,
                WarningTimeSpan = effectiveLimits.WarningTimeSpan.ToReadableString(0),
                ErrorTimeSpan = effectiveLimits.ErrorTimeSpan.ToReadableString(0)
            };

            // Get queue messages, evaluate and apply pagination
            var messages = _messageHelper.GetAllQueueMessagesAsync(broker, resourceName).GetAwaiter().GetResult();
            // Null parameters mean non-text messages are shown.
            var hideNonText = paginationparameters?.HideNonTextMessages ?? false;
            var listedMessages = SelectListedMessages(messages, hideNonText);

            // Total number of available messages (for this instance)
            viewModel.ShowMessageCounts = true;
            viewModel.HideNonTextMessages = hideNonText;
            // The counts come from the unfiltered list. With 40 messages of which 10 are non-text
            // and hiding on, ActiveCount is 40, NonTextCount is 10, and
            // TotalNumberOfItemsAvailable below is 30.
            viewModel.ActiveCount = messages.Count;  //  Message count for this instance
            viewModel.NonTextCount = messages.Count(m => !m.IsTextMessage);

            viewModel.Pagination.TotalNumberOfItemsAvailable = listedMessages.Count; // Total number of available messages after filtering

            // ViewModel pagination limitations
            viewModel.Pagination.NumberOfItems = pageSize;
            viewModel.Pagination.Page = page;

            // Captured once so that every row's age is measured from the same instant.
            var now = DateTime.UtcNow;
            // Every listed message is evaluated and turned into a row before sorting and paging.
            // The cost therefore grows with the whole queue, not with the page size.
            foreach (var vn in listedMessages)
            {
                // The evaluation type is always Fixed here, whatever the queue or broker setting
                // holds. The two format strings are handed to the evaluation helper as the texts
                // for an exceeded age or an exceeded depth.
                var (code, message) = _queueEvaluationHelper.EvaluateMessages(
                    effectiveLimits,
                    vn.Timestamp.DateTime,     // Monitored resource timestamp
                    messageCount: null,
                    evaluationType: ActiveMqEvaluationType.Fixed,
                    timeText: "{0}: the message is older than the Monitoring threshold ({1})",
                    deepText: "{0}: the queue depth is above the Monitoring threshold (>{1} messages)");

                viewModel.QueueMessages.Add(new ListQueueMessagesRowViewModel
                {
                    MessageId = vn.MessageId,
                    CorrelationId = vn.CorrelationId,
                    Priority = vn.Priority,
                    Persistent = vn.Persistent,
                    Type = vn.Type,
                    ReplyTo = vn.ReplyTo,
                    Overtime = now.Subtract(vn.Timestamp.UtcDateTime).Floor(1).ToReadableString(1),
                    DateTime = vn.Timestamp,  // Used for sorting
                    Size = vn.Size.ConvertByteSizeToString(1),
                    StatusCode = code,
                    LogText = message,
                    MessageType = vn.MessageType
                });
            }

            // Sort and paginate the Messages
            viewModel.QueueMessages = [.. viewModel.QueueMessages.OrderBy(f => f.DateTime).Skip(pageSize * (page - 1)).Take(pageSize)];
            // The previous statement sorts rows oldest first and keeps one page. For example, page
            // 3 with size 25 skips 50 rows and takes up to 25, and a page past the end yields an
            // empty list. Pages are generated only after the total, page size and page number are
            // set on Pagination.
            viewModel.Pagination.GeneratePages();

            return (viewModel, null);
        }
        catch (Exception ex)
        {
            // Unlike the edit builder, the method name is interpolated into the message text
            // rather than passed as a template property.
            _logger.LogError(ex, $"Error in {nameof(GetActiveMqQueueListMessagesViewModelAsync)}");
            return (null, ex.Message);
        }
    }
    /// <summary>
    /// Produces anonymous option objects for the template. The entry equal to selectedValue gets
    /// Attributes "selected" and all others get an empty string. For example, with Fixed selected,
    /// None has "" and Fixed has "selected".
    /// </summary>
    private static List<object> GetEvaluationTypes(List<ActiveMqEvaluationType> evaluationTypes, ActiveMqEvaluationType selectedValue)
    {
        var result = new List<object>();

        evaluationTypes.ForEach(evaluationType =>
        {
            result.Add(new
            {
                DisplayValue = evaluationType.ToString(),
                Value = (int)evaluationType,
                Title = string.Empty,
                Attributes = evaluationType == selectedValue ? "selected" : string.Empty
            });
        });

        return result;
    }

    /// <summary>
    /// Overlays a queue entry on the defaults one field at a time. EvaluationType is not assigned
    /// on the result.
    /// </summary>
    private static ActiveMqQuotaTimeLimit GetLimitsFromSpecificQueue(ActiveMqSpecificQueue specificQueue, ActiveMqQuotaTimeLimit defaults) =>
        new ActiveMqQuotaTimeLimit
        {
            WarningLimit = specificQueue.WarningLimit ?? defaults.WarningLimit,
            ErrorLimit = specificQueue.ErrorLimit ?? defaults.ErrorLimit,
            WarningTimeSpan = specificQueue.WarningTimeSpan ?? defaults.WarningTimeSpan,
            ErrorTimeSpan = specificQueue.ErrorTimeSpan ?? defaults.ErrorTimeSpan
        };

    /// <summary>
    /// Copies the broker-level thresholds and evaluation type into the limit object used as the
    /// queue-level fallback.
    /// </summary>
    private static ActiveMqQuotaTimeLimit GetLimitsFromSettings(ActiveMqBroker settings) =>
        new ActiveMqQuotaTimeLimit
        {
            WarningLimit = settings.WarningLimit,
            ErrorLimit = settings.ErrorLimit,
            WarningTimeSpan = settings.WarningTimeSpan,
            ErrorTimeSpan = settings.ErrorTimeSpan,
            EvaluationType = settings.EvaluationType
        };

    /// <summary>
    /// Parses every submitted field before changing anything, so a failed parse leaves the broker
    /// untouched. Only the passed broker object is modified; nothing here writes it out.
    /// </summary>
    internal void SaveSettingsModelWithSpecificQueue(
        SpecificQueueRequest newQueueData,
        ActiveMqBroker broker,
        string resourceName)
    {
        // Uses the same exact == match as the edit builder, so a name differing only in case
        // produces a new entry instead of an update.
        var existingQueueSettings = broker.SpecificQueues.FirstOrDefault(queue => queue.Name == resourceName);

        // Collects the names of all failing fields so that one exception reports them all
        // together.
        var parseErrors = new List<string>();

        // Parse enums and values

        if (!Enum.TryParse<ActiveMqEvaluationType>(newQueueData.EvaluationType, out var evaluationType))
            parseErrors.Add(nameof(newQueueData.EvaluationType));

        // TimeSpan.TryParse accepts forms such as "00:05:00" (five minutes). A bare integer such
        // as "5" is read as five days.
        if (!TimeSpan.TryParse(newQueueData.WarningTimeSpan, out var warningTimeSpan))
            parseErrors.Add(nameof(newQueueData.WarningTimeSpan));

        if (!TimeSpan.TryParse(newQueueData.ErrorTimeSpan, out var errorTimeSpan))
            parseErrors.Add(nameof(newQueueData.ErrorTimeSpan));

        // Empty or non-numeric text fails; negative numbers parse successfully.
        if (!int.TryParse(newQueueData.WarningLimit, out var warningLimit))
            parseErrors.Add(nameof(newQueueData.WarningLimit));

        if (!int.TryParse(newQueueData.ErrorLimit, out var errorLimit))
            parseErrors.Add(nameof(newQueueData.ErrorLimit));

        // For example, bad warning time and error limit inputs give "Unable to parse field(s):
        // WarningTimeSpan, ErrorLimit".
        if (parseErrors.Any())
            throw new InvalidOperationException($"Unable to parse field(s): {string.Join(", ", parseErrors)}");

        // An existing entry is updated in place, keeping its Name and ConfigurationId.
        if (existingQueueSettings != null)
        {
            existingQueueSettings.Description = newQueueData.Description;
            existingQueueSettings.EvaluationType = evaluationType;
            existingQueueSettings.WarningTimeSpan = warningTimeSpan;
            existingQueueSettings.ErrorTimeSpan = errorTimeSpan;
            existingQueueSettings.WarningLimit = warningLimit;
            existingQueueSettings.ErrorLimit = errorLimit;
        }
        else
        {
            // A new entry gets a fresh random ConfigurationId and uses resourceName exactly as
            // passed in.
            existingQueueSettings = new ActiveMqSpecificQueue
            {
                Name = resourceName,
                ConfigurationId = Guid.NewGuid(),
                Description = newQueueData.Description,
                EvaluationType = evaluationType,
                WarningTimeSpan = warningTimeSpan,
                ErrorTimeSpan = errorTimeSpan,
                WarningLimit = warningLimit,
                ErrorLimit = errorLimit
            };

            // Appending to broker.SpecificQueues is what makes the override visible to later
            // lookups by name.
            broker.SpecificQueues.Add(existingQueueSettings);
        }
    }
}
