/*
 * Exposes create, read, update, delete and BizTalk sync operations on endpoints by forwarding each
 * call to one DAL.Config.EndPoints instance built from the same connection string and user as the
 * base manager. Most reads come in pairs: the plain variant passes true and the Active variant
 * passes false as the first argument, the flag that CountByMessageViewId names includeDeleted.
 * CreateIfNotExists puts the base-class cache in front of a step that looks the endpoint up and
 * then inserts or restores it. Save and Restore run their database calls through the base policy.
 */
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

public class EndPointManager : BaseManager
{
    /// <summary>
    /// Single data-access object used by every method, created once in the constructor with the
    /// caller's connection string and user.
    /// </summary>
    private readonly Gallerel.Libraries.DAL.Config.EndPoints endPointContext;

    public EndPointManager(string connectionString, string currentUser) 
        : base(connectionString, currentUser)
    {
        this.endPointContext = new DAL.Config.EndPoints(connectionString, currentUser);
    }

    #region read
    public IList<EndPoint> GetAll()
    {
        return this.endPointContext.SelectAll(true).ToList();
    }

    /// <summary>
    /// Calling GetAll() with no arguments binds to the parameterless overload above, because C#
    /// prefers the candidate that needs no default values. This overload runs only when at least
    /// one argument is given, and its -1 and empty-string defaults are passed through unchanged.
    /// </summary>
    public IList<EndPoint> GetAll(int numberOfItems = -1, int page = -1, string filter = "", Direction? direction = null, EndPointType endPointType = null, LogAgent logAgent = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string orderBy = "", string componentTypeCategory = null, int? componentTypeId = null)
    {
        return this.endPointContext.SelectAll(true, numberOfItems, page, filter, direction, endPointType, logAgent, customMetaDataFilters, orderBy, componentTypeCategory, componentTypeId).ToList();
    }

    public int CountAll(string filter = "", Direction? direction = null, EndPointType endPointType = null, LogAgent logAgent = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null)
    {
        return this.endPointContext.CountAll(true, filter, direction, endPointType, logAgent, customMetaDataFilters, componentTypeCategory, componentTypeId);
    }

    public int CountAllActive(string filter = "", Direction? direction = null, EndPointType endPointType = null, LogAgent logAgent = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null)
    {
        return this.endPointContext.CountAll(false, filter, direction, endPointType, logAgent, customMetaDataFilters, componentTypeCategory, componentTypeId);
    }

    public IList<EndPoint> GetAllActive()
    {
        return this.endPointContext.SelectAll(false).ToList();
    }

    public IList<EndPoint> GetAllActive(int numberOfItems = -1, int page = -1, string filter = "", Direction? direction = null, EndPointType endPointType = null, LogAgent logAgent = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string orderBy = "", string componentTypeCategory = null, int? componentTypeId = null)
    {
        return this.endPointContext.SelectAll(false, numberOfItems, page, filter, direction, endPointType, logAgent, customMetaDataFilters, orderBy, componentTypeCategory, componentTypeId).ToList();
    }

    /// <summary>
    /// Passes true, the same as GetAllByServiceId, so both return the same list;
    /// GetAllActiveByServiceId is the false variant.
    /// </summary>
    public IList<EndPoint> GetByServiceId(int serviceId)
    {
        return this.endPointContext.SelectByServiceId(serviceId, true).ToList();
    }

    public IList<EndPoint> GetByIntegrationId(int integrationId)
    {
        return this.endPointContext.SelectByIntegrationId(integrationId, true).ToList();
    }

    public EndPoint CreateIfNotExists(string endPointName, string endPointUri, Direction endPointDirection, EndPointType endPointType, LogAgent logAgent, Guid correlationId)
    {
        // Name and URI are lowercased in the key only, so calls that differ just in letter case
        // share one cached endpoint. For example, "Orders" and "orders" with the same URI,
        // direction, type id 3 and agent id 7 both map to the same key ending in
        // _orders_<uri>_<direction>_3_7. endPointType and logAgent are dereferenced here, so
        // neither may be null.
        var cacheKey = $"EndPointManager_CreateIfNotExists_{(endPointName ?? "").ToLowerInvariant()}_{(endPointUri ?? "").ToLowerInvariant()}_{(int)endPointDirection}_{endPointType.EndPointTypeId}_{logAgent.LogAgentId}";

        // When the base cache already holds the key, its stored endpoint is returned without
        // calling the factory. Otherwise the factory result is stored with an expiry 15 minutes
        // from now.
        var endPoint = this._cache.GetOrAdd(cacheKey, () => this.CreateIfNotExistsInternal(endPointName ?? "", endPointUri ?? "", endPointDirection, endPointType, logAgent, GetGuid(correlationId)), DateTimeOffset.Now.AddMinutes(15));

        return endPoint;
    }

    /// <summary>
    /// Has three outcomes: no match inserts a new row, a soft-deleted match is restored, and an
    /// active match is returned unchanged without any write.
    /// </summary>
    internal EndPoint CreateIfNotExistsInternal(string endPointName, string endPointUri, Direction endPointDirection, EndPointType endPointType, LogAgent logAgent, Guid correlationId)
    {
        // Check if endpoint exists
        EndPoint endPoint = this.endPointContext.SelectByNameUriDirectionTypeAgent(endPointName, endPointUri, endPointDirection, endPointType.EndPointTypeId, logAgent.LogAgentId);

        if (endPoint == null)
        {
            endPoint = this.endPointContext.Insert(new() { Name = endPointName, URI = endPointUri, DirectionId = endPointDirection, EndPointType = endPointType, LogAgent = logAgent }, GetGuid(correlationId));
            // Reassigns the caller's LogAgent so the returned object carries it regardless of what
            // Insert populated.
            endPoint.LogAgent = logAgent;

        }
        else if (endPoint.IsDeleted)
        {
            // Restore endpoint
            endPoint.LogAgent = logAgent;
            // IsDeleted is cleared on the object before Restore is called, so the returned
            // instance reports the endpoint as active.
            endPoint.IsDeleted = false;
            this.endPointContext.Restore(endPoint, GetGuid(correlationId));
        }

        return endPoint;
    }

    public IList<EndPoint> GetAllByMessageViewId(int messageViewId)
    {
        return this.endPointContext.SelectByMessageViewId(messageViewId, true).ToList();
    }

    public IList<EndPoint> GetAllActiveByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1, string filter = null, Direction? direction = null, int? endPointTypeId = null, int? logAgentId = null,string orderBy=null) 
    {
        return this.endPointContext.SelectByMessageViewId(messageViewId, false, numberOfItems, page, filter, direction, endPointTypeId, logAgentId, orderBy).ToList();
    }

    public int CountByMessageViewId(bool includeDeleted, int messageViewId, string filter, Direction? direction, int? endPointTypeId, int? logAgentId)
    {
        return this.endPointContext.CountByMessageViewId(includeDeleted, messageViewId, filter, direction, endPointTypeId, logAgentId);
    }

    public IList<EndPoint> GetAllByServiceId(int serviceId) 
    {
        return this.endPointContext.SelectByServiceId(serviceId, true).ToList();
    }

    public IList<EndPoint> GetAllActiveByServiceId(int serviceId)
    {
        return this.endPointContext.SelectByServiceId(serviceId, false).ToList();
    }
    [Obsolete("Use GetById")]
    public EndPoint GetByKey(int endPointId)
    {
        return GetById(endPointId);
    }

    public EndPoint GetById(int endPointId)
    {
        return this.endPointContext.SelectById(endPointId);
    }

    public EndPoint GetByNameUriDirectionTypeAgent(string name, string uri, Direction directionId, int endPointTypeId, int? logAgentId)
    {
        return this.endPointContext.SelectByNameUriDirectionTypeAgent(name, uri, directionId, endPointTypeId, logAgentId);
    }
    
    #endregion
    #region write

    /// <summary>
    /// An EndPointId with a value means an existing row and routes to Update, while a null id
    /// inserts. Either way the custom values are compressed first and the call runs inside the base
    /// policy's Execute.
    /// </summary>
    public EndPoint Save(EndPoint endPoint, Guid correlationId)
    {
        if (endPoint.EndPointId.HasValue)
        {
            return this.policy.Execute(() => this.endPointContext.Update(endPoint.CompressNewCustomValuesFileBase64(), GetGuid(correlationId))); // Use the ResilientPolicy for database updates
        }
        else 
        {
            return this.policy.Execute(() => this.endPointContext.Insert(endPoint.CompressNewCustomValuesFileBase64(), GetGuid(correlationId))); // Use the ResilientPolicy for database inserts   
        }
    }

    public void Delete(EndPoint endPoint, Guid correlationId)
    {
        this.endPointContext.Delete(endPoint, GetGuid(correlationId));
    }

    public void Restore(EndPoint endPoint, Guid correlationId)
    {
        this.policy.Execute(() => { 
        
            this.endPointContext.Restore(endPoint, GetGuid(correlationId));
        });
    }

    /// <summary>
    /// Returns the DAL's list of HardDeleteRefusal entries unchanged; this method adds no checks of
    /// its own.
    /// </summary>
    public virtual List<HardDeleteRefusal> HardDelete(IEnumerable<int> endPointIds, Guid correlationId)
    {
        return this.endPointContext.HardDelete(endPointIds, GetGuid(correlationId));
    }

	public void SyncEndPointsWithBizTalk(bool autoEnableTracking, int logAgentId)
    {
        endPointContext.SyncEndPointsWithBizTalk(autoEnableTracking,logAgentId);
    }
    #endregion
}
