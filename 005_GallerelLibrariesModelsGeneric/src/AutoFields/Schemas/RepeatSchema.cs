/*
 * Describes a repeating group of fields for a front end. It holds the nested schemas to repeat and
 * a template for one new item, stored as single-quoted JSON text. SchemaRepeatAttr adds an
 * attribute object on top.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Schemas
{
    public class SchemaRepeat : Schema
    {
        public SchemaRepeat(
            string property,
            string label,
            string description,
            List<ISchema> schema,
            object modelTemplate
            )
        {
            this.property = property;
            fieldType = FieldType.repeat;
            this.label = label;
            this.description = description;
            this.modelTemplate = JsonConvert.SerializeObject(modelTemplate).Replace("'", "\\u0027").Replace('"', '\'');
            this.schema = schema;
        }

        public override string property { get; set; }

        public override string type
        {
            // Returns the enum member's name, so FieldType.repeat gives "repeat". The empty setter
            // lets deserializers assign a value without effect.
            get => System.Enum.GetName(typeof(FieldType), fieldType);
            set { }
        }

        [JsonIgnore]
        public FieldType fieldType { get; set; }

        public string label { get; set; }

        public override string description { get; set; }

        public string modelTemplate { get; set; }

        public List<ISchema> schema { get; set; }
    }

    public class SchemaRepeatAttr : SchemaRepeat
    {
        public IAttribute attr { get; set; }

        public SchemaRepeatAttr(
            string property,
            string label,
            string description,
            List<ISchema> schema,
            object modelTemplate,
            IAttribute attr) : base(property, label, description, schema, modelTemplate)
        {
            this.attr = attr;
        }
    }
}
