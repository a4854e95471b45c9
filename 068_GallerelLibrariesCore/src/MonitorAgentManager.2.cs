using System.Collections.Generic;
using System.Text.Json;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

#pragma warning disable IDE0079
#pragma warning disable S1451

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Responsible for managing MonitorAgents.
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.Core.Interfaces.BaseManager" />
    public class MonitorAgentManager : BaseManager
    {
        private readonly MonitorAgents monitorAgentContext;

        public MonitorAgentManager(string connectionString, string domainUser) : base(connectionString, domainUser)
        {
            this.monitorAgentContext = new MonitorAgents(connectionString, domainUser);
        }

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <returns></returns>
        public List<MonitorAgent> GetAll()
        {
            return this.monitorAgentContext.SelectAll(includeDeleted: true);
        }

        /// <summary>
        /// Gets all active.
        /// </summary>
        /// <returns></returns>
        public List<MonitorAgent> GetAllActive()
        {
            return this.monitorAgentContext.SelectAll(includeDeleted: false);
        }

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="agentType"></param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="numberOfItems"></param>
        /// <returns></returns>
        public List<MonitorAgent> GetAll(int numberOfItems, int page, string filter = "", string? agentType = "", bool basicModel = false, string? orderBy = null)
        {
            return this.monitorAgentContext.SelectAll(true, numberOfItems, page, filter, agentType, basicModel, orderBy);
        }

        /// <summary>
        /// Gets all active.
        /// </summary>
        /// <param name="numberOfItems"></param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="agentType"></param>
        /// <param name="basicModel">If true, returns basic agent info without configuration payload and endpoint URL.</param>
        /// <param name="orderBy">The order by.</param>
        /// <returns></returns>
        public List<MonitorAgent> GetAllActive(int numberOfItems, int page, string filter = "", string? agentType = "", bool basicModel = false, string? orderBy = null)
        {
            return this.monitorAgentContext.SelectAll(false, numberOfItems, page, filter, agentType, basicModel, orderBy);
        }

        /// <summary>
        /// Counts all.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="agentType"></param>
        /// <returns></returns>
        public int CountAll(string filter = "", string? agentType = "")
        {
            return this.monitorAgentContext.CountAll(true, filter, agentType);
        }

        /// <summary>
        /// Counts all active.
        /// </summary>
        /// <param name="filter">The filter.</param>
        /// <param name="agentType"></param>
        /// <returns></returns>
        public int CountAllActive(string filter = "", string? agentType = "")
        {
            return this.monitorAgentContext.CountAll(false, filter, agentType);
        }

        /// <summary>
        /// Gets a MonitorAgent instance by Id.
        /// </summary>
        /// <param name="monitorAgentId">The monitor agent identifier.</param>
        /// <param name="basicModel">If true, returns basic agent info without configuration payload and endpoint URL.</param>
        /// <returns>MonitorAgent.</returns>
        public MonitorAgent GetById(int monitorAgentId, bool basicModel = false)
        {
            var monitorAgent = this.monitorAgentContext.SelectById(monitorAgentId, basicModel);

            return monitorAgent;
        }

        /// <summary>
        /// Marked obsolete with error set, so any call site fails to compile; kept only as a
        /// pointer to GetById.
        /// </summary>
        [Obsolete("Use GetById(monitorAgentId, basicModel) instead", true)]
        public MonitorAgent GetByKey(int key, bool basicModel = false)
        {
            return this.monitorAgentContext.SelectById(key, basicModel);
        }

        /// <summary>
        /// Gets a MonitorAgent instance by name.
        /// </summary>
        /// <param name="name">The monitor agent name.</param>
        /// <returns>MonitorAgent.</returns>
        public MonitorAgent GetByName(string name)
        {
            var monitorAgent = this.monitorAgentContext.SelectByName(name);

            return monitorAgent;
        }

        /// <summary>
        /// Gets all MonitorAgents by MonitorViewId.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="orderBy">The order by.</param>
        ///  <param name="numberOfItems"></param>
        ///  <param name="messageViewId"></param>
        /// <returns>MonitorAgents IList.</returns>
        public IList<MonitorAgent> GetAllByMessageViewId(int messageViewId, int numberOfItems, int page, string filter = "", string? orderBy = null)
        {
            return this.monitorAgentContext.SelectAllByMonitorViewId(messageViewId, numberOfItems, page, filter, orderBy);
        }

        /// <summary>
        /// Counts all by MonitorViewId.
        /// </summary>
        /// <param name="filter">The filter.</param>
        ///  <param name="messageViewId"></param>
        /// <returns>int.</returns>
        public int CountAllByMessageViewId(int messageViewId, string filter = "")
        {
            return this.monitorAgentContext.CountAllByMonitorViewId(messageViewId, filter);
        }

        /// <summary>
        /// Saves the specified monitor agent.
        /// </summary>
        /// <param name="source">The monitor agent.</param>
        /// <param name="correlationId">The Guid to track log messages.</param>
        /// <returns>MonitorAgent.</returns>
        public virtual MonitorAgent Save(MonitorAgent source, Guid correlationId)
        {
            // An agent with a MonitorAgentId is updated; one without is inserted, and the stored
            // agent is returned in both cases.
            if (source.MonitorAgentId.HasValue)
            {
                return this.monitorAgentContext.Update(source, GetGuid(correlationId));
            }

            return this.monitorAgentContext.Insert(source, GetGuid(correlationId));
        }

        /// <summary>
        /// Deletes the specified monitor agent.
        /// </summary>
        /// <param name="source">The monitor agent.</param>
        /// <param name="correlationId">The Guid to track log messages.</param>
        public virtual void Delete(MonitorAgent source, Guid correlationId)
        {
            // Requires the agent to already carry an id; an unsaved agent fails here before the
            // database is touched.
            this.monitorAgentContext.Delete(source.MonitorAgentId!.Value, GetGuid(correlationId));
        }

        /// <summary>
        /// Deletes the specified monitor agent identifier.
        /// </summary>
        /// <param name="monitorAgentId">The monitor agent identifier.</param>
        /// <param name="correlationId">The Guid to track log messages.</param>
        public void Delete(int monitorAgentId, Guid correlationId)
        {
            this.monitorAgentContext.Delete(monitorAgentId, GetGuid(correlationId));
        }

        /// <summary>
        /// Restores the monitor agent.
        /// </summary>
        /// <param name="monitorAgentId">The monitor agent identifier.</param>
        /// <param name="correlationId">The Guid to track log messages.</param>
        public void Restore(int monitorAgentId, Guid correlationId)
        {
            this.monitorAgentContext.Restore(monitorAgentId, GetGuid(correlationId));
        }

        /// <summary>
        /// Sent the alive (ping / pong ) status flag ever xx s.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="aliveState"></param>
        public DateTime AliveStatus(MonitorAgent source, bool aliveState)
        {
            // The same UTC timestamp is stored and returned, so the caller can compare it with
            // what was persisted.
            var pingDateTime = DateTime.UtcNow;

            // Stores the alive flag together with the ping time for this agent.
            this.monitorAgentContext.UpdatePing(source.MonitorAgentId!.Value, aliveState, pingDateTime);

            return pingDateTime;
        }

        public void SaveLogText(MonitorAgent source, string logText)
        {
            this.monitorAgentContext.UpdateLogText(source.MonitorAgentId!.Value, logText);
        }

        /// <summary>
        /// Saves through the sync-specific update path, unlike Save, which chooses between insert
        /// and update.
        /// </summary>
        public MonitorAgent SaveSync(MonitorAgent source, Guid correlationId)
        {
            return this.monitorAgentContext.UpdateSync(source, GetGuid(correlationId));
        }

        /// <summary>
        /// Checks if the Monitor Agent name is available in the database.
        /// </summary>
        /// <param name="sourceName"></param>
        /// <returns></returns>
        public bool IsNameAvailable(string sourceName)
        {
            // Is name in use?
            var monitorAgent = this.monitorAgentContext.SelectByName(sourceName);

            // Any existing agent with this name makes the name unavailable, whatever its state.
            if (monitorAgent is not null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets all by service Ids or contract Ids.
        /// </summary>
        /// <param name="serviceIds">The service ids.</param>
        /// <param name="contractIds">The contract ids.</param>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>List&lt;MonitorAgent&gt;.</returns>
        public List<MonitorAgent> GetAllByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter = "")
        {
            // Defaults of -1 for numberOfItems and page are passed through unchanged to the query.
            return this.monitorAgentContext.SelectByServiceIdsOrContractIds(serviceIds, contractIds, numberOfItems, page, filter);
        }

        /// <summary>
        /// Selects lightweight Monitor Agent entities by their Ids.
        /// </summary>
        /// <param name="monitorAgentIds"></param>
        /// <param name="includeDeleted"></param>
        /// <returns></returns>
        public List<MonitorAgent> GetLightByMonitorAgentIds(List<int> monitorAgentIds, bool includeDeleted)
        {
            return this.monitorAgentContext.SelectLightByMonitorAgentIds(monitorAgentIds, includeDeleted);
        }
    }
}
