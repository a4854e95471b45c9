/*
 * Serializes to one input field's schema; fieldType stays out of the JSON and shows only as the
 * type text, and the constructor sets every member.
 */
using System;
using System.Text.Json.Serialization;
using Gallerel.Agent.Core.AutoFields.Attributes.Interfaces;
using Gallerel.Agent.Core.AutoFields.Messages.Interfaces;
using Gallerel.Agent.Core.AutoFields.Types;

namespace Gallerel.Agent.Core.AutoFields.Schemas
{
    /// <summary>
    /// Input field schema carrying its attributes and messages; type is the FieldType name.
    /// </summary>
    public class SchemaInputAttrMsgs : Schema
    {
        public SchemaInputAttrMsgs(string property, FieldType fieldType, string label, string description, IAttribute attr, IMessage msgs)
        {
            this.property = property;
            this.fieldType = fieldType;
            this.label = label;
            this.description = description;
            this.attr = attr;
            this.msgs = msgs;
        }

        public override string property { get; set; }

        /// <summary>
        /// The setter ignores values so that type always follows fieldType; a value with no named
        /// member, such as (FieldType)99, gives null.
        /// </summary>
        public override string type
        {
            get => Enum.GetName(typeof(FieldType), fieldType);
            set { }
        }

        [JsonIgnore]
        public FieldType fieldType { get; set; }

        public string label { get; set; }

        public override string description { get; set; }

        /// <summary>
        /// System.Text.Json writes attr and msgs by their declared interface types, so members
        /// found only on the concrete classes are left out.
        /// </summary>
        public IAttribute attr { get; set; }

        public IMessage msgs { get; set; }
    }
}
