/*
 * WebJob resource model whose details sit in WebJobProperties.
 */
namespace Gallerel.Libraries.Azure.Models.AppServices.WebJobs;

using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

public class WebJob : AzureResource
{
    [JsonProperty("properties")]
    public WebJobProperties Properties { get; set; }
}
