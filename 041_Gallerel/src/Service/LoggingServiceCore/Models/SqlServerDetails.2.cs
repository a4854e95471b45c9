namespace Gallerel.Service.LoggingServiceCore.Models
{
    /// <summary>
    /// Represents detailed information about a SQL Server instance, including its host address, port number, and
    /// connection protocol.
    /// </summary>
    /// <remarks>Use this class to encapsulate connection details for SQL Server, which can be useful for
    /// configuring database access,
    /// generating connection strings, or diagnostics. All properties are optional and may be left null if not applicable to
    /// the target environment.</remarks>
    public class SqlServerDetails
    {
        /// <summary>
        /// Determines if SQL Server details refers to a cloud SQL Server.
        /// Cloud SQL Servers does not support cross database transactions.
        /// </summary>
        public bool IsCloudServer { get; set; }

        /// <summary>
        /// The network address of the SQL Server instance.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// The network address of the system that hosts SQL Server.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Linked SQL Server name, if applicable.
        /// </summary>
        public string LinkedServerName { get; set; }

        /// <summary>
        /// The port number on which SQL Server is listening for incoming client connections.
        /// </summary>
        public string Port { get; set; }

        /// <summary>
        /// The name of the protocol or communication protocol used by the server for client connections.
        /// </summary>
        public string Protocol { get; set; }
    }
}
