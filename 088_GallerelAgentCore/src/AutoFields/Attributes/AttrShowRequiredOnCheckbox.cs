/*
 * Shows a field and makes it required while the named checkbox in $data is true; both expressions
 * are the same path, e.g. "$data.enabled".
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.Core.AutoFields.Attributes.Interfaces;

namespace Gallerel.Agent.Core.AutoFields.Attributes
{
    public class AttrShowRequiredOnCheckbox : IAttribute
    {

        public AttrShowRequiredOnCheckbox(string checkbox)
        {
            NgFocus = "";
            NgRequired = "$data." + checkbox;
            NgShow = "$data." + checkbox;
        }

        [JsonPropertyName("ngRequired")]
        public string NgRequired { get; set; }

        [JsonPropertyName("ngShow")]
        public string NgShow { get; set; }

        [JsonPropertyName("ngFocus")]
        public string NgFocus { get; set; }
    }
}
