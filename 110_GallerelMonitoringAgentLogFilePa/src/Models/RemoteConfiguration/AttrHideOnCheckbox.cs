/*
 * An attribute that adds an ngShow expression, serialized under that JSON name, which shows a
 * field only while the named checkbox in $data is false.
 */
namespace Gallerel.MonitoringAgent.LogFileParser.Models.RemoteConfiguration
{
    using Newtonsoft.Json;

    using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;

    public class AttrHideOnCheckbox : IAttribute
    {
        public AttrHideOnCheckbox(string checkbox)
        {
            // For a checkbox named IsArchived this gives "!$data.IsArchived"; NgRequired is not
            // set here and stays null.
            this.NgShow = "!$data." + checkbox;
        }

        [JsonProperty("ngShow")]
        public string NgShow { get; set; }

        [JsonProperty("ngRequired")]
        public string NgRequired { get; set; }
    }
}
