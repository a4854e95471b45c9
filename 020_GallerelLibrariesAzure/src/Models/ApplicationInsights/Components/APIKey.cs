using Gallerel.Libraries.Azure.Models.Base;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.ApplicationInsights.Components
{
    /// <summary>
    /// Represents an Application Insights API key.
    /// </summary>
    public class APIKey : AzureResourceReference
    {
        /// <summary>
        /// API Key LastUsed
        /// </summary>
        [JsonProperty("lastUsed")]
        public string LastUsed { get; set; }

        /// <summary>
        /// Date and time the API Key was created.
        /// </summary>
        [JsonProperty("createdDate")]
        public string CreatedDate { get; set; }

        /// <summary>
        /// ID Array of Linked Read Properties
        /// </summary>
        [JsonProperty("linkedReadProperties")]
        public List<string> LinkedReadProperties { get; set; }

        /// <summary>
        /// ID Array of Linked Write Properties
        /// </summary>
        [JsonProperty("linkedWriteProperties")]
        public List<string> LinkedWriteProperties { get; set; }

        /// <summary>
        /// Gets the resource group name from the resource ID.
        /// </summary>
        public string ResourceGroupName
        {
            // A resource ID of the form "/subscriptions/{sub}/resourceGroups/{rg}/..." split on
            // '/' gives an empty first element, so index 4 is the resource group name.
            get
            {
                if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
                {
                    // An ID containing a slash but with fewer than five segments throws
                    // IndexOutOfRangeException here.
                    return Id.Split('/')[4];
                }

                // When Id is empty or has no slash, Name is returned in place of a resource group.
                return Name;
            }
        }

        /// <summary>
        /// Gets the subscription ID from the resource ID.
        /// </summary>
        public string SubscriptionId
        {
            // For "/subscriptions/{sub}/...", splitting on '/' puts the subscription ID at index
            // 2.
            get
            {
                if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
                {
                    return Id.Split('/')[2];
                }

                // When Id has no slash, the whole Id value is returned as the subscription ID.
                return Id;
            }
        }
    }
}
