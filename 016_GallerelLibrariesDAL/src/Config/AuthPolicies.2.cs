/*
 * Reads and writes authorization claims and policies by running named stored procedures through
 * the inherited DataAccess helpers (Count, QueryLight, QueryMultiSelect, Execute), with arguments
 * passed in Dapper parameter bags. Claims are always read as flat rows. Policies are read either
 * light or as full models carrying their claims and roles; the full reads use one reader list that
 * is built on first use and then kept on the instance. SelectAllClaimsPoliciesRolesMultiQuery
 * reads five result sets in a fixed order and joins roles, policies and claims in memory.
 */
namespace Gallerel.Libraries.DAL.Config
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using System.Transactions;

    using Dapper;

    using Gallerel.Libraries.DAL.Base;
    using Gallerel.Libraries.DAL.TableTypes;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Interfaces;

    /// <summary>
    /// Handle AuthClaims and AuthPolicies
    /// </summary>
    public class AuthPolicies : DataAccess
    {
        /// <summary>
        /// Built lazily by GetDataToFetch and reused by every full-model policy read and save on
        /// this instance.
        /// </summary>
        private List<QueryMultiSelectData<Policy>> _dataToFetch;

        public AuthPolicies(string connectionString, string user) : base(connectionString, user) { }

        #region AuthClaims

        public int CountClaims(
            bool includeDeleted,
            string filter)
        {
            var param = GetDefaultCountParameters(includeDeleted, filter);

            return Count(param, storedProcedureName: "cnfg_Claims_CountAll");
        }

        public List<Claim> SelectClaims(
            bool includeDeleted,
            int numberOfItems,
            int page,
            string filter,
            string orderBy)
        {
            var param = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);

            return QueryLight<Claim>(param, storedProcedureName: "cnfg_Claims_SelectAll");
        }

        /// <summary>
        /// Groups the flat rows by claim id. For rows (claim 3, policy A), (3, B) and (5, A) the
        /// result is {3: [A, B], 5: [A]}. A requested claim with no rows gets no key, so callers
        /// must not expect every id to be present.
        /// </summary>
        public Dictionary<int, List<Policy>> SelectClaimsUses(List<int> claimIds)
        {
            using DbConnection con = CreateConnection();
            var param = new DynamicParameters();
            IdArrayTableType.AddIdTable(param: param, ids: claimIds, parameterName: "claimIds");

            var flat =
                con.Query<PolicyWithClaimId>(
                    "cnfg_Claims_SelectUses",
                    param: param,
                    buffered: true,
                    commandType: CommandType.StoredProcedure);

            var result = new Dictionary<int, List<Policy>>();

            foreach (var item in flat)
            {
                // The first row seen for a claim id creates that id's list.
                if (!result.ContainsKey(item.ClaimId))
                {
                    result[item.ClaimId] = [];
                }
                result[item.ClaimId].Add(item);
            }

            return result;
        }

        /// <summary>
        /// Single throws when the procedure returns no row or more than one.
        /// </summary>
        public Claim SelectClaimById(int id)
        {
            var param = new DynamicParameters();
            param.Add("@claimId", id);

            return QueryLight<Claim>(param, storedProcedureName: "cnfg_Claims_SelectById")
                .Single();
        }

        public bool IsClaimAvailable(int? id, string key, string value)
        {
            var param = new DynamicParameters();
            // With a null id no @claimId parameter is sent at all, so the procedure falls back to
            // its own default.
            if (id != null) { param.Add("@claimId", id); }
            param.Add("@key", key);
            param.Add("@value", value);

            int result =
                QueryLight<int>(param, storedProcedureName: "cnfg_Claims_IsKeyValueAvailable").Single();

            // Only a result of exactly 1 means available; any other value gives false.
            return result == 1;
        }

        public void DeleteClaim(int id, Guid correlationId)
        {
            var param = new DynamicParameters();
            param.Add("@claimId", id);
            param.Add("@correlationId", correlationId);
            // currentUser comes from the base class and is sent as the acting user; RestoreClaim
            // builds the same three parameters.
            param.Add("@domainUser", this.currentUser);

            Execute(param, storedProcedureName: "cnfg_Claims_Delete");
        }

        public void RestoreClaim(int id, Guid correlationId)
        {
            var param = new DynamicParameters();
            param.Add("@claimId", id);
            param.Add("@correlationId", correlationId);
            param.Add("@domainUser", this.currentUser);

            Execute(param, storedProcedureName: "cnfg_Claims_Restore");
        }

        public Claim SaveClaim(Claim claim, Guid correlationId)
        {
            var param = GetDefaultInsertUpdateParameters(claim, correlationId, false);

            param.Add("@key", claim.Key);
            param.Add("@value", claim.Value);
            param.Add("@description", claim.Description);

            // A null ClaimId selects insert, anything else selects update; both paths return the
            // stored row as the procedure gives it back.
            if (claim.ClaimId != null)
            {
                param.Add("@claimId", claim.ClaimId);

                return QueryLight<Claim>(param, storedProcedureName: "cnfg_Claims_Update")
                    .Single();
            }

            return QueryLight<Claim>(param, storedProcedureName: "cnfg_Claims_Insert")
                .Single();
        }

        #endregion AuthClaims

        #region AuthPolicies

        public int CountPolicies(
            bool includeDeleted,
            string filter)
        {
            var param = GetDefaultCountParameters(includeDeleted, filter);

            return Count(param, storedProcedureName: "cnfg_Policies_CountAll");
        }

        public List<Policy> SelectPolicies(
            bool includeDeleted,
            int numberOfItems,
            int page,
            string filter,
            string orderBy,
            bool lightModel = true)
        {
            var param = GetDefaultParameters(includeDeleted, numberOfItems, page, filter, orderBy);
            // The flag goes to the procedure as well as choosing the reader here, so both sides
            // must agree on which result shape is returned.
            param.Add("@lightModel", lightModel);

            if (lightModel)
            {
                return QueryLight<Policy>(param, storedProcedureName: "cnfg_Policies_SelectAll");
            }
            else
            {
                // The full model is read through the shared reader list and keyed by
                // PolicyId.Value, which throws if a returned policy has no id.
                return QueryMultiSelect(param, "cnfg_Policies_SelectAll", GetDataToFetch(), pl => pl.PolicyId.Value);
            }
        }

        private List<QueryMultiSelectData<Policy>> GetDataToFetch()
        {
            if (this._dataToFetch == null)
            {
                // The reader list is created once for Policy with its Claim and Role children.
                this._dataToFetch = MakeReadMethods<Policy, Claim, Role>(null, null);
            }

            return this._dataToFetch;
        }

        public Policy SelectPolicyById(int id)
        {
            var param = new DynamicParameters();
            param.Add("@policyId", id);

            // Single throws unless exactly one policy comes back for the id.
            var policies = QueryMultiSelect(param, "cnfg_Policies_SelectById", GetDataToFetch(), pl => pl.PolicyId.Value);

            return policies.Single();
        }

        public bool IsPolicyAvailable(int? id, string name)
        {
            var param = new DynamicParameters();
            // As with claims, a null id leaves @policyId out entirely.
            if (id != null) { param.Add("@policyId", id); }
            param.Add("@name", name);

            int result = QueryLight<int>(param, storedProcedureName: "cnfg_Policies_IsNameAvailable")
                .Single();

            return result == 1;
        }

        public void DeletePolicy(int id, Guid correlationId)
        {
            var param = new DynamicParameters();
            param.Add("@policyId", id);
            param.Add("@correlationId", correlationId);
            param.Add("@domainUser", this.currentUser);

            Execute(param, storedProcedureName: "cnfg_Policies_Delete");
        }

        public void RestorePolicy(int id, Guid correlationId)
        {
            var param = new DynamicParameters();
            param.Add("@policyId", id);
            param.Add("@correlationId", correlationId);
            param.Add("@domainUser", this.currentUser);

            Execute(param, storedProcedureName: "cnfg_Policies_Restore");
        }

        public Policy SavePolicy(Policy policy, Guid correlationId)
        {
            var param = GetDefaultInsertUpdateParameters(policy, correlationId, false);

            param.Add("@name", policy.Name);
            param.Add("@description", policy.Description);

            // A null Claims or Roles list means that table parameter is not sent at all, while an
            // empty list sends an empty table. Items without ids are dropped, so claims with ids
            // 4, null and 9 send [4, 9].
            if (policy.Claims != null)
            {
                var claimIds = policy.Claims.Where(c => c.ClaimId != null).Select(c => c.ClaimId.Value).ToList();
                IdArrayTableType.AddIdTable(param: param, ids: claimIds, parameterName: "@claimIds");
            }

            if (policy.Roles != null)
            {
                var roleIds = policy.Roles.Where(r => r.RoleId != null).Select(r => r.RoleId.Value).ToList();
                IdArrayTableType.AddIdTable(param: param, ids: roleIds, parameterName: "@roleIds");
            }

            // The insert or update runs inside this scope. If the query or Single throws before
            // Complete, disposing the scope at the end of the method rolls the work back.
            using var scope = new TransactionScope();

            Policy updatedPolicy;

            if (policy.PolicyId != null)
            {
                param.Add("@policyId", policy.PolicyId);
                // The update procedure returns the saved policy with its claims and roles, read
                // through the same reader list as the other full reads.
                updatedPolicy = QueryMultiSelect(param, "cnfg_Policies_Update", GetDataToFetch(), pl => pl.PolicyId.Value).Single();
            }
            else
            {
                updatedPolicy = QueryMultiSelect(param, "cnfg_Policies_Insert", GetDataToFetch(), pl => pl.PolicyId.Value).Single();
            }

            scope.Complete();

            return updatedPolicy;
        }

        /// <summary>
        /// Gets all Policies by RoleId
        /// </summary>
        public List<Policy> SelectPoliciesByRoleId(bool includeDeleted, int roleId, bool lightModel)
        {
            var param = new DynamicParameters();
            param.Add("@includeDeleted", includeDeleted);
            param.Add("@roleId", roleId);
            // Like SelectPolicies, the flag is passed to the procedure and also picks QueryLight
            // or QueryMultiSelect.
            param.Add("@lightModel", lightModel);

            if (lightModel)
            {
                return QueryLight<Policy>(param, storedProcedureName: "cnfg_Policies_SelectByRoleId");
            }
            else
            {
                return QueryMultiSelect(param, "cnfg_Policies_SelectByRoleId", GetDataToFetch(), pl => pl.PolicyId.Value);
            }
        }

        public List<Role> SelectAllClaimsPoliciesRolesMultiQuery(bool includeDeleted = false)
        {
            var storedProcedureName = "[dbo].[cnfg_ClaimsPoliciesRoles_Claim-Policy_Policy-Role_SelectAll]";

            using DbConnection con = CreateConnection();
            var param = new DynamicParameters();
            param.Add("@includeDeleted", includeDeleted);

            // The five result sets must be read in the order the procedure emits them: claims,
            // policies, roles, claim-policy links, policy-role links. Reading them out of order
            // would map the wrong columns.
            using var multi = con.QueryMultiple(storedProcedureName, param: param, commandType: CommandType.StoredProcedure);

            var flatClaims = multi.Read<Claim>(true).AsList();
            var flatPolicies = multi.Read<Policy>(true).AsList();
            var flatRoles = multi.Read<Role>(true).AsList();
            var flatClaimPolicyRelations = multi.Read<ClaimPolicyRelation>(true).AsList();
            var flatPolicyRoleRelations = multi.Read<PolicyRoleRelation>(true).AsList();

            // The grouped values are deferred Select sequences over each group; they are
            // enumerated each time a role or policy looks them up.
            var policyIdsByRole =
                flatPolicyRoleRelations
                .GroupBy(pr => pr.RoleId)
                .ToDictionary(
                    g => g.Key,
                    g => g.Select(pr => pr.PolicyId));

            var claimIdsByPolicy =
                flatClaimPolicyRelations
                .GroupBy(cp => cp.PolicyId)
                .ToDictionary(
                    g => g.Key,
                    g => g.Select(cp => cp.ClaimId));

            // ToDictionary throws if the procedure returns the same id twice in either list.
            var policyById = flatPolicies.ToDictionary(p => p.PolicyId);
            var claimById = flatClaims.ToDictionary(c => c.ClaimId);

            var roles = new List<Role>();

            foreach (var role in flatRoles)
            {
                // Each role is copied into a new object with only these fields and a fresh
                // Policies list.
                var roleModel =
                    new Role
                    {
                        RoleId = role.RoleId,
                        Name = role.Name,
                        Description = role.Description,
                        IsDeleted = role.IsDeleted,
                        IsActive = role.IsActive,
                        Policies = new List<Policy>()
                    };

                // RoleId.Value throws if a role row has no id.
                if (policyIdsByRole.TryGetValue(role.RoleId.Value, out var policyIds))
                {
                    foreach (var policyId in policyIds)
                    {
                        // Link rows that point to a policy missing from the policies result set
                        // are skipped. Claim links are handled the same way.
                        if (policyById.TryGetValue(policyId, out var policy))
                        {
                            // A new policy object is made for every role that uses it. For
                            // example, if roles R1 and R2 both link P1 and P1 links C1, each role
                            // gets its own copy of P1, and both copies hold the same C1 instance.
                            // Only the id, name and description are copied onto it.
                            var policyModel =
                                new Policy
                                {
                                    PolicyId = policy.PolicyId,
                                    Name = policy.Name,
                                    Description = policy.Description,
                                    Claims = []
                                };

                            if (claimIdsByPolicy.TryGetValue(policy.PolicyId.Value, out var claimIds))
                            {
                                foreach (var claimId in claimIds)
                                {
                                    if (claimById.TryGetValue(claimId, out var claim))
                                    {
                                        policyModel.Claims.Add(claim);
                                    }
                                }
                            }

                            roleModel.Policies.Add(policyModel);
                        }
                    }
                }

                roles.Add(roleModel);
            }

            return roles;
        }

#pragma warning disable
        /// <summary>
        /// Adds the claim id column to the policy shape so that each row from
        /// cnfg_Claims_SelectUses maps in one pass and can be grouped by claim.
        /// </summary>
        private class PolicyWithClaimId : Policy
        {
            public int ClaimId { get; set; }
        }
#pragma warning restore

        /// <summary>
        /// Maps one row of the fifth result set, the policy-role links.
        /// </summary>
        public class PolicyRoleRelation
        {
            public int PolicyId { get; set; }

            public int RoleId { get; set; }
        }

        /// <summary>
        /// Maps one row of the fourth result set, the claim-policy links.
        /// </summary>
        public class ClaimPolicyRelation
        {
            public int ClaimId { get; set; }

            public int PolicyId { get; set; }
        }

        #endregion AuthPolicies
    }
}
