using System.Text.Json.Serialization;

namespace Gallerel.Agent.Azure.Models.Functions;

/// <summary>
/// Represents an Azure Function within a Function App.
/// </summary>
/// <remarks>
/// <para>
/// Function properties are populated from Azure Management API function metadata.
/// Includes configuration settings, trigger bindings, and URL information.
/// </para>
/// </remarks>
public class FunctionModel
{
    /// <summary>
    /// Gets or sets the function name.
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Gets or sets the name of the Function App containing this function.
    /// </summary>
    public required string FunctionAppName { get; set; }

    /// <summary>
    /// Gets or sets the Azure resource group name.
    /// </summary>
    public required string ResourceGroupName { get; set; }

    /// <summary>
    /// Gets or sets the Azure subscription ID.
    /// </summary>
    public string? SubscriptionId { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this function is disabled.
    /// </summary>
    /// <remarks>
    /// Disabled functions don't execute and don't incur compute costs.
    /// </remarks>
    public bool? IsDisabled { get; set; }

    /// <summary>
    /// Gets or sets the programming language/framework used for the function.
    /// </summary>
    /// <remarks>
    /// Examples: "C#", "JavaScript", "Python", "PowerShell", "Java".
    /// </remarks>
    public string? Language { get; set; }

    /// <summary>
    /// Gets or sets the configuration file path.
    /// </summary>
    public string? ConfigFile { get; set; }

    /// <summary>
    /// Gets or sets the script file or assembly path.
    /// </summary>
    /// <remarks>
    /// For C# compiled functions, this is the assembly path.
    /// For scripted functions, this is the script file path.
    /// </remarks>
    public string? ScriptFile { get; set; }

    /// <summary>
    /// Gets or sets the function entry point (method name).
    /// </summary>
    /// <remarks>
    /// For C# functions, this is typically the method name within the assembly.
    /// </remarks>
    public string? EntryPoint { get; set; }

    /// <summary>
    /// Gets or sets the trigger type for this function.
    /// </summary>
    /// <remarks>
    /// Examples: "httpTrigger", "timerTrigger", "queueTrigger", "blobTrigger", "cosmosDBTrigger", "eventHubTrigger", "serviceBusTrigger".
    /// </remarks>
    public string? TriggerType { get; set; }

    /// <summary>
    /// Gets or sets the trigger binding configuration as JSON.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Contains the full trigger configuration including connection strings, cron schedules, queue names, etc.
    /// This allows different trigger types to be discovered without separate sensor discovery methods.
    /// </para>
    /// </remarks>
    public string? TriggerBindingJson { get; set; }

    /// <summary>
    /// Gets or sets the number of input bindings.
    /// </summary>
    /// <remarks>
    /// Input bindings pull data from external services (storage queues, blobs, etc.).
    /// </remarks>
    public int InputBindingCount { get; set; }

    /// <summary>
    /// Gets or sets the number of output bindings.
    /// </summary>
    public int OutputBindingCount { get; set; }

    /// <summary>
    /// Gets or sets the authorization level for HTTP trigger functions.
    /// </summary>
    /// <remarks>
    /// Valid values: "anonymous", "function", "admin", "user".
    /// Only applicable for HTTP triggers.
    /// </remarks>
    public string? AuthorizationLevel { get; set; }

    /// <summary>
    /// Gets or sets the route template for HTTP trigger functions.
    /// </summary>
    /// <remarks>
    /// Example: "api/{category}/{id}". Only applicable for HTTP triggers.
    /// </remarks>
    public string? Route { get; set; }

    /// <summary>
    /// Gets or sets the HTTP methods the function accepts.
    /// </summary>
    /// <remarks>
    /// Examples: ["GET", "POST", "PUT"]. Only applicable for HTTP triggers.
    /// </remarks>
    public List<string> HttpMethods { get; set; } = [];

    /// <summary>
    /// Gets or sets the CRON expression for timer trigger functions.
    /// </summary>
    /// <remarks>
    /// Example: "0 */5 * * * *" (every 5 minutes). Only applicable for timer triggers.
    /// </remarks>
    public string? Schedule { get; set; }

    /// <summary>
    /// Gets or sets the storage queue name for queue triggers.
    /// </summary>
    public string? QueueName { get; set; }

    /// <summary>
    /// Gets or sets the connection string setting name (without the actual secret).
    /// </summary>
    /// <remarks>
    /// Only stores the app setting key name (e.g., "AzureWebJobsStorage"), never the actual connection string.
    /// </remarks>
    public string? ConnectionStringSetting { get; set; }

    /// <summary>
    /// Gets or sets the invoke URL for the function.
    /// </summary>
    /// <remarks>
    /// Only populated for HTTP triggers. Typically: https://{name}.azurewebsites.net/api/{route}.
    /// </remarks>
    public string? InvokeUrl { get; set; }

    /// <summary>
    /// Gets whether this is an HTTP trigger function.
    /// </summary>
    public bool IsHttpTrigger =>
        string.Equals(TriggerType, "httpTrigger", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(TriggerType, "http", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a timer trigger function.
    /// </summary>
    public bool IsTimerTrigger =>
        string.Equals(TriggerType, "timerTrigger", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(TriggerType, "timer", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a queue trigger function.
    /// </summary>
    public bool IsQueueTrigger => string.Equals(TriggerType, "queueTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a blob trigger function.
    /// </summary>
    public bool IsBlobTrigger => string.Equals(TriggerType, "blobTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is an Event Hub trigger function.
    /// </summary>
    public bool IsEventHubTrigger => string.Equals(TriggerType, "eventHubTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a Service Bus trigger function.
    /// </summary>
    public bool IsServiceBusTrigger => TriggerType?.Contains("serviceBus", StringComparison.OrdinalIgnoreCase) ?? false;

    /// <summary>
    /// Gets whether this is a Cosmos DB trigger function.
    /// </summary>
    public bool IsCosmosDbTrigger => TriggerType?.Contains("cosmosDB", StringComparison.OrdinalIgnoreCase) ?? false;

    /// <summary>
    /// Gets whether this is an Event Grid trigger function.
    /// </summary>
    public bool IsEventGridTrigger => string.Equals(TriggerType, "eventGridTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a Durable Functions orchestrator.
    /// </summary>
    public bool IsDurableOrchestrator => string.Equals(TriggerType, "orchestrationTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a Durable Functions activity.
    /// </summary>
    public bool IsDurableActivity => string.Equals(TriggerType, "activityTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a Durable Functions entity.
    /// </summary>
    public bool IsDurableEntity => string.Equals(TriggerType, "entityTrigger", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this function is enabled (not disabled).
    /// </summary>
    public bool IsEnabled => !(IsDisabled ?? false);

    /// <summary>
    /// Gets whether this function has input bindings.
    /// </summary>
    public bool HasInputBindings => InputBindingCount > 0;

    /// <summary>
    /// Gets whether this function has output bindings.
    /// </summary>
    public bool HasOutputBindings => OutputBindingCount > 0;

    /// <summary>
    /// Gets whether this function is publicly accessible (anonymous HTTP trigger).
    /// </summary>
    public bool IsPubliclyAccessible => IsHttpTrigger &&
                                         string.Equals(AuthorizationLevel, "anonymous", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this function requires an API key (HTTP trigger with function key requirement).
    /// </summary>
    public bool RequiresFunctionKey => IsHttpTrigger &&
                                        (string.Equals(AuthorizationLevel, "function", StringComparison.OrdinalIgnoreCase) ||
                                         string.IsNullOrWhiteSpace(AuthorizationLevel));

    /// <summary>
    /// Gets whether this function requires an admin key (HTTP trigger with admin key requirement).
    /// </summary>
    public bool RequiresAdminKey => IsHttpTrigger &&
                                     string.Equals(AuthorizationLevel, "admin", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a C# function.
    /// </summary>
    public bool IsCSharp => !string.IsNullOrWhiteSpace(Language) &&
                             Language.Contains("C#", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets whether this is a JavaScript/Node.js function.
    /// </summary>
    public bool IsJavaScript => !string.IsNullOrWhiteSpace(Language) &&
                                 (Language.Contains("JavaScript", StringComparison.OrdinalIgnoreCase) ||
                                  Language.Contains("node", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Gets whether this is a Python function.
    /// </summary>
    public bool IsPython => !string.IsNullOrWhiteSpace(Language) &&
                             Language.Contains("Python", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Gets the total number of bindings (input + output + trigger).
    /// </summary>
    public int TotalBindingCount => InputBindingCount + OutputBindingCount + 1; // +1 for trigger binding
}
