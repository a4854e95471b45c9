namespace Gallerel.MonitoringAgent.SQL.Models
{
    /// <summary>
    /// Model for SQL instance and Database
    /// </summary>
    public class DatabaseConnection
    {
        /// <summary>
        /// Pairs an instance with one database so an edit view knows which target a check belongs
        /// to.
        /// </summary>
        public string Server { get; set; }
        public string Database { get; set; }
    }
}
