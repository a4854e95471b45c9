using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;

namespace Gallerel.Plugin.SearchField.XPath.Helpers
{
    /// <summary>
    /// Default values shown in the settings form: a new instance of the settings model.
    /// </summary>
    public class StaticValues<T> : IValues where T : new()
    {
        public T Default = new();
    }

    public static class SchemaJsonHelper
    {
        /// <summary>
        /// Builds the settings form from (property, type, label, description) fields; each property
        /// must match a property of the settings model T the expression is read into.
        /// </summary>
        public static string GetSettingsSchema<T>(params (string Property, FieldType Type, string Label, string Description)[] fields) where T : new()
        {
            var model = new AutoFieldsContainer
            {
                values = new StaticValues<T>(),
                schema = fields.Select(f => (ISchema)new SchemaInput(f.Property, f.Type, f.Label, f.Description)).ToList()
            };

            return JsonConvert.SerializeObject(model);
        }
    }
}
