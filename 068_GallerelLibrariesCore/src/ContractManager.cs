/*
 * Lists, counts, saves, deletes and restores contracts through one Contracts data context, built
 * from the primary constructor's connection string and user. List and count methods differ only in
 * the boolean given to the context, true for All and false for Active, and accept the same system,
 * service, metadata, component type and tag filters. Every write is followed by
 * DropRepositoryLists for the Integrations list. Save first runs EnsureTagsExist, then sends the
 * compressed contract through the base policy.
 */
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Utils;
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Core.Interfaces;

namespace Gallerel.Libraries.Core
{
  public class ContractManager(string databaseConnectionString, string currentUser) : BaseManager(databaseConnectionString, currentUser)
  {
    /// <summary>
    /// Initialised from the primary constructor parameters when the manager is created, so it
    /// shares their connection string and user.
    /// </summary>
    private readonly DAL.Config.Contracts contractContext = new DAL.Config.Contracts(databaseConnectionString, currentUser);

    /// <summary>
    /// A call with no arguments binds to this overload rather than the all-defaults one below,
    /// because C# prefers a candidate that needs no default arguments filled in.
    /// </summary>
    public List<Contract> GetAllActive()
    {
      return contractContext.SelectAll(false);
    }

    /// <summary>
    /// numberOfItems and page default to -1 and go straight to the context with the other filters.
    /// </summary>
    public List<Contract> GetAllActive(int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", int? systemId = null, int? serviceId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
    {
      return contractContext.SelectAll(false, numberOfItems, page, filter, orderBy, systemId, serviceId, null, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIds);
    }

    public List<Contract> GetAll(int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", int? systemId = null, int? serviceId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
    {
      return contractContext.SelectAll(true, numberOfItems, page, filter, orderBy, systemId, serviceId, null, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIds);
    }

    /// <summary>
    /// Takes the list filters without paging, so it can be paired with GetAllActive to size pages.
    /// </summary>
    public int CountAllActive(string filter = "", int? systemId = null, int? serviceId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
    {
      return contractContext.CountAll(false, filter, systemId, serviceId, null, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIds);
    }

    public int CountAll(string filter = "", int? systemId = null, int? serviceId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null, List<int> tagIds = null)
    {
      return contractContext.CountAll(true, filter, systemId, serviceId, null, customMetaDataFilters, componentTypeCategory, componentTypeId, tagIds);
    }

    /// <summary>
    /// Used for HTML List page
    /// </summary>
    public List<Contract> GetLightByService(int serviceId)
    {
      return contractContext.SelectLightByServiceId(serviceId);
    }

    /// <summary>
    /// Used for middle click HTML menu
    /// </summary>
    public List<Contract> GetLightBySystem(int systemId)
    {
      return contractContext.SelectLightBySystemId(systemId);
    }

    /// <summary>
    /// Used for HTML List page
    /// </summary>
    public List<Contract> GetLightByIntegration(int integrationId)
    {
      return contractContext.SelectLightByIntegrationId(integrationId);
    }

    public Contract Save(Contract contract, Guid correlationId)
    {
      // Tags are ensured before the contract write, using the same resolved correlation id.
      EnsureTagsExist(contract, GetGuid(correlationId));

      // A null ContractId means a new contract and takes the insert branch; otherwise the contract
      // is updated.
      if (contract.ContractId != null)
      {
        // Update
        var returnValue = this.policy.Execute(() => contractContext.Update((Contract)contract.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
        // Runs only after the write succeeds, since an exception from policy.Execute skips it.
        DropRepositoryLists(RepositoryLists.Integrations);

        return returnValue;
      }
      else
      {
        // Insert 
        var returnValue = this.policy.Execute(() => contractContext.Insert((Contract)contract.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
        DropRepositoryLists(RepositoryLists.Integrations);

        return returnValue;
      }
    }

    /// <summary>
    /// GetByKey is OBSOLETE, use GetById instead
    /// </summary>
    [Obsolete("Use GetById")]
    public Contract GetByKey(int contractId)
    {
      return GetById(contractId);
    }

    public virtual Contract GetById(int contractId)
    {
      return contractContext.SelectById(contractId);
    }

    public Contract GetByName(string contractName)
    {
      return contractContext.SelectByName(contractName);
    }

    public void Delete(Contract contract, Guid correlationId)
    {
      contractContext.Delete(contract, GetGuid(correlationId));
      DropRepositoryLists(RepositoryLists.Integrations);
    }

    public void Restore(Contract contract, Guid correlationId)
    {
      // The contract is handed to the context as it is, whereas CategoryManager.Restore reloads
      // the category and saves it.
      contractContext.Restore(contract, GetGuid(correlationId));
      DropRepositoryLists(RepositoryLists.Integrations);
    }

    public bool IsNameAvailable(string contractName)
    {
      var contractWithName = this.contractContext.SelectByName(contractName);
      // True only when no contract with this name is found.
      return contractWithName == null;
    }
  }
}
