/*
 * Produces one monitoring resource for each enabled statement of a PostgreSQL database. Each
 * statement runs on its own Npgsql connection, which is opened and disposed for that statement
 * alone. Every resource is added to the list before it is evaluated, so later outcomes update it
 * in place and failed statements still appear in the result. Blank commands are marked Unknown
 * without contacting the server. Database errors are graded by their SQLSTATE, and any other
 * exception is logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.SQL.Models;
using Gallerel.MonitoringAgent.SQL.Models.Settings;
using Npgsql;

namespace Gallerel.MonitoringAgent.SQL.Helpers
{
    /// <summary>
    /// The statements of one PostgreSQL database.
    /// </summary>
    public class PostgreSqlDatabaseHelper
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger("PostgreSQL Database Helper");

        private readonly IServiceSettings _settings;

        public PostgreSqlDatabaseHelper(ref IServiceSettings settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// One resource per enabled statement: its first value is the log text; a statement grades
        /// itself by raising an error, SQLSTATE P0001 (RAISE EXCEPTION) an error, 01000 a warning
        /// and 00000 OK, with the hint (or the message) as log text; any other failure is unknown.
        /// </summary>
        public List<Resource> SQLStatements(PostgreSqlDatabase postgreSqlDatabase)
        {
            var resources = new List<Resource>();

            foreach (var statement in postgreSqlDatabase.SqlStatements.Where(s => s.Enabled))
            {
                var resource = new Resource
                {
                    Name = statement.DisplayName,
                    Description = statement.Description,
                    CategoryId = (int)SqlCategoryId.POSTGRESQL_STATEMENTS,
                    ApplicationId = statement.ApplicationId,
                    StatusCode = ResourceStatusCode.OK
                };
                // The resource is added before execution, so the assignments below change the
                // object that is already in the list.
                resources.Add(resource);

                // A command that is empty or only whitespace is never sent to the server.
                if (string.IsNullOrWhiteSpace(statement.ExecuteCommand))
                {
                    resource.StatusCode = ResourceStatusCode.Unknown;
                    resource.LogText = "Empty Statement, no evaluation performed";
                    continue;
                }

                try
                {
                    using (var conn = new NpgsqlConnection(postgreSqlDatabase.ConnectionString))
                    using (var cmd = new NpgsqlCommand(statement.ExecuteCommand, conn))
                    {
                        conn.Open();
                        // ExecuteScalar returns the first column of the first row. Formatting
                        // turns null or DBNull, for example when there are no rows, into an empty
                        // string.
                        resource.LogText = string.Format("{0}", cmd.ExecuteScalar());
                    }
                }
                catch (PostgresException pEx)
                {
                    // Any other SQLSTATE gives Unknown without being logged, such as the syntax
                    // error 42601.
                    resource.StatusCode = pEx.SqlState == "P0001" ? ResourceStatusCode.Error
                        : pEx.SqlState == "01000" ? ResourceStatusCode.Warning
                        : pEx.SqlState == "00000" ? ResourceStatusCode.OK : ResourceStatusCode.Unknown;
                    // The hint is preferred when the statement sets one; otherwise the server's
                    // message text is used.
                    resource.LogText = pEx.Hint ?? pEx.MessageText;
                }
                catch (Exception ex)
                {
                    resource.StatusCode = ResourceStatusCode.Unknown;
                    resource.LogText = ex.Message;
                    // Only failures outside the server's error reply are logged here, such as a
                    // failed connection.
                    _log.Error($"Failed to evaluate PostgreSQL statement '{statement.DisplayName}' of '{postgreSqlDatabase.Name}'", ex);
                }
            }

            return resources;
        }
    }
}
