/*
 * Describes one API call to make: the HTTP method, Flurl query parameters, headers and a raw
 * string body. Headers are a list of pairs, so a name may repeat.
 */
using Flurl;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models
{
  public class InvokeAPI
  {
    [JsonProperty("method")]
    public string Method { get; set; }

    [JsonProperty("queryStringParams")]
    public List<QueryParameter> QueryStringParameters { get; set; }

    [JsonProperty("headers")]
    public List<KeyValuePair<string, string>> Headers { get; set; }

    [JsonProperty("body")]
    public string Body { get; set; }
  }
}
