/*
 * Reads and writes auto-healing records by calling named stored procedures through Dapper. Each
 * method fills a DynamicParameters set, and the writes stamp it with currentUser and a correlation
 * id. Rows come back through the private Query helper, while Count and Execute come from the base
 * class. Public Insert, Update, Attempt and Delete run inside a TransactionScope, and their
 * internal WithoutTransaction_ twins leave the transaction to the caller. Update and Attempt
 * reload the row by id after writing, so the caller gets the stored state back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

public class AutoHealings : DataAccess
{
    public AutoHealings(string connectionString, string currentUser) : base(connectionString, currentUser)
    {
    }

    public int CountByResource(
        bool includeDeleted,
        string filter = "",
        List<MonitorStatusCode>? statusCodes = null,
        List<int>? monitorAgentIds = null,
        List<int>? categoryIds = null,
        List<int>? applicationIds = null,
        List<AutoHealingState>? autoHealingStates = null,
        List<int>? monitorViewIds = null)
    {
        var p = new DynamicParameters();
        p.Add("@includeDeleted", includeDeleted);

        // A blank or whitespace filter adds no @filter parameter, so the procedure falls back to
        // its own default.
        if (!string.IsNullOrWhiteSpace(filter))
        {
            p.Add("@filter", filter);
        }

        // Only the two enum lists are replaced when null, because Select needs a list to run on;
        // the int lists go to AddIdTable unchanged, null included.
        statusCodes ??= new List<MonitorStatusCode>();
        autoHealingStates ??= new List<AutoHealingState>();

        // Enum values are cast to their int values so they fit the same id table type as the plain
        // id lists.
        IdArrayTableType.AddIdTable(p, statusCodes.Select(sc => (int)sc).ToList(), "statusCodes");
        IdArrayTableType.AddIdTable(p, monitorAgentIds, "monitorAgentIds");
        IdArrayTableType.AddIdTable(p, categoryIds, "categoryIds");
        IdArrayTableType.AddIdTable(p, applicationIds, "applicationIds");
        IdArrayTableType.AddIdTable(p, autoHealingStates.Select(sc => (int)sc).ToList(), "autoHealingStates");
        IdArrayTableType.AddIdTable(p, monitorViewIds, "monitorViewIds");

        return Count(p, "cnfg_AutoHealings_CountByResource");
    }

    /// <summary>
    /// Marked obsolete with error set to true, so any call to it fails to compile.
    /// </summary>
    [Obsolete("Use SelectById", true)]
    public AutoHealing? SelectByKey(int autoHealingId)
    {
        return SelectById(autoHealingId);
    }

    public virtual AutoHealing? SelectById(int autoHealingId)
    {
        var p = new DynamicParameters();
        p.Add("@autoHealingId", autoHealingId);

        // The procedure is still named SelectByKey; FirstOrDefault returns null when it yields no
        // row.
        return Query(p, "cnfg_AutoHealings_SelectByKey").FirstOrDefault();
    }

    public virtual List<AutoHealing> SelectByResourceId(int resourceId)
    {
        var p = new DynamicParameters();
        p.Add("@resourceId", resourceId);

        return Query(p, "cnfg_AutoHealings_SelectByResourceId");
    }

    public virtual AutoHealing Insert(AutoHealing autoHealing, Guid correlationId)
    {
        var p = CreateDefaultParameters(autoHealing, correlationId);

        AutoHealing result;
        // Required joins an ambient transaction or starts a new one. If Single throws on zero or
        // several rows, Complete is skipped and disposing the scope rolls the insert back.
        using (var scope = new TransactionScope(TransactionScopeOption.Required))
        {
            result = Query(p, procedureName: "cnfg_AutoHealings_Insert").Single();
            scope.Complete();
        }

        return result;
    }

    /// <summary>
    /// Runs the insert with no scope of its own, so committing or rolling back is up to the caller.
    /// </summary>
    internal AutoHealing WithoutTransaction_Insert(AutoHealing autoHealing, Guid correlationId)
    {
        var p = CreateDefaultParameters(autoHealing, correlationId);

        var result = Query(p, procedureName: "cnfg_AutoHealings_Insert").Single();

        return result;
    }

    public void Delete(AutoHealing autoHealing, Guid correlationId)
    {
        var p = new DynamicParameters();
        p.Add("@autoHealingId", autoHealing.AutoHealingId);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        using (var scope = new TransactionScope(TransactionScopeOption.Required))
        {
            Execute(p, "cnfg_AutoHealings_Delete");
            scope.Complete();
        }
    }

    /// <summary>
    /// Updates the states of the auto healings after a monitor poll.
    /// </summary>
    public virtual void UpdateStates(Guid correlationId)
    {
        var p = new DynamicParameters();
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        Execute(p, "cnfg_AutoHealings_UpdateStates");
    }

    internal void WithoutTransaction_Delete(AutoHealing autoHealing, Guid correlationId)
    {
        var p = new DynamicParameters();
        p.Add("@autoHealingId", autoHealing.AutoHealingId);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        Execute(p, "cnfg_AutoHealings_Delete");
    }

    public AutoHealing? Update(AutoHealing autoHealing, Guid correlationId)
    {
        var p = CreateDefaultParameters(autoHealing, correlationId);
        p.Add("@autoHealingId", autoHealing.AutoHealingId);

        using (var scope = new TransactionScope(TransactionScopeOption.Required))
        {
            // The returned row is discarded. Single only checks that exactly one row came back,
            // and it throws otherwise, which rolls back the update.
            Query(p, "cnfg_AutoHealings_Update").Single();
            scope.Complete();
        }

        // The reload runs after the scope has been disposed. AutoHealingId must be set, because
        // .Value throws when it is null.
        return SelectById(autoHealing.AutoHealingId!.Value);
    }

    public AutoHealing? Attempt(AutoHealing autoHealing, Guid correlationId)
    {
        var p = new DynamicParameters();
        p.Add("@autoHealingId", autoHealing.AutoHealingId);
        p.Add("@resourceId", autoHealing.ResourceId);
        p.Add("@usedAttempts", autoHealing.UsedAttempts);
        // When LastAttempt is missing, a fixed UTC date in 1990 is sent instead of null.
        if (!autoHealing.LastAttempt.HasValue)
            p.Add("@lastAttempt", new DateTime(1990, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        else
            p.Add("@lastAttempt", autoHealing.LastAttempt.Value);
        p.Add("@state", autoHealing.State);
        p.Add("@resultMessage", autoHealing.ResultMessage);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);

        using (var scope = new TransactionScope(TransactionScopeOption.Required))
        {
            // Only UsedAttempts, LastAttempt, State and ResultMessage are written here; the
            // settings sent by CreateDefaultParameters are left untouched.
            Query(p, "cnfg_AutoHealings_Attempt").Single();
            scope.Complete();
        }

        return SelectById(autoHealing.AutoHealingId!.Value);
    }

    internal AutoHealing? WithoutTransaction_Update(AutoHealing autoHealing, Guid correlationId)
    {
        var p = CreateDefaultParameters(autoHealing, correlationId);
        p.Add("@autoHealingId", autoHealing.AutoHealingId);
        // Here the update and the following reload both run inside whatever transaction the caller
        // already holds.
        Query(p, "cnfg_AutoHealings_Update").Single();

        return SelectById(autoHealing.AutoHealingId!.Value);
    }

    private List<AutoHealing> Query(DynamicParameters p, string procedureName)
    {
        var result = new List<AutoHealing>();

        // Each call opens and disposes its own connection. ToList materialises the rows before the
        // connection closes.
        using (var connection = CreateConnection())
        {
            result = connection.Query<AutoHealing>(procedureName, p,
                commandType: CommandType.StoredProcedure).ToList();
        }

        return result;
    }

    private DynamicParameters CreateDefaultParameters(AutoHealing autoHealing, Guid correlationId)
    {
        var p = new DynamicParameters();
        p.Add("@resourceId", autoHealing.ResourceId);
        p.Add("@statusCode", autoHealing.StatusCode);
        p.Add("@action", autoHealing.Action);
        p.Add("@actionDisplayName", autoHealing.ActionDisplayName);
        p.Add("@attempts", autoHealing.Attempts);
        p.Add("@timeInterval", autoHealing.TimeInterval);
        p.Add("@filter", autoHealing.Filter);
        p.Add("@postponeAlerts", autoHealing.PostponeAlerts);
        p.Add("@isActive", autoHealing.IsActive);
        p.Add("@domainUser", currentUser);
        p.Add("@correlationId", correlationId);
        return p;
    }
}
