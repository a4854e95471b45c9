/*
 * Describes a request for invoking an API: an HTTP method name, query string parameters, headers
 * and a body, all serialized through JsonProperty keys.
 */
using System.Collections.Generic;
using Flurl;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices;

public class InvokeAPI
{
	[JsonProperty("method")]
	public string Method { get; set; }

	/// <summary>
	/// Each list entry is a Flurl QueryParamCollection.
	/// </summary>
	[JsonProperty("queryStringParams")]
	public List<QueryParamCollection> QueryStringParams { get; set; }

	/// <summary>
	/// A list of pairs, so repeated header names are all kept.
	/// </summary>
	[JsonProperty("headers")]
	public List<KeyValuePair<string, string>> Headers { get; set; }

	[JsonProperty("body")]
	public string Body { get; set; }
}
