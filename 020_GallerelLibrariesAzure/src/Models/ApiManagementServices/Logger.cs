/*
 * Models an API Management logger resource with its credentials, type, buffering flag and target
 * resource id. It also derives the resource group name from the resource Id.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices;

public class LoggerContract : AzureResource
{
	[JsonProperty("properties")]
	public LoggerContractProperties Properties { get; set; }

	/// <summary>
	/// Example: splitting /subscriptions/s1/resourceGroups/rg1/... on '/' gives an empty first
	/// element, so index 4 is rg1. An Id that contains '/' but has fewer than five segments makes
	/// the indexer throw.
	/// </summary>
	public string ResourceGroupName
    {
	    get
	    {
		    if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
		    {
			    return Id.Split('/')[4];
		    }
		    return null;
	    }
    }
}

public class LoggerContractProperties
{
	[JsonProperty("credentials")]
	public Dictionary<string, string> Credentials { get; set; }

	[JsonProperty("description")]
	public string Description { get; set; }

	[JsonProperty("isBuffered")]
	public bool IsBuffered { get; set; }

	[JsonProperty("loggerType")]
	public string LoggerType { get; set; }

	[JsonProperty("resourceId")]
	public string ResourceId { get; set; }
}
