/*
 * Runs the stored procedure that cleans up and shrinks every log database, using the connection
 * and command helpers inherited from DataAccess. Any failure is rethrown as a new exception whose
 * message names the config database and server.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Log.Interfaces;
using Gallerel.Libraries.Common.Extensions;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Libraries.DAL.Log;

public class Admin : DataAccess
{
    public Admin(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    public virtual void PurgeAllLogDatabases()
    {
        try
        {
            using (var connection = CreateConnection())
            {
                using (
                    var command = GetSqlCommand(connection, "Log_Admin_CleanUpAndShrinkAllLogDatabases", sqlParameter: null))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
        catch (Exception exception)
        {
            // The caught exception is kept as the inner exception, so its type and stack trace
            // survive; its message is also copied into the new text.
            throw new Exception(
                $"Failed to purge log databases using config database '{DatabaseName} on database server '{DatabaseServerName}'. \r\nException details: {exception.Message}",
                exception);
        }
    }
}
