using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Log
{
    /// <summary>
    /// Contains a collection of databases with unique event ids to modify.
    /// </summary>
    public class BulkComments
    {
        /// <summary>
        /// A collection of Databases and their corresponding unique Events IDs that will be updated.
        /// </summary>
        public List<DatabaseAndEventIds> DatabaseEventIds { get; set; }
        /// <summary>
        /// The comment text.
        /// </summary>
        public string Text { get; set; }
    }
}
