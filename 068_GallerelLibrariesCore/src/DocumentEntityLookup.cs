/*
 * Turns a repository item reference (a kind plus a numeric id) into DocumentEntityInfo for a
 * document link, or null when nothing can be resolved. The C4-node overload converts its type and
 * forwards to the article-link overload. That overload checks the id, calls the matching manager's
 * GetById and passes the result through Map, so a missing item and an unknown kind both end as
 * null.
 */
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core;

/// <summary>
/// Resolve repository or diagram targets to document-link display data.
/// </summary>
public sealed class DocumentEntityLookup
{
    private readonly SystemManager systems;
    private readonly ServiceManager services;
    private readonly IntegrationManager integrations;
    private readonly ContractManager contracts;
    private readonly MessageTypeManager messageTypes;
    private readonly EndPointManager endPoints;
    private readonly DomainManager domains;

    /// <summary>
    /// Creates an instance of <see cref="DocumentEntityLookup"/>.
    /// </summary>
    public DocumentEntityLookup(
        SystemManager systems,
        ServiceManager services,
        IntegrationManager integrations,
        ContractManager contracts,
        MessageTypeManager messageTypes,
        EndPointManager endPoints,
        DomainManager domains)
    {
        // Each manager is checked here so the lookups below can call them without null checks; any
        // null argument makes construction fail with ArgumentNullException.
        this.systems = systems ?? throw new ArgumentNullException(nameof(systems));
        this.services = services ?? throw new ArgumentNullException(nameof(services));
        this.integrations = integrations ?? throw new ArgumentNullException(nameof(integrations));
        this.contracts = contracts ?? throw new ArgumentNullException(nameof(contracts));
        this.messageTypes = messageTypes ?? throw new ArgumentNullException(nameof(messageTypes));
        this.endPoints = endPoints ?? throw new ArgumentNullException(nameof(endPoints));
        this.domains = domains ?? throw new ArgumentNullException(nameof(domains));
    }

    /// <summary>
    /// Looks up an entity by C4 node type and id (identity keys).
    /// </summary>
    public DocumentEntityInfo Get(C4NodeEntityType type, int? id)
    {
        // None is answered with null before any cast or manager lookup happens.
        if(type == C4NodeEntityType.None)
        {
            return null;
        }

        // The enum cast keeps the numeric value, so a C4 type resolves to whichever link kind has
        // the same number; a number with no matching arm below ends in the default null.
        var mapped = (ArticleLinkEntityType)type;
        return Get(mapped, id);
    }

    /// <summary>
    /// Looks up an entity by article link kind and id (identity keys).
    /// </summary>
    public DocumentEntityInfo Get(ArticleLinkEntityType kind, int? id)
    {
        // Null, zero and negative ids are rejected before any manager is queried; for example, id
        // 0 or -3 returns null.
        if(!id.HasValue || id.Value <= 0)
        {
            return null;
        }

        return kind switch
        {
            ArticleLinkEntityType.System => Map(systems.GetById(id.Value), DocumentEntityInfo.From),
            ArticleLinkEntityType.Service => Map(services.GetById(id.Value), DocumentEntityInfo.From),
            ArticleLinkEntityType.Integration => Map(integrations.GetById(id.Value, false), DocumentEntityInfo.From),
            ArticleLinkEntityType.Contract => Map(contracts.GetById(id.Value), DocumentEntityInfo.From),
            ArticleLinkEntityType.MessageType => Map(messageTypes.GetById(id.Value), DocumentEntityInfo.From),
            ArticleLinkEntityType.EndPoint => Map(endPoints.GetById(id.Value), DocumentEntityInfo.From),
            ArticleLinkEntityType.Domain => Map(domains.GetById(id.Value), DocumentEntityInfo.From),
            _ => null,
        };
    }

    /// <summary>
    /// Maps a nullable result to document entity info.
    /// </summary>
    private static DocumentEntityInfo Map<T>(T entity, Func<T, DocumentEntityInfo> from)
        where T : class
    {
        // A null entity short-circuits to null so the converter never sees null; otherwise the
        // From overload chosen for T builds the result.
        return entity == null ? null : from(entity);
    }
}
