/*
 * Settings for one ActiveMQ source, adding a consumer count.
 */
namespace Gallerel.LogAgent.PickupService.Models.Settings
{
    public class ActiveMqConfiguration : ActiveMQBaseConfiguration
    {
        public int ActiveConsumers { get; set; }
    }
}
