using System;
using System.Data;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;

using Dapper;

namespace Gallerel.Libraries.DAL.Log
{
    /// <summary>
    /// Message Context = Message Body.
    /// </summary>
    public class MessageContexts : DataAccess
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageContexts"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="currentUser">The current user.</param>
        public MessageContexts(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Update message context for a message already in the database.
        /// </summary>
        /// <param name="context">MessageContext for the message to update.</param>
        /// <param name="messageGuid">The message unique identifier.</param>
        /// <param name="logDatabase">The log database.</param>
        public void Update(byte[] context, Guid messageGuid, LogDatabase logDatabase)
        {
            // Update locates the existing message by its GUID inside the given log database, so
            // the database and server names travel as parameters rather than being taken from the
            // connection string.
            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("@messageGuid", messageGuid, null, null, null);
            parameters.Add("@messageContext", context, null, null, null);
            // LogDatabase must not be null; its Database and Server members are read directly
            // without a check.
            parameters.Add("@logDatabaseName", logDatabase.Database, null, null, null);
            parameters.Add("@logServerName", logDatabase.Server, null, null, null);

            base.Execute(parameters, "Log_MessageContext_Update");
        }

        /// <summary>
        /// Insert new message context.
        /// </summary>
        /// <param name="messageGuid">The message unique identifier.</param>
        /// <param name="logDateTime">The log date time.</param>
        /// <param name="context">The context.</param>
        /// <param name="logAgentValueId">The log agent value identifier.</param>
        public void Insert(Guid messageGuid, DateTimeOffset logDateTime, byte[] context, long logAgentValueId)
        {
            // Insert takes no log database and instead links the body to a log agent value by its
            // identifier.
            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("@messageGuid", messageGuid, null, null, null);
            // The type is given explicitly so the time zone offset of the log time is stored with
            // the value and not lost.
            parameters.Add("@logDateTime", logDateTime, DbType.DateTimeOffset, null, null);
            // An empty array stores an empty body, while null is passed to the procedure as a
            // missing value.
            parameters.Add("@messageContext", context, null, null, null);
            parameters.Add("@logAgentValueId", logAgentValueId, null, null, null);

            base.Execute(parameters, "Log_MessageContext_Insert");
        }
    }
}
