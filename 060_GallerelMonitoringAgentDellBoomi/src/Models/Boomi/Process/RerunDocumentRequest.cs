/*
 * Models for the rerun-documents call: a request naming the original execution and which documents
 * to run again, and the matching response. The request-side selector classes carry fixed default
 * "@type" and documentStatus values. The response-side Block classes have no defaults and take
 * their values only from JSON. In both the request and the response, a null selector is omitted
 * from the JSON through NullValueHandling.Ignore.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

using Microsoft.AspNetCore.Mvc;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.Process
{
    using Newtonsoft.Json;

    public class AllDocuments
    {
        [JsonProperty("@type")]
        public string Type { get; set; } = "AllDocuments";

        [JsonProperty("documentStatus")]
        public string DocumentStatus { get; set; } = "ANY";
    }

    public class AllDocumentsBlock
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("documentStatus")]
        public string DocumentStatus { get; set; }
    }

    public class FailedDocuments
    {
        [JsonProperty("@type")]
        public string Type { get; set; } = "FailedDocuments";

        [JsonProperty("documentStatus")]
        public string DocumentStatus { get; set; } = "ERROR";
    }

    public class FailedDocumentsBlock
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("documentStatus")]
        public string DocumentStatus { get; set; }
    }

    public class RerunDocumentRequest
    {
        [JsonProperty("AllDocuments", NullValueHandling = NullValueHandling.Ignore)]
        public AllDocuments AllDocuments { get; set; }

        [JsonProperty("FailedDocuments", NullValueHandling = NullValueHandling.Ignore)]
        public FailedDocuments FailedDocuments { get; set; }

        [JsonProperty("originalExecutionId")]
        public string OriginalExecutionId { get; set; }

        [JsonProperty("@type")]
        public string Type { get; set; } = "RerunDocument";
    }

    /// <summary>
    /// The Block types are used here so that a missing key stays null instead of being filled with
    /// the request defaults.
    /// </summary>
    public class RerunDocumentResponse
    {
        [JsonProperty("@type")]
        public string Type { get; set; }

        [JsonProperty("AllDocuments", NullValueHandling = NullValueHandling.Ignore)]
        public AllDocumentsBlock AllDocuments { get; set; }

        [JsonProperty("FailedDocuments", NullValueHandling = NullValueHandling.Ignore)]
        public FailedDocumentsBlock FailedDocuments { get; set; }

        [JsonProperty("originalExecutionId")]
        public string OriginalExecutionId { get; set; }
    }
}
