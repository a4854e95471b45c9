/*
 * One entry of a repetition's position: a scope name with an item index.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.LogicApps.WorkflowRunActionRepetitions;

public class RepetitionIndex
{
    [JsonProperty("itemIndex")]
    public int ItemIndex { get; set; }

    [JsonProperty("scopeName")]
    public string ScopeName { get; set; }
}
