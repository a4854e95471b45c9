/*
 * Holds the split-by-resource flag, passed to stylesheets as Settings.
 */
using Newtonsoft.Json;

namespace Gallerel.Plugin.Alarm.EventLog.Models
{
    public class BaseModel
    {
        [JsonProperty("splitbyresource")]
        public bool SplitByResource { get; set; }
    }
}
