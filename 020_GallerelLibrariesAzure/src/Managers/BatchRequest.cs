/*
 * Plain data classes that Newtonsoft.Json serializes into a batch body: BatchRequest lists
 * Requests, each carrying method, name, url and Content with subscriptions, query and Options.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Managers
{
    public class Options
    {
        /// <summary>
        /// The attribute writes this property as "$top", a name a C# identifier cannot hold.
        /// </summary>
        [JsonProperty("$top")]
        public int top { get; set; }
        public string dataset { get; set; }
    }

    public class Content
    {
        public List<string> subscriptions { get; set; }
        public string query { get; set; }
        public Options options { get; set; }
    }

    public class RequestHeaderDetails
    {
        public string commandName { get; set; }
    }

    public class Request
    {
        public Content content { get; set; }
        public string httpMethod { get; set; }
        public string name { get; set; }
        public string url { get; set; }
    }

    public class BatchRequest
    {
        public List<Request> requests { get; set; }
    }
}
