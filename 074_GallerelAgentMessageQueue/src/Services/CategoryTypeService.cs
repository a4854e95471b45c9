/*
 * Supplies a fixed set of monitoring categories. Each is a CategoryDto with a numeric id, a
 * display name and a description. The DTOs are created once for each service object, when it is
 * constructed. GetCategories then gathers them into one sequence whenever it is asked. Ids are 100
 * for AI diagnostics and then run consecutively from 200 to 214 for the broker, queue, Azure and
 * MSMQ kinds.
 */
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.MessageQueue.Services;

public class CategoryTypeService : ICategoryTypeService
{
    /// <summary>
    /// Builds a new sequence on each call from the current values of the members below. A field
    /// reassigned after construction therefore shows up in later results, and without reassignment
    /// each call returns the same DTO objects.
    /// </summary>
    public IEnumerable<CategoryDto> GetCategories()
    {
        // Entries follow ascending CategoryId: 100, then 200 through 214. A category added below
        // is returned only once it is also listed here.
        return
        [
            AiDiagnostics,
            ActiveMqBroker,
            ActiveMqQueue,
            ServiceBus,
            ServiceBusQueue,
            ServiceBusTopic,
            ServiceBusTopicSubscription,
            ResourceGroup,
            AnypointMqBroker,
            AzureSubscription,
            AnypointMqQueue,
            MsmqComputer,
            MsmqPrivateQueue,
            MsmqPublicQueue,
            MsmqSystemQueue,
            MsmqJournalQueue
        ];
    }

    /// <summary>
    /// This is the only read-only property in the class; every other category is a public field
    /// that callers can replace after construction.
    /// </summary>
    public CategoryDto AiDiagnostics { get; } = new()
    {
        CategoryId = 100, Name = "AI Diagnostics",
        Description = "AI-based diagnostics and log analysis"
    };

    /// <summary>
    /// Ids from 200 onward are consecutive. A new category needs an id that is not already taken,
    /// since nothing here checks for duplicates.
    /// </summary>
    public CategoryDto ActiveMqBroker = new()
    {
        CategoryId = 200, Name = "ActiveMQ Broker",
        Description = "Active MQ Broker"
    };

    public CategoryDto ActiveMqQueue = new()
    {
        CategoryId = 201, Name = "ActiveMQ Queue",
        Description =
            "A JMS Queue implements load balancer semantics. A single message will be received by exactly one consumer."
    };

    public CategoryDto ServiceBus = new()
    {
        CategoryId = 202, Name = "Service Bus",
        Description = "Service Bus Subscription related information."
    };

    public CategoryDto ServiceBusQueue = new()
    {
        CategoryId = 203, Name = "Service Bus Queue",
        Description =
            "Service Bus queues are part of a broader Azure messaging infrastructure that supports queuing as well as publish/subscribe, Web service remoting, and integration patterns."
    };

    public CategoryDto ServiceBusTopic = new()
    {
        CategoryId = 204, Name = "Service Bus Topic",
        Description =
            "Azure Service Bus Topics allow the delivery of messages, one-to-many using one or more Subscriptions ."
    };

    public CategoryDto ServiceBusTopicSubscription = new()
    {
        CategoryId = 205, Name = "Service Bus Topic Subscription",
        Description =
            "Azure Service Bus Topic subscriptions, resembles a virtual queue that receives copies of the messages that are sent to the topic."
    };

    public CategoryDto ResourceGroup = new()
    {
        CategoryId = 206, Name = "Resource Group",
        Description = "Resource group included for monitoring."
    };

    /// <summary>
    /// The AnypointMQ broker and queue ids, 207 and 209, are separated by the Azure Subscription
    /// id, 208.
    /// </summary>
    public CategoryDto AnypointMqBroker = new()
    {
        CategoryId = 207, Name = "AnypointMQ",
        Description = "AnypointMQ Broker"
    };

    public CategoryDto AzureSubscription = new()
    {
        CategoryId = 208, Name = "Azure Subscription",
        Description = "Manage Azure Subscription"
    };

    public CategoryDto AnypointMqQueue = new()
    {
        CategoryId = 209, Name = "AnypointMQ Queue",
        Description = "AnypointMQ Queue"
    };

    /// <summary>
    /// Ids 210 to 214 cover the MSMQ categories, starting with this one.
    /// </summary>
    public CategoryDto MsmqComputer = new()
    {
        CategoryId = 210, Name = "MSMQ",
        Description = "MSMQ related information"
    };

    public CategoryDto MsmqPrivateQueue = new()
    {
        CategoryId = 211, Name = "MSMQ Private Queue",
        Description =
            "MSMQ Private queues are queues that are not published in Active Directory Domain Services and are displayed only on the local server that contains them"
    };

    public CategoryDto MsmqPublicQueue = new()
    {
        CategoryId = 212, Name = "MSMQ Public Queue",
        Description =
            "MSMQ In a domain environment, public queues are published in Active Directory Domain Services and are accessible from any computer in the enterprise."
    };

    public CategoryDto MsmqSystemQueue = new()
    {
        CategoryId = 213, Name = "MSMQ System Queue",
        Description = "MSMQ System queues are internal queues used by MSMQ itself, such as dead-letter queues."
    };

    /// <summary>
    /// At 214 this is the highest id in the set, and GetCategories lists it last.
    /// </summary>
    public CategoryDto MsmqJournalQueue = new()
    {
        CategoryId = 214, Name = "MSMQ Journal Queue",
        Description =
            "MSMQ Journal queues, when enabled, retain copies of messages retrieved from a queue or sent from the source computer."
    };
}
