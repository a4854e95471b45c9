/*
 * Carries one monitoring message: two timing values shared by every pipeline, plus one nullable
 * payload slot per pipeline kind. Each processor reads only its own slot, so slots it does not use
 * can stay null.
 */
using Gallerel.Agent.MessageQueue.DataPipelines.ActiveMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.AnypointMq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using System;

namespace Gallerel.Agent.MessageQueue.DataPipelines;

public class MonitorUnionType : UnionTypeBase<SourceType>
{
    // Common properties for monitoring (used by all pipelines)
    public TimeSpan ResourceUpdateInterval { get; set; }

    /// <summary>
    /// Left unset, this is TimeSpan.Zero, like ResourceUpdateInterval.
    /// </summary>
    public TimeSpan TimeItTookToCreate { get; set; }

    // Pipeline-specific properties
    public ActiveMqQueueMonitoringUnionType? MonitoringActiveMqQueueType { get; set; }

    /// <summary>
    /// Nothing here limits a message to one slot, so several may be non-null at once.
    /// </summary>
    public ActiveMqBrokerMonitoringUnionType? MonitoringActiveMqBrokerType { get; set; }

    public AnypointMqQueueMonitoringUnionType? MonitoringAnypointMqQueueType { get; set; }

    public AnypointMqBrokerMonitoringUnionType? MonitoringAnypointMqBrokerType { get; set; }

    /// <summary>
    /// ServiceBusAzureSubscriptionProcessor reads this slot and returns without changing its
    /// Resources when it is null.
    /// </summary>
    public ServiceBusAzureSubscriptionUnionType? MonitoringServiceBusAzureSubscriptionType { get; set; }

    public ServiceBusResourceGroupMonitoringUnionType? MonitoringServiceBusResourceGroupType { get; set; }

    public ServiceBusNamespaceMonitoringUnionType? MonitoringServiceBusNamespaceType { get; set; }

    public ServiceBusQueueMonitoringUnionType? MonitoringServiceBusQueueType { get; set; }

    public ServiceBusTopicMonitoringUnionType? MonitoringServiceBusTopicType { get; set; }

    public ServiceBusTopicSubscriptionMonitoringUnionType? MonitoringServiceBusTopicSubscriptionType { get; set; }

    public AIDiagnosticsUnionType? AIDiagnosticsType { get; set; }

    public MsmqQueueMonitoringUnionType? MonitoringMsmqQueueType { get; set; }

    public MsmqComputerMonitoringUnionType? MonitoringMsmqComputerType { get; set; }
}
