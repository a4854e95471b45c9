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
            // Creates the list on first use when none has been assigned yet.
            if (this.schema == null) this.schema = new List<ISchema>();
            this.schema.Add(schema);
        }
    }
}
