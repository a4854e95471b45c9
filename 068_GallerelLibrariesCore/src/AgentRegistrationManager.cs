/*
 * Registers or re-registers a monitoring agent by its unique id in two stages. First the
 * repository upsert runs and commits inside its own transaction scope; only after that is an audit
 * entry written from the text the upsert returned. The audit write sits outside the scope, and its
 * failures are caught and logged as warnings, so the committed registration is still returned when
 * the audit fails. The repository can be passed in through the second constructor; the first
 * constructor builds the default AgentRegistrations data access.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Transactions;

using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.StaticLoggerFactory;

namespace Gallerel.Libraries.Core
{
	/// <summary>
	/// Agent Registration Manager. Handles the registration/re-registration of a Monitoring Agent from the Registration Tool: upserting the
	/// <c>MonitorAgent</c> and writing the correlated Log Audit row.
	///
	/// The upsert runs under a read-committed, async-flow transaction scope;
	/// the Log Audit row is written afterwards, outside that scope.
	/// 
	/// Log Audit failures do not block the registration: they are logged.
	/// </summary>
	public sealed class AgentRegistrationManager : BaseManager
	{
		private readonly IAgentRegistrationsRepository _repository;

		/// <summary>
		/// Initializes a new instance of the <see cref="AgentRegistrationManager"/> class.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="currentUser">The current user.</param>
		public AgentRegistrationManager(string connectionString, string currentUser)
			: this(new AgentRegistrations(connectionString, currentUser), connectionString, currentUser)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="AgentRegistrationManager"/> class.
		/// </summary>
		/// <param name="repository">The repository.</param>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="currentUser">The current user.</param>
		public AgentRegistrationManager(IAgentRegistrationsRepository repository, string connectionString,
			string currentUser)
			: base(connectionString, currentUser)
		{
			// A null repository fails at construction rather than at the first upsert.
			_repository = repository ?? throw new ArgumentNullException(nameof(repository));
		}

		/// <summary>
		/// Upserts the Monitoring Agent and writes the correlated Log Audit row (as an asynchronous operation).
		///
		/// The upsert runs under a read-committed, async-flow transaction scope.
		/// </summary>
		/// <param name="uniqueId">The Monitoring Agent UniqueId from the Agent config file.</param>
		/// <param name="name">Agent display name.</param>
		/// <param name="description">Agent description.</param>
		/// <param name="serviceUrl">Agent service URI.</param>
		/// <param name="pollingInterval">Polling interval in seconds.</param>
		/// <param name="authenticationEnabled">Whether authentication is enabled.</param>
		/// <param name="authenticationKey">API key when authentication is enabled, otherwise <c>null</c>.</param>
		/// <param name="installationPath">Installation path when supplied, otherwise <c>null</c>.</param>
		/// <param name="correlationId">The registration correlation id shared with the file logs.</param>
		/// <returns>The upsert result; its <c>AuditText</c> is then written as the Log Audit row.</returns>
		public async Task<AgentRegistrationUpsertResult> UpsertByUniqueIdAsync(Guid uniqueId, string name,
			string description, string serviceUrl, int pollingInterval, bool authenticationEnabled,
			string authenticationKey, string installationPath, Guid correlationId)
		{
			// Started before the transaction, so the elapsed milliseconds passed to LogAuditAsync
			// cover both the upsert and its commit.
			var stopwatch = Stopwatch.StartNew();

			AgentRegistrationUpsertResult result;

			using (var scope = TransactionScopeFactory.CreateReadCommittedAsyncFlow())
			{
				result = await _repository.UpsertByUniqueIdAsync(uniqueId, name, description, serviceUrl,
					pollingInterval, authenticationEnabled, authenticationKey, installationPath, correlationId);

				// Without Complete, the scope is not committed when it is disposed. If the upsert
				// throws, this step is skipped, the exception leaves the method and no audit row
				// is written.
				scope.Complete();
			}

			// A null AuditText skips the audit write entirely, and the result is returned as is.
			if (result.AuditText != null)
			{
				try
				{
					await _repository.LogAuditAsync(result.AuditText, correlationId,
						stopwatch.Elapsed.TotalMilliseconds);
				}
				catch (Exception ex)
				{
					// Every exception is caught here so that a failed audit write does not surface
					// as a failed registration, because the upsert is already committed at this
					// point.
					GallerelLoggerFactory.CreateLogger(typeof(AgentRegistrationManager))
						.LogWarning(ex, "The registration of Monitoring Agent {MonitorAgentId} is committed, but its Log Audit row could not be written (correlation id {CorrelationId}): {AuditText}",
							result.MonitorAgentId, correlationId, result.AuditText);
				}
			}

			return result;
		}
	}
}
