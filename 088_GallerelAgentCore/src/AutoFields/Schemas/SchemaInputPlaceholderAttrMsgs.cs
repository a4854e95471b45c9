/*
 * Input field schema that adds placeholder text to what the base input schema stores.
 */
using Gallerel.Agent.Core.AutoFields.Attributes.Interfaces;
using Gallerel.Agent.Core.AutoFields.Messages.Interfaces;
using Gallerel.Agent.Core.AutoFields.Types;

namespace Gallerel.Agent.Core.AutoFields.Schemas
{
    public class SchemaInputPlaceholderAttrMsgs : SchemaInputAttrMsgs
    {
        /// <summary>
        /// Property, field type, label, description, attribute and messages go to the base
        /// constructor; only the placeholder is set here.
        /// </summary>
        public SchemaInputPlaceholderAttrMsgs(string property, FieldType fieldType, string label, string description, string placeholder, IAttribute attr, IMessage msgs) : base(property, fieldType, label, description, attr, msgs)
        {
            this.placeholder = placeholder;
        }

        public string placeholder { get; set; }
    }
}
