/*
 * Extends SchemaInput with an attribute object written as "attr" and a message object written as
 * "msgs".
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Schemas
{
    public class SchemaInputAttr : SchemaInput
    {
        public SchemaInputAttr(string property, FieldType fieldType, string label, string description, IAttribute attribute) : base(property, fieldType, label, description)
        {
            Attribute = attribute;
            // Message can't be set from outside and starts as a bare IMessage with no properties,
            // so it serializes as an empty object, not null.
            Message = new IMessage();            
        }

        [JsonProperty("attr")]
        public IAttribute Attribute { get; set; }

        [JsonProperty("msgs")]
        public IMessage Message { get; private set; }
    }
}
