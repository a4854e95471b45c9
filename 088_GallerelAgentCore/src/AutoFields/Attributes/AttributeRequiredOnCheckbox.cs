/*
 * Makes a field required depending on a checkbox in $data.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.Core.AutoFields.Attributes.Interfaces;

namespace Gallerel.Agent.Core.AutoFields.Attributes
{
    public class AttributeRequiredOnCheckbox : IAttribute
    {
        public AttributeRequiredOnCheckbox(string checkbox, bool invertCheckboxValue = false)
        {
            NgFocus = "";
            // Inverting negates the path, e.g. "!$data.useDefault", so the field is required while
            // the box is off.
            if (invertCheckboxValue)
                NgRequired = "!$data." + checkbox;
            else
                NgRequired = "$data." + checkbox;
        }

        [JsonPropertyName("ngRequired")]
        public string NgRequired { get; set; }

        [JsonPropertyName("ngFocus")]
        public string NgFocus { get; set; }
    }
}
