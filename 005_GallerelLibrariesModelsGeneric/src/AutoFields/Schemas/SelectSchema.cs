/*
 * Describes a select field whose options come from the list string, stored as passed. The
 * constructor fixes fieldType to select, so type serializes as "select" unless fieldType is
 * reassigned. attr and msgs start null: SchemaSelectAttr fills attr through its constructor, and
 * msgs is set only by assigning it directly.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Schemas
{
    using Newtonsoft.Json;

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

        public IAttribute attr { get; set; }

        public IMessage msgs { get; set; }

        public override string property { get; set; }

        public override string type
        {
            get => System.Enum.GetName(typeof(FieldType), fieldType);
            set { }
        }

        public override string description { get; set; }

        [JsonIgnore]
        public FieldType fieldType { get; set; }

        public string label { get; set; }

        public string list { get; set; }

    }

    public class SchemaSelectAttr : SchemaSelect
    {
        public SchemaSelectAttr(
            string property,
            string label,
            string description,
            string list,
            IAttribute attr) : base(property, label, description, list)
        {
            // Assigned after the base constructor has set every other field, which leaves attr
            // null.
            this.attr = attr;
        }
    }
}
