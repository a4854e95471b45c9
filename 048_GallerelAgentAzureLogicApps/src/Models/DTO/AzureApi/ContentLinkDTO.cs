/*
 * Describes linked content by its hash, size, version, URI and metadata, each bound to a camelCase
 * JSON key.
 */
using System;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi
{
    public class ContentLinkDTO
    {
        [JsonPropertyName("contentHash")]
        public ContentHashDTO ContentHash { get; set; }

        /// <summary>
        /// Held as a long, so sizes beyond the int range still fit.
        /// </summary>
        [JsonPropertyName("contentSize")]
        public long ContentSize { get; set; }

        [JsonPropertyName("contentVersion")]
        public string ContentVersion { get; set; }

        [JsonPropertyName("metadata")]
        public ContentLinkMetadataDTO Metadata { get; set; }

        [JsonPropertyName("uri")]
        public string Uri {get;set; }
    }
    /// <summary>
    /// ForeachItemsCount is nullable, so it stays null when the JSON has no foreachItemsCount key.
    /// </summary>
    public class ContentLinkMetadataDTO
    {
        [JsonPropertyName("foreachItemsCount")]
        public int? ForeachItemsCount {get; set; }
    }
}
