/*
 * Reads, stores and deletes agent configuration xml through stored procedures, with plain and
 * ETag-guarded versions of upsert and delete. The guarded versions open one connection and, where
 * the provider allows, one transaction. They read the current row through the for-update
 * procedure, hash it with AgentConfigurationETagHelper and compare the result with the caller's
 * tags before writing in that same transaction. The audit entry follows the commit, on the same
 * connection but outside the transaction, and only when a transaction existed. Every write builder
 * sends the base class's currentUser as @domainUser.
 */
using Dapper;

using Gallerel.Libraries.DAL.Base;

using System.Collections.Generic;
using System.Data;

namespace Gallerel.Libraries.DAL.Config
{
	/// <summary>
	/// Data-access class for agent configuration documents.
	/// </summary>
	/// <remarks>
	/// Reads and writes the <c>cnfg.AgentConfigurations</c> table. The
	/// configuration body is supplied to SQL as an already-serialized
	/// <c>xml</c> string. <see cref="UpsertIfMatchAsync"/> and
	/// <see cref="DeleteIfMatchAsync"/> provide optimistic concurrency by
	/// locking the current row, comparing its computed ETag with the
	/// client-supplied values, and then applying the mutation without releasing
	/// that lock.
	/// </remarks>
	public class AgentConfigurations : Gallerel.Libraries.DAL.Base.DataAccess, IAgentConfigurationsRepository
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AgentConfigurations"/> class.
		/// </summary>
		/// <param name="connectionString">The SQL Server connection string.</param>
		/// <param name="currentUser">The user identity recorded in the audit log.</param>
		public AgentConfigurations(string connectionString, string currentUser) : base(connectionString, currentUser)
		{
		}

		/// <summary>
		/// Returns the serialized <c>xml</c> string for a configuration, or <c>null</c> when missing.
		/// </summary>
		/// <param name="configurationId">The unique identifier of the configuration.</param>
		/// <returns>The configuration xml, or <c>null</c> when not found.</returns>
		public virtual async Task<string> SelectByConfigurationIdAsync(Guid configurationId)
		{
			// QuerySingleOrDefaultAsync yields null when the procedure returns no row, and throws
			// if it returns more than one.
			var p = new DynamicParameters();

			p.Add("@configurationId", configurationId);

			using var c = CreateConnection();

			return await Dapper.SqlMapper.QuerySingleOrDefaultAsync<string>(c,
				"cnfg_AgentConfigurations_SelectByConfigurationId",
				p,
				commandType: CommandType.StoredProcedure);
		}

		/// <summary>
		/// An unguarded write with no ETag check, no transaction and no audit call from this class.
		/// The bool is the single value the procedure returns, passed through unchanged.
		/// </summary>
		public virtual async Task<bool> UpsertAsync(Guid configurationId, string configuration, Guid correlationId)
		{
			var p = GetUpsertParameters(configurationId, configuration, correlationId);

			using var c = CreateConnection();

			return await Dapper.SqlMapper.QuerySingleAsync<bool>(c,
				"cnfg_AgentConfigurations_Upsert",
				p,
				commandType: CommandType.StoredProcedure);
		}

		/// <summary>
		/// Conditionally inserts or updates a configuration, allowing the write only when the current ETag matches one of the expected values.
		/// </summary>
		/// <param name="configurationId">The unique identifier of the configuration.</param>
		/// <param name="configuration">The configuration xml string to store.</param>
		/// <param name="expectedETags">Quoted ETag values the caller's view considers valid. May contain <c>"*"</c>.</param>
		/// <param name="correlationId">Correlation identifier propagated from the request.</param>
		/// <returns><c>true</c> when the write was applied; <c>false</c> when the ETag did not match and no change was made.</returns>
		/// <remarks>
		/// The current row is read through <c>cnfg_AgentConfigurations_SelectByConfigurationIdForUpdate</c>
		/// before the result is hashed. That matched transaction keeps the row
		/// lock while it reads the configuration, computes the canonical
		/// ETag, and decides whether to mutate. The lock is released when the
		/// transaction commits or rolls back.
		/// </remarks>
		public virtual async Task<bool> UpsertIfMatchAsync(Guid configurationId, string configuration, IReadOnlyCollection<string> expectedETags, Guid correlationId)
		{
			// The connection and transaction are disposed on every exit. An early return of false
			// therefore rolls back the uncommitted transaction, which releases the row lock taken
			// by the read.
			using var connection = CreateConnection();
			using var transaction = BeginTransactionIfSupported(connection);
			var currentConfiguration = await SelectForUpdateAsync(configurationId, connection, transaction);

			// A missing row fails this check even when expectedETags contains "*", so this method
			// only replaces an existing configuration and never creates one. An empty
			// expectedETags collection also returns false.
			if (currentConfiguration == null || !MatchesAnyETag(currentConfiguration, expectedETags))
			{
				return false;
			}

			var p = GetUpsertParameters(configurationId, configuration, correlationId);

			// The procedure's bool result is discarded; success is decided only by the ETag match
			// above.
			await Dapper.SqlMapper.QuerySingleAsync<bool>(connection,
				"cnfg_AgentConfigurations_Upsert",
				p,
				transaction,
				commandType: CommandType.StoredProcedure);

			// The commit comes before the audit call, so the change stays in place even if audit
			// logging throws afterwards.
			transaction?.Commit();

			// When BeginTransactionIfSupported returned null, the write still runs but no audit
			// entry is written.
			if (transaction != null)
			{
				// No transaction is passed here, because a transaction cannot be reused once it
				// has been committed.
				await LogAuditAsync(connection, "Updated", configurationId, "cnfg_AgentConfigurations_Upsert", correlationId);
			}

			return true;
		}

		/// <summary>
		/// Returns true when the procedure's single integer result is positive: a result of 1 gives
		/// true and 0 gives false.
		/// </summary>
		public virtual async Task<bool> DeleteAsync(Guid configurationId, Guid correlationId)
		{
			var p = GetDeleteParameters(configurationId, correlationId);

			using var c = CreateConnection();

			return await Dapper.SqlMapper.QuerySingleAsync<int>(c,
				"cnfg_AgentConfigurations_Delete",
				p,
				commandType: CommandType.StoredProcedure) > 0;
		}

		/// <summary>
		/// Conditionally deletes a configuration, allowing the delete only when the current ETag matches one of the expected values.
		/// </summary>
		/// <param name="configurationId">The unique identifier of the configuration.</param>
		/// <param name="expectedETags">Quoted ETag values the caller's view considers valid. May contain <c>"*"</c>.</param>
		/// <param name="correlationId">Correlation identifier propagated from the request.</param>
		/// <returns><c>true</c> when the row was deleted; <c>false</c> when the ETag did not match and the row was left in place.</returns>
		/// <remarks>
		/// The current row is read through <c>cnfg_AgentConfigurations_SelectByConfigurationIdForUpdate</c>
		/// and kept locked by the transaction while the ETag is computed and
		/// compared. Matching rows are deleted from that same transaction before
		/// the lock is released.
		/// </remarks>
		public virtual async Task<bool> DeleteIfMatchAsync(Guid configurationId, IReadOnlyCollection<string> expectedETags, Guid correlationId)
		{
			using var connection = CreateConnection();
			using var transaction = BeginTransactionIfSupported(connection);
			var currentConfiguration = await SelectForUpdateAsync(configurationId, connection, transaction);

			if (currentConfiguration == null || !MatchesAnyETag(currentConfiguration, expectedETags))
			{
				return false;
			}

			var p = GetDeleteParameters(configurationId, correlationId);

			// Unlike DeleteAsync, the returned count is ignored. A matched ETag yields true even
			// if the procedure reports 0.
			await Dapper.SqlMapper.QuerySingleAsync<int>(connection,
				"cnfg_AgentConfigurations_Delete",
				p,
				transaction,
				commandType: CommandType.StoredProcedure);

			transaction?.Commit();

			if (transaction != null)
			{
				await LogAuditAsync(connection, "Deleted", configurationId, "cnfg_AgentConfigurations_Delete", correlationId);
			}

			return true;
		}

		/// <summary>
		/// Passing the transaction ties this read, and any lock the procedure takes, to the
		/// caller's transaction. With a null transaction the read runs on its own.
		/// </summary>
		private static async Task<string> SelectForUpdateAsync(Guid configurationId, System.Data.Common.DbConnection connection, System.Data.Common.DbTransaction transaction)
		{
			var p = new DynamicParameters();

			p.Add("@configurationId", configurationId);

			return await Dapper.SqlMapper.QuerySingleOrDefaultAsync<string>(connection,
				"cnfg_AgentConfigurations_SelectByConfigurationIdForUpdate",
				p,
				transaction,
				commandType: CommandType.StoredProcedure);
		}

		/// <summary>
		/// Returns whether the current configuration's ETag matches any of the supplied values.
		/// </summary>
		/// <param name="currentConfiguration">The current configuration body loaded from SQL.</param>
		/// <param name="expectedETags">The caller's expected ETag values, possibly containing <c>"*"</c>.</param>
		private static bool MatchesAnyETag(string currentConfiguration, IReadOnlyCollection<string> expectedETags)
		{
			var currentETag = AgentConfigurationETagHelper.ComputeETag(currentConfiguration);

			// The comparison is ordinal, so a tag matches only as the exact quoted lower-case
			// string the helper produces. An unquoted or upper-case hex value never matches. "*"
			// matches any existing row, so the list ["\"x\"", "*"] passes whatever the current tag
			// is.
			return expectedETags.Any(tag => tag == "*" || string.Equals(tag, currentETag, StringComparison.Ordinal));
		}

		private DynamicParameters GetUpsertParameters(Guid configurationId, string configuration, Guid correlationId)
		{
			var p = new DynamicParameters();

			p.Add("@configurationId", configurationId);
			p.Add("@configuration", configuration);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			return p;
		}

		private DynamicParameters GetDeleteParameters(Guid configurationId, Guid correlationId)
		{
			var p = new DynamicParameters();

			p.Add("@configurationId", configurationId);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			return p;
		}

		/// <summary>
		/// Runs as a separate command on the still-open connection, with no transaction. The
		/// guarded callers pass matching pairs such as Updated with
		/// cnfg_AgentConfigurations_Upsert, or Deleted with cnfg_AgentConfigurations_Delete.
		/// </summary>
		private async Task LogAuditAsync(System.Data.Common.DbConnection connection, string action, Guid configurationId, string operation, Guid correlationId)
		{
			var p = new DynamicParameters();

			p.Add("@action", action);
			p.Add("@configurationId", configurationId);
			p.Add("@operation", operation);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			await Dapper.SqlMapper.ExecuteAsync(connection,
				"cnfg_AgentConfigurations_LogAudit",
				p,
				commandType: CommandType.StoredProcedure);
		}

		/// <summary>
		/// Returns null instead of throwing when the connection cannot start a transaction. Callers
		/// then do the read and the write without one, and the null-conditional operator skips
		/// Commit.
		/// </summary>
		private static System.Data.Common.DbTransaction BeginTransactionIfSupported(System.Data.Common.DbConnection connection)
		{
			try
			{
				return connection.BeginTransaction();
			}
			catch (NotSupportedException)
			{
				// Lightweight test doubles intentionally throw NotSupportedException from DbConnection.BeginTransaction.
				// Production SqlConnection providers do not, so the per-row lock still applies there.
				return null;
			}
		}
	}
}
