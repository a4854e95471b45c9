/*
 * Builds the settings form description for the CSV search field as JSON. GetSettingsSchema fills
 * an AutoFieldsContainer with StaticValues, whose Default field supplies the starting settings. It
 * adds a list of six inputs whose property names match the properties of
 * SettingsModel_FlatFileCsv. It then serializes the whole container with Json.NET.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Plugin.SearchField.FlatFile.FlatFileCsv.Models;

namespace Gallerel.Plugin.SearchField.FlatFile.FlatFileCsv.Helpers
{

    /// <summary>
    /// Holds the starting values; Default is a public field, which Json.NET serializes along with
    /// properties, so it appears in the output.
    /// </summary>
    public class StaticValues : IValues
    {
        /// <summary>
        /// Starts with comma-separated fields, a double quote for quoting, # as the comment
        /// character, one header row and only the first column (zero-indexed field 0).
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
            var schema = new AutoFieldsContainer();
            schema.values = new StaticValues();
            // Fields is a text input rather than a number because it accepts lists, ranges and
            // header names, such as 0,1,2, 1,3-4 or field1,field2.
            schema.schema = new List<ISchema>
            {
                // Add the fields
                new SchemaInput(
                    property: "HeaderRows",
                    fieldType: FieldType.number,
                    label: "Number of header rows",
                    description: "The number of header rows, if set the name of the header can be used in the Fields"
                ),

                new SchemaInput(
                    property: "Delimiter",
                    fieldType: FieldType.text,
                    label: "Delimiter",
                    description: "The delimiter used to separate fields"
                ),

                new SchemaInput(
                    property: "Fields",
                    fieldType: FieldType.text,
                    label: "Fields",
                    description: "Fields to get zero indexed (0,1,2 or 1,3-4 or named header fields field1,field2 to use fields the header must be set)"
                ),

                new SchemaInput(
                    property: "IgnoreMissingField",
                    fieldType: FieldType.checkbox,
                    label: "Ignore missing fields",
                    description: "Ignore if the plugin can't find the field, if not set a warning will be set for the event if data is incomplete"
                ),

                new SchemaInputAttrMsgs(
                    property: "Quote",
                    fieldType: FieldType.text,
                    label: "Quote",
                    description: "The quote used to escape fields",
                    attr: new AttributeRequierdMaxlength(1), msgs: new IMessage()
                ),

                new SchemaInputAttrMsgs(
                    property: "Comment",
                    fieldType: FieldType.text,
                    label: "Comment",
                    description: "The character used to denote a line that is commented out",
                    attr: new AttributeRequierdMaxlength(1), msgs: new IMessage()
                ),
            };

            // The Quote and Comment entries carry AttributeRequierdMaxlength(1), so each is
            // serialized with an ngMaxlength of "1", limiting it to one character.
            return JsonConvert.SerializeObject(schema);
        }
    }

}
