/*
 * Reads and writes rows of the AgentConfigurations table with Dapper, mapping each row to an
 * AgentConfiguration model. Every method builds named parameters and sends a text SQL batch
 * through QuerySql or QuerySqlAsync. Those two open a new connection from the base class on each
 * call and dispose it once the rows are copied into a list. Lookups go by the Key column. Insert
 * and Update write the row and then select it back in the same batch, so the caller receives
 * server-set values such as the identity and UTC timestamps.
 */
using System.Collections.Generic;
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common.Sql.DAL.Base;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;


namespace Gallerel.MonitoringAgent.BizTalk.DAL.HighAvailability
{
    public class AgentConfigurationsDataAccess : DataAccessConnect
    {
        public AgentConfigurationsDataAccess(string connectionString) : base(connectionString)
        {
        }

        #region methods

        /// <summary>
        /// Returns null when no row has the key, and SingleOrDefault throws if the key matches more
        /// than one row.
        /// </summary>
        public Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.AgentConfiguration SelectByKey(string key)
        {
            var p = new DynamicParameters();
            p.Add("key", key);
            return QuerySql("SELECT * FROM [AgentConfigurations] WHERE [Key] = @key", p).SingleOrDefault();
        }

        /// <summary>
        /// Does the same lookup as SelectByKey on the async path; a null commandTimeoutSeconds
        /// keeps the default command timeout.
        /// </summary>
        public async Task<Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.AgentConfiguration> SelectByKeyAsync(string key, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
        {
            var p = new DynamicParameters();
            p.Add("key", key);
            return (await QuerySqlAsync("SELECT * FROM [AgentConfigurations] WHERE [Key] = @key", p, commandTimeoutSeconds).ConfigureAwait(false)).SingleOrDefault();
        }

        internal Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.AgentConfiguration Insert(Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.AgentConfiguration agentConfiguration)
        {
            var p = new DynamicParameters();
            p.Add("key", agentConfiguration.Key);
            p.Add("value", agentConfiguration.Value);
            p.Add("dataType", agentConfiguration.DataType);
            p.Add("description", agentConfiguration.Description);
            // CreatedBy and ChangedBy both receive an empty string, while Created and Changed come
            // from the server's SYSUTCDATETIME rather than the client clock.
            p.Add("by", string.Empty);
            // SCOPE_IDENTITY yields the id generated by this INSERT within the batch, so the
            // trailing SELECT returns exactly the new row; Single throws if that SELECT finds
            // none.
            return QuerySql(@"DECLARE @id INT
INSERT INTO [AgentConfigurations] ([Key],[Value],[DataType],[Description],[CreatedBy],[Created],[ChangedBy],[Changed]) VALUES (@key,@value,@dataType,@description,@by,SYSUTCDATETIME(),@by,SYSUTCDATETIME())
SET @id = SCOPE_IDENTITY()
SELECT * FROM [AgentConfigurations] WHERE [AgentConfigurationId] = @id
", p).Single();
        }

        private List<Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.AgentConfiguration> QuerySql(string sql, DynamicParameters p = null)
        {
            using (SqlConnection connection = GetSqlConnection())
            {
                // Buffered is true, so every row is read before the using block closes the
                // connection.
                return connection.Query<Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.AgentConfiguration>(
                    sql, p, null, true, null, System.Data.CommandType.Text).ToList();
            }
        }

        private async Task<List<Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.AgentConfiguration>> QuerySqlAsync(string sql, DynamicParameters p = null, int? commandTimeoutSeconds = null)
        {
            using (SqlConnection connection = GetSqlConnection())
            {
                return (await connection.QueryAsync<Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.AgentConfiguration>(
                    new CommandDefinition(
                        sql,
                        p,
                        commandTimeout: commandTimeoutSeconds,
                        commandType: System.Data.CommandType.Text)
                    ).ConfigureAwait(false)).ToList();
            }
        }

        internal Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.AgentConfiguration Update(Gallerel.MonitoringAgent.BizTalk.Models.HighAvailability.AgentConfiguration agentConfiguration)
        {
            var p = new DynamicParameters();
            // Reading Value throws InvalidOperationException when the model has no id, so only
            // rows that already exist can be updated this way.
            p.Add("id", agentConfiguration.AgentConfigurationId.Value);
            p.Add("key", agentConfiguration.Key);
            p.Add("value", agentConfiguration.Value);
            p.Add("dataType", agentConfiguration.DataType);
            p.Add("description", agentConfiguration.Description);
            p.Add("by", string.Empty);
            // Created and CreatedBy are left untouched. If the id matches no row, the UPDATE
            // changes nothing, the SELECT returns empty and Single throws.
            return QuerySql(@"UPDATE [AgentConfigurations] SET
[Key] = @key,
[Value] = @value,
[DataType] = @dataType,
[Description] = @description,
[ChangedBy] = @by,
[Changed] = SYSUTCDATETIME()
WHERE [AgentConfigurationId] = @id
SELECT * FROM [AgentConfigurations] WHERE [AgentConfigurationId] = @id
", p).Single();
        }

        #endregion methods
    }
}
