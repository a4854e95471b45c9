/*
 * Builds a GUID input schema. The constructor always passes FieldType.guid to the base together
 * with the label, description, placeholder, attribute and messages, so callers cannot pick another
 * type. It keeps the extra hidden flag in its own settable property.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Schemas
{
    /// <summary>
    /// GUID input with an extra hidden flag; its type is always guid.
    /// </summary>
    public class SchemaGuid : SchemaInputPlaceholderAttrMsgs
    {
        public SchemaGuid(string property, string label, string description, string placeholder, bool hidden, IAttribute attr, IMessage msgs)
            : base(property, FieldType.guid, label, description, placeholder, attr, msgs)
        {
            this.hidden = hidden;
        }

        public bool hidden { get; set; }
    }
}
