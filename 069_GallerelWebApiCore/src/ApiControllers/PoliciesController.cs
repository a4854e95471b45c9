/*
 * Serves the administrator-only REST endpoints for access policies: list with paging, list by
 * role, get one, check whether a name is free, add, edit, soft delete and restore. Every action
 * goes through the injected AuthPolicyManager and wraps its result or errors in an ApiCollection
 * built by ApiCollectionHelper. Most actions catch every exception, log it with the request URI
 * and return a 500 collection. Add and Edit first run ValidateInput, which checks the item and
 * requires at least one claim and one role. Edit and Delete then call VerifyEdit, which rebuilds
 * the role-to-policy graph in memory as it would look after the change. It asks UserService
 * whether the caller still keeps the Administrators role, and refuses the change with 409 if not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Swashbuckle.AspNetCore.Filters;
using Microsoft.AspNetCore.Authorization;

namespace Gallerel.WebApiCore.ApiControllers
{
    /// <summary>
    /// Every action below needs the "Administrator" authorization policy, and input errors are
    /// gathered by ValidateInput and returned as 400 collections with a list of Error items.
    /// </summary>
    [ApiController]
    [DisableDefaultModelStateValidation]
    [Route("api/Policies")]
    public class PoliciesController : ControllerBase
    {
        private readonly ILogger<PoliciesController> _logger;

        /// <summary>
        /// Holds the policy store used by every action, and by VerifyEdit to load all roles with
        /// their policies and claims.
        /// </summary>
        private readonly AuthPolicyManager _authManager;
        /// <summary>
        /// Used only by VerifyEdit, to judge whether the simulated role graph still leaves the
        /// caller with the Administrators role.
        /// </summary>
        private readonly UserService _userService;

        /// <summary>
        /// Matches the last segment of the class route "api/Policies".
        /// </summary>
        internal static string RoutePrefix = "Policies";

        public PoliciesController(ILogger<PoliciesController> logger,
            AuthPolicyManager authManager, UserService userService)
        {
            _logger = logger;
            _authManager = authManager;
            _userService = userService;
        }

        /// <summary>
        /// Gets Policies
        /// </summary>
        /// <param name="numberOfItems">Number of items to get</param>
        /// <param name="page">Get specified page</param>
        /// <param name="filter">Filter result</param>
        /// <param name="orderBy">Order result by</param>
        /// <param name="includeDeleted">Include deleted</param>
        /// <returns>Returns endpoint</returns>
        [ProducesResponseType(typeof(IEnumerable<Policy>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("")]
        [HttpGet]
        [ActionName("")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> List(int numberOfItems = 25, int page = 1, string filter = "",
            string? orderBy = null, bool includeDeleted = false)
        {
            try
            {
                var endpoints = new List<Policy>();

                // The total is counted with the same filter and includeDeleted flag before paging,
                // so the pagination check and the response metadata both describe the whole
                // filtered set rather than just one page.
                int totalNumberOfPolicies = _authManager.CountPolicies(includeDeleted, filter);

                // If the helper rejects this numberOfItems/page combination for the total, no page
                // is queried and the empty list is still returned with status 200 and the real
                // total in the metadata.
                if (ValidationHelper.ValidPaginationGetAll(totalNumberOfPolicies, numberOfItems, page))
                    endpoints = _authManager.GetPolicies(includeDeleted, numberOfItems, page, filter, orderBy, true);

                // The metadata tuple is (total, page, page size); for 30 matching policies
                // requested at page 2 with 25 items per page it is (30, 2, 25).
                var result = ApiCollectionHelper.GetOkApiCollection(HttpContext, endpoints,
                    new(totalNumberOfPolicies, page, numberOfItems));

                return Ok(result);
            }
            catch (Exception ex)
            {
                var error = ApiCollectionHelper.GetApiCollection(500,
                    "Failed to get policies with specified query parameters");

                // Each action logs under its own structured placeholder names, so log queries can
                // tell them apart; the message text comes from the error collection sent to the
                // client.
                _logger.LogError(ex,
                    "Uri: '{Policies_RequestUri}', {Policies_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    error.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, error);
            }
        }

        /// <summary>
        /// Gets Policies by Role Id
        /// </summary>
        /// <param name="roleId">Role Id to get Policies for</param>
        /// <param name="includeDeleted">Include deleted Policies</param>
        /// <param name="lightModel">Light model (without Claims and Roles)</param>
        /// <returns>Returns matching Policies for specified Role</returns>
        [ProducesResponseType(typeof(IEnumerable<Policy>), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("GetByRoleId")]
        [HttpGet]
        [ActionName("GetByRoleId")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> GetByRoleId(int roleId, bool includeDeleted = false, bool lightModel = true)
        {
            try
            {
                List<Policy> policies =
                    _authManager.GetPoliciesByRoleId(roleId, includeDeleted, lightModel);

                // All matches are returned as one page, so the metadata is (count, 1, count); four
                // policies give (4, 1, 4) and no policies give (0, 1, 0).
                var result = ApiCollectionHelper.GetOkApiCollection(HttpContext, policies,
                    new(policies.Count, 1, policies.Count));

                return Ok(result);
            }
            catch (Exception ex)
            {
                var error = ApiCollectionHelper.GetApiCollection(500,
                    "Failed to get policies with specified query parameters");

                _logger.LogError(ex,
                    "Uri: '{Policies_RequestUri}', {Policies_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    error.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, error);
            }
        }

        /// <summary>
        /// Get Policy by id
        /// </summary>
        /// <param name="id">Policy Id</param>
        /// <returns>Returns matching Policy</returns>
        [ProducesResponseType(typeof(Policy), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}")]
        [HttpGet]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Get(int id)
        {
            // Unlike the other actions this one has no try/catch, so an exception from the lookup
            // is not turned into a logged 500 collection here and is left to the framework
            // pipeline.
            Policy? policy = _authManager.GetPolicyById(id);

            if (policy == null)
            {
                var errorResult = ApiCollectionHelper.GetApiCollection(404,
                    $"Not Found. The provided Policy id '{id}' does not match with any of the existing Policies");

                return NotFound(errorResult);
            }

            // A single policy is reported as one item on one page of size one.
            var result = ApiCollectionHelper.GetOkApiCollection(HttpContext, policy, new(1, 1, 1));

            return Ok(result);
        }

        /// <summary>
        /// Is Name Available for Policy
        /// </summary>
        /// <param name="name">Name of Policy</param>
        /// <param name="id">Optional Policy Id to exclude from check (when editing)</param>
        /// <returns>Returns boolean</returns>
        [HttpGet]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("IsNameAvailable")]
        [Route("{id:int}/IsNameAvailable")]
        [ActionName("IsNameAvailable")]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> IsNameAvailable(string? name, int? id = null)
        {
            try
            {
                // A null, empty or whitespace-only name is rejected before the store is queried.
                if (string.IsNullOrWhiteSpace(name))
                    return
                        BadRequest(
                            ApiCollectionHelper.GetApiCollection(400,
                                "Bad Request. A value for parameter: 'name' must be specified"));

                // On the plain route id is null and the name is checked against all policies; on
                // the "{id}/IsNameAvailable" route that policy is left out, so a policy keeps its
                // own name when edited.
                var result = _authManager.IsPolicyAvailable(id, name);

                return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, result));
            }
            catch (Exception ex)
            {
                var error =
                    ApiCollectionHelper.GetApiCollection(500, "Failed to check if name is available for Policy");

                this._logger.LogError(ex, "Uri: '{Policies_IsNameAvailable_RequestUri}', {Policies_IsNameAvailable_ErrorMessage}",
                    this.HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, error);
            }
        }

        /// <summary>
        /// Deletes Policy with specified Id
        /// </summary>
        /// <param name="id">Id to delete specified Policy</param>
        /// <param name="correlationId">Unique correlationId. If not specified, a new Guid will be generated</param>
        /// <returns>Returns deleted Policy</returns>
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 409)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}")]
        [HttpDelete]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = null)
        {
            try
            {
                // The policy is loaded first so an unknown id gives 404 before any conflict check
                // runs.
                Policy? policy = _authManager.GetPolicyById(id);

                if (policy == null)
                {
                    var result = ApiCollectionHelper.GetApiCollection(404,
                        $"Not Found. The provided Policy id '{id}' does not match with any of the existing Policies");

                    return NotFound(result);
                }

                // Only the in-memory object is marked deleted, to feed VerifyEdit; the actual
                // delete is done by id in DeletePolicy below.
                policy.IsDeleted = true;

                // The conflict check must run before DeletePolicy, because once the policy is
                // removed from the store a 409 can no longer undo it.
                var conflictResult = VerifyEdit(policy, "delete");

                if (conflictResult is not null)
                    return conflictResult;

                // When the caller sends no correlationId a sequential Guid is generated, so every
                // write carries one.
                _authManager.DeletePolicy(id, correlationId ?? SequentialGuid.NewSequentialGuid());

                var okResult = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);

                return Ok(okResult);
            }
            catch (Exception ex)
            {
                var error = ApiCollectionHelper.GetApiCollection(500, $"Failed to delete Policy with Id: {id}");

                _logger.LogError(ex, "Uri: '{Policies_Delete_RequestUri}', {Policies_Delete_ErrorMessage}",
                    HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, error);
            }
        }

        /// <summary>
        /// Restores Policy with specified Id
        /// </summary>
        /// <param name="id">Id to delete specified Policy</param>
        /// <param name="correlationId">Unique correlationId. If not specified, a new Guid will be generated</param>
        /// <returns>Empty result</returns>
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 409)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}/Restore")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = null)
        {
            try
            {
                // Restore goes straight to the manager, with no 404 lookup and no VerifyEdit
                // check, so the outcome depends only on RestorePolicy; any exception it throws
                // becomes a 500.
                _authManager.RestorePolicy(id, correlationId ?? SequentialGuid.NewSequentialGuid());

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var error = ApiCollectionHelper.GetApiCollection(500, $"Failed to restore Policy with Id: {id}");

                _logger.LogError(ex, "Uri: '{Policies_Restore_RequestUri}', {Policies_Restore_ErrorMessage}",
                    HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, error);
            }
        }

        /// <summary>
        /// Edits Policy with specified id
        /// </summary>
        /// <param name="id">Id of Policy to edit</param>
        /// <param name="data">Policy object data to update</param>
        /// <param name="correlationId">Unique correlationId. If not specified, a new Guid will be generated</param>
        /// <returns>Returns edited Policy</returns>
        [ProducesResponseType(typeof(Policy), 200)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 404)]
        [ProducesResponseType(typeof(Error), 409)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("{id:int}")]
        [HttpPut]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Edit(int id, Policy data, Guid? correlationId = null)
        {
            try
            {
                // Structural errors are returned at once, so the name check further down only runs
                // on input that already has claims and roles.
                List<Error> errors = ValidateInput(data);

                if (errors.Count > 0)
                {
                    var result = ApiCollectionHelper.GetApiCollection(400,
                        "Bad Request. Input error(s) occurred while updating Policy", errors);

                    return BadRequest(result);
                }

                // The id from the route overrides any PolicyId in the body, so VerifyEdit and
                // SavePolicy both act on the policy addressed by the URL.
                data.PolicyId = id;

                // The conflict check runs before the existence check, so a request that would
                // strip the caller's Administrators role is answered with 409 even when the id is
                // unknown.
                var conflictResult = VerifyEdit(data, "edit");

                if (conflictResult is not null)
                    return conflictResult;

                Policy? policy = _authManager.GetPolicyById(id);

                if (policy == null)
                {
                    var result = ApiCollectionHelper.GetApiCollection(404,
                        $"Not Found. The provided Policy id '{id}' does not match with any of the existing Policies");

                    return NotFound(result);
                }

                // The errors list is always empty when this line is reached, so a name clash is
                // the only error this second 400 can carry; passing id lets the policy keep its
                // current name.
                if (!_authManager.IsPolicyAvailable(id, data.Name))
                    errors.Add(new() { Title = "Policy Name", Message = $"Policy Name '{data.Name}' is already in use" });

                if (errors.Count > 0)
                {
                    var errorResult = ApiCollectionHelper.GetApiCollection(400,
                        "Bad Request. Input error(s) occurred while updating Policy", errors);

                    return BadRequest(errorResult);
                }

                // The edited data, not the loaded policy, is what gets saved; the loaded copy only
                // served the 404 check and is replaced by the saved result.
                policy = _authManager.SavePolicy(data, correlationId ?? SequentialGuid.NewSequentialGuid());

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, policy);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var error = ApiCollectionHelper.GetApiCollection(500, $"Failed to update Policy with Id: {id}");

                _logger.LogError(ex, "Uri: '{Policies_Edit_RequestUri}', {Policies_Edit_ErrorMessage}",
                    HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, error);
            }
        }

        /// <summary>
        /// Add Policy
        /// </summary>
        /// <param name="data">Policy data to add</param>
        /// <param name="correlationId">Unique correlationId. If not specified, a new Guid will be generated</param>
        /// <returns>Returns added Policy</returns>
        [ProducesResponseType(typeof(Policy), 201)]
        [ProducesResponseType(typeof(Error), 401)]
        [ProducesResponseType(typeof(Error), 400)]
        [ProducesResponseType(typeof(Error), 500)]
        [Route("")]
        [ActionName("Add")]
        [HttpPost]
        [Authorize(Policy = "Administrator")]
        public ActionResult<ApiCollection> Add(Policy data, Guid? correlationId = null)
        {
            try
            {
                List<Error> errors = ValidateInput(data);

                // The name is only checked once structural validation has passed, so the store is
                // never queried for a null or invalid item.
                if (errors.Count == 0)
                    if (!_authManager.IsPolicyAvailable(null, data.Name))
                        errors.Add(new()
                        {
                            Title = "Policy name unavailable",
                            Message = "The specified name for the Policy is already in use"
                        });

                if (errors.Count > 0)
                {
                    var error = ApiCollectionHelper.GetApiCollection(400,
                        "Bad Request. Input error(s) occurred while adding Policy", errors);

                    return BadRequest(error);
                }

                // Add runs no VerifyEdit check and uses the body's data as given.
                Policy policy = _authManager.SavePolicy(data, correlationId ?? SequentialGuid.NewSequentialGuid());

                var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, policy);

                // The href of the returned collection is used as the Location header of the 201
                // response.
                return Created(apiCollection.Collection.Href, apiCollection);
            }
            catch (Exception ex)
            {
                var error = ApiCollectionHelper.GetApiCollection(500, "Failed to add Policy");

                _logger.LogError(ex, "Uri: '{Policies_Add_RequestUri}', {Policies_Add_ErrorMessage}",
                    HttpContext.GetRequestUriString(), error.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, error);
            }
        }

        /// <summary>
        /// A null policy gets only the errors from ValidationHelper.ValidateItem, because the
        /// claims and roles check is skipped for it; a policy with two claims and an empty Roles
        /// list gets exactly one "Roles" error on top of any item errors.
        /// </summary>
        public static List<Error> ValidateInput(Policy? policy)
        {
            List<Error> errors = ValidationHelper.ValidateItem(policy);

            if (policy is not null)
                errors.AddRange(ValidateClaimsAndRoles(policy));

            return errors;
        }

        /// <summary>
        /// Claims and roles are only counted, so entries marked IsDeleted still satisfy the rule; a
        /// null policy yields both errors.
        /// </summary>
        public static List<Error> ValidateClaimsAndRoles(Policy? policy)
        {
            var errors = new List<Error>();

            if (policy?.Claims == null || policy.Claims.Count == 0)
                errors.Add(new()
                {
                    Title = "Claims",
                    Message = "A Policy needs at least one Claim"
                });

            if (policy?.Roles == null || policy.Roles.Count == 0)
                errors.Add(new()
                {
                    Title = "Roles",
                    Message = "A Policy needs at least one Role"
                });

            return errors;
        }

        /// <summary>
        /// Returns a 409 ObjectResult when the change is refused, or null when the caller may go
        /// on; the roles list it builds is never saved and only feeds KeepsAdministratorsRole.
        /// </summary>
        private ObjectResult? VerifyEdit(Policy editedPolicy, string action, bool includeDeleted = false)
        {
            // Make a deep copy of our editedPolicy to avoid unwanted reference modification.
            editedPolicy = JsonConvert.DeserializeObject<Policy>(JsonConvert.SerializeObject(editedPolicy))!;

            // Get all Roles with their Policies and Claims.
            List<Role> roles = _authManager.GetClaimsPoliciesRolesMultiQuery(includeDeleted);

            // Policies must have at least one claim. We need to verify that deleted claims get removed if it is the only claim connected to a policy.
            HashSet<int> claimsToRemove =
                roles
                    .SelectMany(r => r.Policies ?? [])
                    .SelectMany(p => p.Claims ?? [])
                    .Where(c => c.IsDeleted && c.ClaimId.HasValue)
                    .Select(c => c.ClaimId!.Value)
                    .ToHashSet();

            // Claim flags are copied onto the edited copy, so if claim 5 is deleted anywhere in
            // the loaded graph, claim 5 on the edited policy is marked deleted as well before the
            // copy is put into any role.
            foreach (Claim claim in (editedPolicy.Claims ?? []))
                if (claim.ClaimId.HasValue && claimsToRemove.Contains(claim.ClaimId.Value))
                    claim.IsDeleted = true;

            // Policies must be connected to at least one role. We need to verify that deleted 
            // roles get removed if it is the only Policies connected to Role
            foreach (Role role in roles)
                if (role.Policies is not null)
                {
                    // Remove edited policy and mark deleted as part of Role.Policies collection.
                    List<Policy> newPolicies =
                        role.Policies.Where(p => !p.IsDeleted && (!editedPolicy.IsDeleted || p.PolicyId != editedPolicy.PolicyId)).ToList();

                    // Should edited Policy take over old PolicyId?
                    if (editedPolicy.PolicyId.HasValue)
                    {
                        // Index in existing policies
                        int index = newPolicies.FindIndex(p => p.PolicyId == editedPolicy.PolicyId);

                        // The edited copy replaces the stored policy at its existing position. For
                        // example, if policy 7 belongs to role 1 and the edit lists roles 1 and 3,
                        // role 1 gets the copy at the old index and role 3 has it appended by the
                        // branch below.
                        if (index != -1)
                        {
                            if (editedPolicy.IsDeleted)
                                newPolicies.RemoveAt(index); // Remove Policy, since PolicyId is deleted.
                            else
                                newPolicies[index] = editedPolicy; // Replace Policy, since PolicyId was not deleted.
                        }
                        //Is Role part of Edited Policy (Roles = can be null when replacing)
                        else if (!editedPolicy.IsDeleted && editedPolicy.Roles is not null && editedPolicy.Roles.Any(r => r.RoleId == role.RoleId))
                            newPolicies.Add(editedPolicy);
                    }
                    //Is Role part of New Policy (Roles = can be null when replacing)
                    else if (editedPolicy.Roles is not null && editedPolicy.Roles.Any(r => r.RoleId == role.RoleId))
                        newPolicies.Add(editedPolicy);

                    // The filtered list replaces the role's collection in memory, and this changed
                    // roles list is what the user service checks.
                    role.Policies = newPolicies;
                }

            // Check if we will keep Administrators Role
            if (!_userService.KeepsAdministratorsRole(roles))
            {
                // The action word is put into the message, so a refused delete reads "Failed to
                // delete Policy." and a refused edit reads "Failed to edit Policy."
                var result = ApiCollectionHelper.GetApiCollection(409,
                    $"Failed to {action} Policy. Modifying it in this way would have removed the Administrators Role from your account.");

                return Conflict(result);
            }

            return null;
        }
    }
}
