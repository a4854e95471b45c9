using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

using System = Gallerel.Libraries.Model.Config.System;

/// <summary>
///     SystemManager managing information shared between apps.
/// </summary>
/// <seealso cref="Gallerel.Libraries.Core.Interfaces.BaseManager" />
public class SystemManager : BaseManager
{
    /// <summary>
    /// Data-access object for systems. It is built with the same connection string and user as the
    /// base manager.
    /// </summary>
    private readonly Systems systemContext;

    /// <summary>
    ///     Initializes a new instance of the <see cref="SystemManager" /> class.
    /// </summary>
    /// <param name="databaseConnectionString">The database connection string.</param>
    /// <param name="currentUser">The current user.</param>
    public SystemManager(string databaseConnectionString, string currentUser) :
        base(databaseConnectionString, currentUser)
    {
        systemContext = new Systems(databaseConnectionString, currentUser);
    }

    /// <summary>
    ///     Returns a list of all Systems.
    /// </summary>
    public IList<System> GetAll()
    {
        // ToList makes the query run here, so callers get a filled list and not a deferred
        // sequence.
        return systemContext.SelectAll().ToList();
    }

    /// <summary>
    ///     Returns a list of all Systems.
    /// </summary>
    /// <param name="numberOfItems">Number of items per page; default=-1 for all items in result</param>
    /// <param name="page">Current page, default=-1 for no paging</param>
    /// <param name="s">The search string</param>
    /// <param name="orderBy">The order by string</param>
    /// <param name="customMetaDataFilters">The custom metadata filters</param>
    /// <param name="matchNameOnly">Match only System names</param>
    /// <param name="componentTypeCategory">The Componenet Type Category</param>
    /// <param name="componentTypeId">The Componenet Type Id</param>
    /// <param name="c4Type">The C4 Type</param>
    public IList<System> GetAll(int numberOfItems = -1, int page = -1, string s = "", string orderBy = "", List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false,
        string componentTypeCategory = null, int? componentTypeId = null, int? c4Type = null)
    {
        // numberOfItems = -1 and page = -1 ask for no paging. The filters are passed by name so
        // their order in the data layer does not matter.
        return systemContext.SelectAll(numberOfItems: numberOfItems, page: page, s: s, orderBy: orderBy, customMetaDataFilters: customMetaDataFilters, matchNameOnly: matchNameOnly,
            componentTypeCategory: componentTypeCategory, componentTypeId: componentTypeId, c4Type: c4Type).ToList();
    }

    /// <summary>
    ///     Returns a list of all Active Systems.
    /// </summary>
    public IList<System> GetAllActive()
    {
        // Passing false gives the active subset, as in the other managers.
        return systemContext.SelectAll(false).ToList();
    }

    /// <summary>
    ///     Returns a list of all Active Systems.
    /// </summary>
    /// <param name="numberOfItems">Number of items per page; default=-1 for all items in result</param>
    /// <param name="page">Current page, default=-1 for no paging</param>
    /// <param name="filter">The search string</param>
    /// <param name="orderBy">The order by string</param>
    /// <param name="customMetaDataFilters">The custom metadata filters</param>
    /// <param name="matchNameOnly">Match only System names</param>
    /// <param name="componentTypeCategory">The Componenet Type Category</param>
    /// <param name="componentTypeId">The Componenet Type Id</param>
    /// <param name="c4Type">The C4 Type</param>
    public IList<System> GetAllActive(int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false,
        string componentTypeCategory = null, int? componentTypeId = null, int? c4Type = null)
    {
        // The parameter named filter here goes to the data layer's s argument.
        return systemContext.SelectAll(false, numberOfItems: numberOfItems, page: page, s: filter, orderBy: orderBy, customMetaDataFilters: customMetaDataFilters, matchNameOnly: matchNameOnly,
            componentTypeCategory: componentTypeCategory, componentTypeId: componentTypeId, c4Type: c4Type).ToList();
    }

    /// <summary>
    ///     Counts all.
    /// </summary>
    /// <param name="s">The s.</param>
    /// <param name="customMetaDataFilters">The custom metadata filters</param>
    /// <param name="matchNameOnly">Match only System names</param>
    /// <param name="componentTypeCategory">The Componenet Type Category</param>
    /// <param name="componentTypeId">The Componenet Type Id</param>
    /// <param name="c4Type">The C4 Type</param>
    public int CountAll(string s = "", List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false,
        string componentTypeCategory = null, int? componentTypeId = null, int? c4Type = null)
    {
        // Passes true explicitly for the full count. Every filter must match GetAll's, or page
        // counts will drift from the rows shown.
        return systemContext.CountAll(true, s, customMetaDataFilters, matchNameOnly,  componentTypeCategory: componentTypeCategory, componentTypeId: componentTypeId, c4Type: c4Type);
    }

    /// <summary>
    ///     Counts all.
    /// </summary>
    /// <param name="s">The s.</param>
    /// <param name="customMetaDataFilters">The custom metadata filters</param>
    /// <param name="matchNameOnly">Match only System names</param>
    /// <param name="componentTypeCategory">The Componenet Type Category</param>
    /// <param name="componentTypeId">The Componenet Type Id</param>
    /// <param name="c4Type">The C4 Type</param>
    public int CountAllActive(string s = "", List<CustomMetaDataFilter> customMetaDataFilters = null, bool matchNameOnly = false,
        string componentTypeCategory = null, int? componentTypeId = null, int? c4Type = null)
    {
        // Same as CountAll except for the false flag, matching GetAllActive.
        return systemContext.CountAll(false, s, customMetaDataFilters, matchNameOnly,  componentTypeCategory: componentTypeCategory, componentTypeId: componentTypeId, c4Type: c4Type);
    }

    /// <summary>
    /// Returns a list of all Systems by MessageView
    /// </summary>
    /// <param name="messageViewId">Message View Id</param>
    public IList<System> GetAllByMessageViewId(int messageViewId)
    {
        return systemContext.SelectByMessageViewId(messageViewId).ToList();
    }

    /// <summary>
    /// Returns a list of all active Systems by MessageView
    /// </summary>
    /// <param name="messageViewId">Message View Id</param>
    public IList<System> GetAllActiveByMessageViewId(int messageViewId, int numberOfItems = -1, int page = -1, string filter = null, string orderBy = null)
    {
        // null filter and orderBy are passed as given, unlike the empty-string defaults elsewhere.
        return systemContext.SelectByMessageViewId(messageViewId, false, numberOfItems, page, filter, orderBy).ToList();
    }

    /// <summary>
    /// Returns a count result from the database on all Systems by MessageView
    /// </summary>
    /// <param name="includeDeleted">flag that determines whether to include inactive (deleted) systems</param>
    /// <param name="messageViewId">Message View Id</param>
    /// <param name="filter">Filter on name</param>
    public int CountByMessageViewId(bool includeDeleted, int messageViewId, string filter)
    {
        // includeDeleted is the caller's choice here, not fixed as in CountAll and CountAllActive.
        return systemContext.CountByMessageViewId(includeDeleted, messageViewId, filter);
    }

    /// <summary>
    /// Returns a count result from the database on all Systems by Contracts
    /// </summary>
    /// <param name="includeDeleted">flag that determines whether to include inactive (deleted) systems</param>
    /// <param name="filter">Filter on name</param>
    public int CountByContracts(bool includeDeleted, string filter = "")
    {
        return systemContext.CountByContracts(includeDeleted, filter);
    }

    /// <summary>
    /// Returns a result from the database on all Systems by Contracts
    /// </summary>
    /// <param name="includeDeletedContracts">flag that determines whether to include inactive (deleted) contracts</param>
    /// <param name="numberOfItems">Number of items per page; default=-1 for all items in result</param>
    /// <param name="page">Current page, default=-1 for no paging</param>
    /// <param name="filter">Filter on name</param>
    /// <param name="orderBy">sort by</param>
    public List<System> GetByContracts(bool includeDeletedContracts, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "")
    {
        // The flag is about deleted contracts, not deleted systems. Pair it with CountByContracts
        // using the same filter for paging.
        return systemContext.SelectByContracts(includeDeletedContracts, numberOfItems, page, filter, orderBy);
    }

    /// <summary>
    /// Returns a count result from the database on all Systems by Services
    /// </summary>
    /// <param name="includeDeleted">flag that determines whether to include inactive (deleted) systems</param>
    /// <param name="filter">Filter on name</param>
    public int CountByServices(bool includeDeleted, string filter = "")
    {
        return systemContext.CountByServices(includeDeleted, filter);
    }

    /// <summary>
    /// Returns a result from the database on all Systems by Services
    /// </summary>
    /// <param name="includeDeletedContracts">flag that determines whether to include inactive (deleted) items</param>
    /// <param name="numberOfItems">Number of items per page; default=-1 for all items in result</param>
    /// <param name="page">Current page, default=-1 for no paging</param>
    /// <param name="filter">Filter on name</param>
    /// <param name="orderBy">sort by</param>
    public List<System> GetByServices(bool includeDeletedContracts, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "")
    {
        // Pair with CountByServices using the same filter to get a page count that agrees with the
        // rows.
        return systemContext.SelectByServices(includeDeletedContracts, numberOfItems, page, filter, orderBy);
    }

    /// <summary>
    ///     Returns a System based on the provided System Id, or null if the record is not found
    /// </summary>
    /// <param name="systemId">The System Id.</param>
    public System GetById(int systemId)
    {
        return systemContext.SelectById(systemId);
    }

    /// <summary>
    ///     Returns a System based on the provided System name
    /// </summary>
    /// <param name="name">The system name.</param>
    public System GetByName(string name)
    {
        return systemContext.SelectByName(name);
    }

    /// <summary>
    ///     Saves the specified system.
    /// </summary>
    /// <param name="system">The system.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    /// <returns>Saved system</returns>
    public virtual System Save(System system, Guid correlationId)
    {
        // A null SystemId means insert. Both paths run through the base class policy. Compression
        // sits inside the lambda, so it runs again on every attempt the policy makes. The cast is
        // needed because the extension does not return System.
        return system.SystemId.HasValue
            ? policy.Execute(() => systemContext.Update((System)CustomValuesExtension.CompressNewCustomValuesFileBase64(system), GetGuid(correlationId)))
            : policy.Execute(() => systemContext.Insert((System)CustomValuesExtension.CompressNewCustomValuesFileBase64(system), GetGuid(correlationId)));
    }

    /// <summary>
    ///     Returns the System associated with the Service ID
    /// </summary>
    /// <param name="serviceId">The Service ID</param>
    public System GetSystemByServiceId(int serviceId)
    {
        // Returns a single System for the service, unlike GetSystemByIntegrationId, which returns
        // many.
        return systemContext.SelectByServiceId(serviceId);
    }

    /// <summary>
    ///     Returns the Systems associated with the Integration ID
    /// </summary>
    /// <param name="integrationId">The Integration ID</param>
    public IEnumerable<System> GetSystemByIntegrationId(int integrationId)
    {
        // Returned straight from the data layer without ToList.
        return systemContext.SelectByIntegrationId(integrationId);
    }


    /// <summary>
    ///     Deletes the specified system.
    /// </summary>
    /// <param name="system">The system.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    public void Delete(System system, Guid correlationId)
    {
        // The context's Delete and Restore handle the deleted state. This class does not set
        // IsDeleted itself.
        systemContext.Delete(system, GetGuid(correlationId));
    }

    /// <summary>
    ///     Restore the specified system.
    /// </summary>
    /// <param name="system">The system.</param>
    /// <param name="correlationId">The correlation identifier.</param>
    public void Restore(System system, Guid correlationId)
    {
        systemContext.Restore(system, GetGuid(correlationId));
    }

    /// <summary>
    ///     Determines whether a System name is available.
    /// </summary>
    /// <param name="systemName">The System name.</param>
    public bool IsNameAvailable(string systemName)
    {
        // True only when SelectByName returns null for this name.
        return GetByName(systemName) == null;
    }
}
