/*
 * Carries the resource scope for filtered resource queries as an immutable value: either
 * unrestricted, or a sorted, de-duplicated list of role ids. Instances are built through All or
 * ForRoles, and CacheKey turns the scope into a string so each distinct scope gets its own cache
 * entry, while equal role sets given in any order share one.
 */
namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Resource-id access scope handed to <c>GetResourcesFiltered*</c> queries (AL-393).
/// <para>
/// Each role grants view rights over a disjoint set of source systems
/// (<c>RolesApplications</c>) and may view-only ride along with Article-edit rights
/// (the Article RolesCategorys grant carries <c>GrantView</c>; see
/// <c>CanViewCategoryAsync</c>). The effective set is the union, over each role, of
/// "articles in that role's categories" and "resources under that role's source
/// systems" - keyed by source system only, never by category, because a resource may
/// live in several categories and the category multiselect filter must not override
/// the role scope (AL-393: under the conjunctive <c>GetResourceApplicationsFiltered</c>
/// rule, <c>[Prod, Test] ∩ [ProdSubSystem]</c> returned nothing).
/// </para>
/// <para>
/// The portal only passes its resource rights through when the identity is exactly one
/// of its <c>Role.Service</c> service clients (per-client query constraint, REC-210,
/// closes AL-402). Anonymous viewers and dynamic-role members always get <see cref="All"/>:
/// the dynamic role is the epistemic component (the inquiring subject), never a
/// knowledge-control scope.
/// </para>
/// </summary>
public readonly struct ResourceAccess
{
    // Sorted + distinct, assigned by ForRoles; null only on default(ResourceAccess).
    private readonly int[] _roleIds;

    /// <summary>
    /// Private, so instances come only from All, ForRoles or default(ResourceAccess); the default
    /// has Unrestricted false and a null array, so it behaves like ForRoles with no ids and keys as
    /// "resources:roles:".
    /// </summary>
    private ResourceAccess(bool unrestricted, int[] roleIds)
    {
        Unrestricted = unrestricted;
        _roleIds = roleIds;
    }

    /// <summary>
    /// Unrestricted access - the caller is not a single service client (admins,
    /// anonymous, and compound identities). No resource constraint is applied.
    /// </summary>
    public static ResourceAccess All { get; } = new ResourceAccess(unrestricted: true, []);

    /// <summary>
    /// A service-account constraint over the role ids of the client's assigned
    /// roles - a role that references no role ids yields no <c>RolesApplications</c>
    /// rows and contributes nothing (sees nothing).
    /// </summary>
    public static ResourceAccess ForRoles(IEnumerable<int> roleIds)
    {
        // Normalizes input so equal role sets produce the same key: [7, 3, 7] becomes [3, 7] with
        // CacheKey "resources:roles:3,7"; null or empty input gives a constrained scope with no
        // role ids, never All.
        return new ResourceAccess(unrestricted: false,
            roleIds?.Distinct()
                .OrderBy(id => id)
                .ToArray() ?? []);
    }

    /// <summary>
    /// True when no resource restriction applies.
    /// </summary>
    public bool Unrestricted { get; }

    /// <summary>
    /// The restricting <c>RolesApplications.RoleId</c> values (sorted, de-duplicated).
    /// Empty when <see cref="Unrestricted"/> is true.
    /// </summary>
    public IReadOnlyList<int> RoleIds => _roleIds ?? [];

    /// <summary>
    /// Stable per-scope cache-key component, e.g. "resources:roles:3,7" or "resources:all".
    /// Different constrained sets never share a cache entry (ADR-216).
    /// </summary>
    public string CacheKey => Unrestricted
        ? "resources:all"
        : "resources:roles:" + string.Join(",", RoleIds);
}
