/*
 * Builds a JSON-serialized field attribute whose ngShow expression hides the field while the named
 * checkbox value on $data is truthy.
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Agent.LogFileParser.Models.RemoteConfiguration
{
    /// <summary>
    /// Attribut to show/hide on checkbox.
    /// </summary>
    public class AttrHideOnCheckbox : IAttribute
    {
        public AttrHideOnCheckbox(string checkbox)
        {
            // For checkbox "Enabled" this yields "!$data.Enabled".
            NgShow = "!$data." + checkbox;
        }

        [JsonProperty("ngShow")]
        public string NgShow { get; set; }

        [JsonProperty("ngRequired")]
        public string NgRequired { get; set; }
    }

}
