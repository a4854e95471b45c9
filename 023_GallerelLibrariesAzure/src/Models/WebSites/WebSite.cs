/*
 * Models a web app as Newtonsoft.Json reads it. WebSite wraps WebSiteProperties and derives its
 * subscription and resource group from the inherited Id path. WebSiteProperties nests
 * SiteProperties, whose properties list holds NameValue pairs. PublishingProfile is a separate
 * flat record of publish method, URL, user name, password and connection strings, and none of the
 * other types here refer to it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.WebSites
{
    public class WebSiteProperties
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("hostNames")]
        public List<string> HostNames { get; set; }

        [JsonProperty("webSpace")]
        public string WebSpace { get; set; }

        [JsonProperty("selfLink")]
        public string SelfLink { get; set; }

        [JsonProperty("repositorySiteName")]
        public string RepositorySiteName { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }

        [JsonProperty("usageState")]
        public string UsageState { get; set; }

        /// <summary>
        /// Missing "enabled" or "adminEnabled" keys leave false.
        /// </summary>
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        [JsonProperty("adminEnabled")]
        public bool AdminEnabled { get; set; }

        /// <summary>
        /// Kept apart from HostNames; both are plain lists, and either is null when its key is
        /// absent.
        /// </summary>
        [JsonProperty("enabledHostNames")]
        public List<string> EnabledHostNames { get; set; }

        [JsonProperty("siteProperties")]
        public SiteProperties SiteProperties { get; set; }

        [JsonProperty("availabilityState")]
        public string AvailabilityState { get; set; }
    }

    public class PublishingProfile
    {
        [JsonProperty("profileName")]
        public string ProfileName { get; set; }

        [JsonProperty("publishMethod")]
        public string PublishMethod { get; set; }

        [JsonProperty("publishUrl")]
        public string PublishUrl { get; set; }

        [JsonProperty("msdeploySite")]
        public string MSDeploySite { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("userPWD")]
        public string UserPWD { get; set; }

        [JsonProperty("destinationAppUrl")]
        public string DestinationAppUrl { get; set; }

        [JsonProperty("SQLServerDBConnectionString")]
        public string SQLServerDBConnectionString { get; set; }

        [JsonProperty("mySQLDBConnectionString")]
        public string MySQLDBConnectionString { get; set; }

        [JsonProperty("hostingProviderForumLink")]
        public string HostingProviderForumLink { get; set; }

        [JsonProperty("controlPanelLink")]
        public string ControlPanelLink { get; set; }

        [JsonProperty("webSystem")]
        public string WebSystem { get; set; }
    }

    public class SiteProperties
    {
        /// <summary>
        /// Metadata and app settings stay single strings, while properties is a list of name/value
        /// pairs.
        /// </summary>
        [JsonProperty("metadata")]
        public string Metadata { get; set; }

        [JsonProperty("properties")]
        public List<NameValue> Properties { get; set; }

        [JsonProperty("appSettings")]
        public string AppSettings { get; set; }
    }

    public class NameValue
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Its two path properties index the same split of Id but behave differently when Id has no
    /// slash: ResourceGroupName gives null, while SubscriptionId gives Id back.
    /// </summary>
    public class WebSite : Gallerel.Libraries.Azure.Models.Base.AzureResource
    {
        [JsonProperty("properties")]
        public WebSiteProperties Properties { get; set; }

        /// <value>
        /// /subscriptions/[subscriptionId]/resourceGroups/[resourceGroupName]/providers/Microsoft.Web/sites/[siteName]
        /// </value>
        public string ResourceGroupName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.Id) && this.Id.Contains("/"))
                {
                    // For
                    // "/subscriptions/s1/resourceGroups/rg1/providers/Microsoft.Web/sites/app1",
                    // Split gives "", "subscriptions", "s1", "resourceGroups", "rg1" and so on, so
                    // index 4 is "rg1". An Id with fewer than five segments throws
                    // IndexOutOfRangeException.
                    return this.Id.Split('/')[4];
                }
                return null;
            }
        }

        /// <value>
        /// /subscriptions/[subscriptionId]/resourceGroups/[resourceGroupName]/providers/Microsoft.Web/sites/[siteName]
        /// </value>
        public string SubscriptionId
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.Id) && this.Id.Contains("/"))
                {
                    // Index 2 of the same split is "s1".
                    return this.Id.Split('/')[2];
                }
                return this.Id;
            }
        }
    }
}
