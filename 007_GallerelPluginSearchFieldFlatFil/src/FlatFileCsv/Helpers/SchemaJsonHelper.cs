using System.Collections.Generic;
using Newtonsoft.Json;

using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Plugin.SearchField.FlatFile.FlatFileCsv.Models;

namespace Gallerel.Plugin.SearchField.FlatFile.FlatFileCsv.Helpers
{

    public class StaticValues : IValues
    {
        /// <summary>
        /// Defaults: comma delimiter, double-quote quoting, "#" comments, one header row and the
        /// first field (index 0).
        /// </summary>
        public SettingsModel_FlatFileCsv Default = new SettingsModel_FlatFileCsv{ Delimiter = ",", Quote = "\"", Comment = "#", IgnoreMissingField = true, HeaderRows = 1, Fields = "0" };
    }

    /// <summary>
    /// Build JSON schema on export to database
    /// </summary>
    public static class SchemaJsonHelper
    {
        /// <summary>
        /// Get the JSON schema as a string.
        /// </summary>
        /// <returns>A string JSON schema</returns>
        public static string GetSettingsSchema()
        {
            // Unlike the fixed-width form, these inputs sit at the top level with no repeat block.
            var schema = new AutoFieldsContainer();
            schema.values = new StaticValues();
            schema.schema = new List<ISchema>
            {
                // Add the fields
                new SchemaInput(
                    input: "HeaderRows",
                    type: FieldType.Integer,
                    label: "Number of header rows",
                    description: "The number of header rows, if set the name of the header can be used in the Fields"
                ),

                new SchemaInput(
                    input: "Delimiter",
                    type: FieldType.String,
                    label: "Delimiter",
                    description: "The delimiter used to separate fields"
                ),

                new SchemaInput(
                    input: "Fields",
                    type: FieldType.String,
                    label: "Fields",
                    description: "Fields to get zero indexed (0,1,2 or 1,3-4 or named header fields field1,field2 to use fields the header must be set)"
                ),

                new SchemaInput(
                    input: "IgnoreMissingField",
                    type: FieldType.Bool,
                    label: "Ignore missing fields",
                    description: "Ignore if the plugin can't find the field, if not set a warning will be set for the event if data is incomplete"
                ),

                new SchemaInputAttrMsgs(
                    input: "Quote",
                    type: FieldType.String,
                    label: "Quote",
                    description: "The quote used to escape fields",
                    attributes: new AttributeRequierdMaxlength(1)
                ),

                new SchemaInputAttrMsgs(
                    input: "Comment",
                    type: FieldType.String,
                    label: "Comment",
                    description: "The character used to denote a line that is commented out",
                    attributes: new AttributeRequierdMaxlength(1)
                ),
            };

            return JsonConvert.SerializeObject(schema);
        }
    }

}
