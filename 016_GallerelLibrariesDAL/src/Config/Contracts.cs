using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;

using Dapper;
using Gallerel.Libraries.Common.Sql.DAL.Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using Integration = Gallerel.Libraries.Model.Config.Integration;
using System_System = Gallerel.Libraries.Model.Config.System;

namespace Gallerel.Libraries.DAL.Config
{
	/// <summary>
	/// Contains "Data Access Layer" methods related to processing configuration data about Contracts.
	/// </summary>
	public class Contracts : DataAccess
	{
		/// <summary>
		/// private variable used to passing information about data to be selected with method in base class to cut down on the amount of code needed.
		/// </summary>
		private List<QueryMultiSelectData<Contract>> _dataToFetch;

		/// <summary>
		/// With custommetadata
		/// </summary>
		private List<QueryMultiSelectData<Contract>> _dataToFetch_withCustomMetaData;

		/// <summary>
		/// Initializes a new instance of the <see cref="Contracts"/> class.
		/// </summary>
		/// <param name="connectionString">Database connectionstring</param>
		/// <param name="currentUser">Domain\user for user in database.</param>
		public Contracts(string connectionString, string currentUser) : base(connectionString, currentUser)
		{
		}

		/// <summary>
		/// Returns a list of Contracts. The amount of matches might be restricted by the paging parameters NumberOfItems and Page.
		/// New Contracts can be searched for by just matching the Name. Old Contracts can be searched for with filters.
		/// </summary>
		/// <param name="includeDeleted">Should deleted items also be returned?</param>
		/// <returns>Contracts ordered by Name.</returns>
		public List<Contract> SelectAll(bool includeDeleted)
		{
			return SelectAll(includeDeleted, -1, -1, "");
		}

		/// <summary>
		/// Returns a list of Contracts. The amount of matches might be restricted by the paging parameters NumberOfItems and Page.
		/// New Contracts can be searched for by just matching the Name. Old Contracts can be searched for with filters.
		/// </summary>
		/// <param name="includeDeleted">Should deleted items also be returned?</param>
		/// <param name="numberOfItems">How many items to return. No paging is done if the value is -1.</param>
		/// <param name="page">If a paging strategy is used, which page should be returned. No paging is done if the value is -1.</param>
		/// <param name="filter">Filter string. Can be null or empty</param>
		/// <param name="orderBy">Order By Column & Direction.</param>
		/// <param name="systemId">Optional. If provided used to filter Contracts by the System they are connected to.</param>
		/// <param name="serviceId">Optional. If provided used to filter Contracts by the Service they are connected to.</param>
		/// <param name="transportContractId">Optional. If provided used to filter Contracts by the TransportContract they are connected to.</param>
		/// <param name="customMetaDataFilters">Optional. If provided used to filter Contracts by their CustomMetaDatas.</param>
		/// <param name="componentTypeCategory">Optional. If provided used to filter Contracts by their ComponentType category.</param>
		/// <param name="componentTypeId">Optional. If provided used to filter Contracts by their ComponentType.</param>
		/// <returns>Contracts ordered by Name.</returns>
		public List<Contract> SelectAll(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", int? systemId = null, int? serviceId = null, int? transportContractId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
		{
			// A page or numberOfItems of -1 turns paging off.
			var parameters = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

			// The metadata filters are passed to the procedure as a table-valued parameter.
			CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetaDataFilters, "customMetaDataFilters");

			if (systemId.HasValue)
			{
				parameters.Add("@systemId", systemId.Value);
			}

			if (serviceId.HasValue)
			{
				parameters.Add("@serviceId", serviceId.Value);
			}

			if (transportContractId.HasValue)
			{
				parameters.Add("@transportContractId", transportContractId.Value);
			}

			// Regardless of null choose to add. The user need to clear the form in order to skip the control.
			parameters.Add("@componentTypeCategory", componentTypeCategory);
			parameters.Add("@componentTypeId", componentTypeId);
			AddTagIdsFilter(parameters, tagIds);

			// Go fetch
			var items = QueryMultiSelect(
				p: parameters,
				procedureName: "cnfg_Contracts_SelectAll",
				dataToFetch: GetDataToFetch(withCustomMetaData: true),
				itemIdGetter: c => c.ContractId.Value,
				customInitialReader: null);

			return items;
		}

		/// <summary>
		/// Return all contracts for a service. Only Header information received!
		/// </summary>
		/// <param name="serviceId">Service Id</param>
		/// <returns>List of Contracts.</returns>
		public List<Contract> SelectLightByServiceId(int serviceId)
		{
			var p = new DynamicParameters();

			p.Add("@serviceId", serviceId);

			return QueryLight(p, "cnfg_Contracts_SelectLightByServiceId");
		}

		/// <summary>
		/// Return all contracts for a System. Only Header information received!
		/// </summary>
		/// <param name="systemId">System Id</param>
		/// <returns>List of Contracts.</returns>
		public List<Contract> SelectLightBySystemId(int systemId)
		{
			var p = new DynamicParameters();

			p.Add("@systemId", systemId);

			return QueryLight(p, "cnfg_Contracts_SelectLightBySystemId");
		}

		/// <summary>
		/// Return all contracts for a Integration. Only Header information received!
		/// </summary>
		/// <param name="integrationId">Integration Id</param>
		/// <returns>List of Contracts.</returns>
		public List<Contract> SelectLightByIntegrationId(int integrationId)
		{
			var p = new DynamicParameters();
			p.Add("@integrationId", integrationId);
			return QueryLight(p, "cnfg_Contracts_SelectLightByIntegrationId");
		}

		/// <summary>
		/// Returns a specific Contract.
		/// </summary>
		/// <param name="contractId">The Contract's Id.</param>
		/// <returns>Returns a specific Contract or null/nothing if not found.</returns>
		[Obsolete("Use SelectById", true)]
		public Contract SelectByKey(int? contractId)
		{
			// Throws if contractId is null.
			return SelectById(contractId.Value);
		}

		/// <summary>
		/// Returns a specific Contract.
		/// </summary>
		/// <param name="contractId">The Contract's Id.</param>
		/// <returns>Returns a specific Contract or null/nothing if not found.</returns>
		public Contract SelectById(int contractId)
		{
			var p = new DynamicParameters();
			p.Add("@contractId", contractId);

			// FirstOrDefault returns null when nothing is found, and the hydrate step accepts
			// null.
			var obj = QueryMultiSelect(
				p: p,
				procedureName: "cnfg_Contracts_SelectByKey",
				dataToFetch: GetDataToFetch(),
				itemIdGetter: c => c.ContractId.Value,
				customInitialReader: null).FirstOrDefault();
			HydrateSystemComponentTypeIfMissing(obj);
			return obj;
		}

		/// <summary>
		/// Select Contract by Name
		/// </summary>
		/// <param name="name">Exact name of Contract</param>
		/// <returns>Returns a specific Contract or null/nothing if not found.</returns>
		public Contract SelectByName(string name)
		{
			var p = new DynamicParameters();
			p.Add("@name", name);

			var obj = QueryMultiSelect(
				p: p,
				procedureName: "cnfg_Contracts_SelectByName",
				dataToFetch: GetDataToFetch(),
				itemIdGetter: c => c.ContractId.Value,
				customInitialReader: null).FirstOrDefault();
			HydrateSystemComponentTypeIfMissing(obj);
			return obj;
		}

		/// <summary>
		/// When the System of a Contract was read without any ComponentType fields, the full System is fetched
		/// and its ComponentType fields are copied onto the Contract's System.
		/// </summary>
		/// <param name="contract">Contract received from SelectById/SelectByName</param>
		private void HydrateSystemComponentTypeIfMissing(Contract contract)
		{
			// Nothing is done when there is no contract or its System has no SystemId.
			if (contract?.System is not {SystemId: not null})
			{
				return;
			}

			// If any one ComponentType field is already set, the System counts as hydrated and no
			// extra query is run.
			if (contract.System.ComponentTypeId.HasValue
				|| contract.System.ComponentTypeIconSource.HasValue
				|| !string.IsNullOrWhiteSpace(contract.System.ComponentTypeIconReference))
			{
				return;
			}

			// This is a separate read through Systems, so looking up a single contract can cost a
			// second database round trip.
			var systems = new Systems(connectionString, currentUser);
			var fullSystem = systems.SelectById(contract.System.SystemId.Value);
			if (fullSystem == null)
			{
				return;
			}

			contract.System.ComponentTypeId = fullSystem.ComponentTypeId;
			contract.System.ComponentTypeName = fullSystem.ComponentTypeName;
			contract.System.ComponentTypeIconSource = fullSystem.ComponentTypeIconSource;
			contract.System.ComponentTypeIconReference = fullSystem.ComponentTypeIconReference;
			contract.System.ComponentTypeDescription = fullSystem.ComponentTypeDescription;
			contract.System.ComponentTypeCategory = fullSystem.ComponentTypeCategory;
		}

		/// <summary>
		/// Inserts a new Contract in the database.
		/// </summary>
		/// <param name="contract">The Contract to save.</param>
		/// <param name="correlationId">Correlation Id for being able to track change in Audit trail.</param>
		/// <returns>The saved contract.</returns>
		public Contract Insert(Contract contract, Guid correlationId)
		{
			var transportContracts = new TransportContracts(connectionString, currentUser);
			var customFields = new CustomFields(connectionString, currentUser);
			var customMetaDatas = new CustomMetaDatas(connectionString, currentUser);

			var p = CreateDefaultParameters(contract, correlationId);
			Contract result;

			using (var scope = new TransactionScope(TransactionScopeOption.Required))
			{
				// The transport contract is inserted first because the contract row needs its
				// generated TransportContractId.
				var transportContract = transportContracts.WithoutTransaction_Insert(contract.TransportContract, correlationId);
				p.Add("@transportContractId", transportContract.TransportContractId);

				result = QueryMultiSelect(
					p: p,
					procedureName: "cnfg_Contracts_Insert",
					dataToFetch: GetDataToFetch(),
					itemIdGetter: c => c.ContractId.Value,
					customInitialReader: null).Single();

				// The integration, custom field, metadata and resource links below need the new
				// ContractId as their parent key.
				contract.ContractId = result.ContractId; // Needed further down.

				InsertIntegrationsInContract(contract, null, correlationId);
				customFields.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(contract, null, correlationId);
				customMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(contract, null, correlationId);
				InsertResourcesInContract(contract, null, correlationId);
				scope.Complete();
			}

			// The reload runs after the scope completes, so it reads the committed contract with
			// all of its links.
			return SelectById(result.ContractId.Value);
		}

		/// <summary>
		/// Updates an existing Contract in the database.
		/// </summary>
		/// <param name="contract">The Contract to save.</param>
		/// <param name="correlationId">Correlation Id for being able to track change in Audit trail.</param>
		/// <returns>The updated item.</returns>
		public Contract Update(Contract contract, Guid correlationId)
		{
			var integrations = new Integrations(connectionString, currentUser);
			var transportContracts = new TransportContracts(connectionString, currentUser);
			var customFields = new CustomFields(connectionString, currentUser);
			var customMetaDatas = new CustomMetaDatas(connectionString, currentUser);
			var resources = new Resources(connectionString, currentUser);

			var p = CreateDefaultParameters(contract, correlationId);

			p.Add("@contractId", contract.ContractId);

			// Only Update sends the active and deleted flags. Insert leaves them to the procedure.
			p.Add("@isActive", contract.IsActive);
			p.Add("@isDeleted", contract.IsDeleted);

			Contract obj;

			using (var scope = new TransactionScope(TransactionScopeOption.Required))
			{
				// The old state is read inside the scope so that the diffs compare against the
				// rows this transaction is about to change.
				var oldCustomFields = customFields.SelectByContractId(contract.ContractId.Value);
				var oldCustomMetaDatas = customMetaDatas.SelectByContractId(contract.ContractId.Value);
				var oldIntegrations = integrations.SelectByContractId(contract.ContractId.Value, true);

				List<Resource> oldResources = null;

				// A null Resources list means the resources were not supplied, so the existing
				// resource links are left untouched.
				if (contract.Resources != null)
				{
					oldResources = resources.SelectByContractId(ResourceAccess.All, contract.ContractId.Value);
				}

				// Removed links are deleted before the contract row is updated, and new links are
				// inserted after it. Every step runs in this one transaction, so a failure rolls
				// back all of them.
				DeleteIntegrationsInContract(contract, oldIntegrations, correlationId);
				customFields.WithoutTransaction_DeleteCustomFieldsForIRepositoryItem(contract, oldCustomFields, correlationId);
				customMetaDatas.WithoutTransaction_DeleteCustomMetaDatasForIRepositoryItem(contract, oldCustomMetaDatas, correlationId);
				DeleteResourcesInContract(contract, oldResources, correlationId);
				obj = QueryMultiSelect(
					p: p,
					procedureName: "cnfg_Contracts_Update",
					dataToFetch: GetDataToFetch(),
					itemIdGetter: c => c.ContractId.Value,
					customInitialReader: null).Single();
				InsertIntegrationsInContract(contract, oldIntegrations, correlationId);
				transportContracts.WithoutTransaction_Update(contract.TransportContract, correlationId);
				customFields.WithoutTransaction_InsertOrUpdateCustomFieldsForIRepositoryItem(contract, oldCustomFields, correlationId);
				customMetaDatas.WithoutTransaction_InsertOrUpdateCustomMetaDatasForIRepositoryItem(contract, oldCustomMetaDatas, correlationId);

				if (contract.Resources != null)
				{
					InsertResourcesInContract(contract, oldResources, correlationId);
				}

				scope.Complete();
			}

			// The reload runs after the scope completes, so it reads the committed contract with
			// all of its links.
			return SelectById(obj.ContractId.Value);
		}

		/// <summary>
		/// Common code for Insert and Update of Contract
		/// </summary>
		/// <param name="contract">The contract to save</param>
		/// <param name="correlationId">Log Correlation Id</param>
		/// <returns>Populated DynamicParameters</returns>
		private DynamicParameters CreateDefaultParameters(Contract contract, Guid correlationId)
		{
			var p = new DynamicParameters();

			p.Add("@name", contract.Name);
			p.Add("@description", contract.Description);
			p.Add("@webSite", contract.WebSite);

			p.Add("@systemId", contract.System?.SystemId);
			p.Add("@serviceId", contract.Service?.ServiceId);
			p.Add("@c4ContainerType", contract.C4ContainerType);
			p.Add("@c4Technology", contract.C4Technology);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			p.Add("@componentTypeId", contract.ComponentTypeId);

			return p;
		}

		/// <summary>
		/// Deletes a Contract.
		/// </summary>
		/// <param name="contract">The Contract to delete.</param>
		/// <param name="correlationId">Correlation Id for being able to track change in Audit trail.</param>
		public void Delete(Contract contract, Guid correlationId)
		{
			var p = new DynamicParameters();
			p.Add("@contractId", contract.ContractId);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			Execute(procedureName: "cnfg_Contracts_Delete", dynamicParameters: p);
		}

		/// <summary>
		/// Restores a previously soft-deleted Contract.
		/// </summary>
		/// <param name="contract">The Contract to restore.</param>
		/// <param name="correlationId">Correlation Id for being able to track change in Audit trail.</param>
		public void Restore(Contract contract, Guid correlationId)
		{
			var p = new DynamicParameters();
			p.Add("@contractId", contract.ContractId);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);

			Execute(procedureName: "cnfg_Contracts_Restore", dynamicParameters: p);
		}

		/// <summary>
		/// Count the the amount of Contracts in the database.
		/// </summary>
		/// <param name="includeDeleted">Should we include deleted ContractS too</param>
		/// <param name="filter">Filter string. Can be null or empty</param>
		/// <param name="systemId">Optional. If provided used to filter Contracts by the System they are connected to.</param>
		/// <param name="serviceId">Optional. If provided used to filter Contracts by the Service they are connected to.</param>
		/// <param name="transportContractId">Optional. If provided used to filter Contracts by the TransportContract they are connected to.</param>
		/// <param name="customMetaDataFilters">Optional. If provided used to filter Contracts by their CustomMetaData.</param>
		/// <param name="componentTypeCategory">Optional. The ComponentType category.</param>
		/// <param name="componentTypeId">Optional. The ComponentType id.</param>
		/// <returns>Count of Contracts meeting the criteria</returns>
		public int CountAll(bool includeDeleted, string filter = "", int? systemId = null, int? serviceId = null, int? transportContractId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
		{
			var parameters = new DynamicParameters();

			parameters.Add("@includeDeleted", includeDeleted);

			// An empty filter is not sent, so the procedure falls back to its own default.
			if (string.IsNullOrEmpty(filter) == false)
			{
				parameters.Add("@filter", filter);
			}

			if (systemId.HasValue)
			{
				parameters.Add("@systemId", systemId.Value);
			}

			if (serviceId.HasValue)
			{
				parameters.Add("@serviceId", serviceId.Value);
			}

			if (transportContractId.HasValue)
			{
				parameters.Add("@transportContractId", transportContractId.Value);
			}

			CustomMetaDataFilterTableType.AddCustomMetaDataFilters(parameters, customMetaDataFilters, "customMetaDataFilters");

			// Regardless of null choose to add. The user need to clear the form in order to skip the control.
			parameters.Add("@componentTypeCategory", componentTypeCategory);
			parameters.Add("@componentTypeId", componentTypeId);
			AddTagIdsFilter(parameters, tagIds);

			// Go fetch
			var count = Count(
				dynamicParameters: parameters,
				procedureName: "cnfg_Contracts_CountAll");

			return count;
		}

		/// <summary>
		/// Go through diff: Delete existing links from updated Contract and push to database.
		///
		///	1) Iterate over the diff of oldModel and new Contract Integrations. To simplify that just the Id of Contract Integrations are checked    
		///	oldModel contract integrations    new contract integrations   items for removal     
		///	2) Id = 2, name = Name#Person2       Id = 2, name = Name#Person2  no            
		///	3) Id = 4, name = Name#Person4                                    yes
		///	DELETE FROM cnfg.ContractsInIntegrations WHERE contractId=X and integrationsId=4;
		/// </summary>
		/// <param name="contract">The Contract to save the Integration List for.</param>
		/// <param name="oldIntegrations">Integrations that were persisted on Contract before edit.</param>
		/// <param name="correlationId">Correlation Id for being able to track change in Audit trail.</param>
		private void DeleteIntegrationsInContract(Contract contract, List<Integration> oldIntegrations, Guid correlationId)
		{
			// When contract.Integrations is null, every old link counts as removed. Integrations
			// are matched by Id only. oldIntegrations must not be null here.
			var diff = (contract.Integrations != null
				? oldIntegrations.Except<Integration>(contract.Integrations, new Integration_Id_Comparer())
				: oldIntegrations).ToList();

			if (diff.Count == 0)
			{
				return;
			}

			foreach (var integration in diff)
			{
				var p = new DynamicParameters();

				p.Add("@contractId", contract.ContractId.Value);
				p.Add("@integrationId", integration.IntegrationId.Value);
				p.Add("@domainUser", currentUser);
				p.Add("@correlationId", correlationId);

				Execute(p, "cnfg_ContractsInIntegrations_Delete");
			}
		}

		/// <summary>
		/// Inserts whatever in the Contract.Integration List is not in the Old Integration List.
		/// </summary>
		/// <param name="contract">The Contract to save the Integration List for.</param>
		/// <param name="oldIntegrations">Integrations that were persisted on Contract before edit.</param>
		/// <param name="correlationId">Correlation Id for being able to track change in Audit trail.</param>
		private void InsertIntegrationsInContract(Contract contract, List<Integration> oldIntegrations, Guid correlationId)
		{
			if (contract.Integrations == null || contract.Integrations.Count == 0)
				return;

			// On insert there are no existing links, so every integration on the contract is
			// inserted.
			if (oldIntegrations == null)
			{
				oldIntegrations = [];
			}

			foreach (var integration in contract.Integrations)
			{
				// Integrations are matched by Id only, so an integration already linked is skipped
				// and only new links are written.
				if (oldIntegrations.Contains(integration, new Integration_Id_Comparer()))
					continue;

				var p = new DynamicParameters();
				p.Add("@contractId", contract.ContractId);
				p.Add("@integrationId", integration.IntegrationId);
				p.Add("@domainUser", currentUser);
				p.Add("@correlationId", correlationId);

				Execute(p, "cnfg_ContractsInIntegrations_Insert");
			}
		}

		/// <summary>
		/// Maps the result to Contract but with fewer joins. Still need join for Systems.
		/// </summary>
		/// <param name="p">Parameters</param>
		/// <param name="procedureName">Stored Procedure Name</param>
		/// <returns>List of Contracts</returns>
		private List<Contract> QueryLight(DynamicParameters p, string procedureName)
		{
			Contract current = null;
			var items = new List<Contract>();

			using var databaseConnection = CreateConnection();
			databaseConnection.Query<Contract, System_System, Contract>(
				sql: procedureName,
				map: (c, sy) =>
				{
					// Rows arrive one per joined System, and a contract can repeat on consecutive
					// rows. Only the first row for each ContractId is kept. Because the check
					// compares against the last contract seen, the procedure must return each
					// contract's rows next to each other, or the contract will appear twice.
					if (current?.ContractId != c.ContractId)
					{
						c.System = sy;

						items.Add(c);
						current = c;
					}

					return c;
				},
				param: p,
				commandType: CommandType.StoredProcedure,
				splitOn: "SystemId");

			return items;
		}

		/// <summary>
		/// Returns all Contracts related to an integration.
		/// </summary>
		/// <param name="integrationId">Integration id</param>
		/// <param name="includeDeleted">Should deleted objects be included?</param>
		/// <returns>A list of Contracts or an empty list.</returns>
		public List<Contract> SelectByIntegrationId(int integrationId, bool includeDeleted)
		{
			var p = new DynamicParameters();
			p.Add("@integrationId", integrationId);
			p.Add("@includeDeleted", includeDeleted);
			var items = Query(p, "cnfg_Contracts_SelectByIntegrationId");
			return items;
		}

		/// <summary>
		/// Returns a list of Contracts.
		/// </summary>
		/// <param name="p">Parameters</param>
		/// <param name="procedureName">Procedurename</param>
		/// <returns>Contracts</returns>
		private List<Contract> Query(DynamicParameters p, string procedureName)
		{
			Contract current = null;
			var contracts = new List<Contract>();
			using (var databaseConnection = CreateConnection())
			{
				var sqlConnection = AsSqlConnection(databaseConnection);
				sqlConnection.Query<Contract, System_System, Service, TransportContract, EndPoint, EndPointType, LogAgent, MessageType, Integration, Contract>(
					sql: procedureName,
					map: (c, sy, se, tc, e, ept, las, mt, i) =>
					{
						// The procedure returns one row per combination of endpoint, message type
						// and integration, so one contract spans many rows. Its collections are
						// created only on its first row. The rows for each contract must be
						// contiguous, because only the most recent contract is compared.
						if (current?.ContractId != c.ContractId)
						{
							c.System = sy;
							c.Service = se;
							c.Integrations = [];
							tc.EndPoints = [];
							tc.MessageTypes = [];
							c.TransportContract = tc;
							contracts.Add(c);
							current = c;
						}

						// Only create and populate TransportContract, EndPoint, LogAgent if no previous EndPoint exist.
						if (e != null && !current.TransportContract.EndPoints.Any(ep => ep.EndPointId == e.EndPointId))
						{
							e.EndPointType = ept;
							e.LogAgent = las;
							current.TransportContract.EndPoints.Add(e);
						}

						// Only create and populate TransportContract, MessageType if no previous MessageType exist.
						if (mt != null && !current.TransportContract.MessageTypes.Any(m => m.MessageTypeId == mt.MessageTypeId))
						{
							current.TransportContract.MessageTypes.Add(mt);
						}

						// Only create and populate Integrations if no previous Integration exist.
						if (i != null && !current.Integrations.Any(inte => inte.IntegrationId == i.IntegrationId))
						{
							current.Integrations.Add(i);
						}

						return c;
					},
					param: p,
					commandType: CommandType.StoredProcedure,
					splitOn: "SystemId,ServiceId,TransportContractId,EndPointId,EndPointTypeId,LogAgentId,MessageTypeId,IntegrationId");
			}

			return contracts;
		}

		/// <summary>
		/// Removes or add Resources for a Contract. Goes through original list from DB and new diff. Always deletes Resources not used anymore.
		/// </summary>
		/// <param name="procedure">Procedure name</param>
		/// <param name="contractId">Parent Id</param>
		/// <param name="diff">Items to remove</param>
		/// <param name="correlationId">Log Correlation ID</param>
		private void DeleteOrInsertResourcesInContract(string procedure, int contractId, List<Resource> diff, Guid correlationId)
		{
			// Null and empty lists are both no-ops, which lets callers pass a diff that was never
			// computed.
			if (diff == null || diff.Count == 0)
			{
				return;
			}

			foreach (var resource in diff)
			{
				var p = new DynamicParameters();

				p.Add("@resourceId", resource.ResourceId.Value);
				p.Add("@contractId", contractId);
				p.Add("@domainUser", currentUser);
				p.Add("@correlationId", correlationId);

				Execute(p, procedure);
			}
		}

		/// <summary>
		/// Removes Resources for a Contract. Goes through original list from DB and new diff. Always deletes Resources not used anymore.
		/// </summary>
		/// <param name="contract">Contract</param>
		/// <param name="oldResources">Original list</param>
		/// <param name="correlationId">Log Correlation ID</param>
		private void DeleteResourcesInContract(Contract contract, List<Resource> oldResources, Guid correlationId)
		{
			// When contract.Resources is null, oldResources is also null, because Update skips the
			// select in that case. The helper then returns early, so no resource links are
			// deleted.
			var diff = oldResources;

			if (contract.Resources != null)
			{
				var comparer = new Resource_Id_Comparer();

				// Resources are matched by Id. The links to delete are the old resources that no
				// longer appear on the contract.
				diff = [.. oldResources.Except(contract.Resources, comparer).Select(r => (Resource)r)];
			}

			this.DeleteOrInsertResourcesInContract("cnfg_ResourcesInContracts_Delete", contract.ContractId.Value, diff, correlationId);
		}

		/// <summary>
		/// Insert new Resources for a Contract. Goes through original list from DB and new diff. Always inserts Resources that are not present in original list.
		/// </summary>
		/// <param name="contract">contract</param>
		/// <param name="oldResources">original resources list</param>
		/// <param name="correlationId">Log Correlation ID</param>
		private void InsertResourcesInContract(Contract contract, List<Resource> oldResources, Guid correlationId)
		{
			var diff = contract.Resources;

			if (oldResources != null)
			{
				var comparer = new Resource_Id_Comparer();

				// On insert oldResources is null, so every resource on the contract is linked. On
				// update only the resources missing from the old list are inserted.
				diff = [.. diff.Except(oldResources, comparer).Select(r => (Resource)r)];
			}

			this.DeleteOrInsertResourcesInContract("cnfg_ResourcesInContracts_Insert", contract.ContractId.Value, diff, correlationId);
		}

		/// <summary>
		/// Reader
		/// </summary>
		/// <param name="tpl">Tuple</param>
		/// <param name="iD">Info</param>
		/// <param name="g">Model</param>
		private void MessageTypeReader(QueryMultiSelectData<Contract> tpl, Dictionary<int, Contract> iD, SqlMapper.GridReader g)
		{
			g.Read<int, MessageType, int>(
				(transportContractId, mt) =>
				{
					// Every cached contract is scanned for each row, so the cost is contracts
					// times message types. A message type is attached to every contract that
					// shares the same transport contract.
					foreach (var items in iD.Values)
					{
						if (items.TransportContract != null && items.TransportContract.TransportContractId == transportContractId)
						{
							var TransportContract = items.TransportContract;
							if (TransportContract != null)
							{
								TransportContract.MessageTypes ??= [];

								TransportContract.MessageTypes.Add(mt);
							}
						}
					}
					return 1;
				},
				splitOn: "MessageTypeId",
				buffered: true).ToList();
		}

		/// <summary>
		/// Reader
		/// </summary>
		/// <param name="tpl">Tuple</param>
		/// <param name="iD">Info</param>
		/// <param name="g">Model</param>
		private void EndPointReader(QueryMultiSelectData<Contract> tpl, Dictionary<int, Contract> iD, SqlMapper.GridReader g)
		{
			g.Read<int, EndPoint, EndPointType, int>(
				(transportContractId, ep, ept) =>
				{
					// A null endpoint type leaves the endpoint's existing EndPointType as it is.
					if (ept != null)
					{
						ep.EndPointType = ept;
					}

					foreach (var items in iD.Values)
					{
						if (items.TransportContract != null && items.TransportContract.TransportContractId == transportContractId)
						{
							var TransportContract = items.TransportContract;
							if (TransportContract != null)
							{
								TransportContract.EndPoints ??= [];

								TransportContract.EndPoints.Add(ep);
							}
						}
					}
					return 1;
				},
				splitOn: "EndPointId,EndPointTypeId",
				buffered: true).ToList();
		}

		/// <summary>
		/// Reader
		/// </summary>
		/// <param name="tpl">Tuple</param>
		/// <param name="iD">Info</param>
		/// <param name="g">Model</param>
		private void LogAgentReader(QueryMultiSelectData<Contract> tpl, Dictionary<int, Contract> iD, SqlMapper.GridReader g)
		{
			g.Read<int, LogAgent, int>(
				(endPointId, logAgent) =>
				{
					// The log agent is matched by EndPointId across all contracts. This relies on
					// EndPointReader having already filled in the EndPoints, so the log agent
					// reader must run after it.
					foreach (var items in iD.Values)
					{
						if (items.TransportContract != null)
						{
							var TransportContract = items.TransportContract;
							if (TransportContract != null)
							{
								if (TransportContract.EndPoints != null)
								{
									// Throws if any loaded endpoint has a null EndPointId.
									var endPoint = TransportContract.EndPoints.FirstOrDefault(e => e.EndPointId.Value == endPointId);
									if (endPoint != null)
									{
										endPoint.LogAgent = logAgent;
									}
								}
							}
						}
					}
					return 1;
				},
				splitOn: "LogAgentId",
				buffered: true).ToList();
		}

		/// <summary>
		/// Get the read steps.
		/// </summary>
		/// <param name="withCustomMetaData">Include CustomMetaData</param>
		/// <returns>The read steps, with or without the CustomMetaData step.</returns>
		private List<QueryMultiSelectData<Contract>> GetDataToFetch(bool withCustomMetaData = false)
		{
			if (_dataToFetch_withCustomMetaData == null)
			{
				// The reader slots follow the result sets from the first type argument on. Slots
				// r3 to r5 line up with EndPoint, LogAgent and MessageType, and the CustomMetaData
				// reader sits in r7. A null slot leaves that result set to the base class's
				// handling.
				_dataToFetch_withCustomMetaData = MakeReadMethods<
					Contract,
					System_System,
					Service,
					TransportContract,
					EndPoint,
					LogAgent,
					MessageType,
					Integration,
					CustomMetaData>(
						r1: null,
						r2: null,
						r3: null,
						r4: EndPointReader,
						r5: LogAgentReader,
						r6: MessageTypeReader,
						r7: null,
						r8: DefaultReadMethod_CustomMetaDataFilterResult<Contract>);

				// Both read lists are built together on the first call and then cached on this
				// instance. The list without custom metadata is the first seven read steps of the
				// full list, so it drops only the final CustomMetaData step. If a read step is
				// added or moved before the CustomMetaData step, this count must change as well.
				_dataToFetch = [.. _dataToFetch_withCustomMetaData.Take<QueryMultiSelectData<Contract>>(7)];
			}

			return withCustomMetaData ? _dataToFetch_withCustomMetaData : _dataToFetch;
		}

		public List<Contract> SelectLightByArticleId(int articleId)
		{
			var p = new DynamicParameters();
			p.Add("@articleId", articleId);

			return QueryLight<Contract>(p, "cnfg_Contracts_SelectLightByArticleId");
		}
	}
}
