/*
 * Page details returned next to a collection's items.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Agent.ApiCollection
{
    /// <summary>
    /// Paginates a collection of information.
    /// </summary>
    public class PaginationDto
    {
        /// <summary>
        /// With no parameterless constructor, System.Text.Json calls this one, matching parameter
        /// names to properties case-insensitively; e.g. totalNumberOfItemsAvailable binds to the
        /// TotalNumberOfItemsAvailable key.
        /// </summary>
        public PaginationDto(long totalNumberOfItemsAvailable, int page, int numberOfItems)
        {
            TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable;
            Page = page;
            NumberOfItems = numberOfItems;
        }

        [JsonPropertyName("TotalNumberOfItemsAvailable")]
        public long TotalNumberOfItemsAvailable { get; set; }

        [JsonPropertyName("Page")]
        public int Page { get; set; }

        [JsonPropertyName("NumberOfItems")]
        public int NumberOfItems { get; set; }
    }
}
