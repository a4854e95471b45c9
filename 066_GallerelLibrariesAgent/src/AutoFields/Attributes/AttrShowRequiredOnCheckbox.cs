using System.Text.Json.Serialization;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;

namespace Gallerel.Libraries.Agent.AutoFields.Attributes
{
    /// <summary>
    /// Make an element show and required if other checkbox is checked
    /// . ex ngShow=items==show,  ngFocus=items==show
    /// </summary>
    public class AttrShowRequiredOnCheckbox : IAttribute
    {
        public AttrShowRequiredOnCheckbox(string checkbox)
        {
            this.NgFocus = "";

            // The field is required and shown under the same truthy checkbox expression: ("chkX")
            // gives "$data.chkX" for both.
            this.NgRequired = "$data." + checkbox;
            this.NgShow = "$data." + checkbox;
        }

        [JsonPropertyName("ngRequired")]
        public string NgRequired { get; set; }

        [JsonPropertyName("ngShow")]
        public string NgShow { get; set; }

        [JsonPropertyName("ngFocus")]
        public string NgFocus { get; set; }
    }

}
