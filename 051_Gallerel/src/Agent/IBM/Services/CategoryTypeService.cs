/*
 * Holds the fixed set of monitoring categories this agent reports. Ten of them are MQ object kinds
 * with ids 1 to 10, and one is an AI diagnostics category with id 100. Each is a CategoryDto with
 * an id, a display name and a description. Each service instance builds its own copies when it is
 * created. GetCategories gathers all eleven into a list that callers enumerate, in an order that
 * does not follow the ids.
 */
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.IBM.Services;

public class CategoryTypeService : ICategoryTypeService
{
    /// <summary>
    /// Each category is built once per service instance by a field initializer. Its id, name and
    /// description are set here and nowhere else in this class.
    /// </summary>
    public readonly CategoryDto QueueManager = new CategoryDto
    {
        CategoryId = 1,
        Name = "Queue Manager",
        Description = "WebSphere Queue managers provide queue and topic services to applications"
    };

    public readonly CategoryDto LocalQueue = new CategoryDto
    {
        CategoryId = 2,
        Name = "Local Queue",
        Description = "A WebSphere MQ queue is a named object on which applications can put messages, and from which applications can get messages"
    };

    public readonly CategoryDto AliasQueue = new CategoryDto
    {
        CategoryId = 3,
        Name = "Alias Queue",
        Description = "An alias queue is a WebSphere® MQ object that you can use to access another queue or a topic. This means that more than one program can work with the same queue, accessing it using different names"
    };

    public readonly CategoryDto Topic = new CategoryDto
    {
        CategoryId = 4,
        Name = "Topic",
        Description = "A topic is the subject of the information that is published in a publish/subscribe message"
    };

    public readonly CategoryDto Listener = new CategoryDto
    {
        CategoryId = 5,
        Name = "Listener",
        Description = "A listener accepts network requests from other queue managers or client applications"
    };

    public readonly CategoryDto Channel = new CategoryDto
    {
        CategoryId = 6,
        Name = "Channel",
        Description = "Channels are objects that provide a communication path between queue managers"
    };

    public readonly CategoryDto ClientConnection = new CategoryDto
    {
        CategoryId = 7,
        Name = "Client Connection",
        Description = "Client connection channels define the connection between an IBM MQ MQI client and a server"
    };

    public readonly CategoryDto ClusterQueue = new CategoryDto
    {
        CategoryId = 8,
        Name = "Cluster Queue",
        Description = "A cluster queue is a local queue that is hosted by a cluster queue manager and made available to other queue managers in the cluster"
    };

    public readonly CategoryDto RemoteQueue = new CategoryDto
    {
        CategoryId = 9,
        Name = "Remote Queue",
        Description = "A remote queue is a queue that is owned by a different queue manager"
    };

    public readonly CategoryDto ModelQueue = new CategoryDto
    {
        CategoryId = 10,
        Name = "Model Queue",
        Description = "A model queue is a template queue definition that is used when a dynamic queue is created"
    };

    /// <summary>
    /// Unlike the MQ categories, which are public readonly fields, this one is a get-only property.
    /// Its id of 100 sits apart from the MQ range of 1 to 10.
    /// </summary>
    public CategoryDto AiDiagnostics { get; } = new CategoryDto
    {
        CategoryId = 100,
        Name = "AI Diagnostics",
        Description = "AI-based diagnostics and log analysis"
    };

    /// <summary>
    /// Builds a new list on every call, so a caller that changes the list does not affect later
    /// calls.
    /// </summary>
    public IEnumerable<CategoryDto> GetCategories()
    {
        // The order is by listing, not by id. Cluster, remote and model queues (ids 8 to 10) come
        // right after the alias queue (id 3), ahead of topic, listener, channel and client
        // connection (ids 4 to 7). The AI diagnostics category comes last.
        return new List<CategoryDto>
        {
            QueueManager,
            LocalQueue,
            AliasQueue,
            ClusterQueue,
            RemoteQueue,
            ModelQueue,
            Topic,
            Listener,
            Channel,
            ClientConnection,
            AiDiagnostics
        };
    }
}
