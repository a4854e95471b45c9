/*
 * Serializes a bulk request with Newtonsoft.Json as a type string and a list of entries, each
 * holding only a GUID id.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi
{
    public class BulkRequest
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("request")]
        public List<Request> Request { get; set; } = new List<Request>();
    }

    public class Request
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
    }
}
