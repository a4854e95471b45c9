/*
 * Describes a code editor field. The constructor fixes fieldType to codemirror and stores label,
 * description and mode as given, with no checking of mode. The serialized type string is the enum
 * name "codemirror", while fieldType itself is excluded from JSON.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;

namespace Gallerel.Libraries.Models.Generic.AutoFields.Schemas
{
    using Newtonsoft.Json;

    public class SchemaCodemirror : Schema
    {
        public SchemaCodemirror(string property, string label, string description, string mode)
        {
            this.property = property;
            fieldType = FieldType.codemirror;
            this.label = label;
            this.description = description;
            this.mode = mode;
        }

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
       
        /// <summary>
        /// Passed through unchanged from the constructor and serialized as "mode".
        /// </summary>
        public string mode { get; set; }
    }
}
