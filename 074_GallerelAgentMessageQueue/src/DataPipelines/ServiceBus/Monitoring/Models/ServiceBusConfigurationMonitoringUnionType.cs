namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;

/// <summary>
///     Union type for ServiceBus configuration messages being used as discriminator for deserialization
/// </summary>
public class ServiceBusConfigurationMonitoringUnionType : ServiceBusMonitoringUnionType
{
    /// <summary>
    /// False rates the resource Error regardless of SubscriptionState.
    /// </summary>
    public bool IsAvailable { get; set; }

    public string ConfigurationName { get; set; } = string.Empty;

    /// <summary>
    /// Compared case-sensitively with "Disabled"; any other value counts as enabled.
    /// </summary>
    public string SubscriptionState { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;
}
