namespace Gallerel.Agent.PickupService.ViewModels;

/// <summary>
/// Defines the configuration view model for the Apache ActiveMQ log source by extending the shared AMQP settings.
/// </summary>
public class ActiveMqVm : AmqpVm
{
}
