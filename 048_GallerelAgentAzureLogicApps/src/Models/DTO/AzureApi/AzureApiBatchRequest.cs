/*
 * Builds the body of a batch call: a list of named requests, each with an HTTP method, a URL, and
 * content holding subscription ids, a query and options.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
    public class AzureApiBatchRequest
    {
        public List<Request> requests { get; set; }
    }

    public class Request
    {
        public Content content { get; set; }
        public string httpMethod { get; set; }
        public string name { get; set; }
        public string url { get; set; }
    }

    public class Content
    {
        public List<string> subscriptions { get; set; }
        public string query { get; set; }
        public ContentOptions options { get; set; }
    }

    public class ContentOptions
    {
        /// <summary>
        /// Bound to the JSON key $top. No other member of these classes carries a name attribute.
        /// </summary>
        [JsonPropertyName("$top")]
        public int top { get; set; }

        public string dataset {  get; set; }
    }
}
