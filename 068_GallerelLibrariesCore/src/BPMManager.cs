/*
 * Wraps a BPMs data context for the BPM records that belong to one connection string and current
 * user, both of which also go to the base manager. Reads, counts, restores and deletes go straight
 * to the context. Save runs its insert or update through the inherited Polly `policy`.
 * ResolveSearchableLogViews is static and uses no instance state.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Polly;

// ReSharper disable StringLiteralTypo

namespace Gallerel.Libraries.Core;

public class BPMManager : BaseManager
{
    private readonly BPMs bpmContext;

    public BPMManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString,
        currentUser)
    {
        bpmContext = new BPMs(databaseConnectionString, currentUser);
    }

    public List<BPM> GetAll()
    {
        // Passes includeDeleted as true, so this overload also returns deleted BPMs, which the
        // optional-parameter overload leaves out by default; every other argument is the value
        // that overload would default to.
        return GetAll(true, -1, -1, "", null, null, null, "", null);
    }

    public List<BPM> GetAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1,
        string filter = "", List<int> domainIds = null, List<int> serviceIds = null,
        List<CustomMetaDataFilter> customMetaDataFilters = null, string orderBy = "", int? logViewId = null, List<int> tagIds = null)
    {
        return bpmContext.SelectAll(includeDeleted, numberOfItems, page, filter, domainIds, serviceIds,
            customMetaDataFilters, orderBy, logViewId, tagIds).ToList();
    }

    public int CountAll(bool includeDeleted = false, string filter = "", List<int> domainIds = null,
        List<int> serviceIds = null, List<CustomMetaDataFilter> customMetaDataFilters = null, int? logViewId = null, List<int> tagIds = null)
    {
        return bpmContext.CountAll(includeDeleted, filter, domainIds, serviceIds, customMetaDataFilters, logViewId, tagIds);
    }

    /// <summary>
    /// Narrows the accessible log views to those that are also linked, or keeps all accessible ones
    /// when nothing usable is linked, and sorts the result by name. Example: if linked holds id 3
    /// and accessible holds A(3), B(5) and a deleted C(3), the result is [A]. If linked were empty,
    /// the result would be [A, B]. A null argument counts as an empty sequence.
    /// </summary>
    public static List<LogView> ResolveSearchableLogViews(IEnumerable<LogView> linked, IEnumerable<LogView> accessible)
    {
        var activeAccessible = (accessible ?? Enumerable.Empty<LogView>()).Where(lv => !lv.IsDeleted).ToList();
        
        // Deleted links and links without an id are dropped here, so a link list made only of
        // those falls back to every active accessible view.
        var linkedIds = (linked ?? Enumerable.Empty<LogView>())
            .Where(lv => !lv.IsDeleted && lv.LogViewId.HasValue)
            .Select(lv => lv.LogViewId!.Value)
            .ToHashSet();

        var candidates = linkedIds.Count > 0
            ? activeAccessible.Where(lv => lv.LogViewId.HasValue && linkedIds.Contains(lv.LogViewId.Value))
            : activeAccessible;

        // Sorting uses the current culture and ignores case, so the order can differ between
        // machines with different culture settings.
        return candidates.OrderBy(lv => lv.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
    }
    
    public BPM Save(BPM bpm, Guid correlationId)
    {
        // A BPMId with a value means an update and a null BPMId means an insert; both paths pass
        // the result of CompressNewCustomValuesFileBase64 to the context.
        return bpm.BPMId.HasValue
            ? policy.Execute(() => bpmContext.Update(bpm.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)))
            : policy.Execute(() =>
                bpmContext.Insert(bpm.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
    }

    public void Restore(int bpmId, Guid correlationId)
    {
        bpmContext.Restore(bpmId, GetGuid(correlationId));
    }

    public void Delete(int bpmId, Guid correlationId)
    {
        bpmContext.Delete(bpmId, GetGuid(correlationId));
    }

    public BPM GetById(int bpmId)
    {
        return bpmContext.SelectById(bpmId);
    }

    public BPM GetByName(string name, bool lightModel = true)
    {
        var result = bpmContext.SelectByName(name, lightModel);

        return result;
    }

    public bool IsNameAvailable(string name)
    {
        // Does a light lookup by name; any row returned means the name is taken.
        var service = bpmContext.SelectByName(name, true);

        return service == null;
    }

    public List<BPM> GetLightByBPMIds(List<int> bpmIds, bool includeDeleted)
    {
        return bpmContext.GetLightByBPMIds(bpmIds, includeDeleted);
    }
}
