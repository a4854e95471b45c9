namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring;

using Microsoft.Extensions.Logging;

using Models;
using Services;

using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.Services;

/// <summary>
/// Processes MSMQ queue monitoring messages for system queues and converts them to Gallerel Resources.
/// </summary>
public class MsmqSystemQueueProcessor(CategoryTypeService categoryTypes, MsmqQueueEvaluationHelper evaluationHelper, ILogger<MsmqQueueProcessor> logger) : MsmqQueueProcessor(categoryTypes, evaluationHelper, logger)
{
    /// <inheritdoc />
    /// <remarks>System queues use the system queue category and the system-queue evaluation mapping.</remarks>
	public override SourceType HandledType => SourceType.MonitoringMsmqSystemQueue;

    /// <inheritdoc />
    /// <remarks>
    /// Percent maps to None and ComesFirst maps to Fixed; other evaluation types are not overridden.
    /// The queue size misconfiguration warning is not run for system queues.
    /// </remarks>
    protected override (MsmqEvaluationType? EvaluationType, bool IsSystemTypeQueueProcessor) GetEvaluationOptions(MsmqQueueMonitoringUnionType data)
    {
        // Any type other than Percent or ComesFirst yields null. Null leaves the choice to the
        // evaluation helper, just as the base processor does.
        var evaluationType = data.EvaluationType switch
        {
            MsmqEvaluationType.Percent => MsmqEvaluationType.None,
            MsmqEvaluationType.ComesFirst => MsmqEvaluationType.Fixed,
            _ => default(MsmqEvaluationType?),
        };

        // False skips the queue size misconfiguration warning for every system queue.
        return (evaluationType, IsSystemTypeQueueProcessor: false);
    }
}
