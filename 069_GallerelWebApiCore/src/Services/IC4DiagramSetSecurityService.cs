/*
 * Declares the access contract for C4 diagram sets: read, modify and administrator opt-in checks,
 * plus a default accessibility check built on the accessible id list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Hierarchical permission resolution for C4 diagram sets.
/// </summary>
public interface IC4DiagramSetSecurityService
{
    bool CurrentUserIsAdministrator();
    string GetCurrentRoleCacheKey();
    List<int> GetCurrentUserRoleIds();

    /// <summary>
    /// Administrator opt-in for restricted sets.
    /// </summary>
    bool CanIncludeRestrictedC4DiagramSets(bool includeRestricted);

    /// <summary>All sets the current user may use: repository permission defaults plus explicit set-level overrides.</summary>
    Task<List<int>> GetAccessibleC4DiagramSetIdsAsync();
    /// <summary>
    /// Takes explicit role ids, so access can be computed for roles other than the current user's;
    /// C4DiagramSetSecurityService returns an empty list for null or empty input.
    /// </summary>
    Task<List<int>> GetAccessibleC4DiagramSetIdsForRolesAsync(List<int> roleIds);

    /// <summary>
    /// Checks access to a set: 404 if unknown, 403 without access. Administrators may pass
    /// includeRestricted=true to skip the access check.
    /// </summary>
    Task<(int statusCode, string message, C4DiagramSetModel diagramSet)> GetC4DiagramSetIfUserHaveAccessAsync(int c4DiagramSetId, bool includeRestricted = false);

    /// <summary>Modification: administrator or a permitted C4 diagram set configuration permission.</summary>
    bool CanModifyC4DiagramSet(int c4DiagramSetId);

    /// <summary>Roles that get default read and list permission when creating a C4 diagram set.</summary>
    List<Role> GetDefaultRolesInViews();

    /// <summary>
    /// Default body, used only by implementers that declare no public method with this signature.
    /// It checks the possibly cached list once, whereas C4DiagramSetSecurityService declares its
    /// own version that recomputes the list on a miss.
    /// </summary>
    public async Task<bool> IsC4DiagramSetAccessibleAsync(int c4DiagramSetId)
    {
        var ids = await GetAccessibleC4DiagramSetIdsAsync();
        return ids.Contains(c4DiagramSetId);
    }

    /// <summary>
    /// Keeps, in order, the items whose C4 diagram set the current user may read; items without a
    /// set are kept. Administrators read every set.
    /// </summary>
    public async Task<List<T>> KeepReadableC4DiagramSetsAsync<T>(IEnumerable<T> items, Func<T, int?> c4DiagramSetId)
    {
        if (CurrentUserIsAdministrator())
        {
            return items.ToList();
        }

        var ids = (await GetAccessibleC4DiagramSetIdsAsync()).ToHashSet();
        return items.Where(item => c4DiagramSetId(item) is not { } id || ids.Contains(id)).ToList();
    }
}
