/*
 * Builds a JSON-serialized field attribute that ties both ngShow and ngRequired to the negated
 * value of one checkbox on $data.
 */
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Agent.LogFileParser.Models.RemoteConfiguration
{
    /// <summary>
    /// Attribut to show/hide and make required/optional on checkbox.
    /// </summary>
    public class AttrHideRequiredOnCheckbox : IAttribute
    {
        public AttrHideRequiredOnCheckbox(string checkbox)
        {
            NgShow = "!$data." + checkbox;
            // Reusing the same expression keeps the field required exactly when it is shown.
            NgRequired = NgShow;
        }

        [JsonProperty("ngShow")]
        public string NgShow { get; set; }

        [JsonProperty("ngRequired")]
        public string NgRequired { get; set; }
    }

}
