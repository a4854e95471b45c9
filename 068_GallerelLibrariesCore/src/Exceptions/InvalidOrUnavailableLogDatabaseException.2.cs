/*
 * Wraps a database connection failure in an exception whose message names the server and database.
 * The original failure is kept as the inner exception.
 */
using System;

namespace Gallerel.Libraries.Core.Exceptions
{
    // Available and connected Server
    // Cannot connect to database
    public class InvalidOrUnavailableLogDatabaseException : Exception
    {
        public InvalidOrUnavailableLogDatabaseException(string serverName, string databaseName, Exception ex) : base($"Inaccessible, or invalid database configuration. Database '{databaseName}' on Server {serverName} is either unavailable or does not exist.", ex)
        {
        }
    }
}
