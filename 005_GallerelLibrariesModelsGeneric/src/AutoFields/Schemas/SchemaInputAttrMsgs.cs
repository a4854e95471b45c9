/*
 * Adds optional attribute and message objects to an input schema and keeps them as given, so
 * either may stay null. The placeholder variant also stores placeholder text and requires both
 * objects to be passed, though null is still accepted.
 */
namespace Gallerel.Libraries.Models.Generic.AutoFields.Schemas
{
    using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
    using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
    using Gallerel.Libraries.Models.Generic.AutoFields.Types;
    using Newtonsoft.Json;

    public class SchemaInputAttrMsgs : SchemaInput
    {
        public SchemaInputAttrMsgs(string property, FieldType fieldType, string label, string description, IAttribute attr = null, IMessage msgs = null) : base(property, fieldType, label, description)
        {
            this.attr = attr;
            this.msgs = msgs;
        }

        public IAttribute attr { get; set; }

        public IMessage msgs { get; set; }
    }

    public class SchemaInputPlaceholderAttrMsgs : SchemaInputAttrMsgs
    {
        public SchemaInputPlaceholderAttrMsgs(string property, FieldType fieldType, string label, string description, string placeholder, IAttribute attr, IMessage msgs) : base(property, fieldType, label, description, attr, msgs)
        {
            // Stored as given, after the base constructor has set the input fields and attr and
            // msgs.
            this.placeholder = placeholder;
        }
        public string placeholder { get; set; }
    }

}
