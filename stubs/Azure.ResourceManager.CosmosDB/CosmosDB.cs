// Stand-in for Azure.ResourceManager.CosmosDB (not served): Cosmos DB accounts, their keys and connection strings, key regeneration and SQL throughput settings, through Azure Resource Manager with the ArmClient's pipeline.
using System.Text.Json;

using Azure.Core;
using Azure.ResourceManager.CosmosDB.Models;
using Azure.ResourceManager.Resources;
using Azure.ResourceManager.StandIn;

namespace Azure.ResourceManager.CosmosDB
{
    public static class CosmosDBExtensions
    {
        internal const string ApiVersion = "2024-11-15";

        public static async IAsyncEnumerable<CosmosDBAccountResource> GetCosmosDBAccountsAsync(this SubscriptionResource subscription, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var rest = ArmRest.For(subscription);
            await foreach (var item in rest.ListAsync($"{subscription.Id}/providers/Microsoft.DocumentDB/databaseAccounts", ApiVersion, cancellationToken).ConfigureAwait(false))
            {
                yield return new CosmosDBAccountResource(rest.ArmClient, new CosmosDBAccountData(item));
            }
        }

        internal static async Task<JsonElement> CallAsync(ArmResource resource, RequestMethod method, string path, object? body, CancellationToken cancellationToken) =>
            await ArmRest.For(resource).SendAsync(method, path, ApiVersion, body, cancellationToken).ConfigureAwait(false);
    }

    public class CosmosDBAccountResource : ArmResource
    {
        internal CosmosDBAccountResource(ArmClient client, CosmosDBAccountData data) : base(client, data.Id) => Data = data;

        public virtual CosmosDBAccountData Data { get; }

        public virtual async Task<Response<CosmosDBAccountKeyList>> GetKeysAsync(CancellationToken cancellationToken = default)
        {
            var json = await CosmosDBExtensions.CallAsync(this, RequestMethod.Post, $"{Id}/listKeys", null, cancellationToken).ConfigureAwait(false);
            // The raw response passed here is null, so GetRawResponse on the result gives null in
            // this stub, unlike the Azure SDK, which returns the HTTP response it received.
            return Response.FromValue(new CosmosDBAccountKeyList(json), null!);
        }

        public virtual async IAsyncEnumerable<CosmosDBAccountConnectionString> GetConnectionStringsAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var json = await CosmosDBExtensions.CallAsync(this, RequestMethod.Post, $"{Id}/listConnectionStrings", null, cancellationToken).ConfigureAwait(false);
            if (json.Get("connectionStrings") is { ValueKind: JsonValueKind.Array } list)
            {
                foreach (var item in list.EnumerateArray())
                {
                    yield return new CosmosDBAccountConnectionString(item.Str("connectionString"), item.Str("description"));
                }
            }
        }

        /// <summary>
        /// waitUntil is ignored: the single POST is awaited and an already completed operation is
        /// returned, whereas the Azure SDK treats key regeneration as a long-running operation that
        /// it polls when asked to wait for completion.
        /// </summary>
        public virtual async Task<ArmOperation> RegenerateKeyAsync(WaitUntil waitUntil, CosmosDBAccountRegenerateKeyContent content, CancellationToken cancellationToken = default)
        {
            await CosmosDBExtensions.CallAsync(this, RequestMethod.Post, $"{Id}/regenerateKey", new { keyKind = content.KeyKind.ToString() }, cancellationToken).ConfigureAwait(false);
            return new DoneOperation();
        }

        public virtual async Task<Response<CosmosDBSqlDatabaseResource>> GetCosmosDBSqlDatabaseAsync(string databaseName, CancellationToken cancellationToken = default)
        {
            var json = await CosmosDBExtensions.CallAsync(this, RequestMethod.Get, $"{Id}/sqlDatabases/{databaseName}", null, cancellationToken).ConfigureAwait(false);
            return Response.FromValue(new CosmosDBSqlDatabaseResource(Client, json.Id()), null!);
        }
    }

    public class CosmosDBAccountData
    {
        internal CosmosDBAccountData(JsonElement json)
        {
            Id = json.Id();
            Name = json.Str("name") ?? string.Empty;
            Location = new AzureLocation(json.Str("location") ?? string.Empty);
            CapacityTotalThroughputLimit = json.Int("properties.capacity.totalThroughputLimit");
        }

        public ResourceIdentifier Id { get; }
        public string Name { get; }
        public AzureLocation Location { get; }
        public int? CapacityTotalThroughputLimit { get; }
    }

    public class CosmosDBSqlDatabaseResource : ArmResource
    {
        internal CosmosDBSqlDatabaseResource(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
        }

        public virtual async Task<Response<CosmosDBSqlContainerResource>> GetCosmosDBSqlContainerAsync(string containerName, CancellationToken cancellationToken = default)
        {
            var json = await CosmosDBExtensions.CallAsync(this, RequestMethod.Get, $"{Id}/containers/{containerName}", null, cancellationToken).ConfigureAwait(false);
            return Response.FromValue(new CosmosDBSqlContainerResource(Client, json.Id()), null!);
        }

        public virtual ThroughputSettingResource GetCosmosDBSqlDatabaseThroughputSetting() => new(Client, new ResourceIdentifier($"{Id}/throughputSettings/default"));
    }

    public class CosmosDBSqlContainerResource : ArmResource
    {
        internal CosmosDBSqlContainerResource(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
        }

        public virtual ThroughputSettingResource GetCosmosDBSqlContainerThroughputSetting() => new(Client, new ResourceIdentifier($"{Id}/throughputSettings/default"));
    }

    /// <summary>The throughput settings of a SQL database or container ("…/throughputSettings/default").</summary>
    public class ThroughputSettingResource : ArmResource
    {
        private readonly ThroughputSettingData? _data;

        internal ThroughputSettingResource(ArmClient client, ResourceIdentifier id, ThroughputSettingData? data = null) : base(client, id) => _data = data;

        public virtual ThroughputSettingData Data => _data ?? throw new InvalidOperationException("The current instance does not have data, you must call Get first.");

        /// <summary>
        /// waitUntil is ignored here as well: the PUT's reply is wrapped at once in a completed
        /// operation, where the Azure SDK would poll the long-running operation.
        /// </summary>
        public virtual async Task<ArmOperation<ThroughputSettingResource>> CreateOrUpdateAsync(WaitUntil waitUntil, ThroughputSettingsUpdateData data, CancellationToken cancellationToken = default)
        {
            var body = new
            {
                location = data.Location.ToString(),
                properties = new
                {
                    resource = data.Resource.AutoscaleSettings is { } autoscale
                        ? (object)new { autoscaleSettings = new { maxThroughput = autoscale.MaxThroughput } }
                        : new { throughput = data.Resource.Throughput },
                },
            };
            var json = await CosmosDBExtensions.CallAsync(this, RequestMethod.Put, Id.ToString(), body, cancellationToken).ConfigureAwait(false);
            return new DoneOperation<ThroughputSettingResource>(new ThroughputSettingResource(Client, Id, new ThroughputSettingData(json)));
        }

        public virtual Response<ThroughputSettingResource> Get(CancellationToken cancellationToken = default)
        {
            var json = ArmRest.For(this).Send(RequestMethod.Get, Id.ToString(), CosmosDBExtensions.ApiVersion, null, cancellationToken);
            return Response.FromValue(new ThroughputSettingResource(Client, Id, new ThroughputSettingData(json)), null!);
        }
    }

    public class ThroughputSettingData
    {
        internal ThroughputSettingData(JsonElement json) =>
            Resource = new ThroughputSettingsResourceInfo
            {
                Throughput = json.Int("properties.resource.throughput"),
                AutoscaleSettings = json.Int("properties.resource.autoscaleSettings.maxThroughput") is { } max ? new AutoscaleSettingsResourceInfo(max) : null,
            };

        public ThroughputSettingsResourceInfo? Resource { get; }
    }

    /// <summary>
    /// Every member reports completion and gives null for responses, so a caller reading an
    /// operation's raw response gets null in this stub, unlike the Azure SDK's operations.
    /// </summary>
    internal sealed class DoneOperation : ArmOperation
    {
        public override string Id => string.Empty;
        public override bool HasCompleted => true;
        public override Response GetRawResponse() => null!;
        public override Response UpdateStatus(CancellationToken cancellationToken = default) => null!;
        public override ValueTask<Response> UpdateStatusAsync(CancellationToken cancellationToken = default) => new((Response)null!);
        public override Response WaitForCompletionResponse(CancellationToken cancellationToken = default) => null!;
        public override ValueTask<Response> WaitForCompletionResponseAsync(CancellationToken cancellationToken = default) => new((Response)null!);
    }

    /// <summary>
    /// Same as above, with Value already holding the result built from the PUT's reply.
    /// </summary>
    internal sealed class DoneOperation<T>(T value) : ArmOperation<T>
    {
        public override string Id => string.Empty;
        public override T Value => value;
        public override bool HasValue => true;
        public override bool HasCompleted => true;
        public override Response GetRawResponse() => null!;
        public override Response UpdateStatus(CancellationToken cancellationToken = default) => null!;
        public override ValueTask<Response> UpdateStatusAsync(CancellationToken cancellationToken = default) => new((Response)null!);
    }
}

namespace Azure.ResourceManager.CosmosDB.Models
{
    public class CosmosDBAccountKeyList
    {
        internal CosmosDBAccountKeyList(JsonElement json)
        {
            PrimaryMasterKey = json.Str("primaryMasterKey");
            SecondaryMasterKey = json.Str("secondaryMasterKey");
            PrimaryReadonlyMasterKey = json.Str("primaryReadonlyMasterKey");
            SecondaryReadonlyMasterKey = json.Str("secondaryReadonlyMasterKey");
        }

        public string? PrimaryMasterKey { get; }
        public string? SecondaryMasterKey { get; }
        public string? PrimaryReadonlyMasterKey { get; }
        public string? SecondaryReadonlyMasterKey { get; }
    }

    public class CosmosDBAccountConnectionString(string? connectionString, string? description)
    {
        public string? ConnectionString { get; } = connectionString;
        public string? Description { get; } = description;
    }

    public readonly record struct CosmosDBAccountKeyKind(string Value)
    {
        public static CosmosDBAccountKeyKind Primary { get; } = new("primary");
        public static CosmosDBAccountKeyKind Secondary { get; } = new("secondary");
        public static CosmosDBAccountKeyKind PrimaryReadonly { get; } = new("primaryReadonly");
        public static CosmosDBAccountKeyKind SecondaryReadonly { get; } = new("secondaryReadonly");

        public override string ToString() => Value;
    }

    public class CosmosDBAccountRegenerateKeyContent(CosmosDBAccountKeyKind keyKind)
    {
        public CosmosDBAccountKeyKind KeyKind { get; } = keyKind;
    }

    public class ThroughputSettingsResourceInfo
    {
        public int? Throughput { get; set; }
        public AutoscaleSettingsResourceInfo? AutoscaleSettings { get; set; }
    }

    public class AutoscaleSettingsResourceInfo(int maxThroughput)
    {
        public int MaxThroughput { get; } = maxThroughput;
    }

    public class ThroughputSettingsUpdateData(AzureLocation location, ThroughputSettingsResourceInfo resource)
    {
        public AzureLocation Location { get; } = location;
        public ThroughputSettingsResourceInfo Resource { get; } = resource;
    }
}
