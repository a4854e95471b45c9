/*
 * Locates one repetition of a Logic Apps action run by its item index and scope name.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRunActionRepetitions
{
    public class RepetitionIndexe
    {
        [JsonProperty("itemIndex")]
        public int ItemIndex { get; set; }

        [JsonProperty("scopeName")]
        public string ScopeName { get; set; }
    }
}
