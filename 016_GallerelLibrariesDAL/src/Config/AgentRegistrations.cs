/*
 * Records monitoring agents that register themselves and audits the outcome, each operation
 * through its own stored procedure and its own connection. The upsert keys the agent on its unique
 * id and maps the procedure's single result row by column name onto AgentRegistrationUpsertResult.
 * The flags on that result tell an insert, an update and a name conflict apart. The audit write is
 * a separate call, not part of the upsert's command, and it runs with a shorter command timeout.
 */
using Dapper;

using Gallerel.Libraries.DAL.Base;

using System.Data;

namespace Gallerel.Libraries.DAL.Config
{
	/// <summary>
	/// SQL-backed repository for Monitor Agent self-registration.
	/// </summary>
	public class AgentRegistrations : DataAccess, IAgentRegistrationsRepository
	{
		/// <summary>
		/// Shorter audit command timeout so a hung connection cannot stall the registration response indefinitely.
		/// </summary>
		private const int AuditCommandTimeoutSeconds = 15;
		/// <summary>
		/// Initializes a new instance of the <see cref="AgentRegistrations"/> class.
		/// </summary>
		/// <param name="connectionString">SQL Server connection string.</param>
		/// <param name="currentUser">Current domain user recorded by stored procedures.</param>
		public AgentRegistrations(string connectionString, string currentUser) : base(connectionString, currentUser)
		{
		}

		/// <summary>
		/// Upserts the Agent row by <paramref name="uniqueId"/>.
		/// </summary>
		public virtual async Task<AgentRegistrationUpsertResult> UpsertByUniqueIdAsync(
			Guid uniqueId,
			string name,
			string description,
			string serviceUrl,
			int pollingInterval,
			bool authenticationEnabled,
			string authenticationKey,
			string installationPath,
			System.Guid correlationId)
		{
			// Parameter names, including the @serviceURL spelling, must match the procedure's
			// parameter names exactly. currentUser from the base class is added as @domainUser.
			var p = new DynamicParameters();
			p.Add("@uniqueId", uniqueId);
			p.Add("@name", name);
			p.Add("@description", description);
			p.Add("@serviceURL", serviceUrl);
			p.Add("@pollingInterval", pollingInterval);
			p.Add("@authenticationEnabled", authenticationEnabled);
			p.Add("@authenticationKey", authenticationKey);
			p.Add("@installationPath", installationPath);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			using var c = CreateConnection();

			// QuerySingleAsync throws if the procedure returns no row or more than one. Every
			// outcome, including a name conflict, must therefore come back as exactly one row,
			// whose columns fill the result's properties by name.
			return await Dapper.SqlMapper.QuerySingleAsync<AgentRegistrationUpsertResult>(c,
			                                                                              "cnfg_MonitorAgents_UpsertByUniqueId",
			                                                                              p,
			                                                                              commandType: CommandType.StoredProcedure);
		}

		/// <summary>
		/// Writes an audit log entry describing the registration outcome.
		/// </summary>
		/// <param name="auditText">Human-readable audit payload.</param>
		/// <param name="correlationId">Correlation identifier propagated from the request.</param>
		/// <param name="duration">Request handler duration in milliseconds.</param>
		public virtual async Task LogAuditAsync(string auditText, System.Guid correlationId, double duration)
		{
			// The duration is sent as the given double, in milliseconds, without rounding.
			var p = new DynamicParameters();
			p.Add("@auditText", auditText);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);
			p.Add("@duration", duration);

			using var c = CreateConnection();

			// Only this command carries the 15-second timeout; the upsert uses the provider's
			// default command timeout.
			await Dapper.SqlMapper.ExecuteAsync(c,
			                                    "cnfg_MonitorAgents_LogRegistrationAudit",
			                                    p,
			                                    commandTimeout: AuditCommandTimeoutSeconds,
			                                    commandType: CommandType.StoredProcedure);
		}

		public virtual async Task<Gallerel.Libraries.Model.Config.MonitorAgent?> SelectByUniqueIdAsync(Guid uniqueId)
		{
			var parameters = new DynamicParameters();
			parameters.Add("@uniqueId", uniqueId);

			using var connection = this.CreateConnection();
			// Returns null when no agent has this uniqueId, and throws if more than one row is
			// returned.
			return await connection.QuerySingleOrDefaultAsync<Gallerel.Libraries.Model.Config.MonitorAgent>(
				"cnfg_MonitorAgents_SelectByUniqueId",
				parameters,
				commandType: System.Data.CommandType.StoredProcedure);
		}
	}

	/// <summary>
	/// Outcome of a registration upsert.
	/// </summary>
	public sealed class AgentRegistrationUpsertResult
	{
		/// <summary>
		/// Gets or sets the newly inserted MonitorAgent id, or <c>null</c> when the row was an update or a name conflict.
		/// </summary>
		public int? MonitorAgentId { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether a new row was inserted (201) or an existing row updated (200).
		/// </summary>
		public bool Inserted { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the upsert was rejected due to a name uniqueness violation (409).
		/// </summary>
		public bool NameConflict { get; set; }

		/// <summary>
		/// Gets or sets the audit payload written to the audit log.
		/// </summary>
		public string AuditText { get; set; }
	}
}
