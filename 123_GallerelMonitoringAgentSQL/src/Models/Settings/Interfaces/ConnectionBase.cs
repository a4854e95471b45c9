namespace Gallerel.MonitoringAgent.SQL.Models.Settings.Interfaces
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /// <summary>
    /// Base for connection definitions
    /// </summary>
    public abstract class ConnectionBase
    {
        public bool Enabled { get; set; }

        public string Description { get; set; }

        public int ApplicationId { get; set; }

        public List<SqlStatement> SqlStatements { get; set; } = new List<SqlStatement>();

        /// <summary>
        /// Gets or sets the name of connection
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the connection string of database connection
        /// </summary>
        [XmlIgnore]
        public string ConnectionString { get; set; }
    }
}
