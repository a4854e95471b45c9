/*
 * Answers what the signed-in caller may read among an Article's linked items, at the level of a
 * link kind and of a single entity. The caller's administrator flag and permissions are looked up
 * once through Current() and kept for the instance's lifetime. The per-resource answers, the
 * monitor-view entity set, the visibility snapshot and the article-edit flag are cached the same
 * way. Callers build on these checks: KeepReadableAsync filters link lists and resolves C4 links
 * through their diagram sets, Visibility builds the snapshot, and WhyCloneIsRefusedAsync turns
 * unreadable carried links into a refusal message.
 */
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// The single authority for what the signed-in caller may see across an Article's links.
/// It answers whether a link kind is readable, using the kind grid, and whether a referenced
/// entity may be read. Resource entries consult <c>ResourceService.ResourceTestAuthorization</c>.
/// </summary>
public sealed class ArticleLinkReadAccess : IArticleLinkReadAccess
{
    private readonly UserService _users;
    private readonly PermissionsService _permissions;
    private readonly ResourceService _resources;
    private readonly ArticleLinkManager _links;
    /// <summary>
    /// Resolved separates "not looked up yet" from "looked up and no user was found", since a
    /// missing user also leaves Permissions null.
    /// </summary>
    private (bool Resolved, bool Administrator, List<Permission> Permissions) _current;
    /// <summary>
    /// Null until Visibility first runs; after that the same snapshot is returned for this
    /// instance.
    /// </summary>
    private ArticleLinkVisibility _visibility;
    /// <summary>
    /// Null when the four-argument constructor is used; ReadableC4DiagramsAsync then treats every
    /// C4 diagram as unreadable.
    /// </summary>
    private readonly IC4DiagramSetSecurityService _c4Sets;
    /// <summary>
    /// Pairs of (link kind as int, entity id); null means the set has not been built yet.
    /// </summary>
    private HashSet<KeyValuePair<int, int>> _readableThroughMonitorViews;
    /// <summary>
    /// Null until CurrentUserMayEditArticles first asks.
    /// </summary>
    private bool? _mayEditArticles;

    /// <summary>
    /// Chains to the full constructor with no C4 diagram-set service.
    /// </summary>
    public ArticleLinkReadAccess(UserService users, PermissionsService permissions,
        ResourceService resources, ArticleLinkManager links)
        : this(users, permissions, resources, links, null)
    {
    }

    public ArticleLinkReadAccess(UserService users, PermissionsService permissions,
        ResourceService resources, ArticleLinkManager links, IC4DiagramSetSecurityService c4Sets)
    {
        _users = users ?? throw new ArgumentNullException(nameof(users));
        _permissions = permissions ?? throw new ArgumentNullException(nameof(permissions));
        _resources = resources ?? throw new ArgumentNullException(nameof(resources));
        _links = links ?? throw new ArgumentNullException(nameof(links));
        // Unlike the other dependencies, this one is not null-checked, because a null service is a
        // supported case.
        _c4Sets = c4Sets;
    }

    /// <summary>
    /// The link kinds that a clone carries over by reference. The clone is refused while any
    /// carrying link of these kinds is unreadable to the caller.
    /// </summary>
    public static readonly IReadOnlySet<ArticleLinkEntityType> CloneCopiedKinds =
        new HashSet<ArticleLinkEntityType>
        {
            ArticleLinkEntityType.Organization,
            ArticleLinkEntityType.ConnectedSystem,
            ArticleLinkEntityType.Host,
            ArticleLinkEntityType.Operation,
            ArticleLinkEntityType.MessageType,
            ArticleLinkEntityType.Endpoint,
            ArticleLinkEntityType.LogDashboard,
            ArticleLinkEntityType.Resource,
            ArticleLinkEntityType.Application,
            ArticleLinkEntityType.Category
        };

    /// <summary>
    /// Produces the plural label used in the clone refusal text. For example, Host gives "Hosts"
    /// through the default arm, while MessageType gives "Message Types".
    /// </summary>
    public static string KindName(ArticleLinkEntityType entityType)
    {
        return entityType switch
        {
            ArticleLinkEntityType.MessageType => "Message Types",
            ArticleLinkEntityType.Endpoint => "End Points",
            ArticleLinkEntityType.Category => "Categories",
            _ => entityType + "s"
        };
    }

    public bool MayRead(ArticleLinkEntityType kind)
    {
        // With no signed-in user, Current() yields null permissions, so every kind is refused.
        var (administrator, permissions) = Current();
        if (permissions == null)
        {
            return false;
        }

        switch (kind)
        {
            // Resources need a NAMED resource (answered in MayRead(link)); C4 nodes and
            // C4 link vertices carry no object-type cell at all.
            case ArticleLinkEntityType.Resource:
            case ArticleLinkEntityType.C4Node:
            case ArticleLinkEntityType.C4LinkVertex: return false;

            // Categories and Applications are readable at kind level through the repository read
            // grant.
            case ArticleLinkEntityType.Category:
            case ArticleLinkEntityType.Application:
                return administrator || Permission.IsPermitted(permissions,
                    PermissionObjectTypes.PermissionObjectType_Repository_Read, null);

            // Every other kind is judged by C4NodeEntityPermissions.CanRead from the kind, the
            // permissions and the administrator flag.
            default:
                return C4NodeEntityPermissions.CanRead(kind, permissions, administrator);
        }
    }

    public bool MayRead(RepositoryEntityInArticle link)
    {
        if (link == null)
        {
            return false;
        }

        // Resource entries are answered per resource and remembered for the lifetime of this instance.
        if (link.EntityType == ArticleLinkEntityType.Resource)
        {
            // The first query for a resource id calls ResourceTestAuthorization; later queries for
            // the same id reuse the stored answer.
            if (!_resourceAnswers.TryGetValue(link.EntityId, out var answer))
            {
                answer = _resources.ResourceTestAuthorization(link.EntityId, null,
                    PermissionObjectTypes.PermissionObjectType_MonitorResources_Read);
                _resourceAnswers[link.EntityId] = answer;
            }

            return answer;
        }

        // For non-resource links the entity id plays no part; only the kind is checked.
        return MayRead(link.EntityType);
    }

    /// <summary>
    /// Holds entries only for Resource links, keyed by resource id.
    /// </summary>
    private readonly Dictionary<int, bool> _resourceAnswers = new();

    public async Task<string> WhyCloneIsRefusedAsync(int articleId)
    {
        // Returns null when no carried link is hidden. Otherwise the hidden kinds are listed once
        // each, in enum order, through KindName. For example, two unreadable Endpoint links and
        // one unreadable Host give one "Hosts" and one "End Points" entry. C4 kinds are not in
        // CloneCopiedKinds, so they never block a clone.
        var links = await _links.GetByArticleAsync(articleId);
        var hidden = links
            .Where(link => link != null && CloneCopiedKinds.Contains(link.EntityType) && !MayRead(link))
            .Select(link => link.EntityType)
            .Distinct()
            .OrderBy(kind => kind)
            .ToList();

        return hidden.Count == 0
            ? null
            : "Forbidden, the Article is linked to " + string.Join(", ", hidden.Select(KindName))
                + " you are not allowed to see, so it cannot be cloned with its links. Nothing was created.";
    }

    public ArticleLinkVisibility Visibility()
    {
        if (_visibility != null)
        {
            return _visibility;
        }

        var (administrator, permissions) = Current();
        // Both checks run only once per instance, because Current() and CurrentUserMayEditArticles
        // cache their lookups.
        if (administrator || CurrentUserMayEditArticles())
        {
            // Administrators and article authors see every link unchanged.
            _visibility = ArticleLinkVisibility.Unrestricted;
            return _visibility;
        }

        // Resource is always hidden at kind level. Resources the caller may read come back as
        // exact (kind, id) pairs through the monitor-view set passed to the snapshot.
        var hiddenKinds =
            (from kind in Enum.GetValues<ArticleLinkEntityType>()
             where kind == ArticleLinkEntityType.Resource
                || !MayReadForVisibility(kind, permissions)
             select (int)kind).ToList();

        _visibility = new ArticleLinkVisibility(true, hiddenKinds,
            ReadableThroughMonitorViews(permissions));
        return _visibility;
    }

    /// <summary>True when the caller is an administrator.</summary>
    public bool SeesEveryLink => Current().Administrator;

    /// <summary>
    /// Entity-level read question: whether the caller may read the entity of the given kind and id.
    /// </summary>
    public bool MayReadEntity(ArticleLinkEntityType kind, int entityId)
    {
        // Administrators read every entity, including C4 kinds.
        var (administrator, permissions) = Current();
        if (administrator)
        {
            return true;
        }

        switch (kind)
        {
            case ArticleLinkEntityType.C4Node:
            case ArticleLinkEntityType.C4LinkVertex:
                // C4 kinds are refused here; KeepReadableAsync judges them through their diagrams
                // instead.
                return false;

            case ArticleLinkEntityType.Resource:
                // A resource is readable only when it is one of the caller's permitted monitor
                // resources.
                return ReadableThroughMonitorViews(permissions).Contains(new KeyValuePair<int, int>((int)kind, entityId));

            case ArticleLinkEntityType.Category:
            case ArticleLinkEntityType.Application:
                // For example, a caller without the repository read grant can still read
                // application 4 when one of their permitted resources belongs to application 4.
                return MayRead(kind)
                    || ReadableThroughMonitorViews(permissions).Contains(new KeyValuePair<int, int>((int)kind, entityId));

            default:
                return MayRead(kind);
        }
    }

    public async Task<List<RepositoryEntityInArticle>> KeepReadableAsync(
        IEnumerable<RepositoryEntityInArticle> links)
    {
        // A null sequence becomes an empty list, and null entries are dropped even for
        // administrators.
        var all = (links ?? Array.Empty<RepositoryEntityInArticle>()).Where(link => link != null).ToList();
        var (administrator, permissions) = Current();
        if (administrator)
        {
            return all;
        }

        // C4 nodes have no object-type cell of their own: each one travels with the diagram
        // it belongs to, so readability resolves through the diagram.
        var readableC4Diagrams = await ReadableC4DiagramsAsync(
            all.Where(IsC4Link), permissions);
        // A C4 link without an EntityParentId is always dropped. Resource links here use the
        // monitor-view set through MayReadEntity, not the cached ResourceTestAuthorization
        // answers.
        return all.Where(link => IsC4Link(link)
                ? link.EntityParentId.HasValue && readableC4Diagrams.Contains(link.EntityParentId.Value)
                : MayReadEntity(link.EntityType, link.EntityId))
            .ToList();
    }

    private static bool IsC4Link(RepositoryEntityInArticle link)
    {
        return link.EntityType == ArticleLinkEntityType.C4Node
            || link.EntityType == ArticleLinkEntityType.C4LinkVertex;
    }

    /// <summary>
    /// The diagrams behind the given C4 links, resolved to their diagram sets through the
    /// database and cut down to the ones the caller may read through the C4-diagram-set
    /// security service.
    /// </summary>
    private async Task<HashSet<int>> ReadableC4DiagramsAsync(
        IEnumerable<RepositoryEntityInArticle> c4Links, List<Permission> permissions)
    {
        // Many C4 links can share one diagram, so parent ids are deduplicated before the lookups.
        var diagramIds = c4Links
            .Where(link => link.EntityParentId.HasValue)
            .Select(link => link.EntityParentId.Value)
            .Distinct().ToList();

        // Any of these conditions yields an empty set, which drops every C4 link: no diagrams, no
        // service, no signed-in user, or no C4 read grant.
        if (diagramIds.Count == 0 || _c4Sets == null || permissions == null
            || !Permission.IsPermitted(permissions, PermissionObjectTypes.PermissionObjectType_MonitorC4Under_Read, null))
        {
            return new HashSet<int>();
        }

        var readableSets = new HashSet<int>(await _c4Sets.GetAccessibleC4DiagramSetIdsAsync());
        // A diagram is kept only when its set id is among the accessible sets. For example,
        // diagrams 7 and 9 in sets 2 and 3, with only set 2 accessible, give {7}.
        var setByDiagram = await _links.GetC4DiagramSetIdsAsync(diagramIds);

        var readableDiagrams = new HashSet<int>();
        foreach (var pair in setByDiagram.Where(pair => readableSets.Contains(pair.Value)))
        {
            readableDiagrams.Add(pair.Key);
        }

        return readableDiagrams;
    }

    /// <summary>
    /// Exact (kind, id) entities the caller's monitor views resolve to: resources and the
    /// applications and categories they belong to.
    /// </summary>
    private HashSet<KeyValuePair<int, int>> ReadableThroughMonitorViews(
        List<Permission> permissions)
    {
        if (_readableThroughMonitorViews != null)
        {
            return _readableThroughMonitorViews;
        }

        var readable = new HashSet<KeyValuePair<int, int>>();
        // The set is stored before the null check. A lookup made with no permissions therefore
        // caches an empty set for this instance.
        _readableThroughMonitorViews = readable;
        if (permissions == null)
        {
            return readable;
        }

        // Each permitted resource adds up to three pairs and skips null ids. For example, resource
        // 12 in application 4 and category 3 adds (Resource, 12), (Application, 4) and (Category,
        // 3).
        foreach (var resource in _resources.ResourcesPermitted(
            PermissionObjectTypes.PermissionObjectType_MonitorResources_Read))
        {
            if (resource.ResourceId is int resourceId)
            {
                readable.Add(new KeyValuePair<int, int>((int)ArticleLinkEntityType.Resource, resourceId));
            }

            if (resource.Application?.ApplicationId is int applicationId)
            {
                readable.Add(new KeyValuePair<int, int>((int)ArticleLinkEntityType.Application, applicationId));
            }

            if (resource.Category?.CategoryId is int categoryId)
            {
                readable.Add(new KeyValuePair<int, int>((int)ArticleLinkEntityType.Category, categoryId));
            }
        }

        return readable;
    }

    /// <summary>
    /// The privilege that legitimates linking articles to entities.
    /// </summary>
    public static bool MayEditArticles(List<Permission> permissions)
    {
        // Null permissions, meaning no user, never grant the privilege.
        return permissions != null && Permission.IsPermitted(permissions,
            PermissionObjectTypes.PermissionObjectType_ManageArticlesUnder_Update, null);
    }

    private bool CurrentUserMayEditArticles()
    {
        if (!_mayEditArticles.HasValue)
        {
            var user = _users.GetCurrentUser();
            // This check uses the repository permissions, not the active permissions that
            // Current() loads. A missing user caches false.
            _mayEditArticles = user != null && MayEditArticles(_permissions.GetCurrentUserActiveRepositoryPermissions(user));
        }

        return _mayEditArticles.Value;
    }

    /// <summary>
    /// MayRead(kind) always refuses C4 kinds, so for visibility they are judged by the C4 read
    /// grant instead.
    /// </summary>
    private bool MayReadForVisibility(ArticleLinkEntityType kind, List<Permission> permissions)
    {
        // C4 kinds follow the C4 read grant.
        if (kind == ArticleLinkEntityType.C4Node || kind == ArticleLinkEntityType.C4LinkVertex)
        {
            return permissions != null && Permission.IsPermitted(permissions,
                PermissionObjectTypes.PermissionObjectType_MonitorC4Under_Read, null);
        }

        return MayRead(kind);
    }

    private (bool Administrator, List<Permission> Permissions) Current()
    {
        // Resolved is set in both branches, so a missing user is not looked up again. That case
        // yields (false, null), which every check treats as no access.
        if (!_current.Resolved)
        {
            var user = _users.GetCurrentUser();
            _current = user == null
                ? (true, false, null)
                : (true, _users.CurrentUserIsAdministrator(), _permissions.GetCurrentUserActivePermissions(user));
        }

        return (_current.Administrator, _current.Permissions);
    }
}
