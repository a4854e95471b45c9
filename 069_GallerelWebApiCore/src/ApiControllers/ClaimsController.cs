/*
 * Exposes administrator-only HTTP endpoints under api/Claims that read and change claims through
 * AuthPolicyManager and wrap every answer in an ApiCollection envelope. Reads go straight to the
 * manager. Create and edit validate the item and check key/value uniqueness with IsClaimAvailable.
 * Edit, archive and restore also run VerifyEdit, which rebuilds the role, policy and claim graph
 * with the proposed claim swapped in, then asks UserService whether the caller would still hold
 * the Administrators role. Writes carry a correlation id and generate a sequential GUID when the
 * caller sends none. Exceptions inside the try blocks are logged with the request URI and returned
 * as 500 collections.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Input checks are done inside the actions with ValidationHelper.ValidateItem, and the results are
/// folded into the ApiCollection error format. The filter is given int.MinValue as its Order so it
/// runs ahead of other filters on this controller.
/// </summary>
[ApiController]
[DisableDefaultModelStateValidation(Order = int.MinValue)]
[Route("api/Claims")]
public class ClaimsController : ControllerBase
{
    // ReSharper disable once InconsistentNaming
    internal static string RoutePrefix = "Claims";

    /// <summary>
    /// Injected collaborators: _authManager owns all claim and policy persistence, and _userService
    /// is consulted only by VerifyEdit for the administrator-role check.
    /// </summary>
    private readonly ILogger<ClaimsController> _logger;
    private readonly AuthPolicyManager _authManager;
    private readonly UserService _userService;

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="logger">The logger instance</param>
    /// <param name="authManager">The Authorization helper class instance</param>
    /// <param name="userService">The user service for role verification</param>
    public ClaimsController(ILogger<ClaimsController> logger, AuthPolicyManager authManager, UserService userService)
    {
        _logger = logger;
        _authManager = authManager;
        _userService = userService;
    }

    /// <summary>
    ///     Get a collection of claims
    /// </summary>
    /// <param name="numberOfItems">number of items to get, default = 25, -1 = all</param>
    /// <param name="page">which page to retrieve data for</param>
    /// <param name="filter">filter to use for SQL query</param>
    /// <param name="orderBy">sort by key</param>
    /// <param name="includeDeleted">include deleted items, default false</param>
    /// <param name="includeUses">batch-load policies that reference each claim, default false</param>
    /// <returns></returns>
    [ProducesResponseType(200, Type = typeof(IEnumerable<Claim>))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("")]
    [HttpGet]
    [ActionName("")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> List(int numberOfItems = 25, int page = 1, string filter = "", string orderBy = null, bool includeDeleted = false, bool includeUses = false)
    {
        // Any exception from counting, paging or loading uses is turned into a logged 500
        // collection rather than propagating.
        try
        {
            // Starts as an empty list so that an out-of-range page still returns a valid empty
            // collection with the real total in its pagination.
            var claims = new List<Claim>();

            // first get total count of items
            var totalItems = _authManager.CountClaims(includeDeleted, filter);
            // The count is taken first because the pagination check needs it; for example, 30
            // items with 25 per page make page 2 valid and page 3 not, so page 3 skips the fetch.
            // Per the parameter docs, numberOfItems = -1 requests all items.
            if (ValidationHelper.ValidPaginationGetAll(totalItems, numberOfItems, page))
            {
                claims = _authManager.GetClaims(includeDeleted, numberOfItems, page, filter, orderBy);
            }

            // Optional: batch-detect which policies reference each claim
            if (includeUses)
            {
                // Stays empty when no claims were loaded, so the policy lookup is skipped and an
                // empty collection is returned.
                var claimsWithUses = new List<ClaimWithPolicies>();
                if (claims.Count > 0)
                {
                    // One batch query for all loaded ids returns a map from claim id to the
                    // policies that reference it. The null-forgiving ClaimId relies on stored
                    // claims always having an id.
                    var policies = _authManager.GetClaimsUses(claims.Select(c => c.ClaimId!.Value).ToList());
                    // A claim with no entry in the map gets a null Policies list in the response
                    // rather than an empty one.
                    claimsWithUses = claims.Select(c => new ClaimWithPolicies(c, policies.TryGetValue(c.ClaimId!.Value, out var list) ? list : null!)).ToList();
                }

                // Pagination uses the same total, page and size as the plain path, so clients see
                // identical paging either way.
                var collectionUses = ApiCollectionHelper.GetOkApiCollection(HttpContext, claimsWithUses, new Pagination(totalItems, page, numberOfItems));
                return Ok(collectionUses);
            }

            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, claims, new Pagination(totalItems, page, numberOfItems));
            return Ok(collection);
        }
        catch (Exception ex)
        {
            var errorCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to get claims with specified query parameters");
            _logger.LogError(ex, "Uri: '{Claims_RequestUri}', {Claims_ErrorMessage}", HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

            return StatusCode(500, errorCollection);
        }
    }

    /// <summary>
    ///     Get a claim by id
    /// </summary>
    /// <param name="id">Claim id</param>
    [ProducesResponseType(200, Type = typeof(Claim))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}")]
    [HttpGet]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Get(int id)
    {
        // Get has no try/catch, so a failure in the lookup propagates to the framework instead of
        // producing the controller's 500 collection.
        var claim = _authManager.GetClaimById(id);

        if (claim is null)
        {
            var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Claim id '{id}' does not match with any of the existing Claims");
            return NotFound(notFoundCollection);
        }

        // A single item is reported as one total, page one, size one.
        var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, claim, new Pagination(1, 1, 1));
        return Ok(collection);
    }

    /// <summary>
    ///     Checks if a key and value is available for claim
    /// </summary>
    /// <param name="key">key</param>
    /// <param name="value">value</param>
    /// <param name="id">if the claim is an existing one</param>
    [HttpGet]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("IsKeyValueAvailable")]
    [Route("{id:int}/IsKeyValueAvailable")]
    [ActionName("IsKeyValueAvailable")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> IsKeyValueAvailable(string key, string value, int? id = null)
    {
        // Blank key and value are rejected up front with 400 so the availability query only runs
        // on real input.
        try
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                var badRequestCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request. A value for parameter: 'key' must be specified");
                return BadRequest(badRequestCollection);
            }

            if (string.IsNullOrWhiteSpace(value))
            {
                var badRequestCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request. A value for parameter: 'value' must be specified");
                return BadRequest(badRequestCollection);
            }

            // Passing the id tells the manager the pair is being checked for an existing claim;
            // with no id it is checked as for a new claim. The bool result is returned as the
            // collection payload.
            var isAvailable = _authManager.IsClaimAvailable(id, key, value);

            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, isAvailable);
            return Ok(collection);
        }
        catch (Exception ex)
        {
            var errorCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to check if key/value is available for Claim");
            _logger.LogError(ex, "Uri: '{Claims_IsKeyValueAvailable_RequestUri}', {Claims_IsKeyValueAvailable_ErrorMessage}", HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

            return StatusCode(500, errorCollection);
        }
    }

    /// <summary>
    ///     Archive a specific claim
    /// </summary>
    /// <param name="id">specify claim id to archive</param>
    /// <param name="correlationId">optionally specify a correlation id</param>
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(409, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}")]
    [HttpDelete]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = null)
    {
        // Order of checks: existence (404), active policy usage (409), administrator-role
        // preservation (409), then the archive itself.
        try
        {
            var claim = _authManager.GetClaimById(id);

            if (claim is null)
            {
                var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Claim id '{id}' does not match with any of the existing Claims");
                return NotFound(notFoundCollection);
            }

            // The uses map may have no entry for this id, which is treated the same as an empty
            // policy list.
            var claimsUses = _authManager.GetClaimsUses(new List<int> {id}).TryGetValue(id, out var s) ? s : new List<Policy>();
            // Only policies that are not themselves archived block the archive. For example, with
            // active policy A and archived policy B referencing the claim, the 409 message lists
            // only A.
            var policyNames = claimsUses.Where(p => !p.IsDeleted).Select(p => p.Name).ToList();
            if (policyNames.Count > 0)
            {
                var conflictCollection = ApiCollectionHelper.GetApiCollection(409, "You can't delete this Claim. It is used in these Policies: " + string.Join(", ", policyNames) + ". Remove it from those Policies first.");
                return Conflict(conflictCollection);
            }

            // The flag is set on the loaded object only so VerifyEdit evaluates the graph as it
            // would look after archiving; persistence is done by DeleteClaim.
            claim.IsDeleted = true;

            // Returns a 409 result when archiving would cost the caller the Administrators role,
            // otherwise null.
            var errorsDelete = VerifyEdit(claim, "delete");
            if (errorsDelete is not null)
            {
                return errorsDelete;
            }

            // The claim is archived by id through DeleteClaim rather than by saving the modified
            // object.
            _authManager.DeleteClaim(id, correlationId ?? SequentialGuid.NewSequentialGuid());

            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);
            return Ok(collection);
        }
        catch (Exception ex)
        {
            var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to delete Claim with Id: {id}");
            _logger.LogError(ex, "Uri: '{Claims_Delete_RequestUri}', {Claims_Delete_ErrorMessage}", HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

            return StatusCode(500, errorCollection);
        }
    }

    /// <summary>
    ///     Restore a specific claim
    /// </summary>
    /// <param name="id">specify claim id to restore</param>
    /// <param name="correlationId">optionally specify a correlation id</param>
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(409, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}/Restore")]
    [HttpPut]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = null)
    {
        // Mirrors Delete, but has no policy-usage check.
        try
        {
            var claim = _authManager.GetClaimById(id);

            if (claim is null)
            {
                var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Claim id '{id}' does not match with any of the existing Claims");
                return NotFound(notFoundCollection);
            }

            // As in Delete, the flag only shapes the VerifyEdit simulation; RestoreClaim does the
            // write.
            claim.IsDeleted = false;

            // includeDeleted is true here, and VerifyEdit forwards it to the role, policy and
            // claim query.
            var errorsRestore = VerifyEdit(claim, "restore", true);
            if (errorsRestore is not null)
            {
                return errorsRestore;
            }

            _authManager.RestoreClaim(id, correlationId ?? SequentialGuid.NewSequentialGuid());

            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, true);
            return Ok(collection);
        }
        catch (Exception ex)
        {
            var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to restore Claim with Id: {id}");
            _logger.LogError(ex, "Uri: '{Claims_Restore_RequestUri}', {Claims_Restore_ErrorMessage}", HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

            return StatusCode(500, errorCollection);
        }
    }

    /// <summary>
    ///     Edit an claim
    /// </summary>
    /// <param name="id">id to edit</param>
    /// <param name="data">data to edit</param>
    /// <param name="correlationId">optionally specify a correlation id</param>
    /// <returns></returns>
    [ProducesResponseType(200, Type = typeof(Claim))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(404, Type = typeof(Error))]
    [ProducesResponseType(409, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("{id:int}")]
    [HttpPut]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Edit(int id, Claim data, Guid? correlationId = null)
    {
        // The admin-role check runs before the existence lookup and before input validation, so a
        // change that would drop the caller's Administrators role is refused first.
        try
        {
            // The route id overrides any id in the body, so VerifyEdit matches, and SaveClaim
            // receives, the claim named in the URL.
            data.ClaimId = id;

            var errors = VerifyEdit(data, "edit");
            if (errors is not null)
            {
                return errors;
            }

            var existingItem = _authManager.GetClaimById(id);

            if (existingItem is null)
            {
                var notFoundCollection = ApiCollectionHelper.GetApiCollection(404, $"Not Found. The provided Claim id '{id}' does not match with any of the existing Claims");
                return NotFound(notFoundCollection);
            }

            // The route id is passed so the pair is checked for this existing claim.
            var result = _authManager.IsClaimAvailable(id, data.Key, data.Value);

            // Field validation errors and the uniqueness error are gathered into one list so the
            // client gets every problem in a single 400.
            var validationResults = ValidationHelper.ValidateItem(data);

            if (!result)
            {
                validationResults.Add(new Error
                {
                    Title = "Claim Name", Message = $"Claim Key '{data.Key}' and Value '{data.Value}' is already in use"
                });
            }

            if (validationResults.Count > 0)
            {
                var badRequestCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Input error(s) occurred while updating Claim", validationResults);
                return BadRequest(badRequestCollection);
            }

            // The saved entity returned by the manager, not the request body, is sent back.
            var entity = _authManager.SaveClaim(data, correlationId ?? SequentialGuid.NewSequentialGuid());

            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, entity);
            return Ok(collection);
        }
        catch (Exception ex)
        {
            var errorCollection = ApiCollectionHelper.GetApiCollection(500, $"Failed to update Claim with Id: {id}");
            _logger.LogError(ex, "Uri: '{Claims_Edit_RequestUri}', {Claims_Edit_ErrorMessage}", HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

            return StatusCode(500, errorCollection);
        }
    }

    /// <summary>
    ///     Create a new claim
    /// </summary>
    /// <param name="data">data to add</param>
    /// <param name="correlationId">optionally specify a correlation id</param>
    /// <returns></returns>
    [ProducesResponseType(201, Type = typeof(Claim))]
    [ProducesResponseType(401, Type = typeof(Error))]
    [ProducesResponseType(400, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [Route("")]
    [HttpPost]
    [ActionName("Add")]
    [Authorize(Policy = "Administrator")]
    public ActionResult<ApiCollection> Add(Claim data, Guid? correlationId = null)
    {
        try
        {
            // Validation and the uniqueness check both run before anything is rejected, so one 400
            // reports all errors together.
            var validationResults = ValidationHelper.ValidateItem(data);

            // A null id marks this as a new claim for the availability check.
            var result = _authManager.IsClaimAvailable(null, data.Key, data.Value);

            if (!result)
            {
                validationResults.Add(new Error
                {
                    Title = "Claim Key/Value unavailable", Message = "The key/value pair for the Claim is already in use"
                });
            }

            if (validationResults.Count > 0)
            {
                var badRequestCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request. Input error(s) occurred while adding Claim", validationResults);
                return BadRequest(badRequestCollection);
            }

            // Saves with the body as sent; Add does not run VerifyEdit.
            var entity = _authManager.SaveClaim(data, correlationId ?? SequentialGuid.NewSequentialGuid());

            var collection = ApiCollectionHelper.GetOkApiCollection(HttpContext, entity);
            // Responds 201 with the collection's Href as the Location header.
            return Created(collection.Collection.Href, collection);
        }
        catch (Exception ex)
        {
            var errorCollection = ApiCollectionHelper.GetApiCollection(500, "Failed to add Claim");
            _logger.LogError(ex, "Uri: '{Claims_Add_RequestUri}', {Claims_Add_ErrorMessage}", HttpContext.GetRequestUriString(), errorCollection.GetErrorMessageForLog());

            return StatusCode(500, errorCollection);
        }
    }

    /// <summary>
    ///     Verify edit operation
    /// </summary>
    /// <param name="editedClaim">Claim to verify</param>
    /// <param name="action">Action to describe the errors</param>
    /// <param name="includeDeleted"></param>
    /// <returns></returns>
    private ObjectResult? VerifyEdit(Claim editedClaim, string action, bool includeDeleted = false)
    {
        // A JSON round trip gives a separate copy, so placing it into the policy lists below never
        // aliases the caller's object. The copy keeps the IsDeleted value set by Delete or
        // Restore.
        editedClaim = JsonConvert.DeserializeObject<Claim>(JsonConvert.SerializeObject(editedClaim))!;
        // The includeDeleted flag is forwarded unchanged to the manager, and the result is
        // materialised so the loops below can modify the roles in place.
        var tempRoles = _authManager.GetClaimsPoliciesRolesMultiQuery(includeDeleted).ToList();

        // Builds the graph as it would look after the change. Archived policies are dropped, and
        // within each remaining policy any claim with the edited id is replaced by the copy.
        foreach (var role in tempRoles)
        {
            if (role.Policies is not null)
            {
                role.Policies = role.Policies.Where(p => !p.IsDeleted).ToList();

                foreach (var policy in role.Policies)
                {
                    if (policy.Claims is not null)
                    {
                        // Converted to a List so FindIndex and indexed assignment are available.
                        policy.Claims = policy.Claims.ToList();

                        // A claim without an id cannot match anything, so the graph is left as
                        // loaded.
                        if (editedClaim.ClaimId is not null)
                        {
                            var index = policy.Claims.FindIndex(c => c.ClaimId == editedClaim.ClaimId);
                            if (index != -1)
                            {
                                policy.Claims[index] = editedClaim;
                            }
                        }
                    }
                }
            }
        }

        // The modified graph is judged by UserService; a false answer means the caller would lose
        // the Administrators role.
        if (!_userService.KeepsAdministratorsRole(tempRoles))
        {
            var conflictCollection = ApiCollectionHelper.GetApiCollection(409, $"Failed to {action} Claim. Modifying it in this way would have removed the Administrators Role from your account.");
            return Conflict(conflictCollection);
        }

        // Null signals that the change may proceed; callers test for it before writing.
        return null;
    }

    /// <summary>
    /// Response-only shape for List with includeUses that adds the referencing policies to a
    /// claim's fields.
    /// </summary>
    private class ClaimWithPolicies : Claim
    {
        /// <summary>
        /// Every base property is copied by hand, so a property added to Claim is left at its
        /// default here until it is copied too.
        /// </summary>
        public ClaimWithPolicies(Claim claim, List<Policy> policies)
        {
            ClaimId = claim.ClaimId;
            Key = claim.Key;
            Value = claim.Value;
            Description = claim.Description;
            IsActive = claim.IsActive;
            IsDeleted = claim.IsDeleted;
            ChangedBy = claim.ChangedBy;
            Changed = claim.Changed;
            CreatedBy = claim.CreatedBy;
            Created = claim.Created;
            Policies = policies;
        }

        /// <summary>
        /// Null when the claim had no entry in the uses map.
        /// </summary>
        public List<Policy> Policies { get; set; }
    }
}
