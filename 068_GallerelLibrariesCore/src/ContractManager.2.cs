using System;
using System.Collections.Generic;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Class ContractManager.
///     Implements the <see cref="BaseManager" />
/// </summary>
/// <seealso cref="BaseManager" />
public class ContractManager : BaseManager
{
    /// <summary>
    /// This is the single data access object for all contract reads and writes.
    /// </summary>
    private readonly Contracts contractContext;

    /// <summary>
    ///     Initializes a new instance of the <see cref="ContractManager" /> class.
    /// </summary>
    /// <param name="databaseConnectionString">The database connection string.</param>
    /// <param name="currentUser">The current user.</param>
    public ContractManager(string databaseConnectionString, string currentUser) : base(databaseConnectionString, currentUser) =>
        contractContext = new Contracts(databaseConnectionString, currentUser);

    /// <summary>
    ///     Gets all active.
    /// </summary>
    /// <returns>List&lt;Contract&gt;.</returns>
    public List<Contract> GetAllActive() => contractContext.SelectAll(false);

    /// <summary>
    ///     Gets all active.
    /// </summary>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="orderBy">The order by.</param>
    /// <param name="systemId">The system identifier.</param>
    /// <param name="serviceId">The service id.</param>
    /// <param name="customMetaDataFilters">The custom metadata filters.</param>
    /// <param name="componentTypeCategory">Optional component type category to filter by.</param>
    /// <param name="componentTypeId">Optional component type ID to filter by.</param>
    /// <returns>List&lt;Contract&gt;.</returns>
    public List<Contract> GetAllActive(int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", int? systemId = null, int? serviceId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null)
        => contractContext.SelectAll(false, numberOfItems, page, filter, orderBy, systemId, serviceId, null, customMetaDataFilters, componentTypeCategory, componentTypeId);

    /// <summary>
    ///     Gets all.
    /// </summary>
    /// <param name="numberOfItems">The number of items.</param>
    /// <param name="page">The page.</param>
    /// <param name="filter">The filter.</param>
    /// <param name="orderBy">The order by.</param>
    /// <param name="systemId">The system identifier.</param>
    /// <param name="serviceId">The service id.</param>
    /// <param name="customMetaDataFilters">The custom metadata filters.</param>
    /// <param name="componentTypeCategory">Optional component type category to filter by.</param>
    /// <param name="componentTypeId">Optional component type ID to filter by.</param>
    /// <returns>List&lt;Contract&gt;.</returns>
    public List<Contract> GetAll(int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "", int? systemId = null, int? serviceId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null)
        => contractContext.SelectAll(true, numberOfItems, page, filter, orderBy, systemId, serviceId, null, customMetaDataFilters, componentTypeCategory, componentTypeId);

    /// <summary>
    ///     Counts all active.
    /// </summary>
    /// <param name="filter">The filter.</param>
    /// <param name="systemId">The system identifier.</param>
    /// <param name="serviceId">The service id.</param>
    /// <param name="customMetaDataFilters">The custom metadata filters.</param>
    /// <param name="componentTypeCategory">Optional component type category to filter by.</param>
    /// <param name="componentTypeId">Optional component type ID to filter by.</param>
    /// <returns>System.Int32.</returns>
    public int CountAllActive(string filter = "", int? systemId = null, int? serviceId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null)
        => contractContext.CountAll(false, filter, systemId, serviceId, null, customMetaDataFilters, componentTypeCategory, componentTypeId);

    /// <summary>
    ///     Counts all.
    /// </summary>
    /// <param name="filter">The filter.</param>
    /// <param name="systemId">The system identifier.</param>
    /// <param name="serviceId">The service id.</param>
    /// <param name="customMetaDataFilters">The custom metadata filters.</param>
    /// <param name="componentTypeCategory">Optional component type category to filter by.</param>
    /// <param name="componentTypeId">Optional component type ID to filter by.</param>
    /// <returns>System.Int32.</returns>
    public int CountAll(string filter = "", int? systemId = null, int? serviceId = null, List<CustomMetaDataFilter> customMetaDataFilters = null, string componentTypeCategory = null, int? componentTypeId = null)
        => contractContext.CountAll(true, filter, systemId, serviceId, null, customMetaDataFilters, componentTypeCategory, componentTypeId);

    /// <summary>
    ///     Gets all by service identifier.
    /// </summary>
    /// <param name="serviceId">The service id.</param>
    /// <returns>List&lt;Contract&gt;.</returns>
    public List<Contract> GetLightByService(int serviceId) => contractContext.SelectLightByServiceId(serviceId);

    /// <summary>
    ///     Gets all by system identifier.
    /// </summary>
    /// <param name="systemId">The system id.</param>
    /// <returns>List&lt;Contract&gt;.</returns>
    public List<Contract> GetLightBySystem(int systemId) => contractContext.SelectLightBySystemId(systemId);

    /// <summary>
    ///     Gets all by integration identifier.
    /// </summary>
    /// <param name="integrationId">The integration id.</param>
    /// <returns>List&lt;Contract&gt;.</returns>
    public List<Contract> GetLightByIntegration(int integrationId) => contractContext.SelectLightByIntegrationId(integrationId);

    /// <summary>
    ///     Saves the specified contract.
    /// </summary>
    /// <param name="contract">The contract.</param>
    /// <param name="correlationId">The correlation id.</param>
    /// <returns>Contract.</returns>
    public Contract Save(Contract contract, Guid correlationId)
    {
        // The id decides between update and insert. Both paths compress new custom value files
        // before writing.
        if (contract.ContractId.HasValue)
        {
            // The lambda calls the compression step, so each retry compresses again. The result is
            // cast back to Contract, so the helper must return the same runtime type.
            return policy.Execute(() => contractContext.Update((Contract)contract.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
        }

        // An insert retried after a write that partly succeeded could create a duplicate contract.
        return policy.Execute(() => contractContext.Insert((Contract)contract.CompressNewCustomValuesFileBase64(), GetGuid(correlationId)));
    }

    /// <summary>
    ///     Gets the by key.
    /// </summary>
    /// <param name="contractId">The contract id.</param>
    /// <returns>Contract.</returns>
    [Obsolete("Use GetById")]
    public Contract GetByKey(int contractId) => GetById(contractId);

    /// <summary>
    ///     Gets the by key.
    /// </summary>
    /// <param name="contractId">The contract id.</param>
    /// <returns>Contract.</returns>
    public Contract GetById(int contractId) => contractContext.SelectById(contractId);

    /// <summary>
    ///     Gets the by name.
    /// </summary>
    /// <param name="contractName">The contract name.</param>
    /// <returns>Contract.</returns>
    public Contract GetByName(string contractName) => contractContext.SelectByName(contractName);

    /// <summary>
    ///     Deletes the specified contract.
    /// </summary>
    /// <param name="contract">The contract.</param>
    /// <param name="correlationId">The correlation id.</param>
    public void Delete(Contract contract, Guid correlationId) => contractContext.Delete(contract, GetGuid(correlationId));

    /// <summary>
    ///     Restores the specified monitor agent.
    /// </summary>
    /// <param name="contract">The contract.</param>
    /// <param name="correlationId">The correlation id.</param>
    public void Restore(Contract contract, Guid correlationId) => contractContext.Restore(contract, GetGuid(correlationId));

    /// <summary>
    ///     Determines whether [is name available] [the specified contract name].
    /// </summary>
    /// <param name="contractName">Name of the contract.</param>
    /// <returns><c>true</c> if [is name available] [the specified contract name]; otherwise, <c>false</c>.</returns>
    public bool IsNameAvailable(string contractName)
    {
        // This is true only when no contract has the name. The check and a later save are not
        // atomic.
        if (contractContext.SelectByName(contractName) is null)
        {
            return true;
        }

        return false;
    }
}
