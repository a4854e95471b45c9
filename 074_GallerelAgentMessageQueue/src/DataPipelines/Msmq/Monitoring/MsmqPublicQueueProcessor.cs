namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring;

using Microsoft.Extensions.Logging;

using Models;
using Services;

using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Helpers;
using Gallerel.Agent.MessageQueue.Services;

/// <summary>
/// Processes MSMQ queue monitoring messages for public queues and converts them to Gallerel Resources.
/// </summary>
public class MsmqPublicQueueProcessor(CategoryTypeService categoryTypes, MsmqQueueEvaluationHelper evaluationHelper, ILogger<MsmqQueueProcessor> logger) : MsmqQueueProcessor(categoryTypes, evaluationHelper, logger)
{
    /// <inheritdoc />
    /// <remarks>Public queues share the same SMQE threshold behavior as the base processor.</remarks>
	public override SourceType HandledType => SourceType.MonitoringMsmqPublicQueue;
}
