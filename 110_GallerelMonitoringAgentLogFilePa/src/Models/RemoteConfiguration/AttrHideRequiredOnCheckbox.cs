/*
 * Like the hide-on-checkbox attribute, but it fills both ngShow and ngRequired, so the field is
 * shown and required only while the named checkbox in $data is false.
 */
namespace Gallerel.MonitoringAgent.LogFileParser.Models.RemoteConfiguration
{
    using Newtonsoft.Json;

    using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;

    public class AttrHideRequiredOnCheckbox : IAttribute
    {
        public AttrHideRequiredOnCheckbox(string checkbox)
        {
            this.NgShow = "!$data." + checkbox;
            // Using the same expression for both makes the field required exactly while it is
            // visible.
            this.NgRequired = this.NgShow;
        }

        [JsonProperty("ngShow")]
        public string NgShow { get; set; }

        [JsonProperty("ngRequired")]
        public string NgRequired { get; set; }
    }
}
