using System;
using System.Threading.Tasks;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Defines the contract for managing monitor agent registrations.
    /// </summary>
    public interface IAgentRegistrationsRepository
    {
        /// <summary>
        /// Inserts a new monitor agent registration or updates an existing one based on the unique identifier.
        /// </summary>
        /// <param name="uniqueId">The unique identifier of the agent.</param>
        /// <param name="name">The agent name.</param>
        /// <param name="description">Optional description for the agent.</param>
        /// <param name="serviceUrl">Service URL the agent exposes.</param>
        /// <param name="pollingInterval">Polling interval in seconds supported by the agent.</param>
        /// <param name="authenticationEnabled">True if agent authentication is enabled.</param>
        /// <param name="authenticationKey">The shared secret used by the portal to authenticate with the agent.</param>
        /// <param name="installationPath">Optional installation path reported by the agent.</param>
        /// <param name="correlationId">Correlation identifier for tracing.</param>
        /// <returns>The result of the upsert.</returns>
        Task<AgentRegistrationUpsertResult> UpsertByUniqueIdAsync(Guid uniqueId, string name, string description, string serviceUrl, int pollingInterval, bool authenticationEnabled, string authenticationKey, string installationPath, Guid correlationId);

        /// <summary>
        /// Retrieves a monitor agent registration by unique identifier.
        /// </summary>
        /// <param name="uniqueId">The unique identifier of the agent.</param>
        /// <returns>The monitor agent or null when not found.</returns>
        Task<MonitorAgent> SelectByUniqueIdAsync(Guid uniqueId);

        Task LogAuditAsync(string auditText, Guid correlationId, double duration);
    }
}
