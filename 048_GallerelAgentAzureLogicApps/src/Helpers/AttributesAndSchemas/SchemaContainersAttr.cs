/*
 * Container schema that adds an attribute object serialized under "attr", so the container can
 * carry a condition such as the ngShow expression of AttributeShowOnCheckboxesAND. The container
 * type is passed on to SchemaContainers.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;

namespace Gallerel.Agent.AzureLogicApps.Helpers.AttributesAndSchemas
{
    public class SchemaContainersAttr : SchemaContainers
    {
        public SchemaContainersAttr(ContainerType fieldType, IAttribute attribute) : base(fieldType)
        {
            Attribute = attribute;
        }

        [JsonProperty(PropertyName = "attr")]
        public IAttribute Attribute { get; set; }
    }
}
