namespace Gallerel.Agent.MessageQueue.DataPipelines.ServiceBus.Monitoring.Models;

/// <summary>
/// Represents the different Azure resource types that can be viewed in Service Bus watches
/// </summary>
public enum ServiceBusResourceKind
{
    /// <summary>
    /// Configuration is the settings node, not an Azure resource. The other members run from the
    /// outermost container down to TopicSubscription.
    /// </summary>
    Configuration,
    ResourceGroup,
    Namespace,
    Queue,
    Topic,
    TopicSubscription
}
