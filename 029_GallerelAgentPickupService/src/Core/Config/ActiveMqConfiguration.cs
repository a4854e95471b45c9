namespace Gallerel.Agent.PickupService.Core.Config;

/// <summary>
/// Configuration for an ActiveMQ instance.
/// </summary>
public class ActiveMqConfiguration : AMQPSourceConfiguration
{
    /// <summary>
    /// Added on top of the AMQP settings this class inherits.
    /// </summary>
    public int ActiveConsumers { get; set; }
};
