namespace Gallerel.LogAgent.PickupService.Models.Settings
{
    /// <summary>
    /// An AMQP 1.0 queue; the queue settings come from the base class.
    /// </summary>
    public class AMQPConfiguration : ActiveMQBaseConfiguration
    {
    }
}
