using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Interfaces;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Configuration;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// The Policies API Controller.
/// </summary>
[ApiController]
[DisableDefaultModelStateValidation]
[Route("api/Policies")]
public class PoliciesController : ControllerBase
{
    internal static string RoutePrefix = "Policies";
    private readonly ILogger<PoliciesController> _logger;
    private readonly AuthPolicyManager _authManager;
    private readonly UserService _userService;

    /// <summary>
    /// Initializes a new instance of the <see cref="PoliciesController"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="authManager">The authentication manager.</param>
    /// <param name="userService">The user service.</param>
    public PoliciesController(
        ILogger<PoliciesController> logger,
        AuthPolicyManager authManager,
        UserService userService)
    {
        this._logger = logger;
        this._authManager = authManager;
        this._userService = userService;
    }

    /// <summary>
    /// Get all Policies.
    /// HTTP Get: api/Policies.
    /// </summary>
    /// <param name="numberOfItems">The number of items. Default value is 25.</param>
    /// <param name="page">The page. Default value is 1.</param>
    /// <param name="filter">The filter. Default vaule is empty.</param>
    /// <param name="orderBy">The order by. DefaultValue is null.</param>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted]. Default value is <c>false</c>.</param>
    /// <returns>A list of Policies.</returns>
    /// <response code="200">Ok. List of Policies returned in the response.<br /></response>
    /// <response code="401">Unauthorized. User is not authenticated.</response>
    /// <response code="500">Internal server error. Something went wrong inside the API when calling it.</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<Policy>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("")]
    [HttpGet]
    [ActionName("")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> List(
        int numberOfItems = 25,
        int page = 1,
        string filter = "",
        string? orderBy = null,
        bool includeDeleted = false)
    {
        try
        {
            // Starts empty so a page outside the range still returns 200 with no items, while the
            // pagination keeps the real total.
            var policies = new List<Policy>();

            // Get number of Policies (used for pagination).
            var numberOfPolicies = this._authManager.CountPolicies(includeDeleted, filter);

            // Items are fetched only when the page and size fit the total, for example 30 policies
            // at 25 per page allow pages 1 and 2.
            if (ValidationHelper.ValidPaginationGetAll(numberOfPolicies, numberOfItems, page))
            {
                policies = this._authManager.GetPolicies(includeDeleted, numberOfItems, page, filter, orderBy, true);
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, policies, new Pagination(numberOfPolicies, page, numberOfItems));

            return this.Ok(apiCollection);
        }
        catch (Exception error)
        {
            var apiCollectionError = ApiCollectionHelper.GetApiCollection(500, "Failed to get policies with specified query parameters");
            this._logger.LogError(error, "Uri: '{Policies_RequestUri}', {Policies_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());
            return this.StatusCode(500, apiCollectionError);
        }
    }

    /// <summary>
    /// Get Policies by role Id.
    /// HTTP Get: api/Policies/GetByRoleId.
    /// </summary>
    /// <param name="roleId">The role identifier.</param>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted]. Default value is <c>false</c>.</param>
    /// <param name="lightModel">if set to <c>true</c> [light model].</param>
    /// <returns>A list of Policies.</returns>
    /// <response code="200">Ok. List of Policies returned in the response.<br /></response>
    /// <response code="401">Unauthorized. User is not authenticated.</response>
    /// <response code="500">Internal server error. Something went wrong inside the API when calling it.</response>
    [ProducesResponseType(200, Type = typeof(IEnumerable<Policy>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("GetByRoleId")]
    [HttpGet]
    [ActionName("GetByRoleId")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> GetByRoleId(
        int roleId,
        bool includeDeleted = false,
        bool lightModel = true)
    {
        try
        {
            var policies = this._authManager.GetPoliciesByRoleId(roleId, includeDeleted, lightModel);
            // All matches come back as one page, so page size equals the count; with no matches
            // both values are 0.
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, policies, new Pagination(policies.Count, 1, policies.Count));

            return this.Ok(apiCollection);
        }
        catch (Exception error)
        {
            var apiCollectionError = ApiCollectionHelper.GetApiCollection(500, "Failed to get policies with specified query parameters");
            this._logger.LogError(error, "Uri: '{Policies_RequestUri}', {Policies_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());
            return this.StatusCode(500, apiCollectionError);
        }
    }

    /// <summary>
    /// Get Policy by id.
    /// HTTP Get: api/Policies/{Id}.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <returns>A Policy.</returns>
    /// <response code="200">Ok. One Policy with specified id returned in the response.<br /></response>
    /// <response code="401">Unauthorized. User is not authenticated.</response>
    /// <response code="404">Not Found. Returned when the Policy id doesn't match with what exists in the database.<br /></response>
    /// <response code="500">Internal server error. Something went wrong inside the API when calling it.</response>
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(Policy))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Get(int id)
    {
        // Get has no try/catch, so an exception here is not logged by this action.
        var policy = this._authManager.GetPolicyById(id);

        if (policy == null)
        {
            var notFound = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Policy id '{id}' does not match with any of the existing Policies");

            return this.NotFound(notFound);
        }

        // A single item is shown as one page of one.
        var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, policy, new Pagination(1, 1, 1));

        return this.Ok(apiCollection);
    }

    /// <summary>
    /// Check if name is available for Policy.
    /// HTTP Get: api/Policies/IsNameAvailable?name={name}.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="id">The identifier.</param>
    /// <returns>
    /// A response indicating if name is available for Policy.
    /// </returns>
    /// <response code="200">Ok. Response with information if title is in use already or not for Policy returned in the response.<br /></response>
    /// <response code="401">Unauthorized. User is not authenticated.</response>
    /// <response code="400">Bad Request. Returned when no value is specified in the URI parameter 'name'. Returns a response body with the status code and error message in JSON format.<br /></response>
    /// <response code="500">Internal server error. Something went wrong inside the API when calling it.</response>
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("IsNameAvailable")]
    [Route("{id:int}/IsNameAvailable")]
    [ActionName("IsNameAvailable")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> IsNameAvailable(string name, int? id = null)
    {
        try
        {
            // Empty or whitespace-only names get a 400 without a lookup.
            if (string.IsNullOrWhiteSpace(name))
            {
                var apiBadRequestCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request. A value for parameter: 'name' must be specified");
                return this.BadRequest(apiBadRequestCollection);
            }

            // With an id the policy's own name counts as free; without one any existing use makes
            // it taken.
            var isAvailable = this._authManager.IsPolicyAvailable(id, name);
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, isAvailable);

            return this.Ok(apiCollection);
        }
        catch (Exception error)
        {
            var apiCollectionError = ApiCollectionHelper.GetApiCollection(500, "Failed to check if name is available for Policy");
            this._logger.LogError(error, "Uri: '{Policies_IsNameAvailable_RequestUri}', {Policies_IsNameAvailable_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());
            return this.StatusCode(500, apiCollectionError);
        }
    }

    /// <summary>
    /// Delete Policy by id.
    /// HTTP Delete: api/Policies/{Id}.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="correlationId">The correlation identifier. Default vaule is empty. Used for logging purpose only. </param>
    /// <returns>A response indicating if Policy was deleted or not.</returns>
    /// <response code="200">Ok. Returns a value of true to indicate the Policy was deleted.<br /></response>
    /// <response code="401">Unauthorized. The current user is not authenticated.<br /></response>
    /// <response code="404">Not Found. Returned when the Policy id doesn't match with what exists in the database.<br /></response>
    /// <response code="500">Internal server error. Something went wrong inside the API when calling it.</response>
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}")]
    [HttpDelete]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = null)
    {
        try
        {
            var policy = this._authManager.GetPolicyById(id);

            if (policy == null)
            {
                var notFound = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Policy id '{id}' does not match with any of the existing Policies");

                return this.NotFound(notFound);
            }

            // Marks the fetched policy deleted only so VerifyEdit treats it as removed; the actual
            // delete is done by DeletePolicy after the check passes.
            policy.IsDeleted = true;
            // The administrator check runs before anything is written, so a refused delete leaves
            // the policy untouched.
            var editError = this.VerifyEdit(policy, "delete");

            if (editError != null)
            {
                return editError;
            }

            // A sequential GUID is generated when the caller gives no correlation id, so every
            // delete call passes one.
            this._authManager.DeletePolicy(id, correlationId ?? (Guid)SequentialGuid.NewSequentialGuid());

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, true);
            return this.Ok(apiCollection);
        }
        catch (Exception error)
        {
            var apiCollectionError = ApiCollectionHelper.GetApiCollection(500, $"Failed to delete Policy with Id: {id}");
            this._logger.LogError(error, "Uri: '{Policies_Delete_RequestUri}', {Policies_Delete_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());
            return this.StatusCode(500, apiCollectionError);
        }
    }

    /// <summary>
    /// Restore Policy by id.
    /// HTTP Put: api/Policies/{Id}/Restore.
    /// </summary>
    /// <param name="id">The identifier.</param>
    /// <param name="correlationId">The correlation identifier. Default vaule is empty. Used for logging purpose only. </param>
    /// <returns>
    /// A response indicating if Policy was restored or not
    /// </returns>
    /// <response code="200">Ok. Returns a value of true to indicate the Policy was restored.<br /></response>
    /// <response code="401">Unauthorized. The supplied credentials in the 'Authorization' header, did not have permissions to the resource.<br /></response>
    /// <response code="500">Internal server error. Something went wrong inside the API when calling it.</response>
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Restore")]
    [HttpPut]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = null)
    {
        try
        {
            // Restore runs no administrator check and no existence check; an unknown id surfaces
            // only if RestorePolicy throws, which becomes a 500.
            this._authManager.RestorePolicy(id, correlationId ?? (Guid)SequentialGuid.NewSequentialGuid());

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, true);
            return this.Ok(apiCollection);
        }
        catch (Exception error)
        {
            var apiCollectionError = ApiCollectionHelper.GetApiCollection(500, $"Failed to restore Policy with Id: {id}");
            this._logger.LogError(error, "Uri: '{Policies_Restore_RequestUri}', {Policies_Restore_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());
            return this.StatusCode(500, apiCollectionError);
        }
    }

    /// <summary>
    /// Update Policy by id.
    /// HTTP Put: api/Policies/{Id}.
    /// </summary>
    /// <param name="id">The Policy id.</param>
    /// <param name="data">The Policy.</param>
    /// <param name="correlationId">The correlation identifier. Default vaule is empty. Used for logging purpose only.</param>
    /// <returns>A Policy.</returns>
    /// <response code="200">Ok. One updated Policy with specified id returned in the response.<br /></response>
    /// <response code="401">Unauthorized. The supplied credentials in the 'Authorization' header, did not have permissions to the resource.<br /></response>
    /// <response code="400">Bad Request. Returned when the request body cannot be interpreted and when required properties is not supplied. Returns a response body with the status code and error message in JSON format.<br /></response>
    /// <response code="404">Not Found. Returned when the Policy id doesn't match with what exists in the database.<br /></response>
    /// <response code="500">Internal server error. Something went wrong inside the API when calling it.</response>
    [ProducesResponseType(200, Type = typeof(Policy))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}")]
    [HttpPut]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Edit(int id, Policy data, Guid? correlationId = null)
    {
        try
        {
            // The route id overrides any id in the body, so the check and the save always apply to
            // the policy named in the URL.
            data.PolicyId = id;

            // The administrator check runs before the existence lookup; for an unknown id it works
            // on a policy that matches no stored one.
            var editError = this.VerifyEdit(data, "edit");

            if (editError != null)
            {
                return editError;
            }

            var item = this._authManager.GetPolicyById(id);

            if (item == null)
            {
                var notFound = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Policy id '{id}' does not match with any of the existing Policies");

                return this.NotFound(notFound);
            }

            // The own id is passed so the policy's current name does not count as taken when it is
            // kept unchanged.
            var isAvailable = this._authManager.IsPolicyAvailable(id, data.Name);
            // Field validation and the name clash are gathered into one list so the client gets
            // every error in a single 400.
            var apiValidationErrors = ValidationHelper.ValidateItem(data);

            // Additional validation
            if (!isAvailable)
            {
                apiValidationErrors.Add(new Error { Title = "Policy Name", Message = "Policy Name '" + data.Name + "' is already in use" });
            }

            if (apiValidationErrors.Count > 0)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Input error(s) occurred while updating Policy", apiValidationErrors);
                return this.BadRequest(badRequest);
            }

            // SavePolicy's result replaces the fetched item so the response shows the stored state
            // after the save.
            item = this._authManager.SavePolicy(data, correlationId ?? (Guid)SequentialGuid.NewSequentialGuid());
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, item);

            return this.Ok(apiCollection);
        }
        catch (Exception error)
        {
            var apiCollectionError = ApiCollectionHelper.GetApiCollection(500, $"Failed to update Policy with Id: {id}");
            this._logger.LogError(error, "Uri: '{Policies_Edit_RequestUri}', {Policies_Edit_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());
            return this.StatusCode(500, apiCollectionError);
        }
    }

    /// <summary>
    /// Add Policy.
    /// HTTP Post: api/Policies.
    /// </summary>
    /// <param name="data">The Policy.</param>
    /// <param name="correlationId">The correlation identifier. Default vaule is empty. Used for logging purpose only.</param>
    /// <returns>An added Policy.</returns>
    /// <response code="201">Created. One added Policy returned in the response body.<br /></response>
    /// <response code="401">Unauthorized. The supplied credentials in the 'Authorization' header, did not have permissions to the resource.<br /></response>
    /// <response code="400">Bad Request. Returned when the request body cannot be interpreted and when required key/value pairs is not supplied. Returns a response body with the status code and error message in JSON format.<br /></response>
    /// <response code="500">Internal server error. Something went wrong inside the API when calling it.</response>
    [ProducesResponseType(201, Type = typeof(Policy))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("")]
    [ActionName("Add")]
    [HttpPost]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Add(Policy data, Guid? correlationId = null)
    {
        try
        {
            var apiValidationErrors = ValidationHelper.ValidateItem(data);

            // A null id means no existing policy is exempt, so any policy already using the name
            // blocks the add.
            if (!this._authManager.IsPolicyAvailable(null, data.Name))
            {
                apiValidationErrors.Add(new Error { Title = "Policy name unavailable", Message = "The specified name for the Policy is already in use" });
            }

            if (apiValidationErrors.Count > 0)
            {
                var badRequest = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Input error(s) occurred while adding Policy", apiValidationErrors);
                return this.BadRequest(badRequest);
            }

            // Add runs no administrator check.
            var response = this._authManager.SavePolicy(data, correlationId ?? (Guid)SequentialGuid.NewSequentialGuid());
            var apiCollection = ApiCollectionHelper.GetOkApiCollection(this.HttpContext, response);
            // The Location header is taken from the collection's Href as built from the current
            // request.
            return this.Created(apiCollection.Collection.Href, apiCollection);
        }
        catch (Exception error)
        {
            var apiCollectionError = ApiCollectionHelper.GetApiCollection(500, "Failed to add Policy");
            this._logger.LogError(error, "Uri: '{Policies_Add_RequestUri}', {Policies_Add_ErrorMessage}", this.HttpContext.GetRequestUriString(), apiCollectionError.GetErrorMessageForLog());
            return this.StatusCode(500, apiCollectionError);
        }
    }

    /// <summary>
    /// Verifies the edit.
    /// </summary>
    /// <param name="editedPolicy">The edited policy.</param>
    /// <param name="action">The action.</param>
    /// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
    /// <returns>Returns object result if the change would remove the Administrator role from the current user.</returns>
    private ObjectResult? VerifyEdit(Policy editedPolicy, string action, bool includeDeleted = false)
    {
        // Round-trips the policy through JSON to get a separate copy, so the list edits below and
        // the claim filtering never change the caller's object that is later saved or deleted.
        editedPolicy = JsonConvert.DeserializeObject<Policy>(JsonConvert.SerializeObject(editedPolicy));
        // Loads every role with its policies so the caller's roles can be worked out as they would
        // be after the change, before anything is written.
        var roles = this._authManager.GetClaimsPoliciesRolesMultiQuery(includeDeleted, null);

        foreach (var role in roles)
        {
            if (role.Policies == null)
            {
                continue;
            }

            // Keeps only live policies for this role; when the edited policy is being deleted it
            // is also dropped here, so a delete removes it from every role.
            var policies = role.Policies.Where(p => !p.IsDeleted && (!editedPolicy.IsDeleted || p.PolicyId != editedPolicy.PolicyId)).ToList();

            if (editedPolicy.PolicyId != null)
            {
                // An existing policy already linked to this role is swapped for the edited copy,
                // so its changed claims and roles take effect in the simulation.
                var policyIndex = policies.FindIndex(p => p.PolicyId == editedPolicy.PolicyId);

                if (policyIndex != -1)
                {
                    if (editedPolicy.IsDeleted)
                    {
                        policies.RemoveAt(policyIndex);
                    }
                    else
                    {
                        policies[policyIndex] = editedPolicy;
                    }
                }
                else if (!editedPolicy.IsDeleted && editedPolicy.Roles != null && editedPolicy.Roles.Any(r => r.RoleId == role.RoleId))
                {
                    policies.Add(editedPolicy);
                }
            }
            else if (editedPolicy.Roles != null && editedPolicy.Roles.Any(r => r.RoleId == role.RoleId))
            {
                policies.Add(editedPolicy);
            }

            // Deleted claims are removed so they cannot keep granting a role in the simulation.
            foreach (var item in policies)
            {
                if (item.Claims != null)
                {
                    item.Claims = item.Claims.Where(c => !c.IsDeleted).ToList();
                }
            }

            role.Policies = policies;
        }

        // Works out the current user's roles from the simulated role set rather than stored data.
        var rolesForUser = this._userService.GetRolesForUser(null, null, roles);

        // Role id 0 is the Administrator role this check protects; if the simulated change would
        // leave the caller without it, the request is refused and nothing is saved.
        if (!rolesForUser.Any(r => r.RoleId == 0))
        {
            // Answers with 500 and the message says "Claim" even for policy edits; callers that
            // match on status or text depend on both as they stand.
            var error = ApiCollectionHelper.GetApiCollection(500, $"Failed to {action} Claim. Modifying it in this way would have removed the Administrator role from your account.");
            return this.StatusCode(500, error);
        }

        return null;
    }
}
