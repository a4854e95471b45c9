/*
 * Exposes create, read, update, delete and restore operations for monitor agents by forwarding
 * each call to one MonitorAgents data context, which the constructor builds from the same
 * connection string and user it gives the base manager. Each paired method differs only in the
 * first flag it hands to SelectAll or CountAll: true in GetAll and CountAll, false in the Active
 * variants. A caller that pages with one must count with its partner so the total matches the
 * pages. Writes pass the correlation id through GetGuid before it reaches the data layer, and Save
 * calls EnsureTagsExist before it inserts or updates.
 */
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Handle MonitorAgents (CRUD) for the Admin UI (and maybe other apps in the future)
    /// </summary>
    public class MonitorAgentManager : BaseManager
    {
        // Handles SQL for MonitorAgent
        private readonly MonitorAgents monitorAgentContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="MonitorAgentManager"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="domainUser">The domain user executing queries.</param>
        public MonitorAgentManager(string connectionString, string domainUser)
            : base(connectionString, domainUser) =>
                // Handles SQL for MonitorAgent
                monitorAgentContext = new MonitorAgents(connectionString, domainUser);

        /// <summary>
        /// Gets all. Normal use
        /// </summary>
        /// <returns></returns>
        public List<MonitorAgent> GetAll() => monitorAgentContext.SelectAll(true);

        /// <summary>
        /// Gets all active.
        /// </summary>
        /// <returns></returns>
        public List<MonitorAgent> GetAllActive() => monitorAgentContext.SelectAll(false);

        /// <summary>
        /// Gets all. Used by paging
        /// </summary>
        /// <param name="numberOfItems">The searchResultItemsMonitorViewsPerPage items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="agentType">The agent type to filter by.</param>
        /// <param name="basicModel">if set to <c>true</c> [basic model]. Only Owner, IsDeleted, MonitorAgentId and Name, IsInactivated</param>
        /// <param name="orderBy">Order by clause for sorting results (e.g., "name", "created", "modified").</param>
        /// <param name="tagIds">Optional list of tag IDs to filter by.</param>
        /// <returns></returns>
        public List<MonitorAgent> GetAll(int numberOfItems, int page, string filter = "", string agentType = "", bool basicModel = false, string orderBy = null, List<int> tagIds = null)
            => monitorAgentContext.SelectAll(true, numberOfItems, page, filter, agentType, basicModel, orderBy, tagIds);

        /// <summary>
        /// Gets all active. Used by lazy table paging
        /// </summary>
        /// <param name="numberOfItems">The searchResultItemsMonitorViewsPerPage items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="agentType">The agent type to filter by.</param>
        /// <param name="basicModel">if set to <c>true</c> [basic model]. Only Owner, IsDeleted, MonitorAgentId and Name</param>
        /// <param name="orderBy">Order by clause for sorting results (e.g., "name", "created", "modified").</param>
        /// <param name="tagIds">Optional list of tag IDs to filter by.</param>
        /// <returns></returns>
        public List<MonitorAgent> GetAllActive(int numberOfItems, int page, string filter = "", string agentType = "", bool basicModel = false, string orderBy = null, List<int> tagIds = null)
            => monitorAgentContext.SelectAll(false, numberOfItems, page, filter, agentType, basicModel, orderBy, tagIds);

        /// <summary>
        /// Gets the number of MonitorAgents.
        /// </summary>
        /// <returns></returns>
        public int CountAll(string filter = "", string agentType = "", List<int> tagIds = null)
            => monitorAgentContext.CountAll(true, filter, agentType, tagIds);

        /// <summary>
        /// Counts all active MonitorAgents.
        /// </summary>
        /// <param name="filter">Filter text.</param>
        /// <param name="agentType">Agent type filter.</param>
        /// <param name="tagIds">Optional list of tag IDs to filter by.</param>
        /// <returns>Count of active MonitorAgents.</returns>
        public int CountAllActive(string filter = "", string agentType = "", List<int> tagIds = null)
            => monitorAgentContext.CountAll(false, filter, agentType, tagIds);

        /// <summary>
        /// Gets by MonitorAgentId (PK)
        /// </summary>
        /// <param name="monitorAgentId">The monitor agent id.</param>
        /// <param name="basicModel">if set to <c>true</c> load only basic information (MonitorAgentId, Name, CreatedBy, etc)</param>
        /// <param name="includeDeleted">false gives null for a deleted agent.</param>
        /// <param name="useCache">true keeps the read for 15 seconds.</param>
        /// <param name="shouldReturnAuthenticationKeyIfSetAndEnabled">false leaves the authentication key out.</param>
        /// <returns></returns>
        public MonitorAgent GetById(int monitorAgentId, bool basicModel = false, bool includeDeleted = true, bool useCache = false, bool shouldReturnAuthenticationKeyIfSetAndEnabled = true)
        {
            // A read that blanks the key is never cached, so cached agents keep theirs.
            var agent = useCache && shouldReturnAuthenticationKeyIfSetAndEnabled
                ? _cache.GetOrAdd($"MonitorAgentManager_GetById_{monitorAgentId}_{basicModel}", () => monitorAgentContext.SelectById(monitorAgentId, basicModel), DateTimeOffset.Now.AddSeconds(15))
                : monitorAgentContext.SelectById(monitorAgentId, basicModel);
            if (agent == null || (!includeDeleted && agent.IsDeleted))
                return null;
            if (!shouldReturnAuthenticationKeyIfSetAndEnabled)
                agent.AuthenticationKey = null;
            return agent;
        }

        /// <summary>
        /// Gets by MonitorAgentId (PK)
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="basicModel">if set to <c>true</c> [basic model]. Only Owner, IsDeleted, MonitorAgentId and Name</param>
        /// <returns></returns>
        [Obsolete("Use GetById(monitorAgentId, basicModel) instead", true)]
        public MonitorAgent GetByKey(int key, bool basicModel = false)
            => monitorAgentContext.SelectById(key, basicModel);

        /// <summary>
        /// Select by name on MonitorAgent.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>MonitorAgent</returns>
        public MonitorAgent GetByName(string name)
            => monitorAgentContext.SelectByName(name);

        /// <summary>
        /// Gets all by MonitorViewId using paging.
        /// </summary>
        /// <param name="messageViewId">The message view id.</param>
        /// <param name="numberOfItems">The searchResultItemsMonitorViewsPerPage items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="orderBy">Order by clause for sorting results (e.g., "name", "created", "modified").</param>
        /// <returns></returns>
        public IList<MonitorAgent> GetAllByMessageViewId(int messageViewId, int numberOfItems, int page, string filter = "", string orderBy = null)
            => monitorAgentContext.SelectAllByMonitorViewId(messageViewId, numberOfItems, page, filter, orderBy);

        /// <summary>
        /// Gets the number of MonitorAgents by message view id.
        /// </summary>
        /// <param name="messageViewId">The message view id.</param>
        /// <param name="filter">The filter T.</param>
        /// <returns></returns>
        public int CountAllByMessageViewId(int messageViewId, string filter = "")
            => monitorAgentContext.CountAllByMonitorViewId(messageViewId, filter);

        /// <summary>
        /// Saves the specified MonitorAgent
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="correlationId">The correlation id.</param>
        /// <returns></returns>
        public virtual MonitorAgent Save(MonitorAgent source, Guid correlationId)
        {
            // EnsureTagsExist runs first for both new and existing agents, so it always sees the
            // agent before either write below. GetGuid is called again for the write with the same
            // correlationId rather than its result being reused.
            EnsureTagsExist(source, GetGuid(correlationId));

            // Update MonitorAgent
            if (source.MonitorAgentId.HasValue)
            {
                // An agent that already carries a MonitorAgentId is treated as existing and
                // updated; a null id falls through to Insert. The caller gets back whatever the
                // data context returns, so it should use the returned agent rather than assume the
                // passed-in instance was changed.
                return monitorAgentContext.Update(source, GetGuid(correlationId));
            }

            // New MonitorAgent
            return monitorAgentContext.Insert(source, GetGuid(correlationId));
        }

        /// <summary>
        /// Deletes the specified MonitorAgent
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="correlationId">The correlation id.</param>
        public virtual void Delete(MonitorAgent source, Guid correlationId)
            => monitorAgentContext.Delete(source.MonitorAgentId.Value, GetGuid(correlationId));

        /// <summary>
        /// Deletes the specified MonitorAgent
        /// </summary>
        /// <param name="monitorAgentId">The monitor agent id.</param>
        /// <param name="correlationId">The correlation id.</param>
        public void Delete(int monitorAgentId, Guid correlationId)
            => monitorAgentContext.Delete(monitorAgentId, GetGuid(correlationId));

        /// <summary>
        /// Deletes all the children of deleted MonitorAgents
        /// </summary>
        /// <param name="correlationId">The correlation id.</param>
        /// <returns>Returns a list of MonitorAgentId's that had their children deleted</returns>
        public List<int> DeleteChildrenOfDeletedAgents(Guid correlationId)
        {
            // Loads every agent with the include-deleted flag set to true. It passes -1 for both
            // paging arguments, the same values GetAllByServiceIdsOrContractIds uses by default,
            // plus an empty filter and agent type and basicModel true, which keeps only the basic
            // columns. Only rows flagged IsDeleted that also have an id are kept, and the HasValue
            // check is what keeps the later ! and .Value from throwing InvalidOperationException.
            var monitorAgentIds = monitorAgentContext
                .SelectAll(true, -1, -1, "", "", true)
                .Where(agent => agent.IsDeleted && agent.MonitorAgentId.HasValue)
                .Select(agent => agent.MonitorAgentId!.Value)
                .ToList();

            // Each deleted agent's children are removed in a separate call, in the order SelectAll
            // returned the agents. If one call throws, agents later in the list are left untouched
            // and no list is returned to the caller.
            foreach (var monitorAgentId in monitorAgentIds)
            {
                monitorAgentContext.DeleteChildren(monitorAgentId, GetGuid(correlationId));
            }

            // Returns exactly the ids that were processed. With no deleted agents the list is
            // empty and DeleteChildren is never called.
            return monitorAgentIds;
        }

        /// <summary>
        /// Restores the specified MonitorAgent
        /// </summary>
        /// <param name="monitorAgentId">The monitor agent id.</param>
        /// <param name="correlationId">The correlation id.</param>
        public void Restore(int monitorAgentId, Guid correlationId)
            => monitorAgentContext.Restore(monitorAgentId, GetGuid(correlationId));

        /// <summary>
        /// Sets the specified MonitorAgent alive state.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="aliveState">if set to <c>true</c> [alive state].</param>
        /// <returns></returns>
        public DateTime AliveStatus(MonitorAgent source, bool aliveState)
        {
            // The timestamp is taken once, in UTC, so the value stored with the ping and the value
            // returned to the caller are identical. Callers can therefore compare the return value
            // with what is later read back.
            var pingCompleted = DateTime.UtcNow;
            // source.MonitorAgentId must be set; a null id throws InvalidOperationException here,
            // before any database call is made.
            monitorAgentContext.UpdatePing(source.MonitorAgentId.Value, aliveState, pingCompleted);
            return pingCompleted;
        }

        /// <summary>
        /// Saves the log text.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="logText">The log text.</param>
        public void SaveLogText(MonitorAgent source, string logText)
            => monitorAgentContext.UpdateLogText(source.MonitorAgentId.Value, logText);

        /// <summary>
        /// Saves the sync.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="correlationId">The correlation id.</param>
        /// <returns></returns>
        public MonitorAgent SaveSync(MonitorAgent source, Guid correlationId)
            => monitorAgentContext.UpdateSync(source, GetGuid(correlationId));

        /// <summary>
        /// Determines whether [the MonitorAgent name is available] [the specified sourceName].
        /// </summary>
        /// <param name="sourceName">Name of the source.</param>
        /// <returns></returns>
        public bool IsNameAvailable(string sourceName)
            => monitorAgentContext.SelectByName(sourceName) == null;

        /// <summary>
        /// Selects all by ServiceIds or ContractIds.
        /// </summary>
        /// <param name="serviceIds">The service ids.</param>
        /// <param name="contractIds">The contract ids.</param>
        /// <param name="numberOfItems">The searchResultItemsMonitorViewsPerPage items.</param>
        /// <param name="page">The page.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>List{MonitorAgent}.</returns>
        public List<MonitorAgent> GetAllByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter = "")
            => monitorAgentContext.SelectByServiceIdsOrContractIds(serviceIds, contractIds, numberOfItems, page, filter);

        /// <summary>
        /// Returns the light form of the agents whose ids are listed and passes includeDeleted on
        /// unchanged to the data context. No paging, filter or agent-type restriction is applied at
        /// this level.
        /// </summary>
        public List<MonitorAgent> GetLightByMonitorAgentIds(List<int> monitorAgentIds, bool includeDeleted)
        {
            return monitorAgentContext.SelectLightByMonitorAgentIds(monitorAgentIds, includeDeleted);
        }
    }
}
