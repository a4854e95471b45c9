/*
 * Reads comments attached to suspended instances, keyed by Guid, through stored procedures via
 * Dapper. List lookups turn their Guid list into the @guids table-valued parameter with
 * AddGuidTable, while single lookups pass one @id. The count methods split each result row into a
 * Guid and an int and collect them into a dictionary. Every operation comes as a buffered
 * synchronous call and an async CommandDefinition call against the same procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Gallerel.Libraries.Common;
using Gallerel.MonitoringAgent.BizTalk.DAL.TableTypes;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;

namespace Gallerel.MonitoringAgent.BizTalk.DAL
{
    internal class CommentsDataAccess : Gallerel.Libraries.Common.Sql.DAL.Base.DataAccessConnect
    {
        public CommentsDataAccess(string connectionString) : base(connectionString)
        {
        }

        internal List<Comment> SelectBySuspendedInstances(List<Guid> ids)
        {
            var dbParameters = new DynamicParameters();

            // Null or empty ids become an empty @guids table rather than a missing parameter.
            dbParameters.AddGuidTable(ids, "guids");

            using (var connection = GetSqlConnection())
            {
                // Buffering finishes the read before the connection is disposed at the end of the
                // using block.
                return connection.Query<Comment>("Comments_SelectBySuspendedInstances", dbParameters, buffered: true, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        internal async Task<List<Comment>> SelectBySuspendedInstancesAsync(List<Guid> ids, int? commandTimeoutSeconds = default, CancellationToken cancellationToken = default)
        {
            var dbParameters = new DynamicParameters();

            dbParameters.AddGuidTable(ids, "guids");

            using (var connection = GetSqlConnection())
            {
                // A null commandTimeoutSeconds keeps Dapper's default timeout.
                return (await connection.QueryAsync<Comment>(new CommandDefinition("Comments_SelectBySuspendedInstances", dbParameters, commandType: CommandType.StoredProcedure, commandTimeout: commandTimeoutSeconds))
                    .ConfigureAwait(continueOnCapturedContext: false)).ToList();
            }
        }

        internal List<Comment> SelectBySuspendedInstance(Guid id)
        {
            var dbParameters = new DynamicParameters();
            dbParameters.Add("@id", id);

            using (var connection = GetSqlConnection())
            {
                // Returns an empty list, not null, when the procedure yields no rows.
                return connection.Query<Comment>("Comments_SelectBySuspendedInstance", dbParameters, buffered: true, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        internal async Task<List<Comment>> SelectBySuspendedInstanceAsync(Guid id, int? commandTimeoutSeconds = default, CancellationToken cancellationToken = default)
        {
            var dbParameters = new DynamicParameters();
            dbParameters.Add("@id", id);

            using (var connection = GetSqlConnection())
            {
                return (await connection.QueryAsync<Comment>(new CommandDefinition("Comments_SelectBySuspendedInstance", dbParameters, commandType: CommandType.StoredProcedure, commandTimeout: commandTimeoutSeconds))
                    .ConfigureAwait(continueOnCapturedContext: false)).ToList();
            }
        }

        internal Dictionary<Guid, int> CountBySuspendedInstances(List<Guid> ids)
        {
            var dbParameters = new DynamicParameters();
            dbParameters.AddGuidTable(ids, "guids");

            using (var connection = GetSqlConnection())
            {
                // splitOn "Count" maps the columns before Count to the Guid and Count onward to
                // the int, and the lambda pairs them into a tuple. ToDictionary throws if the
                // procedure returns the same Guid twice, and Guids it does not return are absent
                // from the result.
                return connection.Query<Guid, int, (Guid, int)>("Comments_CountBySuspendedInstances", (a, b) => (a, b), dbParameters, buffered: true, splitOn: "Count", commandType: CommandType.StoredProcedure)
                   .ToDictionary(s => s.Item1, s => s.Item2);
            }
        }

        internal async Task<Dictionary<Guid, int>> CountBySuspendedInstancesAsync(List<Guid> ids, int? commandTimeoutSeconds = default, CancellationToken cancellationToken = default)
        {
            var dbParameters = new DynamicParameters();
            dbParameters.AddGuidTable(ids, "guids");

            // The using declaration keeps the connection alive until the method returns, after the
            // dictionary is built.
            using var connection = GetSqlConnection();
            // Same split and tuple mapping as the synchronous version, with the map lambda passed
            // after the CommandDefinition.
            var items = await connection.QueryAsync<Guid, int, (Guid, int)>(new CommandDefinition("Comments_CountBySuspendedInstances", dbParameters, commandType: CommandType.StoredProcedure, commandTimeout: commandTimeoutSeconds), (a, b) => (a, b), splitOn: "Count").ConfigureAwait(continueOnCapturedContext: false);
            return items.ToDictionary(s => s.Item1, s => s.Item2);
        }
    }
}
