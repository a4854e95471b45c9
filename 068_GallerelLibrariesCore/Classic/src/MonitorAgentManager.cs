// Classic (net48) side of 068's MonitorAgentManager: the members the update service (128) calls, through the same procedures as 016's MonitorAgents.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Like the other Classic managers, each call opens and disposes its own connection. Save is
    /// the only writer, and it stamps the stored domain user and the caller's correlation id on the
    /// change.
    /// </summary>
    public class MonitorAgentManager
    {
        private readonly string _connectionString;
        private readonly string _domainUser;

        public MonitorAgentManager(string connectionString, string domainUser)
        {
            _connectionString = connectionString;
            _domainUser = domainUser;
        }

        /// <summary>
        /// The agents that are not deleted.
        /// </summary>
        public List<MonitorAgent> GetAllActive()
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                // Passing includeDeleted = false is what limits the list to agents that are not
                // deleted. The filtering happens inside the procedure, not here.
                return connection.Query<MonitorAgent>("cnfg_MonitorAgents_SelectAll", new { includeDeleted = false }, commandType: CommandType.StoredProcedure).ToList();
            }
        }

        public MonitorAgent GetByName(string name)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                // FirstOrDefault gives null when no agent has the name. If several rows come back,
                // only the first is kept.
                return connection.Query<MonitorAgent>("cnfg_MonitorAgents_SelectByName", new { name }, commandType: CommandType.StoredProcedure).FirstOrDefault();
            }
        }

        /// <summary>
        /// Inserts an agent without an id, updates one with an id; answers the stored row.
        /// </summary>
        public MonitorAgent Save(MonitorAgent monitorAgent, Guid correlationId)
        {
            // The insert and update procedures share one parameter set, and only the id is added
            // conditionally below. Both procedures therefore receive the same named parameters
            // apart from @monitorAgentId.
            var p = new DynamicParameters();
            p.Add("@name", monitorAgent.Name);
            p.Add("@description", monitorAgent.Description);
            p.Add("@webSite", monitorAgent.WebSite);
            p.Add("@isDeleted", monitorAgent.IsDeleted);
            p.Add("@domainUser", _domainUser);
            p.Add("@correlationId", correlationId);
            p.Add("@uniqueId", monitorAgent.UniqueId);
            p.Add("@serviceUrl", monitorAgent.ServiceURL);
            p.Add("@pollingInterval", monitorAgent.PollingInterval);
            p.Add("@authenticationEnabled", monitorAgent.AuthenticationEnabled);
            p.Add("@authenticationKey", monitorAgent.AuthenticationKey);
            p.Add("@timeout", monitorAgent.Timeout);
            p.Add("@retryCount", monitorAgent.RetryCount);
            p.Add("@retryInterval", monitorAgent.RetryInterval);
            p.Add("@installationPath", monitorAgent.InstallationPath);
            var procedure = "cnfg_MonitorAgents_Insert";
            // An id of zero or less chooses the insert. For example, a new agent with
            // MonitorAgentId 0 goes to cnfg_MonitorAgents_Insert, while an agent with id 12 adds
            // @monitorAgentId = 12 and goes to cnfg_MonitorAgents_Update.
            if (monitorAgent.MonitorAgentId > 0)
            {
                p.Add("@monitorAgentId", monitorAgent.MonitorAgentId);
                procedure = "cnfg_MonitorAgents_Update";
            }

            using (var connection = new SqlConnection(_connectionString))
            {
                // Single throws InvalidOperationException when the procedure returns no row or
                // more than one. A save that yields nothing surfaces as an exception, not as a
                // null.
                return connection.Query<MonitorAgent>(procedure, p, commandType: CommandType.StoredProcedure).Single();
            }
        }
    }
}
