/*
 * Carries the criteria of a history query as read by Newtonsoft.Json, with each property bound to
 * the camel-case key named in its attribute. The date bounds arrive as strings and are not parsed
 * here, while reason ids and application entries arrive as lists.
 */
using Gallerel.MonitoringAgent.BizTalk.Models.BizTalk;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Actions
{
    public class HistoryFilter
    {
        [JsonProperty("isHistory")]
        public bool IsHistory { get; set; }

        [JsonProperty("dateTimeFrom")]
        public String DateTimeFrom { get; set; }

        [JsonProperty("dateTimeTo")]
        public String DateTimeTo { get; set; }

        [JsonProperty("errorDescription")]
        public String ErrorDescription { get; set; }

        [JsonProperty("filterActivityIdentity")]
        public String FilterActivityIdentity { get; set; }

        [JsonProperty("reasonsIds")]
        public List<int> ReasonsIds { get; set; }

        [JsonProperty("filterApplicationName")]
        public List<App> FilterApplicationName { get; set; }
    }
}
