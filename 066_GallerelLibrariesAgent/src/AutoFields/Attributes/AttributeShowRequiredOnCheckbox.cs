using System.Text.Json.Serialization;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes
{
    /// <summary>
    /// Make a field required when a sibling checkbox is checked or unchecked.
    /// Produces ngShow + ngRequired.
    /// ex. [AttributeShowRequiredOnCheckbox("DbProvider.Oracle")]
    /// ex. [AttributeShowRequiredOnCheckbox("Type.Ssis", invertCheckboxValue: true)]
    /// </summary>
    public class AttributeShowRequiredOnCheckbox : IAttribute
    {
        public AttributeShowRequiredOnCheckbox(string checkbox, bool invertCheckboxValue = false)
        {
            this.NgFocus = "";

            // Inverting prefixes "!", so ("Type.Ssis", true) gives "!$data.Type.Ssis": the field
            // is shown and required while the checkbox is unchecked.
            if (invertCheckboxValue)
            {
                this.NgShow = "!$data." + checkbox;
            }
            else
            {
                this.NgShow = "$data." + checkbox;
            }

            // Both keys use the same expression, so the field is required exactly when it is
            // visible.
            this.NgRequired = this.NgShow;
        }

        // showOn is read as invertCheckboxValue: false shows the field while the checkbox is checked,
        // true while it is unchecked.
        public AttributeShowRequiredOnCheckbox(string checkbox, bool? showOn) : this(checkbox, showOn == true)
        {
        }

        [JsonPropertyName("ngShow")]
        public string NgShow { get; set; }

        [JsonPropertyName("ngRequired")]
        public string NgRequired { get; set; }

        [JsonPropertyName("ngFocus")]
        public string NgFocus { get; set; }
    }
}
