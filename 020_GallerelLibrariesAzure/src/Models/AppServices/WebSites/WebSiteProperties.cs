/*
 * Web site properties mapped from JSON, with host name lists, state fields and the nested
 * SiteProperties object.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Gallerel.Libraries.Azure.Models.AppServices.WebSites;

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
    /// Nullable, so an absent key stays null and can be told apart from false.
    /// </summary>
    [JsonProperty("enabled")]
    public bool? Enabled { get; set; }

    /// <summary>
    /// Non-nullable unlike Enabled, so a missing "adminEnabled" key reads as false.
    /// </summary>
    [JsonProperty("adminEnabled")]
    public bool AdminEnabled { get; set; }

    /// <summary>
    /// A separate list from HostNames above, bound from its own key; neither is derived from the
    /// other.
    /// </summary>
    [JsonProperty("enabledHostNames")]
    public List<string> EnabledHostNames { get; set; }

    [JsonProperty("siteProperties")]
    public SiteProperties SiteProperties { get; set; }

    [JsonProperty("availabilityState")]
    public string AvailabilityState { get; set; }
}
