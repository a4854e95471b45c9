/*
 * Marks a field as required; Required is false until a caller sets it, and the class is the base
 * for the bounded variant.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.Core.AutoFields.Attributes.Interfaces;

namespace Gallerel.Agent.Core.AutoFields.Attributes
{
    public class AttributeRequired : IAttribute
    {
        public AttributeRequired()
        {
            NgFocus = "";
        }

        [JsonPropertyName("required")]
        public bool Required { get; set; }

        [JsonPropertyName("ngFocus")]
        public string NgFocus { get; set; }
    }
}
