/*
 * Attribute whose ngShow expression requires both named checkbox properties of $data to be true;
 * for "a" and "b" it yields "$data.a && $data.b  ".
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Newtonsoft.Json;

namespace Gallerel.Agent.AzureLogicApps.Helpers.AttributesAndSchemas
{
    public class AttributeShowOnCheckboxesAND : IAttribute
    {
        public AttributeShowOnCheckboxesAND(string checkbox1, string checkbox2)
        {
            NgShow = "$data." + checkbox1 + " && $data." + checkbox2 + "  ";
        }

        [JsonProperty(PropertyName = "ngShow")]
        public string NgShow { get; set; }
    }
}
