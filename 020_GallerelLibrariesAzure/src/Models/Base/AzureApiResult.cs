/*
 * Models one page of a JSON list response. The value array binds to Value and nextLink to the
 * shared base's NextLink. Value is internal but still bound, because it carries JsonProperty.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.Base
{
    public abstract class ApiResultNextLink : IApiResultNextLink
    {
        [JsonProperty("nextLink")]
        public string NextLink { get; set; }
    }

    class AzureApiResult<T> : ApiResultNextLink
    {
        [JsonProperty("value")]
        internal List<T> Value { get; set; }
    }

}
