/*
 * Registers or updates a monitor agent, keyed by its unique id, with one stored procedure call and
 * returns that procedure's outcome row.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Dapper;

using Gallerel.Libraries.DAL.Base;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// Dapper fills this from the procedure's result row by matching column names to these properties;
/// MonitorAgentId is nullable so a null id column still maps.
/// </summary>
public sealed class AgentRegistrationUpsertResult
{
    public int? MonitorAgentId { get; set; }
    public bool Inserted { get; set; }
    public bool NameConflict { get; set; }
}

public class AgentRegistrations : DataAccess, IAgentRegistrationsRepository
{
    public AgentRegistrations(string connectionString, string currentUser)
        : base(connectionString, currentUser)
    {
    }

    public virtual async Task<AgentRegistrationUpsertResult?> UpsertByUniqueIdAsync(
        Guid uniqueId,
        string name,
        string? description,
        string? serviceUrl,
        int pollingInterval,
        bool authenticationEnabled,
        string? authenticationKey,
        string? installationPath,
        Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@uniqueId", uniqueId);
        parameters.Add("@name", name);
        parameters.Add("@description", description);
        parameters.Add("@serviceURL", serviceUrl);
        parameters.Add("@pollingInterval", pollingInterval);
        parameters.Add("@authenticationEnabled", authenticationEnabled);
        parameters.Add("@authenticationKey", authenticationKey);
        parameters.Add("@installationPath", installationPath);
        // currentUser is sent as @domainUser with every upsert, alongside the caller's correlation
        // id.
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        using var connection = this.CreateConnection();
        // QuerySingleAsync expects exactly one result row and throws if the procedure returns none
        // or several.
        return await connection.QuerySingleAsync<AgentRegistrationUpsertResult>(
            "cnfg_MonitorAgents_UpsertByUniqueId",
            parameters,
            commandType: System.Data.CommandType.StoredProcedure);
    }
}
