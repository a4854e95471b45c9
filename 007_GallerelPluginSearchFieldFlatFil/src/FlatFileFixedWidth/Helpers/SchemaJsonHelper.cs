/*
 * Builds the settings form description for the fixed-width search field as JSON. GetSettingsSchema
 * puts one repeat, ExpressionFields, into an AutoFieldsContainer. RepeatExpressionFieldsSchema
 * supplies the layout of each item and nests two repeats of From/To rows built by
 * RepeatFromToSchema. AttributeShowOnNull ties pairs of inputs together, so a start position is
 * given either from the line start or from the line end. A length is likewise given either
 * directly or back from the line end.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Plugin.SearchField.FlatFile.FlatFileFixedWidth.Models;

namespace Gallerel.Plugin.SearchField.FlatFile.FlatFileFixedWidth.Helpers
{
    /// <summary>
    /// The default is an empty settings model; its constructor creates ExpressionFields empty, so
    /// the form starts with no entries.
    /// </summary>
    public class StaticValues : IValues
    {
        public SettingsModel_FlatFileFixedWidth Default = new SettingsModel_FlatFileFixedWidth();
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
            var schema = new AutoFieldsContainer
            {
                values = new StaticValues(),
                schema = new List<ISchema>()
            };

            // New entries take this template: start 0, length 1 and empty row lists. Because Pos
            // and Len are not null, the conditions "$data.Pos == null" and "$data.Len == null" on
            // EndPos and EndLen are false.
            var repeat = new SchemaRepeat(
                    property: "ExpressionFields",
                    label: "Expressions",
                    description: string.Empty,
                    schema: RepeatExpressionFieldsSchema(),
                    modelTemplate:  new ExpressionField { Pos = 0, Len = 1, Rows = new List<ExpressionConfigRowsFromTo>(), SkipRows = new List<ExpressionConfigRowsFromTo>() }
                );

            schema.schema.Add(repeat);

            return JsonConvert.SerializeObject(schema);
        }

        /// <summary>
        /// Returns the per-entry inputs: six number inputs followed by the two From/To repeats, one
        /// for rows to include and one for rows to skip.
        /// </summary>
        private static List<ISchema> RepeatExpressionFieldsSchema()
        {
            var listFields = new List<ISchema>
            {
                new SchemaInputAttrMsgs(
                    property: "Pos",
                    fieldType: FieldType.number,
                    label: "Start position on line",
                    description: string.Empty,
                    attr: new AttributeShowOnNull("EndPos", "null"), msgs: new IMessage()
                ),
                new SchemaInputAttrMsgs(
                    property: "Len",
                    fieldType: FieldType.number,
                    label: "Length",
                    description: string.Empty,
                    attr: new AttributeShowOnNull("EndLen", "null"), msgs: new IMessage()
                ),
                new SchemaInput(
                    property: "Row",
                    fieldType: FieldType.number,
                    label: "Row number to include",
                    description: string.Empty
                ),
                new SchemaInput(
                    property: "SkipRow",
                    fieldType: FieldType.number,
                    label: "Row number to skip",
                    description: string.Empty
                ),
                new SchemaInputAttrMsgs(
                    property: "EndPos",
                    fieldType: FieldType.number,
                    label: "Start position from line end",
                    description: string.Empty,
                    attr: new AttributeShowOnNull("Pos", "null"), msgs: new IMessage()
                ),
                new SchemaInputAttrMsgs(
                    property: "EndLen",
                    fieldType: FieldType.number,
                    label: "To position from line end",
                    description: string.Empty,
                    attr: new AttributeShowOnNull("Len", "null"), msgs: new IMessage()
                )
            };

            // Rows and SkipRows each call RepeatFromToSchema, so each repeat gets its own list of
            // inputs; the template starts with both ends null.
            var repeatFromTo = new SchemaRepeat(
                    property: "Rows",
                    label: "Rows to include",
                    description: string.Empty,
                    schema: RepeatFromToSchema(),
                    modelTemplate: new ExpressionConfigRowsFromTo { From = null, To = null }
                );
            listFields.Add(repeatFromTo);

            var skipRepeatFromTo = new SchemaRepeat(
                    property: "SkipRows",
                    label: "Rows to skip",
                    description: string.Empty,
                    schema: RepeatFromToSchema(),
                    modelTemplate: new ExpressionConfigRowsFromTo { From = null, To = null }
                );
            listFields.Add(skipRepeatFromTo);

            return listFields;
        }

        /// <summary>
        /// Returns a fresh From/To pair of number inputs on every call; the extractor counts row
        /// numbers from 1.
        /// </summary>
        private static List<ISchema> RepeatFromToSchema()
        {
            return new List<ISchema>
            {
                new SchemaInput(
                    property: "From",
                    fieldType: FieldType.number,
                    label: "From line",
                    description: string.Empty
                ),
                new SchemaInput(
                    property: "To",
                    fieldType: FieldType.number,
                    label: "To line",
                    description: string.Empty
                )
            };
        }

        /// <summary>
        /// Adds an ngShow expression to an input; the expression holds only while the named sibling
        /// property equals the given value.
        /// </summary>
        public class AttributeShowOnNull : IAttribute
        {
            public AttributeShowOnNull(string input, string value)
            {
                // For example, input "EndPos" with value "null" gives "$data.EndPos == null", so
                // Pos is shown only while EndPos is unset.
                ngShow = "$data." + input + " == " + value;
            }
            public string ngShow { get; set; }
        }
    }
}
