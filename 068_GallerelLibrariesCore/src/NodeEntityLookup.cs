using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using C4Model = Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

#pragma warning disable IDE0079
#pragma warning disable S1451
#pragma warning disable CA1062

/// <summary>
/// Resolves the Name + InformationUrl for a C4 diagram node (System / Service / Integration /
/// Contract / MessageType) given its <see cref="C4NodeEntityType"/> and database Id.
/// </summary>
public sealed class NodeEntityLookup
{
    private readonly SystemManager systems;
    private readonly ServiceManager services;
    private readonly IntegrationManager integrations;
    private readonly ContractManager contracts;
    private readonly MessageTypeManager messageTypes;

    public NodeEntityLookup(
        SystemManager systems,
        ServiceManager services,
        IntegrationManager integrations,
        ContractManager contracts,
        MessageTypeManager messageTypes)
    {
        this.systems = systems ?? throw new ArgumentNullException(nameof(systems));
        this.services = services ?? throw new ArgumentNullException(nameof(services));
        this.integrations = integrations ?? throw new ArgumentNullException(nameof(integrations));
        this.contracts = contracts ?? throw new ArgumentNullException(nameof(contracts));
        this.messageTypes = messageTypes ?? throw new ArgumentNullException(nameof(messageTypes));
    }

    /// <summary>
    /// Looks up the entity referenced by the supplied <paramref name="type"/> + <paramref name="id"/>
    /// and returns its <see cref="NodeEntityInfo"/> projection (Name + InformationUrl).
    /// </summary>
    /// <returns>
    /// The <see cref="NodeEntityInfo"/> for the entity, or <c>null</c> when:
    /// <list type="bullet">
    ///   <item><description>The <paramref name="id"/> is <c>null</c>, zero, or negative.</description></item>
    ///   <item><description>The entity was not found.</description></item>
    /// </list>
    /// </returns>
    public NodeEntityInfo? Get(C4NodeEntityType type, int? id)
    {
        // Ids of null, zero or below are treated as no node, so no manager is queried for them.
        if (id is null || id.Value <= 0)
        {
            return null;
        }

        switch (type)
        {
            case C4NodeEntityType.System:
            {
                var entity = this.systems.GetById(id.Value);
                return entity is null ? null : NodeEntityInfo.From(entity);
            }
            case C4NodeEntityType.Service:
            {
                var entity = this.services.GetById(id.Value);
                return entity is null ? null : NodeEntityInfo.From(entity);
            }
            case C4NodeEntityType.Integration:
            {
                // The false argument is passed through to the integration lookup as given.
                var entity = this.integrations.GetById(id.Value, false);
                return entity is null ? null : NodeEntityInfo.From(entity);
            }
            case C4NodeEntityType.Contract:
            {
                var entity = this.contracts.GetById(id.Value);
                return entity is null ? null : NodeEntityInfo.From(entity);
            }
            case C4NodeEntityType.MessageType:
            {
                var entity = this.messageTypes.GetById(id.Value);
                return entity is null ? null : NodeEntityInfo.From(entity);
            }
            // Entity types without a case here resolve to null rather than throwing.
            default:
                return null;
        }
    }
}
