/*
 * Builds show and required expressions that hold only while both named checkboxes are checked.
 */
using System.Text.Json.Serialization;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes
{
    /// <summary>
    /// Make an element show and required if several checkboxes are checked
    ///. ex [AttributeShowRequiredOnCheckboxesAND("ItemTypeTopicCheckbox","ItemTypeRouting")]
    /// </summary>
    public class AttributeShowRequiredOnCheckboxesAND : IAttribute
    {
        public AttributeShowRequiredOnCheckboxesAND(string checkbox1, string checkbox2)
        {
            this.NgFocus = "";

            // For ("A", "B") this gives "$data.A && $data.B  ", trailing spaces included.
            this.NgShow = $"$data.{checkbox1} && $data.{checkbox2}  ";

            // Sharing the expression makes the field required exactly while it is shown.
            this.NgRequired = this.NgShow;
        }

        [JsonPropertyName("ngShow")]
        public string NgShow { get; set; }

        [JsonPropertyName("ngRequired")]
        public string NgRequired { get; set; }

        [JsonPropertyName("ngFocus")]
        public string NgFocus { get; set; }
    }
}
