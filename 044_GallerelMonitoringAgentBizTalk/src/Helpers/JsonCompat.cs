/*
 * Serializes any object to JSON text through a JToken, passing an empty converter array so that
 * only the requested formatting applies.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    internal static class JsonCompat
    {
        private static readonly JsonConverter[] NoConverters = System.Array.Empty<JsonConverter>();

        internal static string ToJson(object value, Formatting formatting)
        {
            return JToken.FromObject(value).ToString(formatting, NoConverters);
        }
    }
}
