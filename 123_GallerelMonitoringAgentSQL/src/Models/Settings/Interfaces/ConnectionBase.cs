namespace Gallerel.MonitoringAgent.SQL.Models.Settings.Interfaces
{
    using System.Xml.Serialization;
    using Newtonsoft.Json;

    /// <summary>
    /// Base for connection definitions
    /// </summary>
    public abstract class ConnectionBase
    {
        /// <summary>
        /// Gets or sets the name of connection
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the connection string of database connection
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string ConnectionString { get; set; }
    }
}
