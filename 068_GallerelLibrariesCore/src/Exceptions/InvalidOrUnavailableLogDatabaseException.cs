namespace Gallerel.Libraries.Core.Exceptions
{
    /// <summary>
    /// Exception thrown when a log database is either unavailable or does not exist.
    /// </summary>
    /// <seealso cref="System.Exception" />
    public class InvalidOrUnavailableLogDatabaseException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidOrUnavailableLogDatabaseException"/> class.
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="databaseName">Name of the database.</param>
        /// <param name="ex">The ex.</param>
        public InvalidOrUnavailableLogDatabaseException(string serverName, string databaseName, Exception ex) :
            base($"Inaccessible, or invalid database configuration. Database '{databaseName}' on Server {serverName} is either unavailable or does not exist.", ex)
        {
        }
    }
}
