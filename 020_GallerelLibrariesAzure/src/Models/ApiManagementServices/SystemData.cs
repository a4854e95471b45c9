/*
 * Holds creation and last-modification metadata: who made each change, what kind of identity did,
 * and when. The timestamps are kept as plain strings.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.ApiManagementServices;

public class SystemData
{
    [JsonProperty("createdAt")]
    public string CreatedAt { get; set; }

    [JsonProperty("createdBy")]
    public string CreatedBy { get; set; }

    [JsonProperty("createdByType")]
    public string CreatedByType { get; set; }

    [JsonProperty("lastModifiedAt")]
    public string LastModifiedAt { get; set; }

    [JsonProperty("lastModifiedBy")]
    public string LastModifiedBy { get; set; }

    [JsonProperty("lastModifiedByType")]
    public string LastModifiedByType { get; set; }
}
