using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection
{
    public class PaginationDto
    {
        /// <summary>
        /// Takes all three values up front and has no parameterless constructor, so a deserializer
        /// has to bind them through the constructor parameters.
        /// </summary>
        public PaginationDto(long totalNumberOfItemsAvailable, int page, int numberOfItems)
        {
            // TotalNumberOfItemsAvailable is a long while Page and NumberOfItems are int, so the
            // total can go beyond what one page count can hold.
            this.TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable;
            this.Page = page;
            this.NumberOfItems = numberOfItems;
        }

        /// <summary>
        /// Gets the total number of items available for browsing.
        /// </summary>
        [JsonPropertyName("TotalNumberOfItemsAvailable")]
        public long TotalNumberOfItemsAvailable { get; set; }
        /// <summary>
        /// Gets the page which is being viewed.
        /// </summary>
        [JsonPropertyName("Page")]
        public int Page {get; set; }

        /// <summary>
        /// Gets number of items on this page.
        /// </summary>
		[JsonPropertyName("NumberOfItems")]
        public int NumberOfItems { get; set; }
    }
}
