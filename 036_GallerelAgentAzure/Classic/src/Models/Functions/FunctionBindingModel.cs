namespace Gallerel.Agent.Azure.Models.Functions;

/// <summary>
/// Represents a binding configuration in an Azure Function.
/// </summary>
/// <remarks>
/// <para>
/// Function bindings define how the function interacts with external resources.
/// Bindings can be inputs (reading data), outputs (writing data), or triggers (initiating execution).
/// </para>
/// </remarks>
public class FunctionBindingModel
{
    /// <summary>
    /// Gets or sets the name of the binding.
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the type of the binding.
    /// </summary>
    /// <remarks>
    /// Examples: httpTrigger, queueTrigger, blobTrigger, timerTrigger, cosmosDBTrigger, serviceBusTrigger.
    /// </remarks>
    public required string Type { get; set; }

    /// <summary>
    /// Gets or sets the direction of the binding.
    /// </summary>
    /// <remarks>
    /// Valid values: "in" (input), "out" (output), "inout" (bidirectional), "trigger".
    /// </remarks>
    public required string Direction { get; set; }

    /// <summary>
    /// Gets or sets the function name this binding belongs to.
    /// </summary>
    public string? FunctionName { get; set; }

    /// <summary>
    /// Gets or sets the name of the Function App.
    /// </summary>
    public string? FunctionAppName { get; set; }

    /// <summary>
    /// Gets or sets the connection string setting name (without the actual secret).
    /// </summary>
    /// <remarks>
    /// Only stores the app setting key name (e.g., "AzureWebJobsStorage"), never the actual secret value.
    /// </remarks>
    public string? Connection { get; set; }

    /// <summary>
    /// Gets or sets the data type for the binding.
    /// </summary>
    /// <remarks>
    /// Examples: "string", "binary", "stream".
    /// </remarks>
    public string? DataType { get; set; }

    // Storage Queue specific properties
    /// <summary>
    /// Gets or sets the Storage Queue name.
    /// </summary>
    public string? QueueName { get; set; }

    // Blob Storage specific properties
    /// <summary>
    /// Gets or sets the blob path.
    /// </summary>
    /// <remarks>
    /// Example: "container/{name}" or "container/file.txt".
    /// </remarks>
    public string? Path { get; set; }

    // Table Storage specific properties
    /// <summary>
    /// Gets or sets the table name.
    /// </summary>
    public string? TableName { get; set; }

    // Cosmos DB specific properties
    /// <summary>
    /// Gets or sets the Cosmos DB collection/container name.
    /// </summary>
    public string? CollectionName { get; set; }

    /// <summary>
    /// Gets or sets the Cosmos DB database name.
    /// </summary>
    public string? DatabaseName { get; set; }

    // Event Hub specific properties
    /// <summary>
    /// Gets or sets the Event Hub name.
    /// </summary>
    public string? EventHubName { get; set; }

    // Service Bus specific properties
    /// <summary>
    /// Gets or sets the Service Bus queue name.
    /// </summary>
    public string? ServiceBusQueueName { get; set; }

    /// <summary>
    /// Gets or sets the Service Bus topic name.
    /// </summary>
    public string? ServiceBusTopicName { get; set; }

    /// <summary>
    /// Gets or sets the Service Bus subscription name.
    /// </summary>
    public string? ServiceBusSubscriptionName { get; set; }

    // HTTP Trigger specific properties
    /// <summary>
    /// Gets or sets the HTTP methods the function accepts (e.g., GET, POST).
    /// </summary>
    public List<string> Methods { get; set; } = [];

    /// <summary>
    /// Gets or sets the authorization level for HTTP triggers.
    /// </summary>
    /// <remarks>
    /// Valid values: "anonymous", "function", "admin", "user".
    /// </remarks>
    public string? AuthLevel { get; set; }

    /// <summary>
    /// Gets or sets the route template for HTTP triggers.
    /// </summary>
    public string? Route { get; set; }

    // Timer Trigger specific properties
    /// <summary>
    /// Gets or sets the CRON schedule expression for timer triggers.
    /// </summary>
    /// <remarks>
    /// Example: "0 */5 * * * *" (every 5 minutes).
    /// </remarks>
    public string? Schedule { get; set; }

    /// <summary>
    /// Gets or sets whether the timer runs immediately on host startup.
    /// </summary>
    public bool? RunOnStartup { get; set; }

    /// <summary>
    /// Gets or sets whether to use identity-based connection (Managed Identity).
    /// </summary>
    public bool? UseIdentityBasedConnection { get; set; }

    /// <summary>
    /// Gets or sets the cardinality for Event Hub bindings.
    /// </summary>
    /// <remarks>
    /// Valid values: "one", "many".
    /// </remarks>
    public string? Cardinality { get; set; }

    /// <summary>
    /// Gets or sets the consumer group for Event Hub bindings.
    /// </summary>
    public string? ConsumerGroup { get; set; }

    // Computed properties
    /// <summary>
    /// Gets whether this is a trigger binding.
    /// </summary>
    public bool IsTrigger => string.Equals(Direction, "trigger", StringComparison.OrdinalIgnoreCase) ||
                             Type.EndsWith("Trigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is an input binding.
    /// </summary>
    public bool IsInput => string.Equals(Direction, "in", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is an output binding.
    /// </summary>
    public bool IsOutput => string.Equals(Direction, "out", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a bidirectional binding.
    /// </summary>
    public bool IsBidirectional => string.Equals(Direction, "inout", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is an HTTP trigger.
    /// </summary>
    public bool IsHttpTrigger => string.Equals(Type, "httpTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a timer trigger.
    /// </summary>
    public bool IsTimerTrigger => string.Equals(Type, "timerTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a queue binding.
    /// </summary>
    public bool IsQueueBinding => Type.Contains("queue", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a blob binding.
    /// </summary>
    public bool IsBlobBinding => Type.Contains("blob", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a table binding.
    /// </summary>
    public bool IsTableBinding => Type.Contains("table", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a Cosmos DB binding.
    /// </summary>
    public bool IsCosmosDbBinding => Type.Contains("cosmosDB", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is an Event Hub binding.
    /// </summary>
    public bool IsEventHubBinding => Type.Contains("eventHub", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a Service Bus binding.
    /// </summary>
    public bool IsServiceBusBinding => Type.Contains("serviceBus", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is an Event Grid binding.
    /// </summary>
    public bool IsEventGridBinding => Type.Contains("eventGrid", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a SignalR binding.
    /// </summary>
    public bool IsSignalRBinding => Type.Contains("signalR", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a Durable Functions binding.
    /// </summary>
    public bool IsDurableBinding => Type.Contains("orchestration", StringComparison.OrdinalIgnoreCase) ||
                                      Type.Contains("activity", StringComparison.OrdinalIgnoreCase) ||
                                      Type.Contains("entity", StringComparison.OrdinalIgnoreCase) ||
                                      Type.Contains("durableClient", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this binding requires a connection string.
    /// </summary>
    public bool RequiresConnection =>
        IsQueueBinding || IsBlobBinding || IsTableBinding || IsCosmosDbBinding ||
        IsEventHubBinding || IsServiceBusBinding;

    /// <summary>
    /// Gets whether this binding has a connection setting specified.
    /// </summary>
    public bool HasConnection => !string.IsNullOrWhiteSpace(Connection);

    /// <summary>
    /// Gets whether this is an anonymous HTTP trigger (publicly accessible).
    /// </summary>
    public bool AllowsAnonymousAccess => IsHttpTrigger &&
                                          AuthLevel?.Equals("anonymous", StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// Gets whether this binding supports batch processing.
    /// </summary>
    public bool ProcessesBatches => Cardinality?.Equals("many", StringComparison.OrdinalIgnoreCase) == true;
}
