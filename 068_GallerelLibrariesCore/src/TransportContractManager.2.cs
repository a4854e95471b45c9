using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
///     TransportContractManager class.
/// </summary>
public class TransportContractManager
{
    /// <summary>
    /// Does not derive from BaseManager. There is no policy, cache or GetGuid here.
    /// </summary>
    private readonly TransportContracts transportContractsContext;

    /// <summary>Initializes a new instance of the <see cref="TransportContractManager" /> class.</summary>
    /// <param name="connectionString">The database connection string.</param>
    /// <param name="domainUser">The domain user.</param>
    public TransportContractManager(string connectionString, string domainUser)
    {
        transportContractsContext = new TransportContracts(connectionString, domainUser);
    }

    /// <summary>Returns a TransportContract based on the provided TransportContract Id, or null if the record is not found</summary>
    /// <param name="id">The TransportContract Id.</param>
    /// <returns> Transport Contract </returns>
    public TransportContract GetById(int id)
    {
        return transportContractsContext.SelectById(id);
    }

    /// <summary>Returns a TransportContract based on the provided name, or null if the record is not found</summary>
    /// <param name="name">The name.</param>
    /// <returns>Transport Contract</returns>
    public TransportContract GetByName(string name)
    {
        return transportContractsContext.SelectByName(name);
    }

    /// <summary>
    /// Looks up by the linked contract id, not by the transport contract's own id.
    /// </summary>
    public TransportContract GetByContractId(int contractId)
    {
        return transportContractsContext.SelectByContractId(contractId);
    }

    /// <summary>
    /// May return several transport contracts for one service.
    /// </summary>
    public List<TransportContract> GetByServiceId(int serviceId)
    {
        return transportContractsContext.SelectByServiceId(serviceId);
    }

    public List<TransportContract> GetByMessageTypeIdAndEndPointId(int messageTypeId, int endPointId)
    {
        return transportContractsContext.SelectByMessageTypeIdAndEndPointId(messageTypeId, endPointId);
    }

    /// <summary>
    /// Inserts the specified transport.
    /// </summary>
    /// <param name="transportContract">The transport contract.</param>
    /// <param name="correlationId">User correlationId</param>
    /// <returns>transportContract</returns>
    public TransportContract Insert(TransportContract transportContract, Guid correlationId)
    {
        // There is no Save here. Callers choose Insert or Update themselves, and the correlation
        // id is passed unchanged.
        return transportContractsContext.Insert(transportContract, correlationId);
    }

    /// <summary>
    /// Updates the specified transport.
    /// </summary>
    /// <param name="transportContract">The transport contract.</param>
    /// <param name="correlationId">User correlationId</param>
    /// <returns>transportContract</returns>
    public TransportContract Update(TransportContract transportContract, Guid correlationId)
    {
        // Update is the only path for changing an existing transport contract.
        return transportContractsContext.Update(transportContract, correlationId);
    }
}
