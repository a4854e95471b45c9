/*
 * Service layer for log agents over the LogAgents data context. Paged and filtered reads, counts,
 * save, soft delete, restore and permanent bulk removal all pass through to the context, and
 * writes then clear the cached entries whose keys start with LogAgentManager_. Lookups by value id
 * go through the cache: CreateIfNotExistsByValueId keeps each find-or-create result for one minute
 * and runs it under a deadlock retry policy. When a parallel insert collides, it re-reads the row
 * that insert committed. GetGeneratedDocuments takes the counter row from the context and fills in
 * the C4 diagram count by matching each candidate diagram's inferred Environment against the
 * agent's value id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Data.SqlClient;

using Gallerel.Libraries.Core.BizTalk.Articles;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Helpers;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Used for Data Agents
/// </summary>
public class LogAgentManager : BaseManager
{

    /// <summary>
    /// Every read and write in this class goes through this data context; the second constructor
    /// takes it from the caller instead of building one from the connection string and user.
    /// </summary>
    private readonly LogAgents logAgentsContext;

    // SQL Server error numbers raised when an insert collides with the unique LogAgentValueId index.
    private const int DuplicateKeyErrorNumber = 2601;
    private const int UniqueConstraintErrorNumber = 2627;

    public LogAgentManager(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
        this.logAgentsContext = new(connectionString, currentUser);
    }

    public LogAgentManager(string connectionString, string currentUser, LogAgents logAgentsContext) : base(connectionString, currentUser)
    {
        this.logAgentsContext = logAgentsContext;
    }

    /// <summary>
    /// </summary>
    /// <returns></returns>
    public List<LogAgent> GetAll() => this.logAgentsContext.SelectAll(true);

    /// <summary>
    /// </summary>
    /// <returns></returns>
    public List<LogAgent> GetAllActive() => this.logAgentsContext.SelectAll(false);

    /// <summary>
    /// </summary>
    /// <returns></returns>
    public List<LogAgent> GetAll(int numberOfItems, int page, string filter, long? filterByLogAgentValueId = null, string orderBy = null, List<int> tagIds = null) => this.logAgentsContext.SelectAll(true, numberOfItems, page, filter, filterByLogAgentValueId, orderBy, tagIds);

    /// <summary>
    /// </summary>
    /// <returns></returns>
    public List<LogAgent> GetAllActive(int numberOfItems, int page, string filter, long? filterByLogAgentValueId = null, string orderBy = null, List<int> tagIds = null) => this.logAgentsContext.SelectAll(false, numberOfItems, page, filter, filterByLogAgentValueId, orderBy, tagIds);

    /// <summary>
    /// </summary>
    /// <param name="messageViewId"></param>
    /// <returns></returns>
    public List<LogAgent> GetAllByLogViewId(int messageViewId) => this.logAgentsContext.SelectAllByLogViewId(messageViewId, true, -1, -1);

    /// <summary>
    /// Get Active LogViews by LogViewId
    /// </summary>
    /// <param name="logViewId"></param>
    /// <param name="numberOfItems"></param>
    /// <param name="page"></param>
    /// <param name="filter"></param>
    /// <param name="orderBy"></param>
    /// <returns></returns>
    public List<LogAgent> GetAllActiveByLogViewId(int logViewId, int numberOfItems = -1, int page = -1, string filter = null, string orderBy = null) => this.logAgentsContext.SelectAllByLogViewId(logViewId, false, numberOfItems, page, filter, orderBy);

    /// <summary>
    /// Return number of items that references EndPoints in LogView
    /// </summary>
    /// <param name="includeDeleted"></param>
    /// <param name="logViewId"></param>
    /// <param name="filter"></param>
    /// <returns></returns>
    public int CountByLogViewId(bool includeDeleted, int logViewId, string filter) => this.logAgentsContext.CountByLogViewId(includeDeleted, logViewId, filter);

    /// <summary>
    /// </summary>
    /// <param name="logAgentId"></param>
    /// <returns></returns>
    public LogAgent GetById(int logAgentId) => this.logAgentsContext.SelectById(logAgentId);

    /// <summary>
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public LogAgent GetByName(string name) => this.logAgentsContext.SelectByName(name);

    /// <summary>
    /// Gets the count all.
    /// </summary>
    /// <returns></returns>
    public int CountAll(string filter = null, long? filterByLogAgentValueId = null, List<int> tagIds = null) => this.logAgentsContext.CountAll(true, filter, filterByLogAgentValueId, tagIds);

    /// <summary>
    /// Gets the count all Active.
    /// </summary>
    /// <returns></returns>
    public int CountAllActive(string filter = null, long? filterByLogAgentValueId = null, List<int> tagIds = null) => this.logAgentsContext.CountAll(false, filter, filterByLogAgentValueId, tagIds);

    /// <summary>
    /// </summary>
    /// <param name="logAgent"></param>
    public void Delete(LogAgent logAgent, Guid correlationId)
    {
        // Clearing the LogAgentManager_ entries after the delete keeps the one-minute value-id
        // cache and the BizTalk check cache from handing out results from before the delete.
        this.logAgentsContext.Delete(logAgent, BaseManager.GetGuid(correlationId));
        InvalidateCache();
    }

    /// <summary>
    /// </summary>
    /// <param name="logAgent"></param>
    public void Restore(LogAgent logAgent, Guid correlationId)
    {
        // The restore is only persisted through the context; the next line also clears the flag on
        // the passed object, so the caller's copy matches the stored row without a reload.
        this.logAgentsContext.Restore(logAgent, BaseManager.GetGuid(correlationId));
        logAgent.IsDeleted = false;
    }

    /// <summary>
    /// </summary>
    /// <param name="logAgent"></param>
    /// <param name="correlationId"></param>
    public LogAgent Save(LogAgent logAgent, Guid correlationId)
    {
        // EnsureTagsExist runs before the agent row is written, so an exception there stops the
        // save before Insert or Update is reached.
        EnsureTagsExist(logAgent, BaseManager.GetGuid(correlationId));

        // A positive LogAgentId means an existing row and goes to Update; zero or negative goes to
        // Insert. For example, a new agent with LogAgentId 0 is inserted, and the caller gets back
        // the object the context returns rather than the one passed in.
        var returnValue = logAgent.LogAgentId > 0 ? this.logAgentsContext.Update(logAgent, BaseManager.GetGuid(correlationId)) : this.logAgentsContext.Insert(logAgent, BaseManager.GetGuid(correlationId));

        // This only runs when the write returned normally, and it clears every LogAgentManager_
        // entry, including the cached BizTalk checks and the value-id lookups.
        InvalidateCache();

        return returnValue;
    }

    /// <summary>
    /// Determines whether the specified log agent value identifier is Log Agent for BizTalk.
    /// </summary>
    /// <param name="logAgentValueId">The log agent value identifier.</param>
    /// <returns>
    ///   <c>true</c> if the specified log agent value identifier is BizTalk; otherwise, <c>false</c>.
    /// </returns>
    public bool IsLogAgentBizTalkLogAgent(long logAgentValueId)
    {
        // There is one cache entry per value id; for example, value id 42 becomes
        // LogAgentManager_IsLogAgentBizTalkLogAgent_42. Because the key starts with
        // LogAgentManager_, Save, Delete and HardDelete clear it; otherwise a result, false
        // included, is reused for five minutes.
        var cacheKey = $"LogAgentManager_IsLogAgentBizTalkLogAgent_{logAgentValueId}";

        // Use the caching service for improved performance
        return this._cache.GetOrAdd(cacheKey, () => IsLogAgentBizTalkLogAgentInternal(logAgentValueId), DateTimeOffset.Now.AddMinutes(5));
    }

    /// <summary>
    /// Internal method to check if LogAgent is BizTalk type (no caching).
    /// </summary>
    /// <param name="logAgentValueId">The log agent value identifier.</param>
    /// <returns>True if the LogAgent is a Log Agent for BizTalk.</returns>
    private bool IsLogAgentBizTalkLogAgentInternal(long logAgentValueId)
    {
        var logAgent = this.logAgentsContext.SelectByValueId(logAgentValueId);

        // The result is false both when no agent has this value id and when the agent has no
        // BizTalkLogAgent; the property pattern handles a null agent without a separate null
        // check.
        return logAgent is { BizTalkLogAgent: not null };
    }

    /// <summary>
    /// Creates a new log agent or returns log agent from cache
    /// </summary>
    /// <param name="logAgentValueId"></param>
    /// <param name="correlationId"></param>
    /// <returns></returns>
    public LogAgent CreateIfNotExistsByValueId(long logAgentValueId, Guid correlationId)
    {
        // The key is per value id, for example LogAgentManager_ValueId_42, so repeated calls for
        // the same id within the minute return the cached agent, and the find-or-create factory
        // runs only on a cache miss.
        var cacheKey = $"LogAgentManager_ValueId_{logAgentValueId}";

        // Retrieve LogAgent from cache (kept for 1 minute). Otherwise, find or create the LogAgent and cache it.
        return this._cache.GetOrAdd(cacheKey, () => CreateIfNotExistsByValueIdUncached(logAgentValueId, BaseManager.GetGuid(correlationId)), DateTimeOffset.Now.AddMinutes(1));
    }

    /// <summary>
    /// Internal method to create or retrieve Log Agent (not cached).
    /// </summary>
    /// <param name="logAgentValueId">The log agent value identifier.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    /// <returns>The existing or newly created Log Agent.</returns>
    public virtual LogAgent CreateIfNotExistsByValueIdUncached(long logAgentValueId, Guid correlationId) => DeadlockRetryPolicy.Instance.Execute(() => FindOrCreateByValueId(logAgentValueId, correlationId));

    /// <summary>
    /// Creates the LogAgent if it does not exist, otherwise returns the existing one.
    /// </summary>
    /// <param name="logAgentValueId">The logAgentValueId.</param>
    /// <param name="correlationId">The correlationId.</param>
    /// <returns></returns>
    private LogAgent FindOrCreateByValueId(long logAgentValueId, Guid correlationId)
    {
        // Under DeadlockRetryPolicy this whole method is the retried unit, so a retry starts again
        // from this lookup rather than repeating only the insert.
        var logAgent = this.logAgentsContext.SelectByValueId(logAgentValueId);

        // Only a missing agent is inserted; an agent that exists and is not deleted falls through
        // unchanged to the return.
        if (logAgent == null)
        {
            try
            {
                // A new agent gets a placeholder name built from its value id; for example, value
                // id 42 gives Not Set (Value Id 42), so two distinct value ids never produce the
                // same placeholder name.
                logAgent = this.logAgentsContext.Insert(new LogAgent
                {
                    LogAgentValueId = logAgentValueId,
                    Description = "Inserted from some external service",
                    Name = $"Not Set (Value Id {logAgentValueId})"
                }, BaseManager.GetGuid(correlationId));
            }
            catch (SqlException exception) when (exception.Number == DuplicateKeyErrorNumber || exception.Number == UniqueConstraintErrorNumber)
            {
                // A parallel request inserted the same Log Agent between our lookup and this insert.
                // Re-read the row the other request committed so this request links to the existing Log Agent.
                // If the row still cannot be read, surface the original error.
                logAgent = this.logAgentsContext.SelectByValueId(logAgentValueId) ?? throw new InvalidOperationException($"Log Agent with value id {logAgentValueId} was reported as existing but could not be read.", exception);
            }
        }
        else if (logAgent.IsDeleted)
        {
            // Restore it
            this.logAgentsContext.Restore(logAgent, BaseManager.GetGuid(correlationId));
            // A deleted agent is restored rather than duplicated, and the row is read again so
            // that the returned object carries the restored state instead of the stale IsDeleted
            // value.
            logAgent = this.logAgentsContext.SelectByValueId(logAgentValueId);
        }

        return logAgent;
    }

    /// <summary>
    /// Gets the value by log agent value identifier.
    /// </summary>
    /// <param name="logAgentValueId">The log agent value identifier.</param>
    /// <returns></returns>
    public LogAgent GetByLogAgentValueId(long logAgentValueId) => this.logAgentsContext.SelectByValueId(logAgentValueId);

    /// <summary>
    /// A name counts as available exactly when SelectByName finds no agent for it.
    /// </summary>
    public bool IsNameAvailable(string logAgentName) => this.logAgentsContext.SelectByName(logAgentName) == null;

    /// <summary>
    /// Gets the generated documents for a Log Agent.
    /// </summary>
    /// <remarks>
    /// C4 diagrams are counted per Environment via <see cref="CountDiagramsOfEnvironment"/>.
    /// </remarks>
    /// <param name="logAgentId">The log agent identifier.</param>
    /// <returns>A <see cref="LogAgentGeneratedDocuments"/> counter row, or null when the Log Agent does not exist.</returns>
    public virtual LogAgentGeneratedDocuments GetGeneratedDocuments(int logAgentId)
    {
        // The context returns the counter row and the candidate diagrams in one call, and the C4
        // count is the only field computed here. The Environment key is LogAgentValueId formatted
        // with the invariant culture; for example, 12345 becomes 12345 with no group separators.
        var (logAgentGeneratedDocuments, candidates) = this.logAgentsContext.SelectGeneratedDocuments(logAgentId);

        if (logAgentGeneratedDocuments is null)
        {
            // A missing Log Agent yields null, and no diagrams are counted.
            return null;
        }

        // The C4 count covers the candidate diagrams attributed to this Log Agent's Environment.
        logAgentGeneratedDocuments.C4Diagrams = CountDiagramsOfEnvironment(logAgentGeneratedDocuments.LogAgentValueId.ToString(System.Globalization.CultureInfo.InvariantCulture), candidates);

        return logAgentGeneratedDocuments;
    }

    /// <summary>
    /// Counts the C4 diagrams belonging to <paramref name="environmentKey"/>.
    /// </summary>
    /// <remarks>
    /// Each candidate is turned into a C4DiagramModel, together with its provenance payload when present,
    /// and counted when the inferred Environment equals <paramref name="environmentKey"/>.
    /// </remarks>
    /// <param name="environmentKey">The Environment key (the owning agent's LogAgentValueId as a string).</param>
    /// <param name="candidates">Diagram rows with their payload provenance.</param>
    /// <returns>The number of candidate diagrams attributed to <paramref name="environmentKey"/>.</returns>
    public static int CountDiagramsOfEnvironment(string environmentKey, IEnumerable<LogAgentGeneratedDiagram> candidates)
    {
        // The counter starts at zero and a null candidate list is treated as empty, so null or
        // empty input returns 0 rather than throwing.
        var count = 0;

        foreach (LogAgentGeneratedDiagram candidate in candidates ?? Enumerable.Empty<LogAgentGeneratedDiagram>())
        {
            // Only the diagram id, generation key and description are copied into the model handed
            // to EnvironmentOf; the candidate's other columns are left out.
            var diagram = new C4DiagramModel
            {
                C4DiagramId = candidate.C4DiagramId,
                GenerationKey = candidate.GenerationKey,
                Description = candidate.Description
            };

            var customMetaDatas = new List<CustomMetaData>();

            // A provenance entry is added only for a non-empty payload; without one, EnvironmentOf
            // receives an empty metadata list along with the model.
            if (!string.IsNullOrEmpty(candidate.ProvenancePayload))
            {
                customMetaDatas.Add(new CustomMetaData
                {
                    Name = "BizTalk Snapshot Provenance",
                    CustomValues =
                    [
                        new CustomValue { Value = candidate.ProvenancePayload }
                    ]
                });
            }

            // The comparison is ordinal, so the inferred key must match character for character;
            // for example, key 42 matches 42 but not 042 or a null result. Candidates inferring
            // 42, 42 and 7 against key 42 count 2.
            if (string.Equals(BizTalkArticleNodeInference.EnvironmentOf(diagram, customMetaDatas), environmentKey, StringComparison.Ordinal))
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Returns what deleting this Log Agent would affect (no data is modified).
    /// </summary>
    /// <param name="logAgentId">The log agent identifier.</param>
    /// <returns>The impact summary.</returns>
    public virtual LogAgentHardDeleteImpact HardDeleteImpact(int logAgentId) => this.logAgentsContext.HardDeleteImpact(logAgentId);

    /// <summary>
    /// Returns the log views that reference this Log Agent (no data is modified).
    /// </summary>
    /// <param name="logAgentId">The log agent identifier.</param>
    /// <returns>The referencing log views.</returns>
    public virtual List<LogAgentHardDeleteLogView> HardDeleteLogViews(int logAgentId) => this.logAgentsContext.HardDeleteLogViews(logAgentId);

    /// <summary>
    /// Returns the transport contracts that survive a hard delete of this Log Agent.
    /// </summary>
    /// <param name="logAgentId">The log agent identifier.</param>
    /// <param name="numberOfItems">Page size.</param>
    /// <param name="page">Page number.</param>
    /// <param name="filter">Optional filter.</param>
    /// <param name="totalNumberOfItems">The total number of surviving Transport Contracts matching the filter.</param>
    /// <returns>The requested page of surviving transport contracts.</returns>
    public virtual List<LogAgentHardDeleteTransportContract> HardDeleteSurvivingTransportContracts(int logAgentId, int numberOfItems, int page, string filter, out int totalNumberOfItems) => this.logAgentsContext.HardDeleteSurvivingTransportContracts(logAgentId, numberOfItems, page, filter, out totalNumberOfItems);

    /// <summary>
    /// Bulk hard delete: permanently removes the given Log Agents and the given Transport Contracts,
    /// optionally together with every surviving transport contract.
    /// </summary>
    /// <param name="logAgentIds">The log agent identifiers to delete (may be empty).</param>
    /// <param name="transportContractIds">Explicitly selected surviving transport contracts whose whole TransportContract should be deleted (may be empty).</param>
    /// <param name="allSurvivingTransportContracts">True to also delete every surviving transport contract.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    /// <returns>The references that were kept, with a reason each.</returns>
    public virtual List<HardDeleteRefusal> HardDelete(IEnumerable<int> logAgentIds, IEnumerable<int> transportContractIds, bool allSurvivingTransportContracts, Guid correlationId)
    {
        // The context carries out the deletion and produces the refusals; if it throws, none of
        // the cache prefixes below are cleared.
        List<HardDeleteRefusal> refusals = this.logAgentsContext.HardDelete(logAgentIds, transportContractIds, allSurvivingTransportContracts, BaseManager.GetGuid(correlationId));

        // The hard delete may have dropped Transport Contracts, Log Agents and EndPoints.
        _cache.Invalidate(["LogAgentManager_", "EndPointManager_", "EndPoints_List_"]);

        return refusals;
    }

    /// <summary>
    /// </summary>
    public void InvalidateCache()
    {
        // Every cache key this class creates starts with LogAgentManager_, so this single prefix
        // covers both the BizTalk checks and the value-id lookups.
        _cache.Invalidate(["LogAgentManager_"]);
    }

    /// <summary>
    /// Get all log agents related to endpoints by log view id.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="numberOfItems"></param>
    /// <param name="page"></param>
    /// <param name="filter"></param>
    /// <returns></returns>
    public List<LogAgent> GetAllByEndPointsInLogView(int id, int numberOfItems = -1, int page = -1, string filter = null) => this.logAgentsContext.SelectAllByEndPointsInLogView(id, numberOfItems, page, filter);
}
