using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer
{
    /// <summary>
    /// Class SqlServerSpecificSizeCheck.
    /// </summary>
    public class SqlServerSpecificSizeCheck : SizeBase
    {
        /// <summary>
        /// Gets or sets the name of the database.
        /// </summary>
        /// <value>The name of the database.</value>
        public string DatabaseName { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }
    }
}
