/*
 * Holds the settings of a PostgreSQL connection and adds nothing to ConnectionBase except a
 * factory for default values. DefaultSettings returns an enabled connection with an empty name and
 * description. Its connection string targets localhost port 5432 and is wrapped as a
 * ProtectedString.
 */
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.PostgreSql
{
    public class PostgreSqlSettings : ConnectionBase
    {
        /// <summary>
        /// The ConnectionBase constructor creates an empty SqlStatements list and sets Enabled to
        /// true.
        /// </summary>
        public PostgreSqlSettings() : base()
        {
        }

        /// <summary>
        /// Defaults the settings.
        /// </summary>
        /// <returns>Default values for settings.</returns>
        internal static PostgreSqlSettings DefaultSettings()
        {
            // SqlStatements is not set here, so it keeps the empty list from the base constructor.
            var ds = new PostgreSqlSettings
            {
                Enabled = true,
                Name = string.Empty,
                Description = string.Empty,
                ConnectionString = (ProtectedString)"User ID=[root];Password=[myPassword];Host=localhost;Port=5432;Database=[myDataBase];Pooling=true;Min Pool Size=0;Max Pool Size=100;Connection Lifetime=0;"
            };

            return ds;
        }
    }

}
