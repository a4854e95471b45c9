/*
 * Writes an event's message context into a chosen log database by running a stored procedure
 * through the base data access class.
 */
using Dapper;

using Gallerel.Libraries.Model.Config;


namespace Gallerel.Libraries.DAL.Log;

/// <summary>
/// Handles access to the Message Context database
/// </summary>
public class MessageContexts : Base.DataAccess
{
    /// <summary>
    /// Initializes a new instance of <see cref="MessageContexts"/>.
    /// </summary>
    /// <param name="connectionString">Connection String to the Configuration database</param>
    /// <param name="currentUser">The account used to connect to the database</param>
    public MessageContexts(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    /// <summary>
    /// Stores MessageContext in specified Log Database by their specification.
    /// </summary>
    /// <param name="context">The MessageContext as a byte[].</param>
    /// <param name="messageGuid">The identification of the Event/MessageContext.</param>
    /// <param name="logDatabase">The log database.</param>
    public virtual void Update(byte[] context, Guid messageGuid, LogDatabase logDatabase)
    {
        // The target server and database are passed as procedure parameters, so the procedure
        // rather than the connection picks the log database. The context is keyed by messageGuid.
        DynamicParameters parameters = new DynamicParameters();

        parameters.Add("@messageGuid", messageGuid);
        parameters.Add("@messageContext", context);
        parameters.Add("@logDatabaseName", logDatabase.Database);
        parameters.Add("@logServerName", logDatabase.Server);

        // Nothing here catches a failure from the procedure, so any failure reaches the caller.
        Execute(parameters, "Log_MessageContext_Update");
    }
}
