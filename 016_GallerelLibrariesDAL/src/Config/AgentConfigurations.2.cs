/*
 * Stores agent configuration text by configuration id and supports optimistic concurrency through
 * ETags. An ETag is a quoted SHA-256 hex digest of the stored text, computed by
 * AgentConfigurationETagHelper. The conditional methods first read the current row with a
 * for-update procedure, inside a transaction when the connection allows one. They compare that
 * row's ETag with the caller's list and only then run the same upsert or delete procedure that the
 * unconditional methods use. Every write passes the current user and a correlation id to its
 * procedure.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

using Dapper;

using Gallerel.Libraries.DAL.Base;

#pragma warning disable CS1591

namespace Gallerel.Libraries.DAL.Config;

public static class AgentConfigurationETagHelper
{
    /// <summary>
    /// Hashes the UTF-8 bytes of configuration with SHA-256 and wraps the lowercase hex in double
    /// quotes. The result is always 66 characters: 64 hex digits plus two quotes, and identical
    /// text always yields the identical ETag.
    /// </summary>
    public static string ComputeETag(string configuration)
    {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(configuration));
        return "\"" + Convert.ToHexStringLower(hash) + "\"";
    }
}

/// <summary>
/// Deals with agent configurations.
/// </summary>
public class AgentConfigurations : DataAccess, IAgentConfigurationsRepository
{
    /// <summary>
    /// Initializes a new instance of the <see cref="AgentConfigurations"/> class.
    /// </summary>
    /// <param name="connectionString">Connectionstring for ADO.Net connection.</param>
    /// <param name="currentUser">User identifier.</param>
    public AgentConfigurations(string connectionString, string currentUser)
        : base(connectionString, currentUser)
    {
    }

    public virtual async Task<string?> SelectByConfigurationIdAsync(Guid configurationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@configurationId", configurationId);

        using var connection = this.CreateConnection();
        return await connection.QuerySingleOrDefaultAsync<string>(
            "cnfg_AgentConfigurations_SelectByConfigurationId",
            parameters,
            commandType: System.Data.CommandType.StoredProcedure);
    }

    public virtual async Task<bool> UpsertAsync(Guid configurationId, string configuration, Guid correlationId)
    {
        var parameters = GetUpsertParameters(configurationId, configuration, correlationId);

        using var connection = this.CreateConnection();
        // Returns the single boolean row the upsert procedure selects; QuerySingleAsync throws if
        // the procedure returns no row or more than one.
        return await connection.QuerySingleAsync<bool>(
            "cnfg_AgentConfigurations_Upsert",
            parameters,
            commandType: System.Data.CommandType.StoredProcedure);
    }

    /// <summary>
    /// Returns false when no row exists for configurationId or when no entry of expectedETags
    /// matches the stored text. An empty expectedETags therefore never matches, and "*" matches any
    /// existing row but cannot create a missing one.
    /// </summary>
    public virtual async Task<bool> UpsertIfMatchAsync(
        Guid configurationId,
        string configuration,
        IReadOnlyCollection<string> expectedETags,
        Guid correlationId)
    {
        using var connection = this.CreateConnection();
        // The for-update read and the later write share this transaction, so the check and the
        // write commit together. If BeginTransaction throws NotSupportedException, transaction is
        // null and both steps run without one.
        using var transaction = BeginTransactionIfSupported(connection);
        var currentConfiguration = await SelectForUpdateAsync(configurationId, connection, transaction);

        if (currentConfiguration is null ||
            !MatchesAnyETag(currentConfiguration, expectedETags))
        {
            // Returning here disposes the transaction without committing it.
            return false;
        }

        var parameters = GetUpsertParameters(configurationId, configuration, correlationId);
        await connection.QuerySingleAsync<bool>(
            "cnfg_AgentConfigurations_Upsert",
            parameters,
            transaction,
            commandType: System.Data.CommandType.StoredProcedure);
        // The upsert's boolean result is not inspected; once the ETag check passes, the method
        // returns true unless a call throws.
        transaction?.Commit();

        // The audit entry is written only when a transaction was used, and it runs after the
        // commit without the transaction.
        if (transaction is not null)
        {
            await LogAuditAsync(connection, "Updated", configurationId, "cnfg_AgentConfigurations_Upsert", correlationId);
        }

        return true;
    }

    public virtual async Task<bool> DeleteAsync(Guid configurationId, Guid correlationId)
    {
        var parameters = GetDeleteParameters(configurationId, correlationId);

        using var connection = this.CreateConnection();
        // The procedure's single integer result is compared with zero, so 0 gives false and any
        // positive value gives true.
        return await connection.QuerySingleAsync<int>(
            "cnfg_AgentConfigurations_Delete",
            parameters,
            commandType: System.Data.CommandType.StoredProcedure) > 0;
    }

    public virtual async Task<bool> DeleteIfMatchAsync(
        Guid configurationId,
        IReadOnlyCollection<string> expectedETags,
        Guid correlationId)
    {
        using var connection = this.CreateConnection();
        using var transaction = BeginTransactionIfSupported(connection);
        var currentConfiguration = await SelectForUpdateAsync(configurationId, connection, transaction);

        if (currentConfiguration is null ||
            !MatchesAnyETag(currentConfiguration, expectedETags))
        {
            return false;
        }

        var parameters = GetDeleteParameters(configurationId, correlationId);
        await connection.QuerySingleAsync<int>(
            "cnfg_AgentConfigurations_Delete",
            parameters,
            transaction,
            commandType: System.Data.CommandType.StoredProcedure);
        transaction?.Commit();

        if (transaction is not null)
        {
            await LogAuditAsync(connection, "Deleted", configurationId, "cnfg_AgentConfigurations_Delete", correlationId);
        }

        return true;
    }

    private static async Task<string?> SelectForUpdateAsync(Guid configurationId, DbConnection connection, DbTransaction? transaction)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@configurationId", configurationId);

        return await connection.QuerySingleOrDefaultAsync<string>(
            "cnfg_AgentConfigurations_SelectByConfigurationIdForUpdate",
            parameters,
            transaction,
            commandType: System.Data.CommandType.StoredProcedure);
    }

    /// <summary>
    /// The comparison is ordinal and exact, so a tag matches only as the quoted lowercase digest;
    /// the same digest without quotes or in uppercase does not match.
    /// </summary>
    private static bool MatchesAnyETag(string currentConfiguration, IReadOnlyCollection<string> expectedETags)
    {
        var currentETag = AgentConfigurationETagHelper.ComputeETag(currentConfiguration);
        return expectedETags.Any(tag => tag == "*" || string.Equals(tag, currentETag, StringComparison.Ordinal));
    }

    private DynamicParameters GetUpsertParameters(Guid configurationId, string configuration, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@configurationId", configurationId);
        parameters.Add("@configuration", configuration);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);
        return parameters;
    }

    private DynamicParameters GetDeleteParameters(Guid configurationId, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@configurationId", configurationId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);
        return parameters;
    }

    private async Task LogAuditAsync(
        DbConnection connection,
        string action,
        Guid configurationId,
        string operation,
        Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@action", action);
        parameters.Add("@configurationId", configurationId);
        parameters.Add("@operation", operation);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        await connection.ExecuteAsync(
            "cnfg_AgentConfigurations_LogAudit",
            parameters,
            commandType: System.Data.CommandType.StoredProcedure);
    }

    /// <summary>
    /// Only NotSupportedException counts as "no transaction support"; any other exception from
    /// BeginTransaction propagates to the caller.
    /// </summary>
    private static DbTransaction? BeginTransactionIfSupported(DbConnection connection)
    {
        try
        {
            return connection.BeginTransaction();
        }
        catch (NotSupportedException)
        {
            return null;
        }
    }
}
