/*
 * Reads and writes claims and policies through named stored procedures, and turns their result
 * rows into model objects. Most methods fill a DynamicParameters set and pass it, with a procedure
 * name, to query, count or execute helpers inherited from DataAccess. Policy reads that are not
 * light go through QueryMultiSelect with a read plan that is built once and kept in _dataToFetch.
 * Policy saves run inside a TransactionScope. The role load reads five result sets in one call and
 * joins them in memory in BuildRoleGraphs, which is static and uses no connection.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config
{
    /// <summary>
    ///     Class for Data Access Layer relating to configuration data with policies and claims.
    /// </summary>
    /// <seealso cref="DataAccess" />
    public class AuthPolicies : DataAccess
    {
        /// <summary>
        /// Read plan for full Policy reads with their Claim and Role children; it stays null until
        /// GetDataToFetch first runs, then the same list is reused by every full policy read on
        /// this instance.
        /// </summary>
        private List<QueryMultiSelectData<Policy>> _dataToFetch;

        /// <summary>
        ///     Initializes a new instance of the <see cref="AuthPolicies" /> class.
        /// </summary>
        /// <param name="connectionString">The connection.</param>
        /// <param name="user">The user (sometimes a api token or Cookie).</param>
        public AuthPolicies(string connectionString, string user) : base(connectionString, user)
        {
        }

        #region Claims

        /// <summary>
        ///     Counts all current claims in the database.
        /// </summary>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="filter">The filter.</param>
        public int CountClaims(bool includeDeleted, string filter)
        {
            // The same include-deleted and filter arguments as SelectClaims, so a caller can pair
            // this total with a page of results.
            var parameters = GetDefaultCountParameters(includeDeleted, filter);


            return Count(parameters, "cnfg_Claims_CountAll");
        }

        /// <summary>
        ///     Selects all claims from the database.
        /// </summary>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page. OBS! First page = 0</param>
        /// <param name="filter">The filter.</param>
        /// <param name="orderBy">The order by.</param>
        public List<Claim> SelectClaims(bool includeDeleted, int numberOfItems, int page, string filter, string orderBy)
        {
            // Page numbers start at 0, so page 2 with 25 items asks for the third block of 25
            // rows.
            var parameters = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);


            return QueryLight<Claim>(parameters, "cnfg_Claims_SelectAll");
        }

        /// <summary>
        ///     Selects the policies that use these claims (includeDeleted policies).
        /// </summary>
        /// <param name="claimIds">The claim ids.</param>
        /// <returns>Dictionary with ClaimId as Key and all policies it exists in</returns>
        public Dictionary<int, List<Policy>> SelectClaimsUses(List<int> claimIds)
        {
            // The connection is disposed when the method ends; Dapper's Query buffers by default,
            // so all rows are already read into memory before that.
            using var cnn = CreateConnection();
            var parameters = new DynamicParameters();

            // Sends the ids as a table-valued parameter rather than one parameter per id.
            IdArrayTableType.AddIdTable(parameters, claimIds, "claimIds");

            // Each row is a policy with the id of the claim that led to it, so a policy used by
            // two of the given claims comes back as two separate rows.
            var policyWithClaims = cnn.Query<PolicyWithClaimId>("cnfg_Claims_SelectUses", parameters,
                commandType: CommandType.StoredProcedure);

            // Converting result to Dictionary
            var result = new Dictionary<int, List<Policy>>();

            // Groups the rows by claim: rows (claim 3, policy A), (claim 3, policy B) and (claim
            // 7, policy A) give {3: [A, B], 7: [A]}, where the two A entries are separate objects.
            // A claim with no rows gets no key at all, so callers must test for the key instead of
            // expecting an empty list.
            foreach (var policyWithClaim in policyWithClaims)
            {
                if (!result.ContainsKey(policyWithClaim.ClaimId)) result[policyWithClaim.ClaimId] = new List<Policy>();

                // The entry is stored as a Policy but is still a PolicyWithClaimId, so its ClaimId
                // survives in the object.
                result[policyWithClaim.ClaimId].Add(policyWithClaim);
            }

            return result;
        }

        /// <summary>
        ///     Selects the claim by its id.
        /// </summary>
        /// <param name="id">The Id.</param>
        /// <returns></returns>
        public Claim SelectClaimById(int id)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@claimId", id);

            // Single throws InvalidOperationException when the procedure returns no row or more
            // than one, so an unknown id surfaces as an exception, not null.
            return QueryLight<Claim>(parameters, "cnfg_Claims_SelectById").Single();
        }

        /// <summary>
        ///     IsClaim Available (Key/Value combination)
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>TRUE if no claim exists with same Key/Value combination</returns>
        public bool IsClaimAvailable(int? id, string key, string value)
        {
            var parameters = new DynamicParameters();
            // With no id the @claimId parameter is left out entirely rather than sent as null, so
            // the procedure falls back to its own default for it.
            if (id.HasValue) parameters.Add("@claimId", id);

            parameters.Add("@key", key);
            parameters.Add("@value", value);

            // Only a returned value of exactly 1 counts as available; any other number gives
            // false, and an empty result throws from Single.
            return QueryLight<int>(parameters, "cnfg_Claims_IsKeyValueAvailable").Single() == 1;
        }

        /// <summary>
        ///     Deletes the claim by its id.
        /// </summary>
        /// <param name="id">The Id.</param>
        /// <param name="correlationId">The correlation id used for the whole transaction.</param>
        public void DeleteClaim(int id, System.Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@claimId", id);
            parameters.Add("@correlationId", correlationId);
            // currentUser is the user string given to the constructor, passed so the procedure can
            // record who made the change.
            parameters.Add("@domainUser", currentUser);

            Execute(parameters, "cnfg_Claims_Delete");
        }

        /// <summary>
        ///     Restore a deleted claim by its id.
        /// </summary>
        /// <param name="id">The Id.</param>
        /// <param name="correlationId">The correlation id used for the whole transaction.</param>
        public void RestoreClaim(int id, System.Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@claimId", id);
            parameters.Add("@correlationId", correlationId);
            parameters.Add("@domainUser", currentUser);

            Execute(parameters, "cnfg_Claims_Restore");
        }

        /// <summary>
        ///     Saves the claim - either via Insert or Update
        /// </summary>
        /// <param name="claim">The claim.</param>
        /// <param name="correlationId">The correlation id used for the whole transaction.</param>
        /// <returns>Saved Claim.</returns>
        public Claim SaveClaim(Claim claim, System.Guid correlationId)
        {
            // The shared insert/update parameters come first; the claim fields and, for an update,
            // the id are added to the same set.
            var parameters = GetDefaultInsertUpdateParameters(claim, correlationId, false);

            parameters.Add("@key", claim.Key);
            parameters.Add("@value", claim.Value);
            parameters.Add("@description", claim.Description);


            // A claim that has an id is updated and one without is inserted; both paths return the
            // row the procedure sends back, so the caller should use the returned claim, including
            // any new id.
            if (claim.ClaimId.HasValue)
            {
                parameters.Add("@claimId", claim.ClaimId.Value);

                return QueryLight<Claim>(parameters, "cnfg_Claims_Update").Single();
            }

            return QueryLight<Claim>(parameters, "cnfg_Claims_Insert").Single();
        }

        #endregion

        #region Policies

        /// <summary>
        ///     Count all existing policies.
        /// </summary>
        /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
        /// <param name="filter">The filter.</param>
        public int CountPolicies(bool includeDeleted, string filter)
        {
            DynamicParameters parameters = GetDefaultCountParameters(includeDeleted, filter);


            return Count(parameters, "cnfg_Policies_CountAll");
        }

        /// <summary>
        ///     Selects the policies.
        /// </summary>
        /// <param name="includeDeleted">if set to <c> true </c> [include deleted].</param>
        /// <param name="numberOfItems">The number of items.</param>
        /// <param name="page">The page. OBS! First page = 0</param>
        /// <param name="filter">The filter.</param>
        /// <param name="orderBy">The order by.</param>
        /// <param name="lightModel">if set to <c>true</c> to not include Claims and Roles .</param>
        public List<Policy> SelectPolicies(bool includeDeleted, int numberOfItems, int page, string filter, string orderBy, bool lightModel = true)
        {
            DynamicParameters parameters = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            // The flag goes to the procedure in both cases, so its result shape has to match the
            // reader chosen below.
            parameters.Add("@lightModel", lightModel);

            if (lightModel)
                return QueryLight<Policy>(parameters, "cnfg_Policies_SelectAll");

            // The key selector reads PolicyId.Value, so a returned policy without an id throws
            // InvalidOperationException.
            return QueryMultiSelect<Policy>(parameters, "cnfg_Policies_SelectAll", GetDataToFetch(), pl => pl.PolicyId.Value);
        }

        /// <summary>
        /// Builds the read plan on first call and then returns the stored list; the null arguments
        /// are passed straight to MakeReadMethods.
        /// </summary>
        private List<QueryMultiSelectData<Policy>> GetDataToFetch()
        {
            if (_dataToFetch != null) return _dataToFetch;

            _dataToFetch = MakeReadMethods<Policy, Claim, Role>(null, null);
            return _dataToFetch;
        }

        /// <summary>
        ///     Selects the policy by its id.
        /// </summary>
        /// <param name="id">The Id.</param>
        /// <returns></returns>
        public Policy SelectPolicyById(int id)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@policyId", id);

            // Uses the full multi-select read, so the single policy comes with its claims and
            // roles; Single throws if the id matches nothing.
            return QueryMultiSelect<Policy>(parameters, "cnfg_Policies_SelectById", GetDataToFetch(), pl => pl.PolicyId.Value).Single();
        }

        /// <summary>
        ///     IsPolicyAvailable the specified name.
        /// </summary>
        /// <param name="id">The id of the existing Policy.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public bool IsPolicyAvailable(int? id, string name)
        {
            DynamicParameters parameters = new DynamicParameters();
            // As in IsClaimAvailable, the id is only sent for an existing policy; a new policy
            // omits @policyId entirely.
            if (id.HasValue) parameters.Add("@policyId", id);

            parameters.Add("@name", name);


            int result = QueryLight<int>(parameters, "cnfg_Policies_IsNameAvailable").Single();
            return result == 1;
        }

        /// <summary>
        ///     Deletes a policy by its id.
        /// </summary>
        /// <param name="id">The Id.</param>
        /// <param name="correlationId">The correlation id used for the whole transaction.</param>
        public void DeletePolicy(int id, System.Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@policyId", id);
            parameters.Add("@correlationId", correlationId);
            // Same audit parameters as the claim delete: the id, the correlation id shared by the
            // whole transaction, and the acting user.
            parameters.Add("@domainUser", currentUser);

            Execute(parameters, "cnfg_Policies_Delete");
        }

        /// <summary>
        ///     Restore a deleted policy by its id.
        /// </summary>
        /// <param name="id">The Id.</param>
        /// <param name="correlationId">The correlation id used for the whole transaction.</param>
        public void RestorePolicy(int id, System.Guid correlationId)
        {
            var parameters = new DynamicParameters();
            parameters.Add("@policyId", id);
            parameters.Add("@correlationId", correlationId);
            parameters.Add("@domainUser", currentUser);

            Execute(parameters, "cnfg_Policies_Restore");
        }

        /// <summary>
        ///     Saves the policy.
        /// </summary>
        /// <param name="policy">The policy.</param>
        /// <param name="correlationId">The correlation id used for the whole transaction.</param>
        /// <returns></returns>
        public Policy SavePolicy(Policy policy, System.Guid correlationId)
        {
            var parameters = GetDefaultInsertUpdateParameters(policy, correlationId, false);

            parameters.Add("@name", policy.Name);
            parameters.Add("@description", policy.Description);

            // A null Claims list adds no @claimIds parameter at all, which differs from sending an
            // empty table. Claims without an id are dropped, so unsaved claims are never linked.
            if (policy.Claims != null)
                IdArrayTableType.AddIdTable(parameters, policy.Claims.Where(c => c.ClaimId.HasValue).Select(c => c.ClaimId.Value).ToList(), "@claimIds");

            // Roles follow the same rule: a null list sends nothing, and roles with no RoleId are
            // skipped.
            if (policy.Roles != null)
                IdArrayTableType.AddIdTable(parameters, policy.Roles.Where(r => r.RoleId.HasValue).Select(r => r.RoleId.Value).ToList(), "@roleIds");

            // Required joins an ambient transaction if one exists and otherwise starts a new one.
            using (var ts = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required))
            {
                Policy result;

                if (policy.PolicyId.HasValue)
                {
                    parameters.Add("@policyId", policy.PolicyId.Value);

                    // The id is added only here, so the update and insert procedures get the same
                    // parameters apart from @policyId.
                    result = QueryMultiSelect<Policy>(parameters, "cnfg_Policies_Update", GetDataToFetch(), pl => pl.PolicyId.Value).Single();
                }
                else
                {
                    result = QueryMultiSelect<Policy>(parameters, "cnfg_Policies_Insert", GetDataToFetch(), pl => pl.PolicyId.Value).Single();
                }

                // Complete is called only after the save returned exactly one policy; if any step
                // throws, the scope is disposed without Complete and the transaction is not
                // committed.
                ts.Complete();
                return result;
            }
        }

        /// <summary>
        /// Returns the policies linked to one role, with no paging, filter or ordering, choosing
        /// the flat or the full reader by lightModel exactly as SelectPolicies does.
        /// </summary>
        public List<Policy> SelectPoliciesByRoleId(bool includeDeleted, int roleId, bool lightModel)
        {
            DynamicParameters parameters = new DynamicParameters();

            parameters.Add("@includeDeleted", includeDeleted);
            parameters.Add("@roleId", roleId);
            parameters.Add("@lightModel", lightModel);

            if (lightModel)
                return QueryLight<Policy>(parameters, "cnfg_Policies_SelectByRoleId");

            return QueryMultiSelect<Policy>(parameters, "cnfg_Policies_SelectByRoleId", GetDataToFetch(), pl => pl.PolicyId.Value);
        }

        #endregion

        #region Roles

        /// <summary>
        /// Loads all roles with their policies and those policies' claims in one round trip,
        /// returning each role with its Policies list filled.
        /// </summary>
        public List<Role> SelectAllClaimsPoliciesRolesMultiQuery(bool includeDeleted = false)
        {
            const string sql = "[dbo].[cnfg_ClaimsPoliciesRoles_Claim-Policy_Policy-Role_SelectAll]";

            using var cnn = CreateConnection();
            var parameters = new DynamicParameters();
            parameters.Add("@includeDeleted", includeDeleted);

            // The procedure returns five result sets, and they must be read in the order it writes
            // them: claims, policies, roles, claim-policy links, policy-role links. Reading them
            // in another order would map the rows to the wrong types.
            using var multi = cnn.QueryMultiple(sql, parameters, commandType: CommandType.StoredProcedure);

            // Each Read is buffered, so the lists stay usable after the connection is disposed at
            // the end of the method.
            var claims = multi.Read<Claim>(true).AsList();
            var policies = multi.Read<Policy>(true).AsList();
            var roles = multi.Read<Role>(true).AsList();
            var claimPolicyRelations = multi.Read<ClaimPolicyRelation>(true).AsList();
            var policyRoleRelations = multi.Read<PolicyRoleRelation>(true).AsList();

            return BuildRoleGraphs(claims, policies, roles, claimPolicyRelations, policyRoleRelations);
        }

        /// <summary>
        /// Joins flat rows into role graphs in memory. Roles and policies are copied with only the
        /// listed properties, while found claims are shared by reference, so one Claim object can
        /// sit under many policies. Duplicate policy or claim ids make ToDictionary throw, and so
        /// does a policy or claim whose id is null.
        /// </summary>
        public static List<Role> BuildRoleGraphs(
            IEnumerable<Claim> claims,
            IEnumerable<Policy> policies,
            IEnumerable<Role> roles,
            IEnumerable<ClaimPolicyRelation> claimPolicyRelations,
            IEnumerable<PolicyRoleRelation> policyRoleRelations)
        {
            // Pre-index: role -> policy ids
            var rolePolicyMap = policyRoleRelations
                .GroupBy(pr => pr.RoleId)
                .ToDictionary(
                    g => g.Key,
                    g => g.Select(pr => pr.PolicyId).ToList());

            // Pre-index: policy -> claim ids
            var policyClaimMap = claimPolicyRelations
                .GroupBy(cp => cp.PolicyId)
                .ToDictionary(
                    g => g.Key,
                    g => g.Select(cp => cp.ClaimId).ToList());

            // Index lookup collections by Id
            var policyLookup = policies.ToDictionary(p => p.PolicyId);
            // A TryGetValue with an int claim id converts to the nullable key type, so lookups
            // match by value.
            var claimLookup  = claims.ToDictionary(c => c.ClaimId);

            // Build graphs
            var result = new List<Role>();

            // Every role is returned, even one with no links; such a role gets an empty Policies
            // list.
            foreach (var role in roles)
            {
                var roleClone = new Role
                {
                    RoleId      = role.RoleId,
                    Name        = role.Name,
                    Description = role.Description,
                    IsDeleted   = role.IsDeleted,
                    IsActive    = role.IsActive,
                    Policies    = new List<Policy>()
                };

                // RoleId.Value throws if a role row has no id.
                if (rolePolicyMap.TryGetValue(role.RoleId.Value, out var policyIds))
                {
                    foreach (var pid in policyIds)
                    {
                        // A link to a policy missing from the policies set is skipped, so the role
                        // silently loses that policy.
                        if (!policyLookup.TryGetValue(pid, out var originalPolicy)) continue;

                        // The copy's Roles are never set, so a policy in the graph does not point
                        // back to its roles.
                        var policyClone = new Policy
                        {
                            PolicyId    = originalPolicy.PolicyId,
                            Name        = originalPolicy.Name,
                            Description = originalPolicy.Description,
                            IsDeleted   = originalPolicy.IsDeleted,
                            IsActive    = originalPolicy.IsActive,
                            Claims      = new List<Claim>()
                        };

                        if (policyClaimMap.TryGetValue(originalPolicy.PolicyId.Value, out var claimIds))
                        {
                            foreach (var cid in claimIds)
                            {
                                Claim claimClone;

                                // A link to a claim missing from the claims set still yields an
                                // entry, a placeholder with only ClaimId and IsDeleted = true.
                                // Example: role 1 linked to policies 10 and 99, where 99 is
                                // absent, and policy 10 linked to claims 5 and 6, where 6 is
                                // absent, gives role 1 → [policy 10 → [claim 5, placeholder 6
                                // marked deleted]].
                                if (!claimLookup.TryGetValue(cid, out var originalClaim))
                                {
                                    claimClone = new Claim { ClaimId = cid, IsDeleted = true };
                                }
                                else
                                {
                                    claimClone = originalClaim;
                                }

                                policyClone.Claims.Add(claimClone);
                            }
                        }

                        roleClone.Policies.Add(policyClone);
                    }
                }

                result.Add(roleClone);
            }

            return result;
        }

        #endregion

        #region Other

        /// <summary>
        /// Row shape for cnfg_Claims_SelectUses: the policy columns plus the ClaimId column that
        /// SelectClaimsUses groups on.
        /// </summary>
        private class PolicyWithClaimId : Policy
        {
            /// <summary>
            /// Gets or sets the claim id.
            /// </summary>
            /// <value>
            /// The claim id.
            /// </value>
            public int ClaimId { get; set; }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Row shape for the last result set of the role load, one policy-role link per row; a
        /// repeated link adds the policy twice to that role.
        /// </summary>
        public class PolicyRoleRelation
        {
            /// <summary>
            /// Gets or sets the policy id.
            /// </summary>
            public int PolicyId { get; set; }

            /// <summary>
            /// Gets or sets the role id.
            /// </summary>
            public int RoleId { get; set; }
        }
        /// <summary>
        /// Row shape for the fourth result set, one claim-policy link per row; a repeated link adds
        /// the claim twice to that policy.
        /// </summary>
        public class ClaimPolicyRelation
        {
            /// <summary>
            /// Gets or sets the claim identifier.
            /// </summary>
            public int ClaimId { get; set; }

            /// <summary>
            /// Gets or sets the policy identifier.
            /// </summary>
            public int PolicyId { get; set; }
        }
        #endregion
    }
}
