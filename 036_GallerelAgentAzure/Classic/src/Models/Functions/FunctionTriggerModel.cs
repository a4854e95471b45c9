namespace Gallerel.Agent.Azure.Models.Functions;

/// <summary>
/// Represents the trigger configuration for an Azure Function.
/// </summary>
/// <remarks>
/// <para>
/// Triggers define how functions are invoked and what events initiate execution.
/// Different trigger types have different configuration requirements.
/// </para>
/// </remarks>
public class FunctionTriggerModel
{
    /// <summary>
    /// Gets or sets the function name this trigger belongs to.
    /// </summary>
    public required string FunctionName { get; set; }

    /// <summary>
    /// Gets or sets the name of the Function App.
    /// </summary>
    public required string FunctionAppName { get; set; }

    /// <summary>
    /// Gets or sets the Azure resource group name.
    /// </summary>
    public string? ResourceGroupName { get; set; }

    /// <summary>
    /// Gets or sets the type of trigger.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Valid trigger types include:
    /// HTTP, Timer, Queue (Storage), Blob (Storage), Event Hub, Service Bus Queue, Service Bus Topic,
    /// Cosmos DB, Event Grid, Orchestration Trigger (Durable), Activity Trigger (Durable), Entity Trigger (Durable),
    /// SignalR, Kafka, RabbitMQ.
    /// </para>
    /// </remarks>
    public required string TriggerType { get; set; }

    /// <summary>
    /// Gets or sets the trigger binding name (parameter name in function code).
    /// </summary>
    public string? BindingName { get; set; }

    // Common properties
    /// <summary>
    /// Gets or sets the connection string setting name.
    /// </summary>
    public string? Connection { get; set; }

    // HTTP Trigger properties
    /// <summary>
    /// Gets or sets the authorization level for HTTP triggers.
    /// </summary>
    /// <remarks>
    /// Valid values: "anonymous", "function", "admin", "user".
    /// </remarks>
    public string? AuthorizationLevel { get; set; }

    /// <summary>
    /// Gets or sets the route template for HTTP triggers.
    /// </summary>
    public string? Route { get; set; }

    /// <summary>
    /// Gets or sets the HTTP methods the function accepts.
    /// </summary>
    /// <remarks>
    /// Examples: ["GET", "POST", "PUT"].
    /// </remarks>
    public List<string> HttpMethods { get; set; } = [];

    /// <summary>
    /// Gets or sets the webhook type for HTTP triggers.
    /// </summary>
    /// <remarks>
    /// Valid values: "genericJson", "github", "slack".
    /// </remarks>
    public string? WebHookType { get; set; }

    // Timer Trigger properties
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
    /// Gets or sets whether to use Azure Monitor for timer synchronization.
    /// </summary>
    public bool? UseMonitor { get; set; }

    // Storage Queue Trigger properties
    /// <summary>
    /// Gets or sets the Storage Queue name for queue triggers.
    /// </summary>
    public string? QueueName { get; set; }

    // Service Bus Trigger properties
    /// <summary>
    /// Gets or sets the Service Bus topic name.
    /// </summary>
    public string? TopicName { get; set; }

    /// <summary>
    /// Gets or sets the Service Bus subscription name.
    /// </summary>
    public string? SubscriptionName { get; set; }

    /// <summary>
    /// Gets or sets the batch size for Service Bus messages.
    /// </summary>
    public int? BatchSize { get; set; }

    /// <summary>
    /// Gets or sets the maximum number of concurrent calls for Service Bus.
    /// </summary>
    public int? MaxConcurrentCalls { get; set; }

    // Blob Trigger properties
    /// <summary>
    /// Gets or sets the blob path for blob triggers.
    /// </summary>
    /// <remarks>
    /// Example: "container/{name}".
    /// </remarks>
    public string? BlobPath { get; set; }

    /// <summary>
    /// Gets or sets the blob source type.
    /// </summary>
    /// <remarks>
    /// Valid values: "LogsAndContainerScan", "EventGrid".
    /// </remarks>
    public string? Source { get; set; }

    // Event Hub Trigger properties
    /// <summary>
    /// Gets or sets the Event Hub name.
    /// </summary>
    public string? EventHubName { get; set; }

    /// <summary>
    /// Gets or sets the consumer group for Event Hub triggers.
    /// </summary>
    public string? ConsumerGroup { get; set; }

    // General batch processing
    /// <summary>
    /// Gets or sets the cardinality for batch processing triggers.
    /// </summary>
    /// <remarks>
    /// Valid values: "one", "many".
    /// </remarks>
    public string? Cardinality { get; set; }

    // Cosmos DB Trigger properties
    /// <summary>
    /// Gets or sets the Cosmos DB database name.
    /// </summary>
    public string? DatabaseName { get; set; }

    /// <summary>
    /// Gets or sets the Cosmos DB container/collection name.
    /// </summary>
    public string? ContainerName { get; set; }

    /// <summary>
    /// Gets or sets the Cosmos DB lease container name.
    /// </summary>
    public string? LeaseContainerName { get; set; }

    /// <summary>
    /// Gets or sets whether to create the lease container if it doesn't exist.
    /// </summary>
    public bool? CreateLeaseContainerIfNotExists { get; set; }

    // Computed properties
    /// <summary>
    /// Gets whether this is an HTTP trigger.
    /// </summary>
    public bool IsHttpTrigger => string.Equals(TriggerType, "httpTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a timer trigger.
    /// </summary>
    public bool IsTimerTrigger => string.Equals(TriggerType, "timerTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a Storage Queue trigger.
    /// </summary>
    public bool IsQueueTrigger => string.Equals(TriggerType, "queueTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a Blob trigger.
    /// </summary>
    public bool IsBlobTrigger => string.Equals(TriggerType, "blobTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is an Event Hub trigger.
    /// </summary>
    public bool IsEventHubTrigger => string.Equals(TriggerType, "eventHubTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a Service Bus Queue trigger.
    /// </summary>
    public bool IsServiceBusQueueTrigger => string.Equals(TriggerType, "serviceBusTrigger", StringComparison.OrdinalIgnoreCase) &&
                                             !string.IsNullOrWhiteSpace(QueueName);

    /// <summary>
    /// Gets whether this is a Service Bus Topic trigger.
    /// </summary>
    public bool IsServiceBusTopicTrigger => string.Equals(TriggerType, "serviceBusTrigger", StringComparison.OrdinalIgnoreCase) &&
                                             !string.IsNullOrWhiteSpace(TopicName);

    /// <summary>
    /// Gets whether this is a Cosmos DB trigger.
    /// </summary>
    public bool IsCosmosDbTrigger => string.Equals(TriggerType, "cosmosDBTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is an Event Grid trigger.
    /// </summary>
    public bool IsEventGridTrigger => string.Equals(TriggerType, "eventGridTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a Durable Functions Orchestration trigger.
    /// </summary>
    public bool IsOrchestrationTrigger => string.Equals(TriggerType, "orchestrationTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a Durable Functions Activity trigger.
    /// </summary>
    public bool IsActivityTrigger => string.Equals(TriggerType, "activityTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a Durable Functions Entity trigger.
    /// </summary>
    public bool IsEntityTrigger => string.Equals(TriggerType, "entityTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a Kafka trigger.
    /// </summary>
    public bool IsKafkaTrigger => string.Equals(TriggerType, "kafkaTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a SignalR trigger.
    /// </summary>
    public bool IsSignalRTrigger => TriggerType?.Contains("signalR", StringComparison.OrdinalIgnoreCase) ?? false;

    /// <summary>
    /// Gets whether this trigger allows anonymous access (HTTP trigger only).
    /// </summary>
    public bool AllowsAnonymousAccess => IsHttpTrigger &&
                                          AuthorizationLevel?.Equals("anonymous", StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// Gets whether this trigger requires a function key (HTTP trigger only).
    /// </summary>
    public bool RequiresFunctionKey => IsHttpTrigger &&
                                        (string.Equals(AuthorizationLevel, "function", StringComparison.OrdinalIgnoreCase) ||
                                         string.IsNullOrWhiteSpace(AuthorizationLevel));

    /// <summary>
    /// Gets whether this trigger requires an admin key (HTTP trigger only).
    /// </summary>
    public bool RequiresAdminKey => IsHttpTrigger &&
                                     string.Equals(AuthorizationLevel, "admin", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a webhook trigger.
    /// </summary>
    public bool IsWebHook => !string.IsNullOrWhiteSpace(WebHookType);

    /// <summary>
    /// Gets whether this trigger supports batch processing.
    /// </summary>
    public bool ProcessesBatches => string.Equals(Cardinality, "many", StringComparison.OrdinalIgnoreCase) ||
                                     (BatchSize.HasValue && BatchSize.Value > 1);

    /// <summary>
    /// Gets whether this is a Service Bus trigger (queue or topic).
    /// </summary>
    public bool IsServiceBusTrigger => string.Equals(TriggerType, "serviceBusTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this trigger requires a connection string.
    /// </summary>
    public bool RequiresConnection => IsQueueTrigger || IsBlobTrigger || IsEventHubTrigger || IsServiceBusTrigger ||
                                       IsCosmosDbTrigger || IsKafkaTrigger;

    /// <summary>
    /// Gets whether this trigger has a connection setting specified.
    /// </summary>
    public bool HasConnection => !string.IsNullOrWhiteSpace(Connection);

    /// <summary>
    /// Gets whether this is an Event Grid-based blob trigger.
    /// </summary>
    public bool UsesEventGridForBlob => IsBlobTrigger && string.Equals(Source, "EventGrid", StringComparison.OrdinalIgnoreCase);
}
