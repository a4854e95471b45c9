using System;
using System.Collections.Generic;
using System.Data.Common;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Database-backed authorization administration manager.
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.Core.Interfaces.BaseManager" />
    public class AuthPolicyManager : BaseManager
    {
        private readonly AuthPolicies authPoliciesContext;
        /// <summary>
        /// Cache key for the claim-policy and policy-role listing.
        /// </summary>
        private const string cacheKey_ClaimsPoliciesRoles_Claim_Policy_Policy_Role_SelectAll = "ClaimsManager_ClaimsPoliciesRoles_Claim-Policy_Policy-Role_SelectAll";

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthPolicyManager" /> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <param name="currentUser">The current user.</param>
        public AuthPolicyManager(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
            authPoliciesContext = new AuthPolicies(_connectionString, _currentUser);
        }

        /// <summary>
        /// Counts claims.
        /// </summary>
        /// <param name="includeDeleted">The include deleted.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>System.Int32.</returns>
        public int CountClaims(bool includeDeleted = false, string filter = "")
        {
            return authPoliciesContext.CountClaims(includeDeleted, filter);
        }

        /// <summary>
        /// Gets the claims.
        /// </summary>
        /// <param name="includeDeleted">The include deleted.</param>
        /// <param name="numberOfItems">If a page is requested, how many items should be displayed per page.</param>
        /// <param name="page">The page, starting at position 0.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <returns>List&lt;Claim&gt;.</returns>
        public List<Claim> GetClaims(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "Key ASC")
        {
            // The defaults numberOfItems = -1 and page = -1 request the whole list; pages count
            // from 0.
            return authPoliciesContext.SelectClaims(includeDeleted, numberOfItems, page, filter, orderBy);
        }

        /// <summary>
        /// Gets policies that currently use the supplied claims, keyed by claim id.
        /// </summary>
        /// <param name="claimIds">The claim identifiers to inspect.</param>
        /// <returns>Policies that reference each requested claim.</returns>
        public Dictionary<int, List<Policy>> GetClaimsUses(List<int> claimIds)
        {
            // The result is keyed by claim id, so callers look up each requested claim in the
            // dictionary.
            return authPoliciesContext.SelectClaimsUses(claimIds);
        }

        /// <summary>
        /// Gets the claim by identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>Claim.</returns>
        public Claim GetClaimById(int id)
        {
            return authPoliciesContext.SelectClaimById(id);
        }

        /// <summary>
        /// Determines whether [is claim available] [the specified identifier].
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>True when no active matching claim exists; otherwise false.</returns>
        public bool IsClaimAvailable(int? id, string key, string value)
        {
            // Returns true when no active claim matches the key and value; id is nullable so a new
            // claim, which has no id yet, can be checked.
            return authPoliciesContext.IsClaimAvailable(id, key, value);
        }

        /// <summary>
        /// Deletes the claim.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        public void DeleteClaim(int id, Guid correlationId)
        {
            // Delete and Restore are a pair keyed by the same id, which implies a deleted claim
            // stays stored so it can be restored.
            authPoliciesContext.DeleteClaim(id, GetGuid(correlationId));
        }

        /// <summary>
        /// Restores the claim.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        public void RestoreClaim(int id, Guid correlationId)
        {
            authPoliciesContext.RestoreClaim(id, GetGuid(correlationId));
        }

        /// <summary>
        /// Saves the claim.
        /// </summary>
        /// <param name="claim">The claim.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>Claim.</returns>
        public Claim SaveClaim(Claim claim, Guid correlationId)
        {
            return authPoliciesContext.SaveClaim(claim, GetGuid(correlationId));
        }

        /// <summary>
        /// Counts policies.
        /// </summary>
        /// <param name="includeDeleted">The include deleted.</param>
        /// <param name="filter">The filter.</param>
        /// <returns>System.Int32.</returns>
        public int CountPolicies(bool includeDeleted = false, string filter = "")
        {
            return authPoliciesContext.CountPolicies(includeDeleted, filter);
        }

        /// <summary>
        /// Gets the policies.
        /// </summary>
        /// <param name="includeDeleted">The include deleted.</param>
        /// <param name="numberOfItems">If a page is requested, how many items should be displayed per page.</param>
        /// <param name="page">The page, starting at position 0.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="lightModel">The light model.</param>
        /// <returns>List&lt;Policy&gt;.</returns>
        public List<Policy> GetPolicies(bool includeDeleted = false, int numberOfItems = -1, int page = -1, string filter = "", string orderBy = "Key ASC", bool lightModel = true)
        {
            // lightModel defaults to true, so callers must ask explicitly for the full policy
            // graph.
            return authPoliciesContext.SelectPolicies(includeDeleted, numberOfItems, page, filter, orderBy, lightModel);
        }

        /// <summary>
        /// Gets the policy by identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>Policy.</returns>
        public Policy GetPolicyById(int id)
        {
            return authPoliciesContext.SelectPolicyById(id);
        }

        /// <summary>
        /// Determines whether [is policy available] [the specified identifier].
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="name">The name.</param>
        /// <returns>True when no active matching policy exists; otherwise false.</returns>
        public bool IsPolicyAvailable(int? id, string name)
        {
            // Same rule as IsClaimAvailable: a null id checks a policy that has not been saved
            // yet.
            return authPoliciesContext.IsPolicyAvailable(id, name);
        }

        /// <summary>
        /// Deletes the policy.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        public void DeletePolicy(int id, Guid correlationId)
        {
            authPoliciesContext.DeletePolicy(id, GetGuid(correlationId));
        }

        /// <summary>
        /// Restores the policy.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        public void RestorePolicy(int id, Guid correlationId)
        {
            authPoliciesContext.RestorePolicy(id, GetGuid(correlationId));
        }

        /// <summary>
        /// Saves the policy.
        /// </summary>
        /// <param name="policy">The policy.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <returns>Policy.</returns>
        public Policy SavePolicy(Policy policy, Guid correlationId)
        {
            return authPoliciesContext.SavePolicy(policy, GetGuid(correlationId));
        }

        /// <summary>
        /// Gets the policies by role identifier.
        /// </summary>
        /// <param name="roleId">The role identifier.</param>
        /// <param name="includeDeleted">The include deleted.</param>
        /// <param name="lightModel">The light model.</param>
        /// <returns>List&lt;Policy&gt;.</returns>
        public List<Policy> GetPoliciesByRoleId(int roleId, bool includeDeleted = false, bool lightModel = true)
        {
            // The arguments are passed in a different order than this method declares them:
            // includeDeleted first, then roleId.
            return authPoliciesContext.SelectPoliciesByRoleId(includeDeleted, roleId, lightModel);
        }

        /// <summary>
        /// Gets the claims policies roles using a multi-query approach.
        /// </summary>
        /// <param name="includeDeleted">The include deleted.</param>
        /// <param name="cacheKey">Optional cache key; when null the result is not cached.</param>
        /// <returns>Roles with eagerly fetched claims, policies, and nested claims.</returns>
        public List<Role> GetClaimsPoliciesRolesMultiQuery(bool includeDeleted, string cacheKey = null)
        {
            // A null key bypasses the cache entirely and always queries the database.
            if (cacheKey is null)
            {
                return authPoliciesContext.SelectAllClaimsPoliciesRolesMultiQuery(includeDeleted);
            }
            else
            {
                // The key includes both the caller's key and includeDeleted, so the deleted and
                // non-deleted variants are cached separately. The 15-second lifetime keeps
                // authorization changes visible soon after they are made.
                return _cache.GetOrAdd($"AuthPolicyManager_GetClaimsPoliciesRolesMultiQuery_{cacheKey}_{includeDeleted}", () =>
                {
                    return authPoliciesContext.SelectAllClaimsPoliciesRolesMultiQuery(includeDeleted);
                }, DateTimeOffset.Now.AddSeconds(15));
            }
        }
    }
}
