using System;
using System.Collections.Generic;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Manages persisted auto-healing state and remediation attempts.
    /// </summary>
    /// <seealso cref="BaseManager" />
    public class AutoHealingManager : BaseManager
    {
        private readonly AutoHealings autoHealingContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoHealingManager" /> class.
        /// </summary>
        /// <param name="connectionString">The configuration database connection string.</param>
        /// <param name="domainUser">The current user.</param>
        public AutoHealingManager(string connectionString, string domainUser) : base(connectionString, domainUser)
        {
            autoHealingContext = new AutoHealings(_connectionString, _currentUser);
        }

        /// <summary>
        /// The auto-healing state filter of a list query, from comma-separated state numbers.
        /// </summary>
        public List<AutoHealingState> GetAutoHealingStates(string autoHealingStates)
        {
            return ParseIdList(autoHealingStates)?.ConvertAll(state => (AutoHealingState)state) ?? new List<AutoHealingState>();
        }

        /// <summary>
        /// Updates an auto-healing row.
        /// </summary>
        /// <param name="autoHealing">The auto-healing row.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>The auto-healing row with the new row version.</returns>
        public virtual AutoHealing Update(AutoHealing autoHealing, Guid correlationId)
        {
            // The returned row carries the new row version; callers must use it for the next
            // update instead of the instance they passed in.
            return autoHealingContext.Update(autoHealing, GetGuid(correlationId));
        }

        /// <summary>
        /// Updates state and increments the attempt counter.
        /// </summary>
        /// <param name="autoHealing">The auto-healing row.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>The auto-healing row with the incremented attempt count.</returns>
        public virtual AutoHealing Attempt(AutoHealing autoHealing, Guid correlationId)
        {
            // Use the returned row afterwards, since it holds the incremented attempt count.
            return autoHealingContext.Attempt(autoHealing, GetGuid(correlationId));
        }

        /// <summary>
        /// Counts current resource monitors with latest status data available for self-healing evaluation.
        /// </summary>
        /// <param name="includeDeleted">Whether deleted resource monitors should be included.</param>
        /// <param name="filter">The search text.</param>
        /// <param name="statusCodes">The status codes.</param>
        /// <param name="monitorAgentIds">The monitor agent identifiers.</param>
        /// <param name="categoryIds">The category identifiers.</param>
        /// <param name="applicationIds">The application identifiers.</param>
        /// <param name="autoHealingStates">The self-healing states.</param>
        /// <param name="monitorViewIds">The monitor view identifiers.</param>
        /// <returns>The matched resource monitor count.</returns>
        public int CountByResource(
            bool includeDeleted = false,
            string filter = "",
            List<MonitorStatusCode> statusCodes = null,
            List<int> monitorAgentIds = null,
            List<int> categoryIds = null,
            List<int> applicationIds = null,
            List<AutoHealingState> autoHealingStates = null,
            List<int> monitorViewIds = null)
        {
            // Null filter lists are passed through unchanged to the data layer.
            return autoHealingContext.CountByResource(
                includeDeleted,
                filter,
                statusCodes,
                monitorAgentIds,
                categoryIds,
                applicationIds,
                autoHealingStates,
                monitorViewIds);
        }
    }
}
