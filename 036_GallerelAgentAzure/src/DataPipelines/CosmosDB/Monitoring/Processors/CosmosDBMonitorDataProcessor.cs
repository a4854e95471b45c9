/*
 * Turns Cosmos DB monitoring messages into status resources held in Resources. ProcessAsync reads
 * the Cosmos DB part of each union message. A message flagged InitialCollectionComplete only sets
 * InitialProsessingComplete; any other message has its databases, containers and scripts each
 * removed when marked Delete, or otherwise evaluated into a Resource and added or replaced. A
 * resource is identified by its name, its application path and its category id, and the same
 * Build*Application helper is used for both adding and removing, so a delete matches the earlier
 * add. Scripts are checked for connection errors, execution errors and result shape before their
 * status comes from Health, a return code or thresholds.
 */
using Gallerel.Agent.Azure.DataPipelines.CosmosDB.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.CosmosDB.Monitoring.Processors;

public class CosmosDBMonitorDataProcessor(
    ILogger<CosmosDBMonitorDataProcessor> logger) : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// Category ids for the three resource kinds; each is part of the match key in AddOrUpdate and
    /// RemoveResource, alongside the name and application.
    /// </summary>
    private const int DatabaseCategoryId = 31;
    private const int ContainerCategoryId = 32;
    private const int ScriptCategoryId = 33;

    private readonly ILogger<CosmosDBMonitorDataProcessor> _logger = logger;

    /// <summary>
    /// Becomes true once a message with InitialCollectionComplete arrives, and nothing in this
    /// class sets it back to false.
    /// </summary>
    public bool InitialProsessingComplete { get; private set; }
    public SourceType HandledType => SourceType.MonitoringCosmosDB;
    /// <summary>
    /// Shared state of the processor, changed only through AddOrUpdate and RemoveResource.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        try
        {
            // The pattern match fails both when the Cosmos DB part is null and when it holds
            // another type, and either case ends in the warning below.
            if (message.CosmosDBMonitoringType is CosmosDBMonitoringUnionType cosmosDBMessage)
            {
                // Treated as a pure marker: any databases, containers or scripts carried in the
                // same message are ignored.
                if (cosmosDBMessage.InitialCollectionComplete)
                {
                    InitialProsessingComplete = true;
                }
                else
                {
                    // Databases, containers and scripts are handled in that order, and an
                    // exception part way through leaves the earlier changes in Resources.
                    foreach (var database in cosmosDBMessage.Databases)
                    {
                        if (database.Delete)
                        {
                            // Removal rebuilds the application string with the same helper used by
                            // EvaluateDatabase, so the key matches the stored resource.
                            RemoveResource(database.DatabaseName, BuildDatabaseApplication(database),
                                DatabaseCategoryId);
                        }
                        else
                        {
                            AddOrUpdate(EvaluateDatabase(database));
                        }
                    }

                    foreach (var container in cosmosDBMessage.Containers)
                    {
                        if (container.Delete)
                        {
                            // The container application includes the database name, so containers
                            // with the same name in two databases remain separate resources.
                            RemoveResource(container.ContainerName, BuildContainerApplication(container),
                                ContainerCategoryId);
                        }
                        else
                        {
                            AddOrUpdate(EvaluateContainer(container));
                        }
                    }

                    foreach (var script in cosmosDBMessage.Scripts)
                    {
                        if (script.Delete)
                        {
                            RemoveResource(script.ScriptName, BuildScriptApplication(script),
                                ScriptCategoryId);
                        }
                        else
                        {
                            AddOrUpdate(EvaluateScript(script));
                        }
                    }
                }
            }
            else
            {
                _logger.LogWarning("Received message with null CosmosDBMonitoringType");
            }
        }
        catch (Exception ex)
        {
            // The exception is logged and swallowed, so the caller still gets a completed task,
            // and any items applied before the failure stay applied.
            _logger.LogError(ex, "Error processing Azure Cosmos DB data - skipping and continuing.");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds the application identifier for a database resource. This is also the resource key (name + application + category).
    /// </summary>
    private static string BuildDatabaseApplication(CosmosDBDatabaseData d) =>
        d.SubscriptionDisplayName + "/" + d.ConfigName;

    /// <summary>
    /// Builds the application identifier for a container resource.
    /// </summary>
    private static string BuildContainerApplication(CosmosDBContainerData c) =>
        $"{c.SubscriptionDisplayName}/{c.ConfigName}/{c.DatabaseName}";

    /// <summary>
    /// Builds the application identifier for a script resource.
    /// </summary>
    private static string BuildScriptApplication(CosmosDBScriptData s) =>
        $"{s.SubscriptionDisplayName}/{s.ConfigName}/{s.DatabaseName}";

    /// <summary>
    /// Starts every database as Ok with error code 0 and downgrades it only on a connection error.
    /// For example, account "acc" gives the description "Cosmos DB database in acc".
    /// </summary>
    private static Resource EvaluateDatabase(CosmosDBDatabaseData data)
    {
        var resource = new Resource
        {
            Name = data.DatabaseName,
            Description = string.IsNullOrEmpty(data.AccountName)
                ? "Azure Cosmos DB database"
                : $"Cosmos DB database in {data.AccountName}",
            CategoryId = DatabaseCategoryId,
            Application = BuildDatabaseApplication(data),
            ApplicationDescription = "Azure Cosmos DB Monitoring",
            StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok,
            LogText = string.Empty,
            ErrorCode = 0,
        };

        // An empty error string counts as no error, so only a non-empty ConnectionError marks the
        // database Unavailable.
        if (!string.IsNullOrEmpty(data.ConnectionError))
        {
            resource.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Unavailable;
            resource.LogText = data.ConnectionError;
            resource.ErrorCode = 1;
        }

        return resource;
    }

    /// <summary>
    /// Mirrors EvaluateDatabase, but the description always names the database, and failures come
    /// from CollectionError.
    /// </summary>
    private static Resource EvaluateContainer(CosmosDBContainerData data)
    {
        var resource = new Resource
        {
            Name = data.ContainerName,
            Description = string.IsNullOrEmpty(data.AccountName)
                ? $"Azure Cosmos DB container in {data.DatabaseName}"
                : $"Cosmos DB container in {data.AccountName}/{data.DatabaseName}",
            CategoryId = ContainerCategoryId,
            Application = BuildContainerApplication(data),
            ApplicationDescription = "Azure Cosmos DB Monitoring",
            StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok,
            LogText = string.Empty,
            ErrorCode = 0,
        };

        if (!string.IsNullOrEmpty(data.CollectionError))
        {
            resource.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Unavailable;
            resource.LogText = data.CollectionError;
            resource.ErrorCode = 1;
        }

        return resource;
    }

    /// <summary>
    /// Evaluates a script in stages, each able to return early: a connection error gives
    /// Unavailable, an execution or result-shape error gives Error, and otherwise the status is
    /// derived from the configured Evaluation.
    /// </summary>
    private static Resource EvaluateScript(CosmosDBScriptData data)
    {
        // For example, account "acc", database "db1" and container "c1" give "acc/db1/c1"; without
        // an account this becomes "db1/c1".
        var databaseRef = string.IsNullOrEmpty(data.AccountName)
            ? $"{data.DatabaseName}/{data.ContainerName}"
            : $"{data.AccountName}/{data.DatabaseName}/{data.ContainerName}";

        var resource = new Resource
        {
            Name = data.ScriptName,
            Description = $"Cosmos DB monitoring script on {databaseRef}",
            CategoryId = ScriptCategoryId,
            Application = BuildScriptApplication(data),
            ApplicationDescription = "Azure Cosmos DB Monitoring",
            StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok,
            LogText = string.Empty,
            ErrorCode = 0,
        };

        // A connection error wins over every other field, and the result values are not looked at.
        if (!string.IsNullOrEmpty(data.ConnectionError))
        {
            resource.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Unavailable;
            resource.LogText = data.ConnectionError;
            resource.ErrorCode = 1;
            return resource;
        }

        // The result is invalid when execution failed, the query did not return exactly one row, or the
        // returned value does not fit the configured Evaluation (numeric for thresholds/ReturnCode,
        // Health for Health)
        var scriptError = !string.IsNullOrEmpty(data.ExecutionError)
            ? data.ExecutionError
            : GetScriptResultError(data);

        // An invalid result is reported as Error rather than Unavailable, with the reason as the
        // log text.
        if (scriptError != null)
        {
            resource.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
            resource.LogText = scriptError;
            resource.ErrorCode = 1;
            return resource;
        }

        // Assigned on every branch below. In the non-Health branch, double.Parse of Value relies
        // on GetScriptResultError having already accepted Value as an invariant-culture number.
        string evaluationText;

        // ParseHealth cannot return null here, because GetScriptResultError already rejected blank
        // or unrecognised Health text.
        if (IsEvaluation(data, "Health"))
        {
            // The script itself reported the health, the Health field (OK/Warning/Error)
            resource.StatusCode = ParseHealth(data.Health)!.Value;

            evaluationText = $"The script reported the health {resource.StatusCode}.";
        }
        else
        {
            // Evaluate the value against the configured thresholds (or the return code)
            var value = double.Parse(data.Value!, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture);

            // Invariant formatting keeps the text culture independent, so 2.5 is shown as "2.5".
            var valueText = value.ToString(System.Globalization.CultureInfo.InvariantCulture);

            // For example, a return code of -1 gives Error, 3 gives Warning and 0 gives Ok.
            if (IsEvaluation(data, "ReturnCode"))
            {
                // Return code < 0 is an error, > 0 is a warning, 0 is OK
                (resource.StatusCode, evaluationText) = value switch
                {
                    < 0 => (Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error,
                        $"The script returned {valueText} (less than 0)."),
                    > 0 => (Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning,
                        $"The script returned {valueText} (greater than 0)."),
                    _ => (Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok,
                        $"The script returned {valueText}.")
                };
            }
            else
            {
                // Any Evaluation other than Health or ReturnCode, an empty one included, uses
                // thresholds. The Error threshold is checked first, so with Warning 50 and Error
                // 80, a value of 80 gives Error, 60 gives Warning and 10 gives Ok. With no
                // thresholds set, the result is always Ok.
                if (data.ErrorThreshold.HasValue && value >= (double)data.ErrorThreshold.Value)
                {
                    resource.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error;
                    evaluationText =
                        $"The script returned {valueText}, which is greater than or equal to the Error threshold ({data.ErrorThreshold.Value}).";
                }
                else if (data.WarningThreshold.HasValue && value >= (double)data.WarningThreshold.Value)
                {
                    resource.StatusCode = Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
                    evaluationText =
                        $"The script returned {valueText}, which is greater than or equal to the Warning threshold ({data.WarningThreshold.Value}).";
                }
                else
                {
                    evaluationText = $"The script returned {valueText}.";
                }
            }
        }

        // A non-blank Message from the script replaces the generated text but never changes the
        // status.
        resource.LogText = string.IsNullOrWhiteSpace(data.Message) ? evaluationText : data.Message;
        // Warning and Error both give error code 1; only Ok gives 0.
        resource.ErrorCode = resource.StatusCode == Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok ? 0 : 1;

        return resource;
    }

    /// <summary>
    /// Determines why the script result (see the CosmosDBScriptData value, valueType and health properties) does not
    /// fit the configured Evaluation, or null when the result is valid. The Evaluation decides what type of result the
    /// script must return: a numeric value for Thresholds and ReturnCode, and the Health field (OK/Warning/Error) for
    /// Health.
    /// </summary>
    private static string? GetScriptResultError(CosmosDBScriptData data)
    {
        // The row count is checked before anything else, so a missing or extra row is reported
        // even when the value would be valid.
        if (data.RowCount == 0) return "The script returned no result. A monitoring script must return exactly one row.";

        if (data.RowCount > 1)
            return "The script returned more than one row. A monitoring script must return exactly one row.";

        // Health evaluation separates a blank Health field from an unrecognised one, so that each
        // produces its own message.
        if (IsEvaluation(data, "Health"))
        {
            if (string.IsNullOrWhiteSpace(data.Health))
                return
                    "The script result does not contain a Health field. Expected an object with Health set to OK, Warning or Error.";

            return ParseHealth(data.Health) != null
                ? null
                : $"The script returned the invalid Health '{data.Health}'. Expected OK, Warning or Error.";
        }

        // A result is valid only when ValueType is "number" and Value parses as an
        // invariant-culture number; a value such as "1,5" fails and falls through to the "number"
        // message.
        if (data.ValueType == "number" && double.TryParse(data.Value,
                System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture,
                out _))
            return null;

        // Picks a message per reported type; any unlisted type is named with an article, so
        // "string" gives "a string" and "array" gives "an array".
        return data.ValueType switch
        {
            "object" =>
                "The script returned an invalid result. Expected a numeric value but received an object without a numeric field.",
            "ambiguous" =>
                "The script returned an object with more than one numeric field. Return a single value or an object with exactly one numeric field.",
            "number" => "The script returned an invalid result. Expected a numeric value.",
            "null" => "The script returned an invalid result. Expected a numeric value but received null.",
            _ =>
                $"The script returned an invalid result. Expected a numeric value but received {(data.ValueType is "object" or "array" ? "an" : "a")} {data.ValueType}."
        };
    }

    /// <summary>Checks if the configured Evaluation equals the given value (case insensitive).</summary>
    private static bool IsEvaluation(CosmosDBScriptData data, string evaluation) =>
        string.Equals(data.Evaluation, evaluation, StringComparison.OrdinalIgnoreCase);

    /// <summary>Parses a human readable health text (OK/Warning/Error) into a resource status, or null when invalid.</summary>
    private static Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto? ParseHealth(string? health) =>
        health?.Trim().ToUpperInvariant() switch
        {
            "OK" => Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Ok,
            "WARNING" => Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning,
            "ERROR" => Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error,
            _ => null
        };

    /// <summary>
    /// Replaces a stored resource with the same name, application and category, so each collection
    /// run overwrites the previous status.
    /// </summary>
    private void AddOrUpdate(Resource resource)
    {
        Resources.AddOrReplace(resource, r =>
            r.Name == resource.Name
            && r.Application == resource.Application
            && r.CategoryId == resource.CategoryId);
    }

    /// <summary>
    /// Removing a resource that is not stored is a no-op; the returned count only decides whether
    /// to log.
    /// </summary>
    private void RemoveResource(string name, string application, int categoryId)
    {
        var removed = Resources.RemoveAll(r =>
            r.Name == name
            && r.Application == application
            && r.CategoryId == categoryId);

        // Delete markers for resources that were never added produce no log entry.
        if (removed > 0)
        {
            _logger.LogDebug(
                "Removed deleted Cosmos DB resource '{Name}' (CategoryId={CategoryId})",
                name, categoryId);
        }
    }
}
