/*
 * Binds only provisioningState; BaseResourceProperties derives from it to share that field.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.Base
{
    public class ProvisioningStateProperties
    {
        [JsonProperty("provisioningState")]
        public string ProvisioningState { get; set; }
    }
}
