/*
 * Shows a field only while the named checkbox is true, writing "$data.<checkbox>" to ngShow.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.Core.AutoFields.Attributes.Interfaces;

namespace Gallerel.Agent.Core.AutoFields.Attributes
{
    public class AttributeShowOnCheckbox : IAttribute
    {
        public AttributeShowOnCheckbox(string checkbox)
        {
            this.NgShow = "$data." + checkbox;
        }

        [JsonPropertyName("ngShow")]
        public string NgShow { get; set; }
    }
}
