/*
 * Attribute whose serialized ngChange value is an assignment expression that copies the source
 * property of $data onto the target property.
 */
namespace Gallerel.Agent.Mule.Extensions
{
    using System.Text.Json.Serialization;

    using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;

    public class AttrChangeCheckboxState : IAttribute
    {
        public AttrChangeCheckboxState(string sourceProperty, string targetProperty)
        {
            // Example: ("on", "copy") yields "$data.copy=$data.on".
            this.NgChange = $"$data.{targetProperty}=$data.{sourceProperty}";
        }

        [JsonPropertyName("ngChange")]
        public string NgChange { get; set; }
    }
}
