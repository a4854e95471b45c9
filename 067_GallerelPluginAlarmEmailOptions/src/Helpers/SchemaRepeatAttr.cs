/*
 * Extends SchemaRepeat with a settable IAttribute, so a repeat field can carry a display attribute
 * such as a show-on-checkbox rule; the other constructor arguments pass to the base unchanged.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

namespace Gallerel.Plugin.Alarm.EmailOptions.Helpers
{
    public class SchemaRepeatAttr : SchemaRepeat, ISchema
    {
        public SchemaRepeatAttr
            (string property,
            string label,
            string description,
            List<ISchema> schema,
            object modelTemplate,
            IAttribute attr) : base(property, label, description, schema, modelTemplate)
        {
            this.attr = attr;
        }
        public IAttribute attr { get; set; }
    }
}
