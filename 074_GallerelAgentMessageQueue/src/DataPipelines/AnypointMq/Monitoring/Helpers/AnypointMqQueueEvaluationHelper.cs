using Microsoft.Extensions.Logging;

using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Helpers;

namespace Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Helpers;

/// <summary>
/// Rates an Anypoint MQ queue's depth and oldest message against its limits, by the same rules
/// as an ActiveMQ queue.
/// </summary>
public class AnypointMqQueueEvaluationHelper(
    ILogger<ActiveMqQueueEvaluationHelper> logger,
    TimeProvider? timeProvider = null) : ActiveMqQueueEvaluationHelper(logger, timeProvider)
{
}
