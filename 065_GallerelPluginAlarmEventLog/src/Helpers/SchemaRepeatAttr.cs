/*
 * Extends SchemaRepeat so a repeat schema also carries an IAttribute, and passes every other
 * constructor argument unchanged to the base constructor.
 */
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using System.Collections.Generic;

namespace Gallerel.Plugin.Alarm.EventLog.Helpers
{
    public class SchemaRepeatAttr : SchemaRepeat, ISchema
    {
        /// <summary>
        /// The constructor fills this, but the public setter lets callers replace it later.
        /// </summary>
        public IAttribute attr { get; set; }

        public SchemaRepeatAttr(string property, string label, string description, List<ISchema> schema, object modelTemplate, IAttribute attr)
           : base(property, label, description, schema, modelTemplate)
        {
            // Stored as given, with no null check.
            this.attr = attr;
        }
    }
}
