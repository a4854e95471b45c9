using Gallerel.Libraries.Azure.Models.Base;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices
{
    /// <summary>
    /// Represents an API within Azure API Management.
    /// </summary>
    public class API : AzureResource
    {
        /// <summary>
        /// Gets or sets the API properties.
        /// </summary>
        [JsonProperty("Properties")]
        public APIProperties Properties { get; set; }

        /// <summary>
        /// Gets the resource group name from the resource ID.
        /// </summary>
        public string ResourceGroupName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
                {
                    // Index 4 is the resource group for an ID starting
                    // "/subscriptions/{sub}/resourceGroups/{rg}"; shorter IDs containing a slash
                    // throw.
                    return Id.Split('/')[4];
                }

                // Null means no group could be derived from an empty or slash-free ID.
                return null;
            }
        }
    }
}
