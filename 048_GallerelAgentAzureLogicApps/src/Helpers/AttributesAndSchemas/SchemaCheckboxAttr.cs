/*
 * Checkbox schema that also carries an attribute object, serialized under "attr", such as an
 * AttributeShowOnCheckboxesAND. The property, type, label and description come from
 * SchemaCheckboxOverride.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;

namespace Gallerel.Agent.AzureLogicApps.Helpers.AttributesAndSchemas
{
    public class SchemaCheckboxAttr : SchemaCheckboxOverride
    {
        public SchemaCheckboxAttr(string property, FieldType fieldType, string lable, string description, IAttribute attribute) : base(property, fieldType, lable, description)
        {
            Attribute = attribute;
        }

        [JsonProperty(PropertyName = "attr")]
        public IAttribute Attribute { get; set; }
    }
}
