using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    /// Defines the contract for accessing agent configuration data.
    /// </summary>
    public interface IAgentConfigurationsRepository
    {
        /// <summary>
        /// Retrieves the stored configuration JSON for a given configuration ID, if present.
        /// </summary>
        Task<string> SelectByConfigurationIdAsync(System.Guid configurationId);

        /// <summary>
        /// Inserts or updates the configuration JSON for a given configuration ID.
        /// </summary>
        Task<bool> UpsertAsync(System.Guid configurationId, string configuration, System.Guid correlationId);

        /// <summary>
        /// Inserts or updates the configuration JSON only when the stored ETag value set still matches the caller's expectation.
        /// Pass at least one expected ETag value.
        /// </summary>
        Task<bool> UpsertIfMatchAsync(System.Guid configurationId, string configuration, IReadOnlyCollection<string> expectedETags, System.Guid correlationId);

        /// <summary>
        /// Deletes the configuration for a given configuration ID. Returns true when a row was deleted.
        /// </summary>
        Task<bool> DeleteAsync(System.Guid configurationId, System.Guid correlationId);

        /// <summary>
        /// Deletes the configuration only when the stored ETag value set still matches the caller's expectation.
        /// Returns true when a row was deleted.
        /// </summary>
        Task<bool> DeleteIfMatchAsync(System.Guid configurationId, IReadOnlyCollection<string> expectedETags, System.Guid correlationId);
    }
}
