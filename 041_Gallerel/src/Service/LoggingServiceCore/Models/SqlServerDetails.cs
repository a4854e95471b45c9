/*
 * Plain holder for one SQL Server's connection details: server, host, linked server name, port,
 * protocol and cloud flag.
 */
namespace Gallerel.Service.LoggingServiceCore.Models
{
    public class SqlServerDetails
    {
        public bool IsCloudServer { get; set; }
        public string Server { get; set; }
        public string Host { get; set; }
        public string LinkedServerName { get; set; }
        public string Port { get; set; }
        public string Protocol { get; set; }

    }
}
