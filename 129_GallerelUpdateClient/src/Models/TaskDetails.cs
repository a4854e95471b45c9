/*
 * Describes a background task as exchanged in JSON: its id, name, percent done, current part,
 * status, an Error message and a list of collection items.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;

namespace Gallerel.UpdateClient.Models
{
    public class TaskDetails
    {
        [JsonProperty("taskId")]
        public string Id { get; set; }

        [JsonProperty("taskName")]
        public string Name { get; set; }

        [JsonProperty("taskPercent")]
        public int Percent { get; set; }

        [JsonProperty("currentPart")]
        public string CurrentPart { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("message")]
        public Error Message { get; set; }

        [JsonProperty("items")]
        public List<Item> Items { get; set; }

        /// <summary>
        /// JsonIgnore keeps the cancellation source out of serialized output, so it stays only on
        /// the server object that owns the task.
        /// </summary>
        [JsonIgnore]
        public CancellationTokenSource CancelToken { get; set; }
    }
}
