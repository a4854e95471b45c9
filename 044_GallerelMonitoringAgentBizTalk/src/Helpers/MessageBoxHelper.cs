/*
 * Finds the BizTalk MessageBox databases registered in the management database, and removes
 * suspended message references that block a send port instance. Both tasks start from the
 * configured management connection string. DeleteMessage asks BizTalkOperations for the blocking
 * message and then runs a stored procedure on the server and database named by that message.
 * GetMsgBoxDbConnectionStringsAsync runs an embedded SQL query against the management database and
 * turns each row into a connection string builder. Every derived builder keeps the other options
 * of the configured connection string and only swaps the server and database.
 */
using Dapper;
using Microsoft.BizTalk.Operations;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common.Assemblies;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    /// <summary>
    /// The MessageBoxHelper class is used to get information from the MessageBox database.
    /// </summary>
    /// <seealso cref="Gallerel.MonitoringAgent.BizTalk.Helpers.BaseHelper" />
    internal class MessageBoxHelper : BaseHelper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxHelper" /> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="loggerName">Name of the logger.</param>
        internal MessageBoxHelper(ref IServiceSettings settings, string loggerName) : base(ref settings, loggerName)
        {
            // The cast throws InvalidCastException unless the settings object is an
            // ExtendedServiceSettings, so this helper needs the extended settings to expose
            // ConnectionString and SqlCommandTimeoutSeconds.
            _settings = (ExtendedServiceSettings)settings;
        }

        /// <summary>
        /// Deletes the suspended message reference.
        /// </summary>
        /// <param name="serviceInstanceId">The service instance identifier.</param>
        /// <param name="messageId">The message identifier.</param>
        /// <returns><c>true</c> if matching blocked service instance was deleted, otherwise <c>false</c>.</returns>
        internal bool DeleteMessage(Guid serviceInstanceId, Guid messageId)
        {
            // Only the server and the management database name are read from the configured
            // connection string, because BizTalkOperations takes these two values rather than a
            // full connection string.
            var sqlConnectionStringBuilder = new System.Data.SqlClient.SqlConnectionStringBuilder(_settings.ConnectionString);

            using BizTalkOperations bizTalkOperations = new(sqlConnectionStringBuilder.DataSource, sqlConnectionStringBuilder.InitialCatalog);
            // The explicit cast throws InvalidCastException when the instance is not a send port
            // instance, so only send port instances can reach the blocking message lookup.
            var serviceInstance = (SendPortInstance)bizTalkOperations.GetServiceInstance(serviceInstanceId);
            var blockingMessage = new BlockingMessage(serviceInstance);

            // Returns false and sends nothing to any database when the instance has no blocking
            // message.
            if (blockingMessage == null || !blockingMessage.HasBlockingMessage)
            {
                return false;
            }

            // Starts from the configured connection string and overrides only DataSource and
            // InitialCatalog. For example, settings for server A with BizTalkMgmtDb and a message
            // on server B in BizTalkMsgBoxDb give a connection to B/BizTalkMsgBoxDb with the same
            // remaining options.
            var messageBoxDbSqlConnectionStringBuilder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder()
            {
                ConnectionString = _settings.ConnectionString,
                DataSource = blockingMessage.ServerName,
                InitialCatalog = blockingMessage.DatabaseName
            };

            // Identifies the exact message reference to remove: service, instance, message, host
            // and the ordered delivery flag, all taken from the blocking message.
            var sqlParameters = new List<Microsoft.Data.SqlClient.SqlParameter>()
            {
                new Microsoft.Data.SqlClient.SqlParameter("@uidServiceID", blockingMessage.uidServiceID) { DbType = DbType.Guid},
                new Microsoft.Data.SqlClient.SqlParameter("@uidInstanceID", blockingMessage.uidInstanceID) { DbType = DbType.Guid},
                new Microsoft.Data.SqlClient.SqlParameter("@uidMessageID", blockingMessage.uidMessageID) { DbType = DbType.Guid},
                new Microsoft.Data.SqlClient.SqlParameter("@nvcHost", blockingMessage.nvcHost) { DbType = DbType.String},
                new Microsoft.Data.SqlClient.SqlParameter("fPrimaryFailedMsgInOrderedDeliverySendPort", blockingMessage.primaryFailedMsgInOrderedDeliverySendPort) { DbType = DbType.Boolean}
            };

            // Runs on the MessageBox that holds the message, not on the management database.
            ExecuteNonQuery(messageBoxDbSqlConnectionStringBuilder.ConnectionString, "ops_AdminDeleteSuspendedMessageRef", sqlParameters);

            // Returns true once the procedure has run, whatever row count it reports.
            return true;
        }

        /// <summary>
        /// Executes a non-query SQL statement against the database specified by the connection string.
        /// </summary>
        /// <param name="connectionString">The connection string to the database.</param>
        /// <param name="storedProcedureName">The name of the stored procedure to execute.</param>
        /// <param name="sqlParameters">The List to SQL Parameters to pass to the stored procedure.</param>
        /// <returns>The number of rows affected by the stored procedure.</returns>
        protected static int ExecuteNonQuery(string connectionString, string storedProcedureName, List<Microsoft.Data.SqlClient.SqlParameter>? sqlParameters)
        {
            // Each call opens and disposes its own connection, so no connection state is shared
            // between calls.
            using (var connection = new Microsoft.Data.SqlClient.SqlConnection(connectionString))
            {
                connection.Open();
                using (var command = new Microsoft.Data.SqlClient.SqlCommand())
                {
                    command.CommandText = storedProcedureName;
                    command.CommandType = CommandType.StoredProcedure;

                    // A null or empty list runs the procedure with no parameters.
                    if (sqlParameters != null && sqlParameters.Count > 0)
                    {
                        foreach (var parameter in sqlParameters)
                        {
                            // A SqlParameter can sit in only one command's collection at a time,
                            // so a list passed here should not be reused for another call.
                            command.Parameters.Add(parameter);
                        }
                    }

                    command.Connection = connection;
                    // No CommandTimeout is set, so the SqlCommand default of 30 seconds applies,
                    // unlike the query in GetMsgBoxDbConnectionStringsAsync.
                    return command.ExecuteNonQuery();
                }
            }
        }

        internal List<Microsoft.Data.SqlClient.SqlConnectionStringBuilder> GetMsgBoxDbConnectionStrings()
        {
            // Blocks the calling thread until the async query finishes and cannot be cancelled.
            return GetMsgBoxDbConnectionStringsAsync(CancellationToken.None).GetAwaiter().GetResult();
        }

        internal async Task<List<Microsoft.Data.SqlClient.SqlConnectionStringBuilder>> GetMsgBoxDbConnectionStringsAsync(CancellationToken cancellationToken = default)
        {
            var result = new List<Microsoft.Data.SqlClient.SqlConnectionStringBuilder>();

            var mgmtDbSqlConnectionStringBuilder =
                new Microsoft.Data.SqlClient.SqlConnectionStringBuilder
                {
                    ConnectionString = _settings.ConnectionString
                };

            // The management database name is taken from the configured connection string so that
            // the embedded query can refer to it.
            string mgmtDbName = mgmtDbSqlConnectionStringBuilder.InitialCatalog;

            using (var connection = new Microsoft.Data.SqlClient.SqlConnection(_settings.ConnectionString))
            {
                await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

                // The query text is read from a resource embedded in this assembly, and
                // ReplaceMgmtDbPlaceholder inserts the management database name before it runs.
                var sql = EmbeddedResources.GetString("Gallerel.MonitoringAgent.BizTalk.SQL.SelectAdmMessageBox.sql", Assembly.GetAssembly(typeof(MessageBoxHelper)));

                using (var command = new Microsoft.Data.SqlClient.SqlCommand(ReplaceMgmtDbPlaceholder(sql, mgmtDbName), connection))
                {
                    command.CommandTimeout = _settings.SqlCommandTimeoutSeconds;

                    using (var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false))
                    {
                        // When no rows come back, an error is logged and an empty list is returned
                        // instead of throwing.
                        if (!reader.HasRows)
                        {
                            LogError("No BizTalkMsgBoxDb found");
                        }
                        else
                        {
                            while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
                            {
                                // Column 0 must be the server name and column 1 the database name,
                                // both as strings. Credentials and the other options come from the
                                // configured connection string.
                                Microsoft.Data.SqlClient.SqlConnectionStringBuilder cb = new()
                                {
                                    ConnectionString = _settings.ConnectionString,
                                    DataSource = reader.GetString(0),
                                    InitialCatalog = reader.GetString(1)
                                };
                                result.Add(cb);
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
