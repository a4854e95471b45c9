/*
 * Standard workflow resource with a paging link, properties, and names cut from its resource id.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.LogicApps.Standard.Workflows;

/// <summary>
/// https://learn.microsoft.com/en-us/rest/api/appservice/web-apps/list-workflows-connections
/// </summary>
public class Workflow : AzureResource
{
    /// <summary>
    /// Returns Id unchanged when it is blank or has no slash; otherwise splits on '/' and takes
    /// index 10, so ".../sites/app/workflows/wf" yields "wf". An id with fewer segments throws.
    /// </summary>
    public string ShortName =>
        string.IsNullOrWhiteSpace(Id) || !Id.Contains('/') ? Id : Id.Split('/')[10];

    /// <summary>
    /// Same split taking index 8, which yields "app" for that example id.
    /// </summary>
    public string SiteName =>
        string.IsNullOrWhiteSpace(Id) || !Id.Contains('/') ? Id : Id.Split('/')[8];

    [JsonProperty("nextLink")]
    public string NextLink { get; set; }

    [JsonProperty("properties")]
    public Properties Properties { get; set; }
}
