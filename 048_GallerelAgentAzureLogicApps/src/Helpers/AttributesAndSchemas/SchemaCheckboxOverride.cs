/*
 * Schema entry for a form field whose type string is derived from a FieldType enum value instead
 * of being stored. The three-argument constructor sets that value to checkboxes, and the
 * four-argument one takes it from the caller.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using System;

namespace Gallerel.Agent.AzureLogicApps.Helpers.AttributesAndSchemas
{
    public class SchemaCheckboxOverride : Schema
    {
        public SchemaCheckboxOverride(string property, FieldType fieldType, string label, string description)
        {
            this.property = property;
            this.fieldType = fieldType;
            this.label = label;
            this.description = description;
        }

        public SchemaCheckboxOverride(string property, string label, string description)
        {
            this.property = property;
            this.fieldType = FieldType.checkboxes;
            this.label = label;
            this.description = description;
        }

        public override string property { get; set; }
        public override string type
        {
            get
            {
                // Enum.GetName returns the member name, so FieldType.checkboxes yields
                // "checkboxes"; an undefined value yields null.
                return Enum.GetName(typeof(FieldType), fieldType);
            }

            // Assigned values are discarded, which keeps type tied to fieldType.
            set { }
        }

        public override string description { get; set; }

        /// <summary>
        /// Left out of JSON so the field type appears only once, as the type string.
        /// </summary>
        [JsonIgnore]
        public FieldType fieldType { get; set; }

        public string label { get; set; }
    }
}
