/*
 * Tracks which nodes are alive and which one leads, using the HighAvailabilityNodes table as
 * shared state. A row is added by Insert and its LastPing is refreshed by Ping. SelectActiveNodes
 * and SelectMasterNode treat a node as live only when its LastPing falls within maxAgeMinutes of
 * the current UTC time. Queries go through QuerySql or QuerySqlAsync, which open and dispose a
 * connection on each call and buffer the rows into a list.
 */
using System.Collections.Generic;
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common.Sql.DAL.Base;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System;


namespace Gallerel.MonitoringAgent.BizTalk.DAL.HighAvailability
{
    public class HighAvailabilityNodesDataAccess : DataAccessConnect
    {
        public HighAvailabilityNodesDataAccess(string connectionString) : base(connectionString)
        {
        }

        #region methods

        public Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.HighAvailabilityNode SelectByName(string name)
        {
            var p = new DynamicParameters();
            p.Add("name", name);
            // Returns null when no node has this name, and throws if the name is stored more than
            // once.
            return QuerySql("SELECT * FROM [HighAvailabilityNodes] WHERE [Name] = @name", p).SingleOrDefault();
        }

        public async Task<Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.HighAvailabilityNode> SelectByNameAsync(string name, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
        {
            var p = new DynamicParameters();
            p.Add("name", name);
            return (await QuerySqlAsync("SELECT * FROM [HighAvailabilityNodes] WHERE [Name] = @name", p, commandTimeoutSeconds).ConfigureAwait(false)).SingleOrDefault();
        }

        internal Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.HighAvailabilityNode Insert(Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.HighAvailabilityNode highAvailabilityNode)
        {
            var p = new DynamicParameters();
            p.Add("name", highAvailabilityNode.Name);
            p.Add("hostName", highAvailabilityNode.HostName);
            // LastPing is stored as the model gives it, so a node inserted with an old value
            // counts as inactive until its first Ping.
            p.Add("lastPing", highAvailabilityNode.LastPing);
            return QuerySql(@"DECLARE @id INT
INSERT INTO [HighAvailabilityNodes] ([Name],[HostName],[LastPing]) VALUES (@name,@hostName,@lastPing)
SET @id = SCOPE_IDENTITY()
SELECT * FROM [HighAvailabilityNodes] WHERE [HighAvailabilityNodeId] = @id
", p).Single();
        }

        internal DateTimeOffset Ping(int highAvailabilityNodeId)
        {
            // The timestamp comes from this machine's clock and is returned so the caller holds
            // the exact stored value. Liveness checks compare it against the clock of whichever
            // machine runs them, so skew between hosts shifts the effective window.
            var newLastPing = DateTimeOffset.UtcNow;
            var p = new DynamicParameters();
            p.Add("id", highAvailabilityNodeId);
            p.Add("lastPing", newLastPing);
            using (SqlConnection connection = GetSqlConnection())
            {
                // An id that matches no row updates nothing and raises no error, and the time is
                // still returned.
                connection.Execute(
                    "UPDATE [HighAvailabilityNodes] SET [LastPing] = @lastPing WHERE [HighAvailabilityNodeId] = @id",
                    p, null, null, System.Data.CommandType.Text);
            }
            return newLastPing;
        }

        public List<Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.HighAvailabilityNode> SelectActiveNodes(int maxAgeMinutes = 5)
        {
            // For example, at 12:00 UTC with the default of 5 the cutoff is 11:55, and a node last
            // pinged at exactly 11:55 is still included.
            var cutoffTime = DateTimeOffset.UtcNow.AddMinutes(-maxAgeMinutes);
            var p = new DynamicParameters();
            p.Add("cutoffTime", cutoffTime);
            // Sorted by LastPing ascending, so the node with the stalest ping still inside the
            // window comes first.
            return QuerySql("SELECT * FROM [HighAvailabilityNodes] WHERE [LastPing] >= @cutoffTime ORDER BY [LastPing] ASC", p);
        }

        public Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.HighAvailabilityNode SelectMasterNode(int maxAgeMinutes = 5)
        {
            var cutoffTime = DateTimeOffset.UtcNow.AddMinutes(-maxAgeMinutes);
            var p = new DynamicParameters();
            p.Add("cutoffTime", cutoffTime);
            // The live node with the lowest HighAvailabilityNodeId is master. If that node stops
            // pinging for longer than maxAgeMinutes, the next lowest live id takes over. Null is
            // returned when no node is live.
            var activeNodes = QuerySql("SELECT TOP 1 * FROM [HighAvailabilityNodes] WHERE [LastPing] >= @cutoffTime ORDER BY [HighAvailabilityNodeId] ASC", p);
            return activeNodes.FirstOrDefault();
        }

        private List<Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.HighAvailabilityNode> QuerySql(string sql, DynamicParameters p = null)
        {
            using (SqlConnection connection = GetSqlConnection())
            {
                return connection.Query<Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.HighAvailabilityNode>(
                    sql, p, null, true, null, System.Data.CommandType.Text).ToList();
            }
        }

        private async Task<List<Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.HighAvailabilityNode>> QuerySqlAsync(string sql, DynamicParameters p = null, int? commandTimeoutSeconds = null)
        {
            using (SqlConnection connection = GetSqlConnection())
            {
                return (await connection.QueryAsync<Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.HighAvailabilityNode>(
                    new CommandDefinition(
                        sql,
                        p,
                        commandTimeout: commandTimeoutSeconds,
                        commandType: System.Data.CommandType.Text)
                    ).ConfigureAwait(false)).ToList();
            }
        }
        #endregion methods
    }
}
