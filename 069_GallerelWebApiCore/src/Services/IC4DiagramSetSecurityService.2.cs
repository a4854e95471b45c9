/*
 * Declares access checks for C4 diagram sets that depend on the current user, covering
 * administrator status, role ids, a role cache key and the ids of accessible sets.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.Services
{
    public interface IC4DiagramSetSecurityService
    {
        bool CurrentUserIsAdministrator();
        string GetCurrentRoleCacheKey();
        List<int> GetCurrentUserRoleIds();
        bool CanIncludeRestrictedC4DiagramSets(bool includeRestricted);
        Task<List<int>> GetAccessibleC4DiagramSetIdsAsync();
        /// <summary>
        /// Returns a status code and message together with the set, so a caller can tell a denied
        /// request apart from a granted one.
        /// </summary>
        Task<(int StatusCode, string Message, C4DiagramSetModel DiagramSet)> GetC4DiagramSetIfUserHaveAccessAsync(int c4DiagramSetId, bool includeRestricted = false);
        List<Role> GetDefaultRolesInViews();
    }
}
