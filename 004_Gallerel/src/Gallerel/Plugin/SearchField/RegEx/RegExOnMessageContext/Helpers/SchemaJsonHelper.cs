/*
 * Builds the JSON settings form for the context-key extractor, pairing the empty default values
 * from StaticValues with two input definitions and serializing the container with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using System.Collections.Generic;

namespace Gallerel.Plugin.SearchField.RegEx.RegExOnMessageContext.Helpers
{
    public static class SchemaJsonHelper
    {
        public static string GetSettingsSchema()
        {
            // Each input's first argument equals a property name of this folder's
            // SettingsModel_RegExWithCapturingGroups, which has only Key and RegEx.
            var model = new AutoFieldsContainer()
            {
                values = new StaticValues(),

                schema = new List<ISchema>()
                {                        
                    new SchemaInput("RegEx", FieldType.textarea, "RegEx", "The regular expression to use on the context key for data extraction"),

                    new SchemaInput("Key", FieldType.text, "Context key", "The name of the context key (case sensitive) the regular expression uses")
                }
            };

            return JsonConvert.SerializeObject(model);
        }
    }
}
