/*
 * Models network connectivity status for one location of an API Management service. Each location
 * carries its DNS servers and a list of connectivity checks with error text, timestamps kept as
 * strings, and status.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices;

public class NetworkStatusContractByLocation
{
    /// <summary>
    /// These three have no JsonProperty attribute, so they serialize under their C# names and bind
    /// on read only when the JSON has matching keys, matched case-insensitively.
    /// </summary>
    public string SubscriptionId { get; set; }
    public string ResourceGroupName { get; set; }
    public string ServiceName { get; set; }

    [JsonProperty("location")]
    public string Location { get; set; }

    [JsonProperty("networkStatus")]
    public NetworkStatus NetworkStatus { get; set; }
}

public class NetworkStatus
{
	[JsonProperty("dnsServers")]
    public List<string> DnsServers { get; set; }

	[JsonProperty("connectivityStatus")]
	public List<ConnectivityStatus> ConnectivityStatus { get; set; }
}

public class ConnectivityStatus
{
	[JsonProperty("error")]
    public string Error { get; set; }

	/// <summary>
	/// False when the key is absent.
	/// </summary>
	[JsonProperty("isOptional")]
	public bool IsOptional { get; set; }

	[JsonProperty("lastStatusChange")]
	public string LastStatusChange { get; set; }

	[JsonProperty("lastUpdated")]
	public string LastUpdated { get; set; }

	[JsonProperty("name")]
	public string Name { get; set; }

	[JsonProperty("resourceType")]
	public string ResourceType { get; set; }

	[JsonProperty("status")]
	public string Status { get; set; }
}
