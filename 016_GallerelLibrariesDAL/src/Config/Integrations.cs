using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.Libraries.DAL.Config;

public class Integrations(string connectionString, string currentUser) : DataAccess(connectionString, currentUser)
{
    private List<QueryMultiSelectData<Integration>> _dataToFetch;
    private List<QueryMultiSelectData<Integration>> _dataToFetch_WithMonitorAndLogViews;
    private List<QueryMultiSelectData<Integration>> _dataToFetch_WithCustomMetaData;
    private List<QueryMultiSelectData<Integration>> _dataToFetch_LightModelWithCustomMetaData;

    /// <summary>
    /// The metadata plan is only used when light model is off. The projection key is the
    /// integration id, so every row must carry one.
    /// </summary>
    public List<Integration> SelectAll(bool includeDeleted, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", List<CustomMetaDataFilter> customMetaDataFilters = null, bool lightModel = false, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
    {
        var p = this.GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
        CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p, customMetaDataFilters);
        p.Add("@lightModel", lightModel);
        p.Add("@componentTypeCategory", componentTypeCategory);
        p.Add("@componentTypeId", componentTypeId);
        AddTagIdsFilter(p, tagIds);

        // Passing false for views and true for metadata picks the base plan plus metadata, unless
        // light model is set.
        return QueryMultiSelect(p, "cnfg_Integrations_SelectAll", GetDataToFetch(false, true, lightModel), i => i.IntegrationId.Value);
    }

    /// <summary>
    /// Count items takes includeDeleted and filter as arguments.
    /// </summary>
    /// <param name="includeDeleted">Should items that's marked as deleted in database be included in the list or not.</param>
    /// <param name="filter">If the set of items is filtered.</param>
    /// <returns></returns>
    public int CountAll(bool includeDeleted, string filter = "", List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
    {
        // Filter is only sent when not empty, so an empty string and null both mean no filter.
        var p = new DynamicParameters();

        p.Add("@includeDeleted", includeDeleted);

        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        CustomMetaDataFilterTableType.AddCustomMetaDataFilters(p, customMetaDataFilters);
        p.Add("@componentTypeCategory", componentTypeCategory);
        p.Add("@componentTypeId", componentTypeId);
        AddTagIdsFilter(p, tagIds);

        return this.Count(p, "cnfg_Integrations_CountAll");
    }

    /// <summary>
    /// SelectInMonitorViewsByRoles selects all items that the supplied roles has access to.
    /// </summary>
    /// <param name="roleIds">The roles's Ids.</param>
    /// <param name="numberOfItems">The number of result to get used in the paging.</param>
    /// <param name="page">The page number used in the paging.</param>
    /// <param name="filter">If the set of items is filtered.</param>
    /// <param name="orderBy">If the set of items is ordered.</param>
    /// <returns></returns>
    public List<Integration> SelectLightInMonitorViewsByRoles(List<int> roleIds, bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
    {
        var p = new DynamicParameters();
        IdArrayTableType.AddIdTable(p, roleIds, "roleIds");

        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);
        p.Add("@includeDeleted", includeDeleted);

        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        // A whitespace-only order is not sent, while a whitespace filter above is still sent.
        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            p.Add("@orderBy", orderBy);
        }

        using (var connection = this.CreateConnection())
        {
            return connection.Query<Integration>("cnfg_Integrations_SelectLightInMonitorViewsByRoles", p, commandType: System.Data.CommandType.StoredProcedure).ToList();
        }
    }//end of method

    /// <summary>
    /// Selects the monitor status of the integrations the supplied roles have access to.
    /// </summary>
    /// <param name="roleIds">The roles's Ids.</param>
    /// <param name="integrationIds">The integrations' Ids.</param>
    /// <returns></returns>
    public List<IntegrationMonitorStatus> SelectStatusByRoles(List<int> roleIds, List<int> integrationIds = null)
    {
        var p = new DynamicParameters();
        IdArrayTableType.AddIdTable(p, roleIds, "roleIds");
        IdArrayTableType.AddIdTable(p, integrationIds, "integrationIds");

        using var connection = this.CreateConnection();
        return connection.Query<IntegrationMonitorStatus>("cnfg_Integrations_MonitorViews_Status_SelectByRoles", p, commandType: System.Data.CommandType.StoredProcedure).ToList();
    }//end of method


    public int CountInMonitorViewsByRoles(List<int> roleIds, bool includeDeleted, string filter = "")
    {
        var p = new DynamicParameters();
        IdArrayTableType.AddIdTable(p, roleIds, "roleIds");
        p.Add("@includeDeleted", includeDeleted);

        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        return Count(p, "cnfg_Integrations_CountInMonitorViewsByRoles");
    }


    public List<Integration> SelectByMessageViewId(int messageViewId, bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = null, string orderBy = null, bool lightModel = false)
    {
        DynamicParameters p = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
        p.Add("@messageViewId", messageViewId);
        p.Add("@lightModel", lightModel);

        // The light path uses a simple mapper instead of the multi-map parser, so services and
        // contracts are not filled in.
        if (lightModel)
        {
            return QueryLight<Integration>(p, "cnfg_Integrations_SelectByMessageViewId");
        }

        return Query(p, "cnfg_Integrations_SelectByMessageViewId");
    }

    public int CountByMessageViewId(bool includeDeleted, int messageViewId, string filter)
    {
        var p = GetDefaultCountParameters(includeDeleted, filter);
        p.Add("@messageViewId", messageViewId);
        return Count(p, "cnfg_Integrations_CountByMessageViewId");
    }

    /// <summary>
    /// The link rows need the new id, so the integration row is inserted first and its id is copied
    /// back before any child is written.
    /// </summary>
    public Integration Insert(Integration integration, Guid correlationId)
    {
        var customFieldsDataAccess = new CustomFields(this.connectionString, this.currentUser);
        var customMetaData = new CustomMetaDatas(this.connectionString, this.currentUser);
        var messageViews = new MessageViews(this.connectionString, this.currentUser);
        var p = this.GetDefaultInsertUpdateParameters(integration, correlationId);

        // C4 Architecture Support
        p.Add("@componentTypeId", integration.ComponentTypeId);
        p.Add("@c4ComponentKind", integration.C4ComponentKind);
        p.Add("@c4Technology", integration.C4Technology);

        Integration inserted;

        // Required joins an ambient transaction if one exists; otherwise everything below rolls
        // back together unless Complete is reached.
        using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
        {
            // Single throws unless the procedure returns exactly one integration.
            inserted = this.QueryMultiSelect(p, "cnfg_Integrations_Insert", GetDataToFetch(), i => i.IntegrationId.Value).Single();
            integration.IntegrationId = inserted.IntegrationId;

            // Passing null as the old lists means every supplied service, contract, field and view
            // is inserted.
            this.InsertServicesInIntegration(integration, null, correlationId);
            this.InsertContractsInIntegration(integration, null, correlationId);
            customFieldsDataAccess.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(integration, null, correlationId);
            customMetaData.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(integration, null, correlationId);
            messageViews.WithoutTransaction_InsertMessageViewsInIntegration(integration.IntegrationId, integration.MonitorViews, null, correlationId);
            messageViews.WithoutTransaction_InsertMessageViewsInIntegration(integration.IntegrationId, integration.LogViews, null, correlationId);

            scope.Complete();
        }

        // Read again after the scope is disposed so the caller gets stored values with views
        // included.
        return this.SelectById(inserted.IntegrationId.Value, true);
    }

    /// <summary>
    /// Order matters: old state is read first, links missing from the new model are deleted, the
    /// row is updated, then missing links are added. The old lists are reused for the inserts so
    /// that existing links are skipped.
    /// </summary>
    public Integration Update(Integration integration, Guid correlationId)
    {
        var configuredServicesDataAccess = new Services(this.connectionString, this.currentUser);
        var contractsDataAccess = new Contracts(this.connectionString, this.currentUser);
        var customFieldsDataAccess = new CustomFields(this.connectionString, this.currentUser);
        var customMetaData = new CustomMetaDatas(this.connectionString, this.currentUser);
        var messageViews = new MessageViews(this.connectionString, this.currentUser);

        var p = this.GetDefaultInsertUpdateParameters(integration, correlationId, true);

        p.Add("@isActive", integration.IsActive);
        p.Add("@isDeleted", integration.IsDeleted);
        p.Add("@integrationId", integration.IntegrationId);

        // C4 Architecture Support
        p.Add("@componentTypeId", integration.ComponentTypeId);
        p.Add("@c4ComponentKind", integration.C4ComponentKind);
        p.Add("@c4Technology", integration.C4Technology);

        using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
        {
            // Fetch the old integration from the db.
            var oldintegration = this.SelectById(integration.IntegrationId.Value, true);

            var oldServices = oldintegration.Services;
            // Services come from the integration read, while contracts use a separate light query.
            var oldContracts = contractsDataAccess.SelectLightByIntegrationId(integration.IntegrationId.Value);

            // Fetch all custom fields from database.
            var oldCustomFields = customFieldsDataAccess.SelectByIntegrationId(integration.IntegrationId.Value);

            // Fetch all custom meta data from database.
            var oldCustomMetaDatas = customMetaData.SelectByIntegrationId(integration.IntegrationId.Value);

            this.DeleteServicesInIntegration(integration, oldServices, correlationId);
            this.DeleteContractsInIntegration(integration, oldContracts, correlationId);
            customFieldsDataAccess.WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(integration, oldCustomFields, correlationId);
            customMetaData.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(integration, oldCustomMetaDatas, correlationId);

            // Delete messageViews if Integration supplied/updated Integration contains empty or missing MessageViews.
            if (integration.MonitorViews != null || integration.LogViews != null)
            {
                // Create a list with new messageViewIds.
                var listOfNewMessageViewIds = new List<int>();

                if (integration.MonitorViews != null)
                {
                    // Every supplied view needs an id; a view without one throws here.
                    listOfNewMessageViewIds.AddRange(integration.MonitorViews.Select(v => v.MessageViewId.Value).ToList());
                }

                if (integration.LogViews != null)
                {
                    listOfNewMessageViewIds.AddRange(integration.LogViews.Select(v => v.MessageViewId.Value).ToList());
                }

                // Delete all messageViews that's not included in the new list.
                messageViews.WithoutTransaction_DeleteIntegrationsInMessageViewsByIntegrationId(integration.IntegrationId, listOfNewMessageViewIds, correlationId);
            }


            // The result is read only to enforce exactly one row through Single.
            this.QueryMultiSelect(p, "cnfg_Integrations_Update", GetDataToFetch(), i => i.IntegrationId.Value).Single();

            this.InsertServicesInIntegration(integration, oldServices, correlationId);
            this.InsertContractsInIntegration(integration, oldContracts, correlationId);
            customFieldsDataAccess.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(integration, oldCustomFields, correlationId);
            customMetaData.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(integration, oldCustomMetaDatas, correlationId);
            messageViews.WithoutTransaction_InsertMessageViewsInIntegration(integration.IntegrationId, integration.MonitorViews, oldintegration.MonitorViews, correlationId);
            messageViews.WithoutTransaction_InsertMessageViewsInIntegration(integration.IntegrationId, integration.LogViews, oldintegration.LogViews, correlationId);

            scope.Complete();
        }

        return this.SelectById(integration.IntegrationId.Value, true);
    }


    /// <summary>
    /// Marked as an error, so any call fails to compile.
    /// </summary>
    [Obsolete("Use SelectById", true)]
    public Integration SelectByKey(int? integrationId)
    {
        // Value throws when the id is null.
        return this.SelectById(integrationId.Value);
    }

    public Integration SelectById(int integrationId, bool includeMonitorAndLogViews = false)
    {
        var p = new DynamicParameters();
        p.Add("@integrationId", integrationId);
        p.Add("@includeMonitorAndLogViews", includeMonitorAndLogViews);

        return this.QueryMultiSelect(p, "cnfg_Integrations_SelectByKey", this.GetDataToFetch(includeMonitorAndLogViews), i => i.IntegrationId.Value).FirstOrDefault();
    }

    public Integration SelectByName(string name)
    {
        var p = new DynamicParameters();
        p.Add("@name", name);
        return this.QueryMultiSelect(p, "cnfg_Integrations_SelectByName", GetDataToFetch(), i => i.IntegrationId.Value).FirstOrDefault();
    }

    public void Delete(Integration integration, Guid correlationId)
    {
        var p = new DynamicParameters();
        p.Add("@integrationId", integration.IntegrationId);
        p.Add("@domainUser", this.currentUser);
        p.Add("@correlationId", correlationId);

        this.Execute(p, "cnfg_Integrations_Delete");
    }

    public void Restore(Integration integration, Guid correlationId)
    {
        var p = new DynamicParameters();
        p.Add("@integrationId", integration.IntegrationId);
        p.Add("@domainUser", this.currentUser);
        p.Add("@correlationId", correlationId);

        this.Execute(p, "cnfg_Integrations_Restore");
    }

    /// <summary>
    /// A null service list on the model means remove all links; an empty list also removes all,
    /// since Except then keeps every old service.
    /// </summary>
    private void DeleteServicesInIntegration(Integration integration, List<Service> oldServices, Guid correlationId)
    {
        List<Service> servicesToRemove;

        // Need to check if supplied integration contains Services or if it's empty's scenario for removing All Services from Integration.
        if (integration.Services != null)
        {
            // Fetch ServicesInIntegration that needs to be deleted.
            servicesToRemove = oldServices.Except<Service>(integration.Services, new Service_Id_Comparer()).ToList();
        }
        else
        {
            servicesToRemove = oldServices;
        }

        // Store objects in SQL DB.
        foreach (var service in servicesToRemove)
        {
            // Arguments for Stored Procedure.
            var p = new DynamicParameters();
            p.Add("@integrationId", integration.IntegrationId.Value);
            p.Add("@serviceId", service.ServiceId.Value);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            this.Execute(p, "cnfg_ServicesInIntegrations_Delete");
        }
    }

    /// <summary>
    /// Only adds links. Removal is done beforehand by the delete method, so a null or empty list
    /// does nothing here.
    /// </summary>
    private void InsertServicesInIntegration(Integration integration, List<Service> oldServices, Guid correlationId)
    {
        if (integration.Services == null || integration.Services.Count == 0)
        {
            // Nothing to do here.
            return;
        }

        if (oldServices == null)
        {
            // If null we need an empty list to stop null references.
            oldServices = new List<Service>();
        }

        // Add ServicesInIntegration that's not already in the list.
        foreach (var service in integration.Services)
        {
            // A new comparer is made for each item; matching is by service id.
            if (!oldServices.Contains(service, new Service_Id_Comparer()))
            {
                // Arguments for Stored Procedure.
                var p = new DynamicParameters();
                p.Add("@integrationId", integration.IntegrationId);
                p.Add("@serviceId", service.ServiceId);
                p.Add("@domainUser", this.currentUser);
                p.Add("@correlationId", correlationId);

                this.Execute(p, "cnfg_ServicesInIntegrations_Insert");
            }
        }
    }

    /// <summary>
    /// Same rules as for services: null or empty contracts remove all old links, and contracts
    /// match by id.
    /// </summary>
    private void DeleteContractsInIntegration(Integration integration, List<Contract> oldContracts, Guid correlationId)
    {
        List<Contract> contractsToRemove;

        // Need to check if supplied integration contains Contracts or if it's empty's scenario for removing All Contracts from Integration.
        if (integration.Contracts != null)
        {
            // Fetch ContractsInIntegration that needs to be deleted.
            contractsToRemove = oldContracts.Except<Contract>(integration.Contracts, new Contract_Id_Comparer()).ToList();
        }
        else
        {
            contractsToRemove = oldContracts;
        }

        // Store objects in SQL DB.
        foreach (var contract in contractsToRemove)
        {
            // Arguments for Stored Procedure.
            var p = new DynamicParameters();
            p.Add("@integrationId", integration.IntegrationId.Value);
            p.Add("@contractId", contract.ContractId.Value);
            p.Add("@domainUser", this.currentUser);
            p.Add("@correlationId", correlationId);

            this.Execute(p, "cnfg_ContractsInIntegrations_Delete");
        }
    }//end of method



    /// <summary>
    /// Adds only contracts whose id is not already linked.
    /// </summary>
    private void InsertContractsInIntegration(Integration integration, List<Contract> oldContracts, Guid correlationId)
    {
        if (integration.Contracts == null || integration.Contracts.Count == 0)
        {
            // Nothing to do here.
            return;
        }

        if (oldContracts == null)
        {
            // If null we need an empty list to stop null references.
            oldContracts = new List<Contract>();
        }

        // Add ContractsInIntegration that's not already in the list.
        foreach (var contract in integration.Contracts)
        {
            if (!oldContracts.Contains(contract, new Contract_Id_Comparer()))
            {
                // Arguments for Stored Procedure.
                var p = new DynamicParameters();
                p.Add("@integrationId", integration.IntegrationId);
                p.Add("@contractId", contract.ContractId);
                p.Add("@domainUser", this.currentUser);
                p.Add("@correlationId", correlationId);

                this.Execute(p, "cnfg_ContractsInIntegrations_Insert");
            }
        }
    }//end of method

    /// <summary>
    /// Selects an ie_Integration by PK (Primary Key) if the supplied roles have access to it in a monitor view
    /// </summary>
    /// <param name="integrationId">ie_Integration PK</param>
    /// <returns>Integration or null (if not found)</returns>
    public Integration SelectLightByIntegrationIdAndRolesInMonitorViews(int integrationId, List<int> roleIds)
    {

        // Arguments for Stored Procedure.
        var p = new DynamicParameters();
        p.Add("@integrationId", integrationId);
        IdArrayTableType.AddIdTable(p, roleIds, "roleIds");

        using (var connection = this.CreateConnection())
        {
            // SingleOrDefault returns null when nothing is found but throws if the procedure
            // returns more than one row.
            return connection.Query<Integration>("cnfg_Integrations_SelectLightByIntegrationIdAndRolesInMonitorViews", p, commandType: System.Data.CommandType.StoredProcedure).SingleOrDefault();
        }
    }//end of method




    /// <summary>
    /// Returns all integrations the service are used in
    /// </summary>
    /// <param name="serviceId">ie_Integration Id</param>
    /// <returns>list of integrations</returns>
    public List<Integration> SelectByServiceId(int serviceId, bool includeDeleted)
    {
        var p = new DynamicParameters();
        p.Add("@serviceId", serviceId);
        p.Add("@includeDeleted", includeDeleted);

        using (var connection = this.CreateConnection())
        {
            return connection.Query<Integration>("cnfg_Integrations_SelectLightByServiceId", p, commandType: System.Data.CommandType.StoredProcedure).ToList();
        }
    }//end of method

    /// <summary>
    /// Returns all integrations the contract are used in
    /// </summary>
    /// <param name="contractId">The contract's Id</param>
    /// <returns>list of integrations</returns>
    public List<Integration> SelectByContractId(int contractId, bool includeDeleted)
    {
        var p = new DynamicParameters();
        p.Add("@contractId", contractId);
        p.Add("@includeDeleted", includeDeleted);

        using (var connection = this.CreateConnection())
        {
            return connection.Query<Integration>("cnfg_Integrations_SelectLightByContractId", p, commandType: System.Data.CommandType.StoredProcedure).ToList();
        }
    }//end of method

    /// <summary>
    /// SelectByServiceId selects all items that a specified service has in its TransportContracts and returns their connected Integrations.
    /// </summary>
    /// <param name="serviceId">The service's Id.</param>
    /// <param name="includeDeleted">Should items that's marked as deleted in database be included in the list or not.</param>
    /// <param name="numberOfItems">The number of result to get used in the paging.</param>
    /// <param name="page">The page number used in the paging.</param>
    /// <param name="filter">If the set of items is filtered.</param>
    /// <param name="orderBy">If the set of items is ordered.</param>
    /// <returns></returns>
    public List<Integration> SelectByServiceId(int serviceId, bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
    {
        var p = new DynamicParameters();
        p.Add("@serviceId", serviceId);
        p.Add("@includeDeleted", includeDeleted);
        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);

        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            p.Add("@orderBy", orderBy);
        }

        return this.Query(p, "cnfg_Integrations_SelectByServiceId");
    }

    /// <summary>
    /// Count items takes serviceId, includeDeleted and filter as arguments.
    /// </summary>
    /// <param name="serviceId">The service's Id.</param>
    /// <param name="includeDeleted">Should items that's marked as deleted in database be included in the list or not.</param>
    /// <param name="filter">If the set of items is filtered.</param>
    /// <returns></returns>
    public int CountByServiceId(int serviceId, bool includeDeleted, string filter = "")
    {
        var p = new DynamicParameters();

        p.Add("@serviceId", serviceId);
        p.Add("@includeDeleted", includeDeleted);

        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        return this.Count(p, "cnfg_Integrations_CountByServiceId");
    }

    /// <summary>
    /// SelectBySystemId selects all items that a specified system has in its TransportContracts and returns their connected Integrations.
    /// </summary>
    /// <param name="systemId">The system's Id.</param>
    /// <param name="includeDeleted">Should items that's marked as deleted in database be included in the list or not.</param>
    /// <param name="numberOfItems">The number of result to get used in the paging.</param>
    /// <param name="page">The page number used in the paging.</param>
    /// <param name="filter">If the set of items is filtered.</param>
    /// <param name="orderBy">If the set of items is ordered.</param>
    /// <returns></returns>
    public List<Integration> SelectBySystemId(int systemId, bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
    {
        var p = new DynamicParameters();
        p.Add("@systemId", systemId);
        p.Add("@includeDeleted", includeDeleted);
        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);
        // The same procedure serves both the full and the light read; this flag chooses the shape
        // of the rows.
        p.Add("@light", false);

        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            p.Add("@orderBy", orderBy);
        }

        // Full rows go through the multi-map parser, so the procedure must return the split
        // columns in order.
        return this.Query(p, "cnfg_Integrations_SelectBySystemId");
    }



    /// <summary>
    /// SelectBySystemId selects all items that a specified system has in its TransportContracts and returns their connected Integrations.
    /// </summary>
    /// <param name="systemId">The system's Id.</param>
    /// <param name="includeDeleted">Should items that's marked as deleted in database be included in the list or not.</param>
    /// <param name="numberOfItems">The number of result to get used in the paging.</param>
    /// <param name="page">The page number used in the paging.</param>
    /// <param name="filter">If the set of items is filtered.</param>
    /// <param name="orderBy">If the set of items is ordered.</param>
    /// <returns></returns>
    public List<Integration> SelectLightBySystemId(int systemId, bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
    {
        var p = new DynamicParameters();
        p.Add("@systemId", systemId);
        p.Add("@includeDeleted", includeDeleted);
        p.Add("@numberOfItems", numberOfItems);
        p.Add("@page", page);
        p.Add("@light", true);

        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            p.Add("@orderBy", orderBy);
        }

        using (var connection = this.CreateConnection())
        {
            // Light rows are mapped flat, with no services attached.
            return connection.Query<Integration>("cnfg_Integrations_SelectBySystemId", p, commandType: System.Data.CommandType.StoredProcedure).ToList();
        }
    }

    /// <summary>
    /// Count items takes systemId, includeDeleted and filter as arguments.
    /// </summary>
    /// <param name="systemId">The system's Id.</param>
    /// <param name="includeDeleted">Should items that's marked as deleted in database be included in the list or not.</param>
    /// <param name="filter">If the set of items is filtered.</param>
    /// <returns></returns>
    public int CountBySystemId(int systemId, bool includeDeleted, string filter = "")
    {
        var p = new DynamicParameters();

        p.Add("@systemId", systemId);
        p.Add("@includeDeleted", includeDeleted);

        if (!string.IsNullOrEmpty(filter))
        {
            p.Add("@filter", filter);
        }

        return this.Count(p, "cnfg_Integrations_CountBySystemId");
    }



    /// <summary>
    /// Each row holds a service id and a system. The system is set on the matching service in every
    /// integration loaded so far, because one service can belong to several integrations.
    /// </summary>
    private void SystemReader(QueryMultiSelectData<Integration> tpl, Dictionary<int, Integration> iD, SqlMapper.GridReader g)
    {
        var list = g.Read<int, Model.Config.System, int>(
            (serviceId, system) =>
            {
                foreach (var i in iD.Values)
                {
                    // This assumes every loaded integration has a service list; a null list would
                    // throw here.
                    var s = i.Services.FirstOrDefault(ser => ser.ServiceId == serviceId);
                    if (s != null)
                    {
                        s.System = system;
                    }
                }

                return 1;
            },
            "SystemId").ToList();
    } //end of method

    /// <summary>
    /// Adds each transport contract to the matching service of every loaded integration, creating
    /// the list on first use.
    /// </summary>
    private void TransportContractReader(QueryMultiSelectData<Integration> tpl, Dictionary<int, Integration> iD, SqlMapper.GridReader g)
    {
        var list = g.Read<int, Model.Config.TransportContract, int>(
            (serviceId, tc) =>
            {
                foreach (var i in iD.Values)
                {
                    var s = i.Services.FirstOrDefault(ser => ser.ServiceId == serviceId);
                    if (s != null)
                    {
                        s.TransportContracts ??= [];
                        s.TransportContracts.Add(tc);
                    }
                }

                return 1;
            },
            "TransportContractId").ToList();
    } //end of method

    /// <summary>
    /// Searches every service of every integration for the contract id. The work grows with
    /// integrations times services times contracts for each row.
    /// </summary>
    private void MessageTypeReader(QueryMultiSelectData<Integration> tpl, Dictionary<int, Integration> iD, SqlMapper.GridReader g)
    {
        var list = g.Read<int, Model.Config.MessageType, int>(
            (transportContractId, mt) =>
            {
                foreach (var i in iD.Values)
                {
                    if (i.Services != null)
                    {
                        foreach (var s in i.Services)
                        {
                            if (s.TransportContracts != null)
                            {
                                var tc = s.TransportContracts.FirstOrDefault(t => t.TransportContractId == transportContractId);
                                if (tc != null)
                                {
                                    tc.MessageTypes ??= [];
                                    if (!tc.MessageTypes.Any(m => ReferenceEquals(m, mt)))
                                    {
                                        tc.MessageTypes.Add(mt);
                                    }
                                }
                            }//end of if 
                        }//end of foreach
                    }//end of if 
                }//end of foreach

                return 1;
            },
            "MessageTypeId").ToList();
    } //end of method

    /// <summary>
    /// Same walk as the message type reader; here a null service in a list is also skipped.
    /// </summary>
    private void EndPointReader(QueryMultiSelectData<Integration> tpl, Dictionary<int, Integration> iD, SqlMapper.GridReader g)
    {
        var list = g.Read<int, Model.Config.EndPoint, int>(
            (transportContractId, ep) =>
            {
                foreach (var i in iD.Values)
                {
                    if (i.Services != null)
                    {
                        foreach (var s in i.Services)
                        {
                            if (s != null && s.TransportContracts != null)
                            {
                                var tc = s.TransportContracts.FirstOrDefault(t => t.TransportContractId == transportContractId);
                                if (tc != null)
                                {
                                    tc.EndPoints ??= [];
                                    if (!tc.EndPoints.Any(x => ReferenceEquals(x, ep)))
                                    {
                                        tc.EndPoints.Add(ep);
                                    }
                                }
                            }
                        }
                    }
                }

                return 1;
            },
            "EndPointId").ToList();
    } //end of method



    /// <summary>
    /// The tag is added to a monitor view with that id, or to a log view if no monitor view
    /// matches. Both view lists must be present on every integration or this throws.
    /// </summary>
    private void ArticleTagReader(QueryMultiSelectData<Integration> tpl, Dictionary<int, Integration> iD, SqlMapper.GridReader g)
    {
        var list = g.Read<int, ArticleTag, int>(
            (messageViewId, at) =>
            {
                foreach (var i in iD.Values)
                {
                    Model.Config.Interfaces.MessageView monitorView = i.MonitorViews.FirstOrDefault(m => m.MessageViewId.Value == messageViewId);
                    monitorView ??= i.LogViews.FirstOrDefault(m => m.MessageViewId.Value == messageViewId);

                    if (monitorView != null)
                    {
                        monitorView.Tags ??= [];
                        monitorView.Tags.Add(ArticleTags.AsTag(at));
                    }
                }

                return 1;
            },
            "ArticleTagId").ToList();
    } //end of method

    /// <summary>
    /// Builds the read plans once per instance and caches them. Every call returns one of four
    /// shared lists, so callers must not change them. Light model wins over monitor and log views,
    /// and those win over custom metadata.
    /// </summary>
    private List<QueryMultiSelectData<Integration>> GetDataToFetch(bool includeMonitorAndLogViews = false, bool includeCustomMetaData = false, bool lightModel = false)
    {
        // Only the base list is checked, but all four lists are filled in the same block, so the
        // others are never null once it is set.
        if (this._dataToFetch == null)
        {
            // One plan per result set after the first, in the order the procedure returns them. A
            // null entry means the default reader for that type.
            this._dataToFetch_WithMonitorAndLogViews = this.MakeReadMethods<Integration, Model.Config.Service, Model.Config.System, Model.Config.TransportContract, Model.Config.MessageType, Model.Config.EndPoint, Model.Config.MonitorView, Model.Config.LogView, Model.Config.ArticleTag>(
                null,
                this.SystemReader, // Service then System is mapped in one multimap statement so the id must of service's Id so no double
                                   // reading of the system is done.

                this.TransportContractReader, // Service then TransportContract is mapped in one multimap statement so the id must of
                                              // service's Id so no double reading of the TransportContract is done.
                this.MessageTypeReader, // TransportContract then MessageType so the id must be of TransportContract's Id so no double
                                        // reading of the message type is done.
                this.EndPointReader, // TransportContract then EndPoint so the id must be of TransportContract's Id so no double reading
                                     // of the endpoint is done.
                null,
                null,
                ArticleTagReader
                );

            // Entries 5 and 6 are the monitor and log views; they split on the view id so the
            // integration key and the view are read as separate objects.
            this._dataToFetch_WithMonitorAndLogViews[5].SplitOn = "MessageViewId";
            this._dataToFetch_WithMonitorAndLogViews[6].SplitOn = "MessageViewId";

            // The first five entries (service, system, transport contract, message type, endpoint)
            // form the base plan. The view and tag readers are left out, so a procedure used with
            // this plan must not return those result sets.
            this._dataToFetch = this._dataToFetch_WithMonitorAndLogViews.Take(5).ToList();


            // Take makes a new list, so adding the metadata reader does not change the base plan
            // or the full plan.
            this._dataToFetch_WithCustomMetaData = this._dataToFetch_WithMonitorAndLogViews.Take(5).ToList();
            this._dataToFetch_WithCustomMetaData.Add(this.MakeReadMethod<Integration, CustomMetaData>(this.DefaultReadMethod_CustomMetaDataFilterResult<Integration>));

            // The light plan reads only custom metadata after the main rows.
            this._dataToFetch_LightModelWithCustomMetaData = this.MakeReadMethods<Integration, CustomMetaData>(this.DefaultReadMethod_CustomMetaDataFilterResult<Integration>);
        }

        if (lightModel)
        {
            return this._dataToFetch_LightModelWithCustomMetaData;
        }

        if (includeMonitorAndLogViews)
        {
            return this._dataToFetch_WithMonitorAndLogViews;
        }

        if (includeCustomMetaData)
        {
            return this._dataToFetch_WithCustomMetaData;
        }

        return this._dataToFetch;
    } //end of method


    /// <summary>
    /// Flattens a joined result into nested objects. It relies on rows arriving grouped by
    /// integration, then by service, then by transport contract; a change of id on the row starts a
    /// new parent, so rows of one parent split apart would give duplicate parents.
    /// </summary>
    private List<Integration> Query(DynamicParameters p, string procedureName)
    {
        // These variables defines the currently processed Integration and its contents.
        Integration current = null;
        Service currentService = null;
        TransportContract currentTransportContract = null;

        // This list will hold the parsed data.
        var integrations = new List<Integration>();

        using (var connection = this.CreateConnection())
        {
            // Execute SQL and parse returning data using Multi Map feature from Dapper.
            connection.Query<Integration, Service, Model.Config.System, TransportContract, MessageType, EndPoint, Integration>(
                procedureName,
                (i, s, sy, tc, mt, e) =>
                {
                    // Add the integration if its a new one.
                    if (current == null || current.IntegrationId != i.IntegrationId)
                    {
                        // A new integration always starts with an empty service list and clears
                        // the current service, so a service id seen under the previous integration
                        // is added again here.
                        i.Services = new List<Service>();
                        integrations.Add(i);
                        current = i;
                        currentService = null;
                    }

                    // Add the service if it's a new one.
                    if (s != null)
                    {
                        // Only the service id is compared, and only with the previous row. The
                        // same service on rows that are not next to each other is added twice.
                        if (currentService == null || currentService.ServiceId != s.ServiceId)
                        {
                            s.TransportContracts = new List<TransportContract>();

                            // There is always a system in the result so lets handle it here.
                            s.System = sy;

                            currentService = s;
                            current.Services.Add(currentService);

                            // Resetting the contract here makes a contract id that repeats across
                            // two services count as new for the second service.
                            currentTransportContract = null;
                        }
                    }

                    // Add the transport contract if it's a new one.
                    if (tc != null)
                    {
                        if (currentTransportContract == null || currentTransportContract.TransportContractId != tc.TransportContractId)
                        {
                            tc.MessageTypes = [];
                            tc.EndPoints = [];

                            currentTransportContract = tc;
                            // This needs a current service. A row with a transport contract but no
                            // service would throw here.
                            currentService.TransportContracts.Add(currentTransportContract);
                        }
                    }

                    // Add message type if it's a new one.
                    if (mt != null)
                    {
                        // Message types and endpoints come as a cross product per contract: with 2
                        // message types and 3 endpoints a contract spans 6 rows, so each value
                        // repeats and is kept once by id.
                        if (!currentTransportContract.MessageTypes.Any(mtype => mtype.MessageTypeId == mt.MessageTypeId))
                        {
                            currentTransportContract.MessageTypes.Add(mt);
                        }
                    }

                    // Add endpoint if it's a new one.
                    if (e != null)
                    {
                        if (!currentTransportContract.EndPoints.Any(epoint => epoint.EndPointId == e.EndPointId))
                        {
                            currentTransportContract.EndPoints.Add(e);
                        }
                    }

                    return current;
                },
                p,
                null,
                true,
                "ServiceId,SystemId,TransportContractId,MessageTypeId,EndPointId",
                null,
                System.Data.CommandType.StoredProcedure);
        }

        // Return the parsed data.
        return integrations;
    } //end of method

    public List<Integration> SelectLightByArticleId(int articleId)
    {
        var p = new DynamicParameters();
        p.Add("@articleId", articleId);

        return QueryLight<Integration>(p, "cnfg_Integrations_SelectLightByArticleId");
    }
}//end of class
