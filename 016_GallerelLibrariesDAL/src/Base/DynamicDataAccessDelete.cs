/*
 * Soft-deletes or restores configuration items and writes one audit record per change. Delete and
 * Restore both call SetIsDelete, which first runs Select with the same criteria to find items
 * whose flag will actually change and records their before and after states. It then runs the
 * update through QueryBuilder inside an Audit.NET scope, adds a readable comment, and returns the
 * database's count of updated rows.
 */
using Audit.Core;
using Audit.Core.Extensions;
using Humanizer;
using Gallerel.Libraries.DAL.Helpers;
using Gallerel.Libraries.DAL.NAudit;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Queries.Interfaces;
using Gallerel.Libraries.Model.Transfigures;

namespace Gallerel.Libraries.DAL.Base;

/// <summary>
/// Base data access class for configuration items with delete and restore capabilities.
/// Extends <see cref="DynamicDataAccess{T}"/> to provide soft delete/restore functionality with auditing.
/// Typically used as a base class for repositories that manage configuration items requiring deletion tracking.
/// </summary>
public class DynamicDataAccessDelete<T> : DynamicDataAccess<T> where T : ConfigDeletedItem
{
    protected DynamicDataAccessDelete(string connectionString, string currentUser, ConfigItemTypes configItemType) : base(connectionString, currentUser, configItemType)
    {
    }

    /// <summary>
    /// Sets IsDeleted = true for the selected configurationitem(s)
    /// </summary>
    public int Delete(List<IQueryWhere> queryWhere, Guid correlationId)
    {
        return SetIsDelete(queryWhere, correlationId, true);
    }

    /// <summary>
    /// Sets IsDeleted = false for the selected configurationitem(s)
    /// </summary>
    public int Restore(List<IQueryWhere> queryWhere, Guid correlationId)
    {
        return SetIsDelete(queryWhere, correlationId, false);
    }

    internal int SetIsDelete(List<IQueryWhere> queryWhere, Guid correlationId, bool isDeleted)
    {
        AuditingItem? itemBeforeChange = null;
        object? itemAfterChange = null;
        int countCheckItems = 0;

        // Only items currently in the opposite state are kept, so rows that already have the
        // target flag are left out of the audit and of countCheckItems.
        var checkItems = Select(queryWhere).Cast<ConfigDeletedItem>().Where(i => i.IsDeleted == !isDeleted).ToList();
        countCheckItems = checkItems.Count;

        if (checkItems.Count == 1)
        {
            var item = checkItems.Single();

            itemBeforeChange = new AuditingItem
            {
                Type = item?.GetType().GetFullTypeName() ?? "Object",
                Before = new { Id = item!.GetItemId(), item.IsDeleted }
            };

            itemAfterChange = new { Id = item.GetItemId(), IsDeleted = isDeleted };
        }
        else if (checkItems.Count > 1)
        {
            List<object> itemBeforeChanges = [];
            List<object> itemAfterChanges = [];

            foreach (var item in checkItems)
            {
                itemBeforeChanges.Add(new { Id = item.GetItemId(), item.IsDeleted });
                itemAfterChanges.Add(new { Id = item.GetItemId(), IsDeleted = isDeleted });
            }

            // Type here is the full name of the list type, not the item type; Before and After are
            // parallel lists of Id and IsDeleted pairs.
            itemBeforeChange = new AuditingItem
            {
                Type = checkItems?.GetType().GetFullTypeName() ?? "Object",
                Before = itemBeforeChanges
            };

            itemAfterChange = itemAfterChanges;
        }
        else
        {
            // Nothing would change, so no update is run, no audit event is created, and the result
            // is 0.
            return 0;
        }

        var action = ConfigItemType.Humanize().Transform(To.TitleCase);

        // EventType is "<ConfigItemType>:Update" for both delete and restore; the event carries
        // the correlation id and the before-state.
        var auditScopeOptions = new AuditScopeOptions
        {
            AuditEvent = new CorrelatedAuditEvent(correlationId, itemBeforeChange)
            {
                EventType = $"{ConfigItemType}:Update"
            },
            DataProvider = new GallerelLogAuditsDataProvider(connectionString, currentUser)
        };

        using (var auditScope = AuditScope.Create(auditScopeOptions))
        {
            var qb = new QueryBuilder(currentUser);
            qb.SetIsDelete(ConfigItemType, queryWhere, isDeleted);
            try
            {
                // The update reuses the original queryWhere rather than the checked items, so
                // countUpdated comes from the database and can differ from countCheckItems.
                var countUpdated = ExecuteRawAndCount(qb.ToString(), qb.Parameters);

                ((CorrelatedAuditEvent)auditScope.Event).Item.After = itemAfterChange;
                // With one checked item the bare action name is used; otherwise ToQuantity adds
                // the updated count and the plural, so 3 gives "3 " plus the plural action.
                auditScope.Comment($"{(countCheckItems == 1 ? action : action.ToQuantity(countUpdated))} was {(isDeleted ? "deleted" : "restored")}");
                return countUpdated;
            }
            catch (Exception e)
            {
                // There is no update count on failure, so the checked count is used; the event is
                // marked Error and the exception is rethrown after the scope closes.
                auditScope.Comment($"Failed to set {(countCheckItems == 1 ? action : action.ToQuantity(countCheckItems))} as {(isDeleted ? "deleted" : "restored")}");
                auditScope.Comment($"Error: {e.Message}");
                auditScope.SetCustomField(nameof(LogAuditLevel), LogAuditLevel.Error);
                throw;
            }
        }
    }
}
