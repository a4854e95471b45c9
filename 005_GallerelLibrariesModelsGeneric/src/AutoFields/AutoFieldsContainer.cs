using System.Collections.Generic;

using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

namespace Gallerel.Libraries.Models.Generic.AutoFields
{
    /// <summary>
    /// Container holding FE Schema generated and default values for class instance
    /// </summary>
    public class AutoFieldsContainer
    {
        /// <summary>
        /// Values instance holds
        /// </summary>
        public IValues values { get; set; }

        /// <summary>
        /// Schema for instance values
        /// </summary>
        public List<ISchema> schema { get; set; }

        /// <summary>
        /// Adds schema
        /// </summary>
        /// <param name="schema"></param>
        public void AddSchema(ISchema schema)
        {
            // Precondition: schema must already hold a list. Nothing in this class creates it, so
            // a null list throws here.
            this.schema.Add(schema);
        }
    }
}
