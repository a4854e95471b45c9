namespace Gallerel.Agent.PickupService.Sources.ServiceBusQueue.Helpers;

/// <summary>
/// Initializes a new instance of the <see cref="ServiceBusQueueHelper"/> class.
/// </summary>
public class ServiceBusQueueHelper()
{
}
