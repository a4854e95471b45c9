/*
 * Schema for a select field whose options are named by the list string; SchemaSelectAttr fills an
 * attribute object through its constructor.
 */
using System;
using System.Text.Json.Serialization;
using Gallerel.Agent.Core.AutoFields.Attributes.Interfaces;
using Gallerel.Agent.Core.AutoFields.Messages.Interfaces;
using Gallerel.Agent.Core.AutoFields.Types;
using Gallerel.Agent.Core.Abstractions;

namespace Gallerel.Agent.Core.AutoFields.Schemas
{
    public class SchemaSelect : Schema
    {
        public SchemaSelect(string property, string label, string description, string list)
        {
            this.property = property;
            fieldType = FieldType.select;
            this.label = label;
            this.description = description;
            this.list = list;
        }

        /// <summary>
        /// The constructor leaves attr and msgs unset; callers assign them when needed.
        /// </summary>
        public IAttribute attr { get; set; }

        public IMessage msgs { get; set; }

        public override string property { get; set; }

        public override string type
        {
            // The serialized type is the FieldType name, "select" after construction, while
            // fieldType itself is ignored by JSON.
            get => Enum.GetName(typeof(FieldType), fieldType);
            set => throw new NotImplementedException();
        }

        public override string description { get; set; }

        [JsonIgnore]
        public FieldType fieldType { get; set; }

        public string label { get; set; }

        /// <summary>
        /// The list is kept as a string and is not parsed here.
        /// </summary>
        public string list { get; set; }
    }

    public class SchemaSelectAttr : SchemaSelect
    {
        public IAttribute attr { get; set; }

        public SchemaSelectAttr(string property, string label, string description, string list,
            IAttribute attr) : base(property, label, description, list)
        {
            this.attr = attr;
        }
    }
}
