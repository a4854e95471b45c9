/*
 * Lists the kinds of source a producer reads: monitoring targets at several levels for ActiveMQ,
 * Anypoint MQ, Service Bus and MSMQ, plus AIDiagnostics.
 */
namespace Gallerel.Agent.MessageQueue.DataPipelines;

/// <summary>
/// Source types for the producer
/// </summary>
public enum SourceType
{
    /// <summary>
    /// No member has an explicit value, so each takes its position from zero; inserting or
    /// reordering members changes the numbers of those after it.
    /// </summary>
    MonitoringActiveMqQueue,
    MonitoringActiveMqBroker,
    MonitoringAnypointMqQueue,
    MonitoringAnypointMqBroker,
    MonitoringServiceBusConfiguration,
    MonitoringServiceBusResourceGroup,
    MonitoringServiceBusNamespace,
    MonitoringServiceBusQueue,
    MonitoringServiceBusTopic,
    MonitoringServiceBusTopicSubscription,
    AIDiagnostics,
    MonitoringMsmqComputer,
    MonitoringMsmqPrivateQueue,
    MonitoringMsmqPublicQueue,
    MonitoringMsmqSystemQueue,
    MonitoringMsmqJournalQueue
}
