/*
 * Converts MSMQ queue monitoring messages for journal queues into one resource per computer and
 * queue name under the journal-queue category, held in Resources. ProcessAsync routes messages the
 * same way as MsmqComputerProcessor: a marker sets the completion flag, Delete removes the entry,
 * and anything else is built and stored. GetJournalResource starts from Ok and skips threshold
 * evaluation for remote private queues. For all other queues it hands the format texts to
 * MsmqQueueEvaluationHelper.EvaluateMessages. Every built resource then passes through
 * AppendJournalSizeMisconfigurationWarning before it is stored.
 */
using System.Threading;
using System.Threading.Tasks;

using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

using Microsoft.Extensions.Logging;


namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring;

/// <summary>
///     Handles processing of received MSMQ journal queue data and synchronizes with monitor state.
/// </summary>
public class MsmqJournalQueueProcessor(
    CategoryTypeService categoryTypes,
    MsmqQueueEvaluationHelper evaluationHelper,
    ILogger<MsmqJournalQueueProcessor> logger) : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// These templates are only passed to EvaluateMessages as arguments; nothing in this class
    /// fills their placeholders.
    /// </summary>
    private const string TimeText = "{0} the 1st message on the queue is older than the threshold of {1}";
    private const string DeepText = "{0} the queue depth is above the threshold value of {1} messages";
    private const string PercentText = " Quota exceeded, the allocated size is above the configured {0} threshold.";
    private const string RemotePrivateJournalMessage = "Threshold evaluation is not applicable on Remote Private queue journals";

    private readonly CategoryTypeService _categoryTypes = categoryTypes;
    private readonly MsmqQueueEvaluationHelper _evaluationHelper = evaluationHelper;
    private readonly ILogger<MsmqJournalQueueProcessor> _logger = logger;

    public ResourceCollection Resources { get; } = [];

    /// <inheritdoc />
    public SourceType HandledType => SourceType.MonitoringMsmqJournalQueue;

    /// <inheritdoc />
    public bool InitialProsessingComplete { get; set; }

    /// <inheritdoc />
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        if (message.MonitoringMsmqQueueType is { } data)
        {
            // Unlike the computer processor, reaching the collection-complete marker here is not
            // logged.
            if (!data.InitialCollectionComplete)
            {
                if (data.Delete)
                {
                    HandleResourceDeletion(message.MonitoringMsmqQueueType);
                }
                else
                {
                    var resource = GetJournalResource(message.MonitoringMsmqQueueType);
                    AddOrUpdate(resource);
                    _logger.LogDebug("MSMQ Journal Queue: Processed '{QueueName}' on '{ComputerName}' with status {StatusCode}: '{LogText}'",
                        message.MonitoringMsmqQueueType.QueueName,
                        message.MonitoringMsmqQueueType.ComputerName,
                        resource.StatusCode,
                        resource.LogText);
                }
            }
            else
            {
                InitialProsessingComplete = true;
            }
        }
        else
        {
            _logger.LogWarning("Received MSMQ journal queue message with null MonitoringMsmqQueueType");
        }

        return Task.CompletedTask;
    }

    private void HandleResourceDeletion(MsmqQueueMonitoringUnionType data)
    {
        // Uses the same computer, queue name and category match as AddOrUpdate, so a delete hits
        // the entry that updates maintain.
        var removed = Resources.RemoveAll(r =>
            r.Application == data.ComputerName &&
            r.Name == data.QueueName &&
            r.CategoryId == _categoryTypes.MsmqJournalQueue.CategoryId);
        
        // Zero matches is not treated as an error; it only produces a warning.
        if (removed > 0)
        {
            _logger.LogDebug("MSMQ Journal Queue: Removed '{ComputerName}/{QueueName}' (resource no longer exists)",
                data.ComputerName, data.QueueName);
        }
        else
        {
            _logger.LogWarning("MSMQ Journal Queue: Deletion requested for '{ComputerName}/{QueueName}', but resource was not found",
                data.ComputerName, data.QueueName);
        }
    }

    private Resource GetJournalResource(MsmqQueueMonitoringUnionType data)
    {
        // Starts from Ok with empty text, so the remote private branch ends with an Ok status
        // unless the misconfiguration step changes it.
        var result = new Resource
        {
            Name = data.QueueName,
            Description = string.Empty,
            CategoryId = _categoryTypes.MsmqJournalQueue.CategoryId,
            Application = data.ComputerName,
            ApplicationDescription = data.ComputerName,
            StatusCode = ResourceStatusCodeDto.Ok,
            LogText = string.Empty,
            ErrorCode = 0
        };

        // Journals of remote private queues get an explanatory text instead of any threshold
        // evaluation.
        if (data.IsRemote && data.QueueType == Client.Models.MsmqType.Private)
        {
            result.LogText = RemotePrivateJournalMessage;
        }
        else
        {
            // Fixed and ComesFirst are turned into an explicit None override. Every other
            // evaluation type passes null instead.
            var eval = data.EvaluationType is MsmqEvaluationType.Fixed or MsmqEvaluationType.ComesFirst
                ? MsmqEvaluationType.None
                : default(MsmqEvaluationType?);

            // long.MaxValue is treated as no configured maximum and passed as null. Any other
            // value, for example 1024, is passed through unchanged.
            var maxVal = data.MaxJournalSizeKb == long.MaxValue ? default(long?) : data.MaxJournalSizeKb;
            var statusAndLogText = _evaluationHelper.EvaluateMessages(data, TimeText, DeepText, PercentText, eval, maxVal);
            result.StatusCode = statusAndLogText.Status;
            result.LogText = statusAndLogText.LogText;
        }

        // Runs after both branches, taking the current status and text and using whatever pair the
        // helper returns, so even remote private journals can receive the warning.
        var withMisconfigWarning = _evaluationHelper.AppendJournalSizeMisconfigurationWarning(data, result.StatusCode, result.LogText);
        result.StatusCode = withMisconfigWarning.Status;
        result.LogText = withMisconfigWarning.LogText;

        return result;
    }

    private void AddOrUpdate(Resource resource)
    {
        // Replaces any entry with the same computer, queue name and category, keeping one resource
        // per journal queue.
        Resources.AddOrReplace(resource,
            r => r.Application == resource.Application &&
                 r.Name == resource.Name &&
                 r.CategoryId == resource.CategoryId);
    }
}
