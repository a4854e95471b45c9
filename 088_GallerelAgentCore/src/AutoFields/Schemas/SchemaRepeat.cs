/*
 * Schema for a repeating group of fields: it holds nested schemas and a model template for new
 * entries, and SchemaRepeatAttr adds an attribute object set through its constructor.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Gallerel.Agent.Core.AutoFields.Attributes.Interfaces;
using Gallerel.Agent.Core.AutoFields.Schemas.Interfaces;
using Gallerel.Agent.Core.AutoFields.Types;
using Gallerel.Agent.Core.Abstractions;

namespace Gallerel.Agent.Core.AutoFields.Schemas
{
    public class SchemaRepeat : Schema
    {
        public SchemaRepeat(string property, string label, string description, List<ISchema> schema,
            object modelTemplate)
        {
            this.property = property;
            fieldType = FieldType.repeat;
            this.label = label;
            this.description = description;
            // The template is serialized to JSON and every double quote becomes a single quote,
            // e.g. {"a":1} becomes {'a':1}; quotes inside string values are changed too.
            this.modelTemplate = JsonSerializer.Serialize(modelTemplate).Replace("'", "'").Replace('"', '\'');
            this.schema = schema;
        }

        public override string property { get; set; }

        public override string type
        {
            // The type text is the enum name, "repeat" after construction, while fieldType itself
            // is left out of the JSON.
            get => Enum.GetName(typeof(FieldType), fieldType);
            set => throw new NotImplementedException();
        }

        [JsonIgnore]
        public FieldType fieldType { get; set; }

        public string label { get; set; }

        public override string description { get; set; }
        public string modelTemplate { get; set; }

        /// <summary>
        /// The nested list is stored by reference, so later changes to the caller's list show up
        /// here.
        /// </summary>
        public List<ISchema> schema { get; set; }
    }

    public class SchemaRepeatAttr : SchemaRepeat
    {
        public IAttribute attr { get; set; }

        public SchemaRepeatAttr(string property, string label, string description, List<ISchema> schema,
            object modelTemplate, IAttribute attr) : base(property, label, description, schema, modelTemplate)
        {
            this.attr = attr;
        }
    }
}
