using System.Transactions;

using Dapper;

using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config;

/// <summary>
/// DataAccess class for Domains.
/// </summary>
public class Domains(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
{
    /// <summary>
    /// This is built lazily on the first SelectAll and then reused for the lifetime of this
    /// instance.
    /// </summary>
    private List<DataAccess.QueryMultiSelectData<Domain>>? _dataToFetch_WithCustomMetaData;

    #region Get
    /// <summary>
    /// Selects all Domains.
    /// </summary>
    /// <param name="filter">Filter.</param>
    /// <param name="bpmIds">BPM ids.</param>
    /// <param name="customMetaDataFilters">Custom MetaData filters.</param>
    /// <param name="includeDeleted">Include soft-deleted Domains.</param>
    /// <param name="numberOfItems">Number of items per page.</param>
    /// <param name="page">Page to return.</param>
    /// <param name="orderBy">Optional order by.</param>
    /// <param name="componentTypeCategory">Optional component type category filter.</param>
    /// <param name="componentTypeId">Optional component type filter.</param>
    /// <returns>List of domains.</returns>
    public List<Domain> SelectAll(
        bool includeDeleted,
        int numberOfItems = -1,
        int page = -1,
        string filter = "",
        List<int>? bpmIds = null,
        List<CustomMetaDataFilter>? customMetaDataFilters = null,
        string? orderBy = null,
        string? componentTypeCategory = null,
        int? componentTypeId = null)
    {
        var parameters = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
        parameters.AddIntTable(bpmIds, "bpmIds");
        parameters.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");
        parameters.Add("@componentTypeCategory", componentTypeCategory);
        parameters.Add("@componentTypeId", componentTypeId);

        // The key selector attaches custom metadata rows to their Domain by DomainId. Value throws
        // if a returned Domain has no id.
        return QueryMultiSelect<Domain>(parameters, "cnfg_Domains_SelectAll", GetDataToFetch(), (d) => d.DomainId!.Value);
    }

    /// <summary>
    /// Counts all Domains.
    /// </summary>
    /// <param name="filter">Filter.</param>
    /// <param name="bpmIds">BPM ids.</param>
    /// <param name="customMetaDataFilters">Custom MetaData filters.</param>
    /// <param name="includeDeleted">Include soft-deleted Domains.</param>
    /// <param name="componentTypeCategory">Optional component type category filter.</param>
    /// <param name="componentTypeId">Optional component type filter.</param>
    /// <returns>Number of matching domains.</returns>
    public int CountAll(
        bool includeDeleted,
        string filter = "",
        List<int>? bpmIds = null,
        List<CustomMetaDataFilter>? customMetaDataFilters = null,
        string? componentTypeCategory = null,
        int? componentTypeId = null)
    {
        // These filters mirror SelectAll's, so a count matches the rows a paged select can return.
        // A filter added to one should be added to the other.
        var parameters = GetDefaultCountParameters(includeDeleted, filter);
        parameters.AddIntTable(bpmIds, "bpmIds");
        parameters.AddCustomMetaDataFilters(customMetaDataFilters, "customMetaDataFilters");
        parameters.Add("@componentTypeCategory", componentTypeCategory);
        parameters.Add("@componentTypeId", componentTypeId);

        return Count(parameters, "cnfg_Domains_CountAll");
    }

    /// <summary>
    /// Selects one Domain.
    /// </summary>
    /// <param name="domainId">Id of Domain.</param>
    /// <returns>Domain.</returns>
    public Domain? SelectById(int domainId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@domainId", domainId);

        return QueryLight<Domain>(parameters, "cnfg_Domains_SelectById").FirstOrDefault();
    }

    /// <summary>
    /// Selects one Domain.
    /// </summary>
    /// <param name="name">Unique name of Domain.</param>
    /// <returns>Domain.</returns>
    public Domain? SelectByName(string name)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@name", name);

        return QueryLight<Domain>(parameters, "cnfg_Domains_SelectByName").FirstOrDefault();
    }

    /// <summary>
    /// Selects Lite Domains by Domain ids.
    /// </summary>
    /// <param name="domainIds">Id of Domains.</param>
    /// <param name="includeDeleted">Include soft-deleted rows.</param>
    /// <returns>Light Domains.</returns>
    public virtual List<Domain> SelectLightByDomainIds(List<int> domainIds, bool includeDeleted = false)
    {
        var parameters = new DynamicParameters();
        parameters.AddIntTable(domainIds, "domainIds");
        parameters.Add("@includeDeleted", includeDeleted);

        return QueryLight<Domain>(parameters, "cnfg_Domains_SelectLightByDomainIds");
    }

    #endregion

    #region Insert or Update
    /// <summary>
    /// Inserts a Domain.
    /// </summary>
    /// <param name="domain">Domain.</param>
    /// <param name="correlationId">Correlation Id.</param>
    /// <returns>Instance of the inserted Domain.</returns>
    public Domain Insert(Domain domain, Guid correlationId)
    {
        // This uses the same connection string and user, so its work runs inside the ambient
        // TransactionScope opened below.
        var da_CustomMetaData = new CustomMetaDatas(connectionString, currentUser);


        var parameters = GetDefaultInsertUpdateParameters(domain, correlationId);
        parameters.Add("@componentTypeId", domain.ComponentTypeId);
        parameters.Add("@defaultBoundaryType", domain.DefaultBoundaryType);
        parameters.Add("@defaultTypeLabel", domain.DefaultTypeLabel);

        Domain insertedDomain;
        // Required joins a transaction already active on the caller's side or starts a new one. If
        // an exception skips Complete, the Domain row and its metadata roll back together.
        using (var txscope = new TransactionScope(TransactionScopeOption.Required))
        {
            // Single throws if the procedure returns no row or more than one. That leaves the
            // scope uncompleted, so nothing is kept.
            insertedDomain = QueryLight<Domain>(parameters, "cnfg_Domains_Insert").Single();
            domain.DomainId = insertedDomain.DomainId;


            // WithoutTransaction. We are already in a transaction, no need to create a new one.
            da_CustomMetaData.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(domain, null, correlationId);

            // Complete must be the last step in the scope. Any work after it would not be covered
            // by the commit decision.
            txscope.Complete();
        }

        // The re-read happens after the scope is disposed, so it returns the stored state rather
        // than the insert procedure's result row.
        return SelectById(insertedDomain.DomainId!.Value)!;
    }

    /// <summary>
    /// Updates a Domain.
    /// </summary>
    /// <param name="domain">Domain.</param>
    /// <param name="correlationId">Correlation Id.</param>
    /// <returns>Instance of the updated Domain.</returns>
    public Domain Update(Domain domain, Guid correlationId)
    {
        var da_CustomMetaData = new CustomMetaDatas(connectionString, currentUser);


        // Unlike Insert, an update also sends the row version held by the caller.
        var parameters = GetDefaultInsertUpdateParameters(domain, correlationId, hasRowVersion: true);
        parameters.Add("@domainId", domain.DomainId);
        parameters.Add("@componentTypeId", domain.ComponentTypeId);
        parameters.Add("@defaultBoundaryType", domain.DefaultBoundaryType);
        parameters.Add("@defaultTypeLabel", domain.DefaultTypeLabel);

        // The order matters. Existing metadata is read first, stale entries are deleted, then the
        // Domain is updated, and finally metadata is inserted or updated against the same
        // snapshot. A failure at any step rolls back all of them.
        using (var txscope = new TransactionScope(TransactionScopeOption.Required))
        {
            // Find existing CustomMetaData
            var customMetaData_Existing = da_CustomMetaData.SelectByDomainId(domain.DomainId!.Value);


            // WithoutTransaction. We are already in a transaction, no need to create a new one.
            da_CustomMetaData.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(domain, customMetaData_Existing, correlationId);


            // Update Domain.
            QueryLight<Domain>(parameters, "cnfg_Domains_Update").Single();


            // WithoutTransaction. We are already in a transaction, no need to create a new one.
            da_CustomMetaData.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(domain, customMetaData_Existing, correlationId);

            // If this is not reached, disposing the scope discards the deletions as well as the
            // update.
            txscope.Complete();
        }

        // This re-reads outside the scope, so the caller gets the committed Domain including any
        // values the procedure changed.
        return SelectById(domain.DomainId!.Value)!;
    }
    #endregion

    #region Delete
    /// <summary>
    /// Marks a Domain as soft-deleted.
    /// </summary>
    /// <param name="domainId">Id of Domain.</param>
    /// <param name="correlationId">Correlation Id.</param>
    public void Delete(int domainId, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@domainId", domainId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        // This is a soft delete. The row can be brought back with Restore and is listed by
        // SelectAll when includeDeleted is true.
        Execute(parameters, "cnfg_Domains_Delete");
    }

    /// <summary>
    /// Restores a soft-deleted Domain.
    /// </summary>
    /// <param name="domainId">Id of Domain.</param>
    /// <param name="correlationId">Correlation Id.</param>
    public void Restore(int domainId, Guid correlationId)
    {
        var parameters = new DynamicParameters();
        parameters.Add("@domainId", domainId);
        parameters.Add("@domainUser", currentUser);
        parameters.Add("@correlationId", correlationId);

        // Restore sends the same user and correlation id as Delete, so both steps carry the same
        // attribution.
        Execute(parameters, "cnfg_Domains_Restore");
    }
    #endregion


    #region MISC
    /// <summary>
    /// Gets data to fetch from database.
    /// </summary>
    /// <returns>List of Types to fetch.</returns>
    private List<DataAccess.QueryMultiSelectData<Domain>> GetDataToFetch(bool withCustomMetaData = true)
    {
        // The first call fills the cache and every later call returns that same list.
        if (_dataToFetch_WithCustomMetaData == null)
        {
            _dataToFetch_WithCustomMetaData = MakeReadMethods<Domain, CustomMetaData>(
                DefaultReadMethod_CustomMetaDataFilterResult);
        }

        return _dataToFetch_WithCustomMetaData;
    }
    #endregion
}
