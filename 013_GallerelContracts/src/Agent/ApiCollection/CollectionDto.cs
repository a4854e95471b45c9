/*
 * Holds the parts of a collection response: version, base Href, items, links, queries, template,
 * pagination and error, each read from the JSON key named in its attribute. ApiCollectionDto reads
 * Items and Pagination from it.
 */
using System.Text.Json.Serialization;
using System.Text.Json;

namespace Gallerel.Contracts.Agent.ApiCollection
{
    /// <summary>
    /// Holds items that contain or link to remote actions.
    /// </summary>
    public class CollectionDto
    {
        #region Constructors

        /// <summary>
        /// System.Text.Json builds instances through this parameterless constructor and then sets
        /// each property.
        /// </summary>
        public CollectionDto()
        {
        }

        /// <summary>
        /// Leaves every list, the template, pagination and error null, so code reading Items must
        /// allow for null.
        /// </summary>
        public CollectionDto(string version, Uri href)
        {
            Version = version;
            Href = href;
        }

        public CollectionDto(string version, Uri href, List<ItemDto> items, List<LinkDto> links, List<object> queries, TemplateDto template, PaginationDto pagination, ErrorDto error)
        {
            Version = version;
            Href = href;
            Items = items;
            Links = links;
            Queries = queries;
            Template = template;
            Pagination = pagination;
            Error = error;
        }
        #endregion
        [JsonPropertyName("Version")]
        public string Version { get; set; }
        [JsonPropertyName("Href")]
        public Uri Href { get; set; }
        /// <summary>
        /// Null when the JSON omits Items; ApiCollectionDto tolerates that.
        /// </summary>
        [JsonPropertyName("Items")]
        public List<ItemDto> Items { get; set; }
        [JsonPropertyName("Links")]
        public List<LinkDto> Links { get; set; }
        [JsonPropertyName("Queries")]
        public List<object> Queries { get; set; }
        [JsonPropertyName("Template")]
        public TemplateDto Template { get; set; }
        [JsonPropertyName("Pagination")]
        public PaginationDto Pagination { get; set; }
        [JsonPropertyName("Error")]
        public ErrorDto Error { get; set; }
    }
}
