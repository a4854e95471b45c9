// Stand-in for Azure.ResourceManager.Sql (not served): a subscription's SQL Managed Instances and their databases, read from Azure Resource Manager through the ArmClient's pipeline.
using System.Text.Json;

using Azure.Core;
using Azure.ResourceManager.Resources;
using Azure.ResourceManager.Sql.Models;
using Azure.ResourceManager.StandIn;

namespace Azure.ResourceManager.Sql
{
    public static class SqlExtensions
    {
        internal const string ApiVersion = "2021-11-01";

        public static async IAsyncEnumerable<ManagedInstanceResource> GetManagedInstancesAsync(this SubscriptionResource subscription, string? expand = null, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var rest = ArmRest.For(subscription);
            // expand is never sent in this stub, unlike the Azure SDK, which passes it as $expand.
            await foreach (var item in rest.ListAsync($"{subscription.Id}/providers/Microsoft.Sql/managedInstances", ApiVersion, cancellationToken).ConfigureAwait(false))
            {
                yield return new ManagedInstanceResource(rest.ArmClient, new ManagedInstanceData(item));
            }
        }
    }

    public class ManagedInstanceResource : ArmResource
    {
        internal ManagedInstanceResource(ArmClient client, ManagedInstanceData data) : base(client, data.Id) => Data = data;

        public virtual ManagedInstanceData Data { get; }

        public virtual ManagedDatabaseCollection GetManagedDatabases() => new(this);
    }

    public class ManagedInstanceData
    {
        internal ManagedInstanceData(JsonElement json)
        {
            Id = json.Id();
            Name = json.Str("name") ?? string.Empty;
            State = json.Str("properties.state");
            ProvisioningState = json.Str("properties.provisioningState") is { } state ? new ManagedInstancePropertiesProvisioningState(state) : null;
            StorageSizeInGB = json.Int("properties.storageSizeInGB");
        }

        public ResourceIdentifier Id { get; }
        public string Name { get; }
        public string? State { get; }
        public ManagedInstancePropertiesProvisioningState? ProvisioningState { get; }
        public int? StorageSizeInGB { get; }
    }

    public class ManagedDatabaseCollection
    {
        private readonly ManagedInstanceResource _instance;

        internal ManagedDatabaseCollection(ManagedInstanceResource instance) => _instance = instance;

        public virtual async IAsyncEnumerable<ManagedDatabaseResource> GetAllAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var rest = ArmRest.For(_instance);
            await foreach (var item in rest.ListAsync($"{_instance.Id}/databases", SqlExtensions.ApiVersion, cancellationToken).ConfigureAwait(false))
            {
                yield return new ManagedDatabaseResource(rest.ArmClient, new ManagedDatabaseData(item));
            }
        }
    }

    public class ManagedDatabaseResource : ArmResource
    {
        internal ManagedDatabaseResource(ArmClient client, ManagedDatabaseData data) : base(client, data.Id) => Data = data;

        public virtual ManagedDatabaseData Data { get; }
    }

    public class ManagedDatabaseData
    {
        internal ManagedDatabaseData(JsonElement json)
        {
            Id = json.Id();
            Name = json.Str("name") ?? string.Empty;
            Status = json.Str("properties.status") is { } status ? new ManagedDatabaseStatus(status) : null;
        }

        public ResourceIdentifier Id { get; }
        public string Name { get; }
        public ManagedDatabaseStatus? Status { get; }
    }
}

namespace Azure.ResourceManager.Sql.Models
{
    public readonly record struct ManagedInstancePropertiesProvisioningState(string Value)
    {
        public override string ToString() => Value;
    }

    public readonly record struct ManagedDatabaseStatus(string Value)
    {
        public override string ToString() => Value;
    }
}
