/*
 * Wraps the cnfg_MonitorAgents_* stored procedures for monitor agents (Sources). Lists and counts
 * share the paging, filter and tag parameters of the base class; writes send the agent's settings
 * with the current user and the correlation id.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

public class MonitorAgents(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
{
    /// <summary>
    /// Passes -1 for both the number of items and the page, the same values
    /// SelectByServiceIdsOrContractIds takes by default, with no filter, agent type or tags.
    /// </summary>
    public List<MonitorAgent> SelectAll(bool includeDeleted) => SelectAll(includeDeleted, -1, -1);

    public List<MonitorAgent> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string agentType = "", bool basicModel = false, string orderBy = null, List<int> tagIds = null)
    {
        // The base paging, filter and order parameters come first; the agent type and tag filter
        // are added only through their helpers, so empty arguments leave them out.
        var p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
        AddAgentType(p, agentType);
        p.Add("@basicModel", basicModel);
        AddTagIdsFilter(p, tagIds);
        return QueryLight<MonitorAgent>(p, "cnfg_MonitorAgents_SelectAll");
    }

    /// <summary>
    /// Takes the same filter, agent type and tag arguments as SelectAll but no paging or order, so
    /// a caller can count the list it pages with the same criteria.
    /// </summary>
    public int CountAll(bool includeDeleted, string filter = "", string agentType = "", List<int> tagIds = null)
    {
        var p = GetDefaultCountParameters(includeDeleted, filter);
        AddAgentType(p, agentType);
        AddTagIdsFilter(p, tagIds);
        return Count(p, "cnfg_MonitorAgents_CountAll");
    }

    /// <summary>
    /// FirstOrDefault gives null when the procedure returns no row for the id.
    /// </summary>
    public MonitorAgent SelectById(int monitorAgentId, bool basicModel = false)
    {
        var p = new DynamicParameters();
        p.Add("@monitorAgentId", monitorAgentId);
        p.Add("@basicModel", basicModel);
        return QueryLight<MonitorAgent>(p, "cnfg_MonitorAgents_SelectById").FirstOrDefault();
    }

    /// <summary>
    /// Null when no agent has the name; if several rows come back, only the first is used.
    /// </summary>
    public MonitorAgent SelectByName(string name)
    {
        var p = new DynamicParameters();
        p.Add("@name", name);
        return QueryLight<MonitorAgent>(p, "cnfg_MonitorAgents_SelectByName").FirstOrDefault();
    }

    public List<MonitorAgent> SelectAllByMonitorViewId(int monitorViewId, int numberOfItems, int page, string filter = "", string orderBy = null)
    {
        // Passes false for includeDeleted, so this list and its count below cannot be asked to
        // include deleted agents.
        var p = GetDefaultParameters(false, numberOfItems, page, filter, orderBy);
        p.Add("@monitorViewId", monitorViewId);
        return QueryLight<MonitorAgent>(p, "cnfg_MonitorAgents_SelectAllByMonitorViewId");
    }

    public int CountAllByMonitorViewId(int monitorViewId, string filter = "")
    {
        var p = GetDefaultCountParameters(false, filter);
        p.Add("@monitorViewId", monitorViewId);
        return Count(p, "cnfg_MonitorAgents_CountAllByMonitorViewId");
    }

    /// <summary>
    /// Both id lists go as table-valued parameters; paging defaults to -1 as in the short
    /// SelectAll.
    /// </summary>
    public List<MonitorAgent> SelectByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter = "")
    {
        var p = GetDefaultParameters(false, numberOfItems, page, filter);
        p.AddIdTable(serviceIds, "serviceIds");
        p.AddIdTable(contractIds, "contractIds");
        return QueryLight<MonitorAgent>(p, "cnfg_MonitorAgents_SelectByServiceIdsOrContractIds");
    }

    /// <summary>
    /// Unlike SelectAll, takes no paging or filter: the ids sent in the table choose the agents.
    /// </summary>
    public List<MonitorAgent> SelectLightByMonitorAgentIds(List<int> monitorAgentIds, bool includeDeleted)
    {
        var p = new DynamicParameters();
        p.AddIdTable(monitorAgentIds, "monitorAgentIds");
        p.Add("@includeDeleted", includeDeleted);
        return QueryLight<MonitorAgent>(p, "cnfg_MonitorAgents_SelectLightByMonitorAgentIds");
    }

    /// <summary>
    /// Single throws unless the procedure returns exactly one row, so a failed insert that returns
    /// nothing surfaces as an exception here.
    /// </summary>
    public MonitorAgent Insert(MonitorAgent monitorAgent, Guid correlationId)
        => QueryLight<MonitorAgent>(AgentParameters(monitorAgent, correlationId), "cnfg_MonitorAgents_Insert").Single();

    public MonitorAgent Update(MonitorAgent monitorAgent, Guid correlationId)
    {
        // Update sends every Insert parameter plus the agent's id, added after AgentParameters
        // builds the shared set.
        var p = AgentParameters(monitorAgent, correlationId);
        p.Add("@monitorAgentId", monitorAgent.MonitorAgentId);
        return QueryLight<MonitorAgent>(p, "cnfg_MonitorAgents_Update").Single();
    }

    /// <summary>
    /// Writes what an agent reports about itself when it is synchronized.
    /// </summary>
    public MonitorAgent UpdateSync(MonitorAgent monitorAgent, Guid correlationId)
    {
        // Builds its own parameters instead of using AgentParameters, so only the fields an agent
        // reports about itself are sent and configured settings such as polling interval and
        // retries are left out of this call.
        var p = new DynamicParameters();
        p.Add("@monitorAgentId", monitorAgent.MonitorAgentId);
        p.Add("@version", monitorAgent.Version);
        p.Add("@server", monitorAgent.Server);
        p.Add("@environment", monitorAgent.Environment);
        p.Add("@agentType", monitorAgent.AgentType);
        p.Add("@isSupportingMetrics", monitorAgent.IsSupportingMetrics);
        p.Add("@isSupportingDynamicValues", monitorAgent.IsSupportingDynamicValues);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);
        return QueryLight<MonitorAgent>(p, "cnfg_MonitorAgents_UpdateSync").Single();
    }

    /// <summary>
    /// Delete, Restore and DeleteChildren share IdParameters: the id, the current user and the
    /// correlation id.
    /// </summary>
    public void Delete(int monitorAgentId, Guid correlationId) => Execute(IdParameters(monitorAgentId, correlationId), "cnfg_MonitorAgents_Delete");

    public void Restore(int monitorAgentId, Guid correlationId) => Execute(IdParameters(monitorAgentId, correlationId), "cnfg_MonitorAgents_Restore");

    /// <summary>
    /// Removes the resources, applications and categories of a deleted agent.
    /// </summary>
    public void DeleteChildren(int monitorAgentId, Guid correlationId) => Execute(IdParameters(monitorAgentId, correlationId), "cnfg_MonitorAgents_DeleteChildren");

    /// <summary>
    /// Sends no user or correlation id, unlike the other writes, and the caller supplies the ping
    /// time.
    /// </summary>
    public void UpdatePing(int monitorAgentId, bool isAlive, DateTime lastPing)
    {
        var p = new DynamicParameters();
        p.Add("@monitorAgentId", monitorAgentId);
        p.Add("@isAlive", isAlive);
        p.Add("@lastPing", lastPing);
        Execute(p, "cnfg_MonitorAgents_UpdatePing");
    }

    /// <summary>
    /// Like UpdatePing, a plain write of one value with only the agent's id besides it.
    /// </summary>
    public void UpdateLogText(int monitorAgentId, string logText)
    {
        var p = new DynamicParameters();
        p.Add("@monitorAgentId", monitorAgentId);
        p.Add("@logText", logText);
        Execute(p, "cnfg_MonitorAgents_UpdateLogText");
    }

    private static void AddAgentType(DynamicParameters p, string agentType)
    {
        // An empty agent type lists every type.
        if (!string.IsNullOrEmpty(agentType))
        {
            p.Add("@agentType", agentType);
        }
    }

    private DynamicParameters IdParameters(int monitorAgentId, Guid correlationId)
    {
        var p = new DynamicParameters();
        p.Add("@monitorAgentId", monitorAgentId);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);
        return p;
    }

    /// <summary>
    /// Starts from the base class's insert and update parameters and adds the agent's own settings;
    /// a new setting added here reaches both Insert and Update.
    /// </summary>
    private DynamicParameters AgentParameters(MonitorAgent monitorAgent, Guid correlationId)
    {
        var p = GetDefaultInsertUpdateParameters(monitorAgent, correlationId);
        p.Add("@uniqueId", monitorAgent.UniqueId);
        p.Add("@serviceUrl", monitorAgent.ServiceURL);
        p.Add("@pollingInterval", monitorAgent.PollingInterval);
        p.Add("@authenticationEnabled", monitorAgent.AuthenticationEnabled);
        p.Add("@authenticationKey", monitorAgent.AuthenticationKey);
        p.Add("@timeout", monitorAgent.Timeout);
        p.Add("@retryCount", monitorAgent.RetryCount);
        p.Add("@retryInterval", monitorAgent.RetryInterval);
        p.Add("@installationPath", monitorAgent.InstallationPath);
        return p;
    }
}
