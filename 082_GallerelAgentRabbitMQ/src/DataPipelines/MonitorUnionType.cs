using System;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Agent.RabbitMQ.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.RabbitMQ.DataPipelines.RabbitMq.Monitoring.Models;

namespace Gallerel.Agent.RabbitMQ.DataPipelines;

/// <summary>
/// This class describes Monitoring Union types
/// Used in data Processing and Sending
/// </summary>
public class MonitorUnionType : UnionTypeBase<SourceType>
{
    // Properties

    /// <summary>
    /// Time it took to update the resources.
    /// </summary>
    public TimeSpan ResourceUpdateInterval { get; set; }

    /// <summary>
    /// How long time it took to create/get the resources.
    /// </summary>
    public TimeSpan TimeItTookToCreate { get; set; }
    
    /// <summary>
    /// AI Diagnostics type for AI Diagnostics Monitoring
    /// </summary>
    public AIDiagnosticsUnionType AIDiagnosticsType { get; set; }
    
    /// <summary>
    /// RabbitMq monitoring type for MonitoringRabbitMqPipelineRegistration
    /// </summary>
    public RabbitMqMonitoringUnionType MonitoringRabbitMqType { get; set; }
}
