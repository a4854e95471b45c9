/*
 * Wraps one TransportContracts data-access object, built per manager from the connection string
 * and domain user, and passes most reads and writes straight to it. GetC4MatcherAsync filters and
 * groups C4 end references by entity type before making a single owner query, and skips the query
 * when nothing can match. CompleteInService reads a service's contracts through GetByServiceId,
 * asks TransportContractCompletion.Plan what to do, and performs the resulting Update or Insert
 * inside one transaction scope. Because those three methods are virtual, an override changes what
 * the plan sees or how it is written.
 */
using System.Linq;
using System.Threading.Tasks;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// <para>Transport contract logic class. This class is used to access Transport contracts in the database.</para>
/// </summary>
public class TransportContractManager
{
    /// <summary>
    /// Owned by this manager and used by every method; it is never replaced after construction.
    /// </summary>
    private readonly TransportContracts transportContractsContext;

    /// <summary>
    /// <para>Constructor.</para>
    /// </summary>
    /// <param name="connectionString">The database.</param>
    /// <param name="domainUser">The domain user.</param>
    public TransportContractManager(string connectionString, string domainUser)
    {
        this.transportContractsContext = new TransportContracts(connectionString, domainUser);
    }

    /// <summary>
    /// <para>Get the Transport contract with the Transport contract ID.</para>
    /// <para><i>id</i> is required.<br />
    /// <i>Exceptions</i>: <see cref="string.Empty"/>
    ///</para>
    /// </summary>
    public TransportContract? GetById(int id)
    {
        return this.transportContractsContext.SelectById(id);
    }

    /// <summary>
    /// <para>Get the Transport contract with the Transport contract name.</para>
    /// <para><i>name</i> is required.<br />
    /// <i>Exceptions</i>: <see cref="string.Empty"/>
    ///</para>
    /// </summary>
    public TransportContract? GetByName(string name)
    {
        return this.transportContractsContext.SelectByName(name);
    }

    /// <summary>
    /// <para>Get a single Transport contract by contract Id.</para>
    /// </summary>
    /// <param name="contractId"> serviceContractId</param>
    public virtual TransportContract? GetByContractId(int contractId)
    {
        return this.transportContractsContext.SelectByContractId(contractId);
    }

    /// <summary>
    /// <para>Returns the service contracts owned by a service.</para>
    /// </summary>
    /// <param name="serviceId">The service Id.</param>
    /// <returns>The service contracts.</returns>
    public virtual System.Collections.Generic.List<TransportContract> GetByServiceId(int serviceId)
    {
        // CompleteInService plans from this list, so what it returns decides whether a contract is
        // found already complete, is completed or is created.
        return this.transportContractsContext.SelectByServiceId(serviceId);
    }

    /// <summary>
    /// Loads the service contracts owned by the owners named by <paramref name="ends"/>, as a
    /// <see cref="C4TransportContractMatcher"/>.
    /// </summary>
    /// <remarks>
    /// <para>Only the end points that can match are sent. When none can match, no query is made.</para>
    /// </remarks>
    public virtual async System.Threading.Tasks.Task<C4TransportContractMatcher> GetC4MatcherAsync(System.Collections.Generic.IEnumerable<C4EntityReference?>? ends)
    {
        // A null sequence counts as empty. Only ends that IsMatchableEnd accepts are kept, and
        // Distinct drops repeats under the reference type's equality, so an owner id is not sent
        // twice.
        System.Collections.Generic.List<C4EntityReference> matchable = [.. (ends ?? [])
            .Where(C4TransportContractMatcher.IsMatchableEnd).Distinct()];
        if (matchable.Count == 0)
        {
            // The shared empty matcher is returned with no database round trip.
            return C4TransportContractMatcher.Empty;
        }

        // Splits the kept ends into id lists by entity type. With ends Application 5, Service 9
        // and Application 5, the lists are [5], [9] and [] after Distinct.
        System.Collections.Generic.List<int> ownerIdsOf(C4NodeEntityType entityType) => [.. matchable
            .Where(end => end.EntityType == entityType).Select(end => end.EntityId)];

        // One query takes all three lists, in application, service, channel order; an empty list
        // is still passed rather than left out.
        return new C4TransportContractMatcher(await this.transportContractsContext.SelectContentByOwnersAsync(
            ownerIdsOf(C4NodeEntityType.Application),
            ownerIdsOf(C4NodeEntityType.Service),
            ownerIdsOf(C4NodeEntityType.Channel)));
    }

    /// <summary>
    /// <para>Given the Id of a Message Type and an End Point Id, find all Service Relations that use the Message Type and End Point.</para>
    /// </summary>
    public System.Collections.Generic.List<TransportContract> GetByMessageTypeIdAndEndPointId(int messageTypeId, int endPointId)
    {
        return this.transportContractsContext.SelectByMessageTypeIdAndEndPointId(
            messageTypeId,
            endPointId);
    }

    /// <summary>
    /// <para>Inserts a Transport contract into the database.</para>
    /// <para><i>transportContract</i> is required.<br />
    /// <i>Exceptions</i>: <see cref="string.Empty"/>
    /// </para>
    /// </summary>
    public virtual TransportContract Insert(TransportContract transportContract, System.Guid correlationId)
    {
        return this.transportContractsContext.Insert(transportContract, correlationId);
    }

    /// <summary>
    /// <para>Links a type and an end point to the service contract named <paramref name="name"/> — creating
    /// it if it does not exist, completing it if it does.</para>
    /// <para><i>name</i> is required.<br />
    /// <i>Exceptions</i>: <see cref="System.ArgumentException" /> if <paramref name="name"/> is null, empty, or whitespace.
    /// </para>
    /// </summary>
    /// <param name="serviceId">The service that owned the connection.</param>
    /// <param name="name">The connection's service contract name.</param>
    /// <param name="description">The connection's service contract description — used only when the contract is created.</param>
    /// <param name="messageTypeId">The type discovery found.</param>
    /// <param name="endPointId">The end point discovery found.</param>
    /// <param name="correlationId">The correlation id.</param>
    /// <returns>What was done.</returns>
    public virtual TransportContractCompletionAction CompleteInService(
        int serviceId,
        string name,
        string? description,
        int messageTypeId,
        int endPointId,
        System.Guid correlationId)
    {
        using System.Transactions.TransactionScope scope = new(System.Transactions.TransactionScopeOption.Required);

        // The scope above uses Required, so this read and the write below join a caller's ambient
        // transaction if one exists, or otherwise share a new one. An invalid name throws from
        // Plan before anything is written.
        TransportContractCompletionPlan plan = TransportContractCompletion.Plan(
            this.GetByServiceId(serviceId), serviceId, name, description, messageTypeId, endPointId);

        // AlreadyComplete matches no case and writes nothing, but the scope is still completed.
        switch (plan.Action)
        {
            case TransportContractCompletionAction.Completed:
                // Plan always sets Contract for Completed and Created, which backs the
                // null-forgiving operator here and below.
                this.Update(plan.Contract!, correlationId);
                break;

            case TransportContractCompletionAction.Created:
                this.Insert(plan.Contract!, correlationId);
                break;
        }

        // Reached only if the write returned. If Update or Insert throws, Complete is skipped, and
        // disposing the scope without it aborts the transaction.
        scope.Complete();

        return plan.Action;
    }

    /// <summary>
    /// <para>Updates a Transport contract in the database.</para>
    /// <para><i>transportContract</i> is required.<br />
    /// <i>Exceptions</i>: <see cref="string.Empty"/>
    /// </para>
    /// </summary>
    public virtual TransportContract Update(TransportContract transportContract, System.Guid correlationId)
    {
        return this.transportContractsContext.Update(transportContract, correlationId);
    }
}
