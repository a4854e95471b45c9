/*
 * Shows and requires a field together, based on a checkbox in $data.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.Core.AutoFields.Attributes.Interfaces;

namespace Gallerel.Agent.Core.AutoFields.Attributes
{
    public class AttributeShowRequiredOnCheckbox : IAttribute
    {
        public AttributeShowRequiredOnCheckbox(string checkbox, bool invertCheckboxValue = false)
        {
            this.NgFocus = "";
            if (invertCheckboxValue)
                this.NgShow = "!$data." + checkbox;
            else
                this.NgShow = "$data." + checkbox;
            // Copying NgShow ties required to visibility: an inverted box gives "!$data.x" for
            // both, so the field is required exactly while it is shown.
            this.NgRequired = NgShow;
        }

        [JsonPropertyName("ngShow")]
        public string NgShow { get; set; }

        [JsonPropertyName("ngRequired")]
        public string NgRequired { get; set; }

        [JsonPropertyName("ngFocus")]
        public string NgFocus { get; set; }
    }
}
