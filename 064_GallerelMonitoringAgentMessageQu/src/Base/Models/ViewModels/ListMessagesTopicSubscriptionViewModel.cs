/*
 * Message list view model that adds a topic name.
 */
namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels;

public class ListMessagesTopicSubscriptionViewModel : ListMessagesViewModel
{
    public string TopicName { get; set; }
}
