/*
 * Binds an identity object's type, principalId and tenantId JSON fields as plain strings, with no
 * parsing or checks.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.Base
{
    public class Identity
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("principalId")]
        public string PrincipalId { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }
    }
}
