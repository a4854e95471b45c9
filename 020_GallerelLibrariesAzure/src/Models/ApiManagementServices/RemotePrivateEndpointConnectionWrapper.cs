/*
 * Holds the id, name and type of one private endpoint connection.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices;

public class RemotePrivateEndpointConnectionWrapper
{
	[JsonProperty("id")] 
    public string Id { get; set; }

	[JsonProperty("name")] 
    public string Name { get; set; }

	[JsonProperty("type")] 
    public string Type { get; set; }
}
