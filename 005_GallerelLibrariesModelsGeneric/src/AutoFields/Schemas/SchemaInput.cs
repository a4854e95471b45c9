/*
 * Describes a generic input field whose kind comes from the caller's FieldType, so one class
 * serves many input types. type serializes that kind as the enum name, for example
 * FieldType.checkbox as "checkbox", while fieldType itself stays out of JSON. Subclasses add
 * attributes, messages and placeholders.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Schemas
{
    using Newtonsoft.Json;

    public class SchemaInput : Schema
    {
        public SchemaInput(string property, FieldType fieldType, string label, string description)
        {
            this.property = property;
            this.fieldType = fieldType;
            this.label = label;
            this.description = description;
        }

        public override string property { get; set; }

        public override string type
        {
            get => System.Enum.GetName(typeof(FieldType), fieldType);
            set { }
        }

        [JsonIgnore]
        public FieldType fieldType { get; set; }

        public string label { get; set; }

        public override string description { get; set; }
    }
}
