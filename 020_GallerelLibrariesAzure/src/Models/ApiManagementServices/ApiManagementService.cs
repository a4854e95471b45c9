using Gallerel.Libraries.Azure.Models.Base;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices
{
    /// <summary>
    /// Represents an Azure API Management service instance.
    /// </summary>
    public class ApiManagementService : AzureResource
    {
        /// <summary>
        /// Gets or sets the properties of the API Management service.
        /// </summary>
        [JsonProperty("properties")]
        public new ApiManagementServiceProperties Properties { get; set; }

        /// <summary>
        /// Gets or sets the SKU of the API Management service.
        /// </summary>
        [JsonProperty("sku")]
        public new Base.SKU SKU { get; set; }

        /// <summary>
        /// Gets or sets the identity of the API Management service.
        /// </summary>
        [JsonProperty("identity")]
        public new Gallerel.Libraries.Azure.Models.Base.Identity Identity { get; set; }

        /// <summary>
        /// Gets or sets the system data about the resource.
        /// </summary>
        [JsonProperty("systemData")]
        public SystemData SystemData { get; set; }

        /// <summary>
        /// Gets or sets the zones supported by the API Management service.
        /// </summary>
        [JsonProperty("zones")]
        public new List<string> Zones { get; set; }

        /// <summary>
        /// Gets the resource group name from the resource ID.
        /// </summary>
        public string ResourceGroupName
        {
            get
            {
                // Splitting "/subscriptions/{sub}/resourceGroups/{rg}/..." on '/' places the
                // resource group at index 4, because the leading slash produces an empty first
                // element.
                if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
                {
                    // A slash-containing ID with fewer than five segments throws
                    // IndexOutOfRangeException instead of returning null.
                    return Id.Split('/')[4];
                }

                // Null is returned when the ID is empty, whitespace, or contains no slash.
                return null;
            }
        }
    }
}
