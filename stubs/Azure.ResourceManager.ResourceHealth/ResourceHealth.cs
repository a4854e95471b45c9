// Stand-in for Azure.ResourceManager.ResourceHealth (not served): the current availability status of a resource, read from Azure Resource Manager through the ArmClient's pipeline.
using System.Text.Json;

using Azure.Core;
using Azure.ResourceManager.StandIn;

namespace Azure.ResourceManager.ResourceHealth
{
    public static class ResourceHealthExtensions
    {
        public static async Task<Response<ResourceHealthAvailabilityStatus>> GetAvailabilityStatusAsync(this ArmClient client, ResourceIdentifier scope, string? filter = null, string? expand = null, CancellationToken cancellationToken = default)
        {
            // filter and expand are never sent in this stub, unlike the Azure SDK, which passes
            // them as $filter and $expand; the raw response given back is null.
            var json = await new ArmRest(client, scope).SendAsync(RequestMethod.Get, $"{scope}/providers/Microsoft.ResourceHealth/availabilityStatuses/current", "2022-10-01", null, cancellationToken).ConfigureAwait(false);
            return Response.FromValue(new ResourceHealthAvailabilityStatus(json), null!);
        }
    }

    public class ResourceHealthAvailabilityStatus
    {
        internal ResourceHealthAvailabilityStatus(JsonElement json) =>
            Properties = json.Get("properties") is { } properties ? new Models.ResourceHealthAvailabilityStatusProperties(properties) : null;

        public Models.ResourceHealthAvailabilityStatusProperties? Properties { get; }
    }
}

namespace Azure.ResourceManager.ResourceHealth.Models
{
    public class ResourceHealthAvailabilityStatusProperties
    {
        internal ResourceHealthAvailabilityStatusProperties(JsonElement json)
        {
            AvailabilityState = json.Str("availabilityState") is { } state ? new ResourceHealthAvailabilityStateValue(state) : null;
            Summary = json.Str("summary");
        }

        public ResourceHealthAvailabilityStateValue? AvailabilityState { get; }
        public string? Summary { get; }
    }

    public readonly record struct ResourceHealthAvailabilityStateValue(string Value)
    {
        public override string ToString() => Value;
    }
}
