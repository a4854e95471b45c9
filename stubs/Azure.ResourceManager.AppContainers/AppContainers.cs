// Stand-in for Azure.ResourceManager.AppContainers (not served): a container app's auth token, its revisions and their replicas, through Azure Resource Manager with the ArmClient's pipeline.
using System.Text.Json;

using Azure.Core;
using Azure.ResourceManager.AppContainers.Models;
using Azure.ResourceManager.StandIn;

namespace Azure.ResourceManager.AppContainers
{
    public static class AppContainersExtensions
    {
        internal const string ApiVersion = "2024-03-01";

        public static ContainerAppResource GetContainerAppResource(this ArmClient client, ResourceIdentifier id) => new(client, id);
    }

    public class ContainerAppResource : ArmResource
    {
        internal ContainerAppResource(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
        }

        /// <summary>The token the container app's log stream and exec endpoints take (POST …/getAuthtoken).</summary>
        public virtual async Task<Response<ContainerAppAuthToken>> GetAuthTokenAsync(CancellationToken cancellationToken = default)
        {
            // The result's raw response is null in this stub, so GetRawResponse gives null, unlike
            // the SDK, which returns the HTTP response.
            var json = await ArmRest.For(this).SendAsync(RequestMethod.Post, $"{Id}/getAuthtoken", AppContainersExtensions.ApiVersion, null, cancellationToken).ConfigureAwait(false);
            return Response.FromValue(new ContainerAppAuthToken(json.Str("properties.token"), json.Date("properties.expires")), null!);
        }

        public virtual ContainerAppRevisionCollection GetContainerAppRevisions() => new(this);
    }

    public class ContainerAppRevisionCollection
    {
        private readonly ContainerAppResource _app;

        internal ContainerAppRevisionCollection(ContainerAppResource app) => _app = app;

        public virtual async Task<Response<ContainerAppRevisionResource>> GetAsync(string revisionName, CancellationToken cancellationToken = default)
        {
            var json = await ArmRest.For(_app).SendAsync(RequestMethod.Get, $"{_app.Id}/revisions/{revisionName}", AppContainersExtensions.ApiVersion, null, cancellationToken).ConfigureAwait(false);
            // The revision here holds only its id and has no data, unlike the SDK's GetAsync,
            // which returns the revision with its data loaded.
            return Response.FromValue(new ContainerAppRevisionResource(ArmRest.For(_app).ArmClient, json.Id()), null!);
        }
    }

    public class ContainerAppRevisionResource : ArmResource
    {
        internal ContainerAppRevisionResource(ArmClient client, ResourceIdentifier id) : base(client, id)
        {
        }

        public virtual ContainerAppReplicaCollection GetContainerAppReplicas() => new(this);
    }

    public class ContainerAppReplicaCollection
    {
        private readonly ContainerAppRevisionResource _revision;

        internal ContainerAppReplicaCollection(ContainerAppRevisionResource revision) => _revision = revision;

        public virtual async IAsyncEnumerable<ContainerAppReplicaResource> GetAllAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            await foreach (var item in ArmRest.For(_revision).ListAsync($"{_revision.Id}/replicas", AppContainersExtensions.ApiVersion, cancellationToken).ConfigureAwait(false))
            {
                yield return new ContainerAppReplicaResource(new ContainerAppReplicaData(item));
            }
        }
    }

    public class ContainerAppReplicaResource
    {
        internal ContainerAppReplicaResource(ContainerAppReplicaData data) => Data = data;

        public virtual ContainerAppReplicaData Data { get; }
    }

    public class ContainerAppReplicaData
    {
        internal ContainerAppReplicaData(JsonElement json)
        {
            Name = json.Str("name") ?? string.Empty;
            // Only each container's name is read in this stub; the SDK's replica containers also
            // carry readiness, restart count and other fields.
            Containers = json.Get("properties.containers") is { ValueKind: JsonValueKind.Array } containers
                ? containers.EnumerateArray().Select(c => new ContainerAppReplicaContainer(c.Str("name"))).ToList()
                : [];
        }

        public string Name { get; }
        public IList<ContainerAppReplicaContainer> Containers { get; }
    }
}

namespace Azure.ResourceManager.AppContainers.Models
{
    public class ContainerAppAuthToken(string? token, DateTimeOffset? expireOn)
    {
        public string? Token { get; } = token;
        public DateTimeOffset? ExpireOn { get; } = expireOn;
    }

    public class ContainerAppReplicaContainer(string? name)
    {
        public string? Name { get; } = name;
    }
}
