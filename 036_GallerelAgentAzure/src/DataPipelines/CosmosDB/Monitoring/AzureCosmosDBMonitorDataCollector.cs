/*
 * Builds one monitoring message per cycle from the Cosmos DB accounts configured under each
 * enabled subscription. GetDataAsync calls CollectAsync for each enabled configuration.
 * CollectAsync opens a CosmosClient from the connection string, pages through databases and
 * containers with ReadAllAsync, reads throughput through ReadThroughputAsync, and runs each
 * enabled script through RunScriptAsync and Classify. An account that fails is reported as data
 * rather than thrown. Three MissingResources trackers then append entries for what this cycle did
 * not see, before the message and, on the first cycle, the completion marker are written.
 */
using System.Globalization;
using System.Threading.Channels;

using Microsoft.Azure.Cosmos;

using Newtonsoft.Json.Linq;

using Gallerel.Agent.Azure.DataPipelines.CosmosDB.Monitoring.Models;
using Gallerel.Agent.Azure.Services;
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.CosmosDB;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Azure.DataPipelines.CosmosDB.Monitoring;

/// <summary>
/// Connects to each configured Cosmos DB account with its connection string, reads its databases
/// and containers with their throughput, and runs the monitoring scripts, each of which must return
/// one row. One message a cycle; what is gone for three cycles is sent as deleted.
/// </summary>
public class AzureCosmosDBMonitorDataCollector(
    ILogger<AzureCosmosDBMonitorDataCollector> logger,
    IOptions<AgentSettingsModel> options) : IDataCollector<MonitorUnionType, AgentSettingsModel>
{
    /// <summary>
    /// Replaced by Reload; the proxy settings and the interval are read from whatever this holds at
    /// use time.
    /// </summary>
    private Settings.Monitoring _monitoring = options.Value.Monitoring;
    private bool _initialCollectionComplete;
    /// <summary>
    /// Keys use the configuration name rather than the account name, so two configurations that
    /// point at one account are tracked separately.
    /// </summary>
    private readonly MissingResources<CosmosDBDatabaseData> _databases = new(d => $"{d.SubscriptionDisplayName}/{d.ConfigName}/{d.DatabaseName}", d => d.Delete = true);
    private readonly MissingResources<CosmosDBContainerData> _containers = new(c => $"{c.SubscriptionDisplayName}/{c.ConfigName}/{c.DatabaseName}/{c.ContainerName}", c => c.Delete = true);
    /// <summary>
    /// Script keys include the database and the script's display name but not its container.
    /// </summary>
    private readonly MissingResources<CosmosDBScriptData> _scripts = new(s => $"{s.SubscriptionDisplayName}/{s.ConfigName}/{s.DatabaseName}/{s.ScriptName}", s => s.Delete = true);

    /// <summary>
    /// Returns true: account failures are caught in CollectAsync and sent as data, and only
    /// cancellation escapes.
    /// </summary>
    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        var data = new CosmosDBMonitoringUnionType();
        foreach (var subscription in _monitoring.Subscriptions.Where(s => s.Enabled))
        {
            foreach (var configuration in subscription.CosmosDBs.Where(c => c.Enabled))
            {
                // Accounts are read one after another, each awaited before the next starts.
                await CollectAsync(subscription.DisplayName, configuration, data, stoppingToken);
            }
        }

        data.Databases.AddRange(_databases.Update(data.Databases.ToList()));
        data.Containers.AddRange(_containers.Update(data.Containers.ToList()));
        data.Scripts.AddRange(_scripts.Update(data.Scripts.ToList()));
        await WriteAsync(writer, data, stoppingToken);
        if (!_initialCollectionComplete)
        {
            await WriteAsync(writer, new CosmosDBMonitoringUnionType { InitialCollectionComplete = true }, stoppingToken);
            _initialCollectionComplete = true;
        }

        return true;
    }

    private async Task CollectAsync(string subscriptionName, CosmosDBConfiguration configuration, CosmosDBMonitoringUnionType data, CancellationToken stoppingToken)
    {
        // Listed before the try so the catch can report every enabled script even when the
        // connection fails.
        var scripts = configuration.MonitoringScripts.Where(s => s.Enabled).ToList();
        // Declared outside the try so errors raised after the endpoint is parsed still carry the
        // account name. It stays null if parsing the connection string fails.
        string? accountName = null;
        try
        {
            accountName = new Uri(new System.Data.Common.DbConnectionStringBuilder { ConnectionString = configuration.ConnectionString }["AccountEndpoint"].ToString()!).Host.Split('.')[0];
            // The client uses the monitoring proxy settings and is disposed when this account is
            // done, including on failure.
            using var client = new CosmosClient(configuration.ConnectionString, OutboundProxy.CreateCosmosClientOptions(_monitoring.Proxy));
            foreach (var database in await ReadAllAsync(client.GetDatabaseQueryIterator<DatabaseProperties>(), stoppingToken))
            {
                var databaseClient = client.GetDatabase(database.Id);
                var containers = await ReadAllAsync(databaseClient.GetContainerQueryIterator<ContainerProperties>(), stoppingToken);
                // A database without dedicated throughput gets null throughput fields rather than
                // an error.
                var throughput = await ReadThroughputAsync(() => databaseClient.ReadThroughputAsync(new RequestOptions(), stoppingToken));
                data.Databases.Add(new CosmosDBDatabaseData
                {
                    ConfigName = configuration.Name,
                    SubscriptionDisplayName = subscriptionName,
                    AccountName = accountName,
                    DatabaseName = database.Id,
                    ContainerCount = containers.Count,
                    ProvisionedThroughput = throughput?.Throughput,
                    AutoscaleMaxThroughput = throughput?.AutoscaleMaxThroughput
                });
                foreach (var container in containers)
                {
                    // Each container's throughput is a separate request; a container with shared
                    // or serverless throughput gets nulls.
                    var containerThroughput = await ReadThroughputAsync(() => databaseClient.GetContainer(container.Id).ReadThroughputAsync(new RequestOptions(), stoppingToken));
                    data.Containers.Add(new CosmosDBContainerData
                    {
                        ConfigName = configuration.Name,
                        SubscriptionDisplayName = subscriptionName,
                        AccountName = accountName,
                        DatabaseName = database.Id,
                        ContainerName = container.Id,
                        PartitionKeyPath = container.PartitionKeyPath,
                        ProvisionedThroughput = containerThroughput?.Throughput,
                        AutoscaleMaxThroughput = containerThroughput?.AutoscaleMaxThroughput,
                        DefaultTtl = container.DefaultTimeToLive
                    });
                }
            }

            // Scripts run only after every database has been read. A script's own query error is
            // kept in its entry by RunScriptAsync and does not stop the other scripts.
            foreach (var script in scripts)
            {
                data.Scripts.Add(await RunScriptAsync(client, subscriptionName, configuration.Name, accountName, script, stoppingToken));
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The account cannot be read: its scripts, and the databases they name, report the connection error.
            logger.LogError(ex, "Error reading Cosmos DB '{Configuration}'", configuration.Name);
            data.Scripts.AddRange(scripts.Select(script => NewScriptData(subscriptionName, configuration.Name, accountName, script, ex.Message)));
            // Only databases named by the enabled scripts are reported here, one per distinct name
            // ignoring case, so an account with no enabled scripts adds no database entries on
            // failure.
            data.Databases.AddRange(scripts.Select(script => script.DatabaseName).Distinct(StringComparer.OrdinalIgnoreCase).Select(database => new CosmosDBDatabaseData
            {
                ConfigName = configuration.Name,
                SubscriptionDisplayName = subscriptionName,
                AccountName = accountName,
                DatabaseName = database,
                ConnectionError = ex.Message
            }));
        }
    }

    /// <summary>
    /// RowCount is set whenever the query succeeds, but the row is classified only when exactly one
    /// row comes back. Zero or three rows leave ValueType and Value unset by this method.
    /// </summary>
    private static async Task<CosmosDBScriptData> RunScriptAsync(CosmosClient client, string subscriptionName, string configName, string? accountName, CosmosDBMonitoringScript script, CancellationToken stoppingToken)
    {
        var result = NewScriptData(subscriptionName, configName, accountName, script, null);
        try
        {
            var rows = await ReadAllAsync(client.GetContainer(script.DatabaseName, script.ContainerName).GetItemQueryIterator<JToken>(script.Query), stoppingToken);
            result.RowCount = rows.Count;
            if (rows.Count == 1)
            {
                Classify(rows[0], result);
            }
        }
        catch (CosmosException ex)
        {
            // Only CosmosException is caught here; any other exception reaches the catch in
            // CollectAsync, which then reports the whole account as failed.
            result.ExecutionError = ex.Message;
        }

        return result;
    }

    /// <summary>
    /// Reads the single row: a number is the value; an object gives its Health and Message fields and
    /// its one numeric field (the Status field for a return code); anything else is named by its type.
    /// </summary>
    private static void Classify(JToken row, CosmosDBScriptData result)
    {
        if (row is JObject item)
        {
            var fields = item.Properties().ToList();
            result.Health = (string?)fields.FirstOrDefault(f => string.Equals(f.Name, "Health", StringComparison.OrdinalIgnoreCase))?.Value;
            result.Message = (string?)fields.FirstOrDefault(f => string.Equals(f.Name, "Message", StringComparison.OrdinalIgnoreCase))?.Value;
            // For example, {"Health":"OK","Message":"fine","Count":5} has one numeric field,
            // giving ValueType "number" and Value "5". {"a":1,"b":2} gives "ambiguous" unless
            // return-code evaluation finds its field among the numbers, which narrows the list to
            // that field.
            var numbers = fields.Where(f => f.Value.Type is JTokenType.Integer or JTokenType.Float).ToList();
            var returnCode = numbers.FirstOrDefault(f => string.Equals(f.Name, CosmosDBMonitoringScript.ReturnCodeField, StringComparison.OrdinalIgnoreCase));
            if (string.Equals(result.Evaluation, CosmosDBMonitoringScript.EvaluationReturnCode, StringComparison.OrdinalIgnoreCase) && returnCode != null)
            {
                numbers = [returnCode];
            }

            (result.ValueType, result.Value) = numbers.Count switch
            {
                1 => ("number", Convert.ToString(((JValue)numbers[0].Value).Value, CultureInfo.InvariantCulture)),
                > 1 => ("ambiguous", null),
                _ => ("object", null)
            };
            // Objects stop here. Any other token is typed by its JSON kind, and numbers are
            // formatted in the invariant culture, so 1.5 becomes "1.5" in any locale.
            return;
        }

        (result.ValueType, result.Value) = row.Type switch
        {
            JTokenType.Integer or JTokenType.Float => ("number", Convert.ToString(((JValue)row).Value, CultureInfo.InvariantCulture)),
            JTokenType.Null => ("null", null),
            JTokenType.Array => ("array", null),
            JTokenType.Boolean => ("boolean", (string?)row),
            _ => ("string", (string?)row)
        };
    }

    /// <summary>
    /// Evaluation is normalized here, so Classify compares against the normalized form. Thresholds
    /// are copied from the script unchanged.
    /// </summary>
    private static CosmosDBScriptData NewScriptData(string subscriptionName, string configName, string? accountName, CosmosDBMonitoringScript script, string? connectionError) => new()
    {
        ConfigName = configName,
        SubscriptionDisplayName = subscriptionName,
        AccountName = accountName,
        DatabaseName = script.DatabaseName,
        ContainerName = script.ContainerName,
        ScriptName = script.DisplayName,
        ConnectionError = connectionError,
        Evaluation = CosmosDBMonitoringScript.NormalizeEvaluation(script.Evaluation),
        WarningThreshold = script.WarningThreshold,
        ErrorThreshold = script.ErrorThreshold
    };

    /// <summary>
    /// Reads pages until HasMoreResults is false, holding all items in memory, and disposes the
    /// iterator both on return and on error.
    /// </summary>
    private static async Task<List<T>> ReadAllAsync<T>(FeedIterator<T> iterator, CancellationToken stoppingToken)
    {
        using (iterator)
        {
            var items = new List<T>();
            while (iterator.HasMoreResults)
            {
                items.AddRange(await iterator.ReadNextAsync(stoppingToken));
            }

            return items;
        }
    }

    /// <summary>The dedicated throughput, or null where the database or container has none (serverless or shared).</summary>
    private static async Task<ThroughputProperties?> ReadThroughputAsync(Func<Task<ThroughputResponse>> read)
    {
        // NotFound and BadRequest are both taken to mean there is no dedicated throughput. Any
        // other Cosmos error propagates to CollectAsync.
        try
        {
            return (await read()).Resource;
        }
        catch (CosmosException ex) when (ex.StatusCode is System.Net.HttpStatusCode.NotFound or System.Net.HttpStatusCode.BadRequest)
        {
            return null;
        }
    }

    /// <summary>
    /// The interval is read at write time, so a reload applies to the next message.
    /// </summary>
    private ValueTask WriteAsync(ChannelWriter<MonitorUnionType> writer, CosmosDBMonitoringUnionType data, CancellationToken stoppingToken) =>
        writer.WriteAsync(new MonitorUnionType
        {
            Type = SourceType.MonitoringCosmosDB,
            ResourceUpdateInterval = TimeSpan.FromSeconds(_monitoring.IntervalInSeconds),
            CosmosDBMonitoringType = data
        }, stoppingToken);

    /// <summary>
    /// Only the settings reference is swapped; the trackers and the initial-collection flag keep
    /// their state.
    /// </summary>
    public void Reload(AgentSettingsModel settings, CancellationToken stoppingToken) => _monitoring = settings.Monitoring;

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
        // Every cycle reads all accounts again; there is no per-configuration time to reset.
    }
}
