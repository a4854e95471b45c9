/*
 * Carries the server, an optional processing host and the database name that identify one
 * connection target.
 */
namespace Gallerel.MonitoringAgent.Database.Models
{
    public class DatabaseConnection
    {
        public string Server { get; set; }
        public string? ProcessingHost { get; set; }
        public string Database { get; set; }
    }
}
