namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    using Newtonsoft.Json;

    /// <summary>
    /// JSON shape of a script result: its tables, raw text and a success flag. Sum is kept on the
    /// object but is never serialized.
    /// </summary>
    public class ActionScriptResultViewModel
    {
        [JsonProperty("tables")]
        public object Tables { get; set; }

        [JsonProperty("raw")]
        public string Raw { get; set; }

        [JsonProperty("succeeded")]
        public bool Succeeded { get; set; }

        [JsonIgnore]
        public int Sum { get; set; }


    }
}
