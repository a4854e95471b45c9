using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Helpers;
using Claim = Gallerel.Libraries.Model.Config.Claim;

namespace Gallerel.WebApiCore.ApiControllers
{
	/// <summary>
	/// API Controller responsible for <see cref="Claim"/>s.
	/// </summary>
	[ApiController]
	[Route("api/Claims")]
	[DisableDefaultModelStateValidation(Order = int.MinValue)]
	public class ClaimsController : ControllerBase
	{
		// ReSharper disable once InconsistentNaming
		internal static string RoutePrefix = "Claims";
		private readonly ILogger<ClaimsController> _logger;
		private readonly AuthPolicyManager _authManager;
		private readonly Libraries.Authorization.Services.UserService _userService;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="logger"></param>
		/// <param name="authManager"></param>
		/// <param name="userService"></param>
		public ClaimsController(ILogger<ClaimsController> logger, AuthPolicyManager authManager,
			Libraries.Authorization.Services.UserService userService)
		{
			_logger = logger;
			_authManager = authManager;
			_userService = userService;
		}

		#region Claim CRUD Actions

		/// <summary>
		/// Gets a Collection containing Claim(s) matching the parameter values.
		/// </summary>
		/// <param name="numberOfItems">Specifies how many results the query will fetch.</param>
		/// <param name="page">The page number within the entire result set that you want to retrieve.</param>
		/// <param name="filter">The filter value string that you want to apply to the query. Wildcard not supported.</param>
		/// <param name="orderBy">Specifies order column and if it should be ordered by ascending or descending order. Example: Key, Desc.</param>
		/// <param name="includeDeleted">Specifies if deleted Claims should be listed. <see cref="DeleteController.Delete"/></param>
		/// <param name="includeUses">Specifies if Claim uses should be listed.<see cref="DeleteController.Delete"/></param>
		/// <returns></returns>
		/// <response code="200">OK. Claims returned successfully.</response>
		/// <response code="401">Unauthorized. Missing or incorrect API key header value.</response>
		/// <response code="500">Internal Server Error. Failed to process request. Check Api logs for details.</response>
		[ProducesResponseType(typeof(IEnumerable<Claim>), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 500)]
		[Route("")]
		[HttpGet]
		[ActionName("")]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> List(int numberOfItems = 25, int page = 1, string filter = "",
			string orderBy = null, bool includeDeleted = false, bool includeUses = false)
		{
			try
			{
				List<Claim> claims = [];
				int matchingClaims = _authManager.CountClaims(includeDeleted, filter);

				// Items are fetched only when the page falls within the matching count. Otherwise
				// an empty list is returned with the same pagination, for example 30 matches, 25
				// per page, page 3.
				if (ValidationHelper.ValidPaginationGetAll(matchingClaims, numberOfItems, page))
				{
					claims = _authManager.GetClaims(includeDeleted, numberOfItems, page, filter, orderBy);
				}

				if (includeUses)
				{
					// UX want to return all Claim uses in Portal. We need to restructure the data so that each Claim
					// includes the list of matching Policies.
					List<ClaimWithPolicies> claimsWithPolicies = [];

					// This skips the uses query when there are no claims, so an empty id list is
					// never sent to GetClaimsUses.
					if (claims.Count > 0)
					{
						Dictionary<int, List<Policy>> policies =
							_authManager.GetClaimsUses(claims.Select(c => c.ClaimId.Value).ToList()); // Get Policies

						claimsWithPolicies = claims.Select(c =>
							new ClaimWithPolicies(c, policies.TryGetValue(c.ClaimId.Value, out List<Policy> uses)
								? uses
								: null)).ToList();
					}

					ApiCollection apiCollection = HttpContext.GetOkApiCollection(claimsWithPolicies,
						new Pagination(matchingClaims, page, numberOfItems));

					return Ok(apiCollection);
				}
				else
				{
					ApiCollection apiCollection =
						HttpContext.GetOkApiCollection(claims, new Pagination(matchingClaims, page, numberOfItems));

					return Ok(apiCollection);
				}
			}
			#region catch

			catch (Exception exception)
			{
				// The client gets a generic message; the exception details go only to the log.
				ApiCollection apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500,
					"Failed to get claims with specified query parameters");

				_logger.LogError(exception, "Uri: '{Claims_RequestUri}', {Claims_ErrorMessage}",
					HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

				return StatusCode(500, apiCollection);
			}

			#endregion
		}

		/// <summary>
		/// Gets a Collection containing a single Claim matching provided Id.
		/// </summary>
		/// <param name="id">Claim id.</param>
		/// <returns></returns>
		/// <response code="200">OK. Claim returned successfully.</response>
		/// <response code="401">Unauthorized. Missing or incorrect API key header value.</response>
		/// <response code="404">Not Found. No Claim with provided id.</response>
		/// <response code="500">Internal Server Error. Failed to process request. Check Api logs for details.</response>
		[ProducesResponseType(typeof(Claim), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 404)]
		[ProducesResponseType(typeof(Error), 500)]
		[Route("{id:int}")]
		[HttpGet]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> Get(int id)
		{
			Claim claim = _authManager.GetClaimById(id);

			if (claim is null)
			{
				ApiCollection errorCollection = ApiCollectionHelper.GetApiCollection(404,
					$"Not Found. The provided Claim id '{id}' does not match with any of the existing Claims");

				return NotFound(errorCollection);
			}

			ApiCollection apiCollection =
				HttpContext.GetOkApiCollection(claim, new Pagination(1, 1, 1));

			return Ok(apiCollection);
		}

		/// <summary>
		/// Checks if provided key/value pair is available to be used for a new Claim.
		/// </summary>
		/// <param name="key">Claim key.</param>
		/// <param name="value">Claim value.</param>
		/// <param name="id">Claim id. Specify id when checking availability for existing Claim.</param>
		/// <returns></returns>
		/// <response code="200">OK. Check completed successfully.</response>
		/// <response code="400">Bad Request. Parameter 'key' and 'value' must be specified and cannnot be empty or whitespace only.</response>
		/// <response code="401">Unauthorized. Missing or incorrect API key header value.</response>
		/// <response code="500">Internal Server Error. Failed to process request. Check Api logs for details.</response>
		[HttpGet]
		[ActionName(nameof(IsKeyValueAvailable))]
		[Route("IsKeyValueAvailable")]
		[Route("{id:int}/IsKeyValueAvailable")]
		[ProducesResponseType(typeof(bool), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 400)]
		[ProducesResponseType(typeof(Error), 500)]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> IsKeyValueAvailable(string key, string value, int? id = null)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(key))
				{
					ApiCollection errorCollection = ApiCollectionHelper.GetApiCollection(400,
						"Bad Request. A value for parameter: 'key' must be specified");

					return BadRequest(errorCollection);
				}

				if (string.IsNullOrWhiteSpace(value))
				{
					ApiCollection errorCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(400,
						"Bad Request. A value for parameter: 'value' must be specified");

					return BadRequest(errorCollection);
				}

				bool available = _authManager.IsClaimAvailable(id, key, value);

				ApiCollection apiCollection =
					HttpContext.GetOkApiCollection(available);

				return Ok(apiCollection);
			}
			#region catch

			catch (Exception exception)
			{
				ApiCollection apiCollection = Gallerel.Libraries.AspNetCore.Helpers.ApiCollectionHelper.GetApiCollection(500,
					"Failed to check if key/value is available for Claim");

				_logger.LogError(exception, "Uri: '{Claims_IsKeyValueAvailable_RequestUri}', {Claims_IsKeyValueAvailable_ErrorMessage}",
					HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

				return StatusCode(500, apiCollection);
			}

			#endregion
		}

		/// <summary>
		/// Delete a Claim permanently in the configuration database.
		/// </summary>
		/// <param name="id">Claim id.</param>
		/// <param name="correlationId">CorrelationId used when other resources are affected by the request (SubscriptionService, DocumentDb, etc.).</param>
		/// <returns></returns>
		/// <response code="200">OK. Claim deleted successfully.</response>
		/// <response code="401">Unauthorized. Missing or incorrect API key header value.</response>
		/// <response code="500">Internal Server Error. Failed to process request. Check Api logs for details.</response>
		[ProducesResponseType(typeof(bool), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 500)]
		[Route("{id:int}")]
		[HttpDelete]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> Delete(int id, Guid? correlationId = null)
		{
			try
			{
				Claim claim = _authManager.GetClaimById(id);

				if (claim is null)
				{
					ApiCollection errorCollection = ApiCollectionHelper.GetApiCollection(404,
						$"Not Found. The provided Claim id '{id}' does not match with any of the existing Claims");

					return NotFound(errorCollection);
				}

				// This flag is set only on the loaded object so that VerifyEdit treats the claim
				// as removed. The delete itself is done by DeleteClaim.
				claim.IsDeleted = true;
				ObjectResult validateResult = VerifyEdit(claim, "delete");

				if (validateResult is not null)
				{
					return validateResult;
				}

				// When no correlation id is supplied, a new sequential Guid is made for each
				// request, so the write always carries one.
				_authManager.DeleteClaim(id, correlationId ?? SequentialGuid.NewSequentialGuid());

				ApiCollection apiCollection = HttpContext.GetOkApiCollection(true);
				return Ok(apiCollection);
			}
			#region catch

			catch (Exception exception)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500,
					$"Failed to delete Claim with Id: {id}");

				_logger.LogError(exception, "Uri: '{Claims_Delete_RequestUri}', {Claims_Delete_ErrorMessage}", HttpContext.GetRequestUriString(),
					apiCollection.GetErrorMessageForLog());

				return StatusCode(500, apiCollection);
			}

			#endregion
		}

		/// <summary>
		/// Restores a deleted Claim.
		/// </summary>
		/// <param name="id">Claim id.</param>
		/// <param name="correlationId">CorrelationId used when other resources are affected by the request (SubscriptionService, DocumentDb, etc.).</param>
		/// <returns></returns>
		/// <response code="200">OK. Claim restored successfully.</response>
		/// <response code="401">Unauthorized. Missing or incorrect API key header value.</response>
		/// <response code="500">Internal Server Error. Failed to process request. Check Api logs for details.</response>
		[ProducesResponseType(typeof(bool), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 500)]
		[Route("{id:int}/Restore")]
		[HttpPut]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> Restore(int id, Guid? correlationId = null)
		{
			try
			{
				Claim claim = _authManager.GetClaimById(id);

				if (claim is null)
				{
					ApiCollection errorCollection = ApiCollectionHelper.GetApiCollection(404,
						$"Not Found. The provided Claim id '{id}' does not match with any of the existing Claims");

					return NotFound(errorCollection);
				}

				claim.IsDeleted = false;
				// Restore passes includeDeleted so that roles which are themselves deleted still
				// come back from the query; the check is on the state after the restore.
				ObjectResult validateResult = VerifyEdit(claim, "restore", true);

				if (validateResult is not null)
				{
					return validateResult;
				}

				_authManager.RestoreClaim(id, correlationId ?? SequentialGuid.NewSequentialGuid());

				ApiCollection apiCollection = HttpContext.GetOkApiCollection(true);
				return Ok(apiCollection);
			}
			#region catch

			catch (Exception exception)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500,
					$"Failed to restore Claim with Id: {id}");

				_logger.LogError(exception, "Uri: '{Claims_Restore_RequestUri}', {Claims_Restore_ErrorMessage}", HttpContext.GetRequestUriString(),
					apiCollection.GetErrorMessageForLog());

				return StatusCode(500, apiCollection);
			}

			#endregion
		}

		/// <summary>
		/// Update Claim.
		/// </summary>
		/// <param name="id">Claim id.</param>
		/// <param name="data">Claim.</param>
		/// <param name="correlationId">CorrelationId used when other resources are affected by the request (SubscriptionService, DocumentDb, etc.).</param>
		/// <returns></returns>
		/// <response code="200">OK. Claim updated successfully.</response>
		/// <response code="400">Bad Request. Input error(s) occurred while validating Claim.</response>
		/// <response code="401">Unauthorized. Missing or incorrect API key header value.</response>
		/// <response code="404">Not Found. No Claim with provided id.</response>
		/// <response code="500">Internal Server Error. Failed to process request. Check Api logs for details.</response>
		[ProducesResponseType(typeof(Claim), 200)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 400)]
		[ProducesResponseType(typeof(Error), 404)]
		[ProducesResponseType(typeof(Error), 500)]
		[Route("{id:int}")]
		[HttpPut]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> Edit(int id, Claim data, Guid? correlationId = null)
		{
			try
			{
				// The route id overrides any id in the body, so validation and saving always
				// target the claim in the URL.
				data.ClaimId = id;

				// The administrator check runs before the existence check. An unknown id can still
				// reach GetRolesForUser, with the submitted claim simply not found in any policy.
				ObjectResult validateResult = VerifyEdit(data, "edit");

				if (validateResult is not null)
				{
					return validateResult;
				}

				Claim storedData = _authManager.GetClaimById(id);

				if (storedData is null)
				{
					ApiCollection errorCollection = ApiCollectionHelper.GetApiCollection(404,
						$"Not Found. The provided Claim id '{id}' does not match with any of the existing Claims");

					return NotFound(errorCollection);
				}

				// Passing the id excludes this claim from the uniqueness check, so keeping its own
				// key/value counts as available.
				bool availableName = _authManager.IsClaimAvailable(id, data.Key, data.Value);

				// Field validation and the uniqueness error are combined, so one 400 response
				// reports every problem at once.
				List<Error> validationResult = ValidationHelper.ValidateItem(data);

				if (!availableName)
				{
					validationResult.Add(new Error { Title = "Claim Name", Message = $"Claim Key '{data.Key}' and Value '{data.Value}' is already in use" });
				}

				if (validationResult.Count > 0)
				{
					ApiCollection errorCollection = ApiCollectionHelper.GetApiCollection(400,
						"Bad Request. Input error(s) occurred while updating Claim", validationResult);

					return BadRequest(errorCollection);
				}

				data = _authManager.SaveClaim(data, correlationId ?? SequentialGuid.NewSequentialGuid());

				ApiCollection apiCollection = HttpContext.GetOkApiCollection(data);
				return Ok(apiCollection);
			}
			#region catch

			catch (Exception exception)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500,
					$"Failed to update Claim with Id: {id}");

				_logger.LogError(exception, "Uri: '{Claims_Edit_RequestUri}', {Claims_Edit_ErrorMessage}", HttpContext.GetRequestUriString(),
					apiCollection.GetErrorMessageForLog());

				return StatusCode(500, apiCollection);
			}

			#endregion
		}

		/// <summary>
		/// Adds a new Claim.
		/// </summary>
		/// <param name="data">Claim.</param>
		/// <param name="correlationId">CorrelationId used when other resources are affected by the request (SubscriptionService, DocumentDb, etc.).</param>
		/// <returns></returns>
		/// <response code="201">CreatedAtAction. Claim added successfully.</response>
		/// <response code="400">Bad Request. Input error(s) occurred while validating Claim.</response>
		/// <response code="401">Unauthorized. Missing or incorrect API key header value.</response>
		/// <response code="500">Internal Server Error. Failed to process request. Check Api logs for details.</response>
		[ProducesResponseType(typeof(Claim), 201)]
		[ProducesResponseType(typeof(Error), 401)]
		[ProducesResponseType(typeof(Error), 400)]
		[ProducesResponseType(typeof(Error), 500)]
		[Route("")]
		[ActionName("Add")]
		[HttpPost]
		[Authorize(Policy = "Administrator")]
		public ActionResult<ApiCollection> Add(Claim data, Guid? correlationId = null)
		{
			try
			{
				List<Error> validationResult = ValidationHelper.ValidateItem(data);

				// A null id means the key/value pair is compared against all claims.
				if (!_authManager.IsClaimAvailable(null, data.Key, data.Value))
				{
					validationResult.Add(new Error { Title = "Claim Key/Value unavailable", Message = "The key/value pair for the Claim is already in use" });
				}

				if (validationResult.Count > 0)
				{
					ApiCollection errorCollection = ApiCollectionHelper.GetApiCollection(400,
						"Bad Request. Input error(s) occurred while adding Claim", validationResult);

					return BadRequest(errorCollection);
				}

				data = _authManager.SaveClaim(data, correlationId ?? SequentialGuid.NewSequentialGuid());

				ApiCollection apiCollection = HttpContext.GetOkApiCollection(data);
				// The Location header takes the collection's Href as it stands after saving.
				return Created(apiCollection.Collection.Href, apiCollection);
			}
			#region catch

			catch (Exception exception)
			{
				ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500,
					"Failed to add Claim");

				_logger.LogError(exception, "Uri: '{Claims_Add_RequestUri}', {Claims_Add_ErrorMessage}",
					HttpContext.GetRequestUriString(), apiCollection.GetErrorMessageForLog());

				return StatusCode(500, apiCollection);
			}

			#endregion
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Verifies that updated Claim won't remove the owner of
		/// API from Administrator role. Indicates if operation is allowed or not.
		/// </summary>
		/// <param name="editedClaim">Submitted Claim.</param>
		/// <param name="action">Action, if failed a message is returned with this action specified.</param>
		/// <param name="includeDeleted">Adds deleted roles to matching query.</param>
		/// <returns></returns>
		private ObjectResult VerifyEdit(Claim editedClaim, string action, bool includeDeleted = false)
		{
			// Create a deep copy of edited claim
			editedClaim = JsonConvert.DeserializeObject<Claim>(JsonConvert.SerializeObject(editedClaim));

			// Nesting everything for each level... For editiing.
			// In some cases we need to make sure that edited Claim isn't added.
			List<Role> rolesPoliciesClaims =
				_authManager.GetClaimsPoliciesRolesMultiQuery(includeDeleted).ToList(); // Get all Roles, Policies and Claims

			// Each role's policies and claims are pruned and patched so that the graph shows what
			// would be stored after the action.
			foreach (Role role in rolesPoliciesClaims)
			{
				if (role.Policies is not null)
				{
					// Deleted policies are filtered out, so they never grant the Administrator
					// role in this check. The list is replaced in place on the objects the query
					// returned.
					role.Policies = role.Policies
						.Where(p => !p.IsDeleted)
						.ToList();

					foreach (Policy policy in role.Policies)
					{
						if (policy.Claims is not null)
						{
							// Deleted claims are dropped, except the edited claim when it is being
							// kept or restored. Without this exception a restore would still see
							// the claim as deleted and could wrongly refuse it.
							policy.Claims = policy.Claims
								.Where(p => p.IsDeleted == false || (p.IsDeleted && !editedClaim.IsDeleted && p.ClaimId == editedClaim.ClaimId))
								.ToList();

							if (editedClaim.ClaimId.HasValue)
							{
								// The stored copy is swapped for the submitted one so the check
								// sees the new key/value. When the edited claim is marked deleted
								// it is removed from the policy instead. A claim without an id
								// (not yet saved) is never substituted.
								int itemIndex = policy.Claims.FindIndex(c => c.ClaimId == editedClaim.ClaimId);

								if (itemIndex != -1)
								{
									if (editedClaim.IsDeleted)
									{
										policy.Claims.RemoveAt(itemIndex);
									}
									else
									{
										policy.Claims[itemIndex] = editedClaim;
									}
								}
							}
						}
					}
				}
			}

			// The rebuilt graph reflects the change being made, so the role check runs against the
			// state the user would have after it; null user arguments are passed as they stand.
			List<Role> roles = _userService.GetRolesForUser(null, null, rolesPoliciesClaims);

			// Role id 0 is treated as the Administrator role here. If the caller would no longer
			// hold it, the change is refused with a 500 and nothing is saved, because the edit is
			// verified before any write.
			if (!roles.Any(r => r.RoleId == 0))
			{
				ApiCollection errorCollection = ApiCollectionHelper.GetApiCollection(500,
					$"Failed to {action} Claim. Modifying it in this way would have removed the Administrator role from your account.");

				return StatusCode(500, errorCollection);
			}

			return null;
		}

		#endregion

		// We need policies connected for UX..

		#region Nested type: ClaimWithPolicies

		/// <summary>
		/// Helper class when returning Claims With uses.
		/// </summary>
		private class ClaimWithPolicies : Claim
		{
			public ClaimWithPolicies(Claim claim, List<Policy> policies)
			{
				// Every Claim field is copied by hand, so a new property added to Claim has to be
				// added here too, or it will be missing from responses that include uses.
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

			public List<Policy> Policies { get; set; }
		}

		#endregion
	}
}
