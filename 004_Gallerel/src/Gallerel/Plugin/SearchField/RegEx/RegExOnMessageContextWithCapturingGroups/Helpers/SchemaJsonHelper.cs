/*
 * Produces the settings form JSON for capturing-group extraction on a context key. It combines
 * empty defaults from StaticValues with five input definitions and serializes them with
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using System.Collections.Generic;

namespace Gallerel.Plugin.SearchField.RegEx.RegExOnMessageContextWithCapturingGroups.Helpers
{
    public static class SchemaJsonHelper
    {

        public static string GetSettingsSchemaXPathWithRegEx()
        {
            // The five input names match the properties of
            // SettingsModel_RegExOnMessageContextWithCapturingGroups one for one. The text and
            // textarea inputs map to its string properties, and the two checkboxes map to its bool
            // flags.
            var model = new AutoFieldsContainer()
            {
                values = new StaticValues(),

                schema = new List<ISchema>()
                {                        
                    new SchemaInput("RegEx", FieldType.textarea, "Expression", "RegEx expression used to extract data from the message body"),

                    new SchemaInput("RegExGroups", FieldType.text, "RegEx groups", "RegEx group, leave empty to take all group(s) (1,3,4,5,6 or 1,3-6 or named groups value1,value2)"),

                    new SchemaInput("RegExGlobal", FieldType.checkbox, "Global", "Don't return after first match"),

                    new SchemaInput("RegExMultiLine", FieldType.checkbox, "Multi line", "^ and $ match start/end of line"),

                    new SchemaInput("Key", FieldType.text, "Context key", "The name of the context key (case sensitive) the regular expression uses")
                }
            };

            // A new string is built on every call; nothing is cached.
            return JsonConvert.SerializeObject(model);
        }
    }

   
}
