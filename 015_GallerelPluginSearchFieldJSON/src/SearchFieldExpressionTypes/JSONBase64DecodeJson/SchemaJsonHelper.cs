/*
 * Builds the JSON form description for this expression type: two text inputs, one for the outer
 * path and one for the path applied to the decoded inner JSON, serialized together with default
 * values.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using System.Collections.Generic;

namespace Gallerel.Plugin.SearchField.JSON.SearchFieldExpressionTypes.JSONBase64DecodeJson
{
    public class StaticValues : IValues
    {
        /// <summary>
        /// An empty settings instance that supplies the form's initial values.
        /// </summary>
        public SettingsModel_JsonPathOnWrappedJsonPath Default = new SettingsModel_JsonPathOnWrappedJsonPath();

        public StaticValues() { }
    }

    public static class SchemaJsonHelper
    {
        public static string GetSettingsSchemaJsonPathOnWrappedJsonPath()
        {
            var schema = new AutoFieldsContainer()
            {

                values = new StaticValues(),
                schema = new List<ISchema>(),

            };

            // The property names match the JsonPath and JsonOnWrapped settings members that the
            // plugin reads.
            schema.schema.Add(new SchemaInput(property: "JsonPath", fieldType: FieldType.text, label: "JsonPath", description: "Expression used to extract data"));
            schema.schema.Add(new SchemaInput(property: "JsonOnWrapped", fieldType: FieldType.text, label: "Json on Base64 decoded Json Path", description: "Json Path expression used to extract data from the inner Json"));

            return JsonConvert.SerializeObject(schema);
        }
    }
}
