using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Log
{
    /// <summary>
    /// This is used to be able to group event ids per database.
    /// </summary>
    public class DatabaseAndEventIds
    {
        /// <summary>
        /// Pointer to database ID;
        /// </summary>
        public int LogDatabaseId { get; set; }

        /// <summary>
        /// The Database.
        /// </summary>
        public Gallerel.Libraries.Model.Config.LogDatabase Database { get; set; }
        /// <summary>
        /// The collection of Unique Event IDs to be modified.
        /// </summary>
        public List<Guid> EventIds { get; set; }

    }
}
