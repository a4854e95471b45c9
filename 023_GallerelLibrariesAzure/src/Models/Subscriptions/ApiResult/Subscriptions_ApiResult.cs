/*
 * Page of Subscription items read from the JSON value array, on top of what ApiResultNextLink
 * holds.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;
using Gallerel.Libraries.Azure.Models.Subscriptions;

namespace Gallerel.Libraries.Azure.Models.Subscriptions.ApiResult
{
    internal class Subscriptions_ApiResult : ApiResultNextLink
    {
        /// <summary>
        /// Newtonsoft skips non-public members unless they are marked, so this attribute is what
        /// fills the list.
        /// </summary>
        [JsonProperty("value")]
        internal List<Subscription> Value { get; set; }
    }
}
