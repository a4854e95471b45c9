using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Models.Generic.Base.Data;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces
{

    public abstract class ConnectionBase : IPeasantSettings
    {

        public ConnectionBase() : base()
        {
            // Non-null list, so the comparers can read Count and iterate on a new instance.
            this.SqlStatements = new List<SqlStatement>();
            // Newtonsoft.Json runs this constructor and sets only the members present in the JSON,
            // so a connection whose JSON lacks Enabled stays enabled.
            this.Enabled = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ConnectionBase" /> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the connection string.
        /// Encrypted before sent to Gallerel API and stored in Configuration database.
        /// </summary>
        /// <value>The connection string encrypted.</value>
        public ProtectedString ConnectionString { get; set; }

        /// <summary>
        /// Gets or sets the SQL statements.
        /// </summary>
        /// <value>The SQL statements.</value>
        public List<SqlStatement> SqlStatements { get; set; }
    }

    /// <summary>
    /// Class PeasantSettingsExtension.
    /// </summary>
    public static class PeasantSettingsExtension
    {
        /// <summary>
        /// Filter Peasant objects which are Enabled.
        /// </summary>
        /// <typeparam name="T">The peasant to filter</typeparam>
        /// <param name="peasantSettings">The peasant settings.</param>
        /// <returns>IEnumerable&lt;T&gt;.</returns>
        /// <exception cref="ArgumentNullException">peasantSettings</exception>
        public static IEnumerable<T> WhereEnabled<T>(this List<T> peasantSettings) where T : IPeasantSettings
        {
            // Thrown at the call, not on first enumeration, because the method itself is not an
            // iterator.
            if (peasantSettings == null)
            {
                throw new ArgumentNullException(nameof(peasantSettings));
            }

            // Lazy filter: items are tested when enumerated, so later changes to the list or to
            // Enabled show up.
            return peasantSettings.Where(ps => ps.Enabled);
        }
    }
}
