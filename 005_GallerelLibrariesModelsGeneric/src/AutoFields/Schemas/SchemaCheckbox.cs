/*
 * Describes a checkbox field with a label and description. The constructor fixes fieldType to
 * checkbox, and type exposes that choice to JSON as the enum name.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Schemas
{
    using Newtonsoft.Json;

    public class SchemaCheckbox : Schema
    {
        public SchemaCheckbox(string property, string label, string description)
        {
            this.property = property;
            fieldType = FieldType.checkbox;
            this.label = label;
            this.description = description;
        }

        public override string property { get; set; }

        public override string type
        {
            // Gives "checkbox" unless fieldType is reassigned through its public setter; assigning
            // type does nothing.
            get => System.Enum.GetName(typeof(FieldType), fieldType);
            set { }
        }

        public override string description { get; set; }

        [JsonIgnore]
        public FieldType fieldType { get; set; }

        public string label { get; set; }
    }
}
