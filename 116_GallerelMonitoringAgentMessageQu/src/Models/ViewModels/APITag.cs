/*
 * Holds a tag's name together with a separate display name.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.ViewModels
{
    public class APITag
    {
        public string TagName { get; set; }
        public string DisplayName { get; set; }
    }
}
