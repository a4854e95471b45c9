using Gallerel.Libraries.Azure.Models.Base;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Gallerel.Libraries.Azure.Models.ApplicationInsights.Components
{
    /// <summary>
    /// Represents an Application Insights component (resource).
    /// </summary>
    public class Component : AzureResource
    {
        /// <summary>
        /// Gets or sets the component properties.
        /// </summary>
        [JsonProperty("properties")]
        public ComponentProperties Properties { get; set; }

        /// <summary>
        /// Gets the resource group name from the resource ID.
        /// </summary>
        public string ResourceGroupName
        {
            // For an ID like "/subscriptions/{sub}/resourceGroups/{rg}/providers/...", splitting
            // on '/' yields "", "subscriptions", "{sub}", "resourceGroups", "{rg}", so index 4 is
            // the group name.
            get
            {
                if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
                {
                    // This relies on the ID starting with a leading slash; an ID with a slash but
                    // fewer than five segments throws IndexOutOfRangeException.
                    return Id.Split('/')[4];
                }

                // Null, rather than the name, signals that no resource group could be derived,
                // unlike the API key model, which falls back to Name.
                return null;
            }
        }
    }

    /// <summary>
    /// Represents the properties of an Application Insights component.
    /// </summary>
    public class ComponentProperties
    {
        /// <summary>
        /// Gets or sets the application ID.
        /// </summary>
        [JsonProperty("ApplicationId")]
        public string ApplicationId { get; set; }

        /// <summary>
        /// Gets or sets the app ID.
        /// </summary>
        [JsonProperty("AppId")]
        public string AppId { get; set; }

        /// <summary>
        /// Gets or sets the application type.
        /// </summary>
        [JsonProperty("Application_Type")]
        public string Application_Type { get; set; }

        /// <summary>
        /// Gets or sets the request source.
        /// </summary>
        [JsonProperty("Request_Source")]
        public string Request_Source { get; set; }

        /// <summary>
        /// Gets or sets the flow type.
        /// </summary>
        [JsonProperty("Flow_Type")]
        public string Flow_Type { get; set; }

        /// <summary>
        /// Gets or sets the instrumentation key.
        /// </summary>
        [JsonProperty("InstrumentationKey")]
        public string InstrumentationKey { get; set; }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        [JsonProperty("ConnectionString")]
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the creation date.
        /// </summary>
        [JsonProperty("CreationDate")]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// Gets or sets the tenant ID.
        /// </summary>
        [JsonProperty("TenantId")]
        public string TenantId { get; set; }

        /// <summary>
        /// Gets or sets the provisioning state.
        /// </summary>
        [JsonProperty("provisioningState")]
        public string ProvisioningState { get; set; }

        /// <summary>
        /// Gets or sets the sampling percentage.
        /// </summary>
        [JsonProperty("SamplingPercentage")]
        public double? SamplingPercentage { get; set; }

        /// <summary>
        /// Gets or sets the retention in days.
        /// </summary>
        [JsonProperty("RetentionInDays")]
        public int? RetentionInDays { get; set; }

        /// <summary>
        /// Gets or sets the ingestion mode.
        /// </summary>
        [JsonProperty("IngestionMode")]
        public string IngestionMode { get; set; }

        /// <summary>
        /// Gets or sets the public network access for ingestion.
        /// </summary>
        [JsonProperty("publicNetworkAccessForIngestion")]
        public string PublicNetworkAccessForIngestion { get; set; }

        /// <summary>
        /// Gets or sets the public network access for query.
        /// </summary>
        [JsonProperty("publicNetworkAccessForQuery")]
        public string PublicNetworkAccessForQuery { get; set; }
    }
}
