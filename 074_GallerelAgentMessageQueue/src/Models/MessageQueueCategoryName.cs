/*
 * Display names for every broker and entity kind the agent handles: ActiveMQ, MSMQ, AI
 * diagnostics, Service Bus with its Azure containers, and AnypointMQ.
 */
namespace Gallerel.Agent.MessageQueue.Models;
/// <summary>
/// The values are const, so they are compiled into each caller. Changing a string needs those
/// callers rebuilt, and stored text holding the old value stops matching.
/// </summary>
public static class MessageQueueCategoryName
{
    public const string ActiveMqBroker = "ActiveMQ Broker";
    public const string ActiveMqQueue = "ActiveMQ Queue";
    public const string ActiveMqTopic = "ActiveMQ Topic";

    public const string MSMQ = "MSMQ";
    public const string MSMQPrivateQueue = "MSMQ Private Queue";
    public const string MSMQPublicQueue = "MSMQ Public Queue";
    public const string MSMQSystemQueue = "MSMQ System Queue";
    public const string MSMQJournalQueue = "MSMQ Journal Queue";

    public const string AiDiagnostics = "Ai Diagnostics";

    public const string ServiceBus = "Service Bus";
    public const string ServiceBusQueue = "Service Bus Queue";
    public const string ServiceBusTopic = "Service Bus Topic";
    public const string ServiceBusTopicSubscription = "Service Bus Topic Subscription";
    public const string ResourceGroup = "Resource Group";
    public const string AzureSubscription = "Azure Subscription";

    public const string AnypointMQ = "AnypointMQ";
    public const string AnypointMQQueue = "AnypointMQ Queue";
}
