namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Helpers
{
    public static partial class ServiceBusHelper
    {
    }
}
