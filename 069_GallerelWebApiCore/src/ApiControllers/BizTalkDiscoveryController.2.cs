/*
 * Exposes three read-only HTTP endpoints that let administrators list BizTalk LogAgent
 * environments, list the applications in one environment, and get C4 recommendations for one
 * application. Each action hands the work to the injected discovery service and returns the result
 * with a 200 status. The two environment-scoped actions turn a KeyNotFoundException into a 404.
 * Any other exception becomes a 500 whose body is built by ApiCollectionHelper and is also logged.
 * Only the recommendations action checks its input before calling the service. Every request must
 * satisfy the Administrator policy and passes through MapifyFeatureRequiredFilter, which is
 * resolved from dependency injection.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Services;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// C4 on-demand BizTalk discovery and recommendations (Administrator only).
/// </summary>
[ApiController]
[Route("api/C4/BizTalk/Discovery")]
[Authorize(Policy = "Administrator")]
[ServiceFilter(typeof(MapifyFeatureRequiredFilter))]
public class BizTalkDiscoveryController : ControllerBase
{
	private readonly IBizTalkDiscoveryService _discoveryService;
	private readonly ILogger<BizTalkDiscoveryController> _logger;

	/// <summary>
	/// Initializes a new instance of the <see cref="BizTalkDiscoveryController"/> class.
	/// </summary>
	public BizTalkDiscoveryController(IBizTalkDiscoveryService discoveryService, ILogger<BizTalkDiscoveryController> logger)
	{
		// Throwing on a null dependency makes a bad service registration fail when the controller
		// is created, not later inside an action with a less clear error.
		_discoveryService = discoveryService ?? throw new ArgumentNullException(nameof(discoveryService));
		_logger = logger ?? throw new ArgumentNullException(nameof(logger));
	}

	/// <summary>
	/// Lists active BizTalk LogAgent environments.
	/// </summary>
	[HttpGet("environments")]
	[ProducesResponseType(typeof(List<BizTalkDiscoveryEnvironmentDto>), StatusCodes.Status200OK)]
	[ProducesResponseType(StatusCodes.Status401Unauthorized)]
	[ProducesResponseType(StatusCodes.Status403Forbidden)]
	[ProducesResponseType(StatusCodes.Status500InternalServerError)]
	public async Task<ActionResult<List<BizTalkDiscoveryEnvironmentDto>>> GetEnvironments(CancellationToken ct)
	{
		// This action has no separate KeyNotFoundException handler, so any exception from the
		// service, of any type, produces a 500.
		try
		{
			var result = await _discoveryService.GetActiveEnvironmentsAsync(ct);
			_logger.LogDebug("Returned {Count} active BizTalk environment(s)", result.Count);
			return Ok(result);
		}
		catch (Exception ex)
		{
			// The exception is passed to the helper, and the log entry below takes its text from
			// the built response rather than from ex.Message, so the logged error matches the one
			// returned.
			var response = ApiCollectionHelper.GetApiCollection(500, "Could not discover BizTalk environments", ex);
			_logger.LogError(ex, "BizTalk environment discovery failed: {ErrorMessage}", response.GetErrorMessageForLog());
			return StatusCode(500, response);
		}
	}

	/// <summary>
	/// Returns BizTalk applications in one environment filtered by a search term.
	/// </summary>
	[HttpGet("environments/{logAgentValueId:long}/applications")]
	[ProducesResponseType(typeof(List<BizTalkDiscoveryApplicationDto>), StatusCodes.Status200OK)]
	[ProducesResponseType(StatusCodes.Status400BadRequest)]
	[ProducesResponseType(StatusCodes.Status401Unauthorized)]
	[ProducesResponseType(StatusCodes.Status403Forbidden)]
	[ProducesResponseType(StatusCodes.Status404NotFound)]
	[ProducesResponseType(StatusCodes.Status500InternalServerError)]
	public async Task<ActionResult<List<BizTalkDiscoveryApplicationDto>>> GetApplications(
		[FromRoute] long logAgentValueId,
		[FromQuery] string? term,
		[FromQuery] int take = 50,
		[FromQuery] int skip = 0,
		CancellationToken ct = default)
	{
		try
		{
			// The term, take and skip values are passed on unchecked. With the defaults take=50
			// and skip=0, the service is asked for the first page of 50 items. A missing term
			// arrives as null, and the service decides how to handle it.
			var apps = await _discoveryService.GetApplicationsAsync(logAgentValueId, term, take, skip, ct);
			_logger.LogDebug("Returned {Count} BizTalk application(s) for environment {EnvironmentId} (term='{Term}')", apps.Count, logAgentValueId, term);
			return Ok(apps);
		}
		catch (KeyNotFoundException ex)
		{
			// The exception message is sent back to the client in the 404 body. Nothing is logged
			// on this path, unlike the 500 path below.
			return NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, ex.Message));
		}
		catch (Exception ex)
		{
			var response = ApiCollectionHelper.GetApiCollection(500, "Could not retrieve BizTalk applications", ex);
			_logger.LogError(ex, "BizTalk application discovery failed for environment {EnvironmentId}: {ErrorMessage}", logAgentValueId, response.GetErrorMessageForLog());
			return StatusCode(500, response);
		}
	}

	/// <summary>
	/// Evaluates C4 recommendations for one BizTalk application in one LogAgent environment.
	/// </summary>
	/// <param name="logAgentValueId">LogAgentValues.Id for the target environment.</param>
	/// <param name="applicationName">BizTalk application name.</param>
	/// <param name="fromDate">Optional evidence window start.</param>
	/// <param name="toDate">Optional evidence window end.</param>
	/// <param name="maxEntries">Optional row cap.</param>
	[HttpGet("environments/{logAgentValueId:long}/applications/{applicationName}/recommendations")]
	[ProducesResponseType(typeof(List<BizTalkDiscoveryRecommendationDto>), StatusCodes.Status200OK)]
	[ProducesResponseType(StatusCodes.Status400BadRequest)]
	[ProducesResponseType(StatusCodes.Status401Unauthorized)]
	[ProducesResponseType(StatusCodes.Status403Forbidden)]
	[ProducesResponseType(StatusCodes.Status404NotFound)]
	[ProducesResponseType(StatusCodes.Status500InternalServerError)]
	public async Task<ActionResult<List<BizTalkDiscoveryRecommendationDto>>> GetRecommendations(
		[FromRoute] long logAgentValueId,
		[FromRoute] string applicationName,
		[FromQuery] DateTimeOffset? fromDate = null,
		[FromQuery] DateTimeOffset? toDate = null,
		[FromQuery] int? maxEntries = null,
		CancellationToken ct = default)
	{
		try
		{
			// The route value can still be blank after URL decoding, for example an encoded space.
			// It is rejected here, before any service call.
			if (string.IsNullOrWhiteSpace(applicationName))
			{
				return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, "applicationName is required"));
			}

			// The optional date window and row cap are merged into one bounds value. If the
			// resolver rejects them, its validationError text is returned as the 400 message and
			// the service is never called.
			if (!BizTalkRuntimeEvidenceBoundsResolver.TryResolve(fromDate, toDate, maxEntries, out var bounds, out var validationError))
			{
				return BadRequest(ApiCollectionHelper.GetApiCollection(StatusCodes.Status400BadRequest, validationError));
			}

			// This line is reached only with a non-blank application name and resolved bounds.
			var recommendations = await _discoveryService.GetRecommendationsAsync(logAgentValueId, applicationName, bounds, ct);

			_logger.LogDebug(
				"Returned {Count} recommendation(s) for '{ApplicationName}' in environment {EnvironmentId}",
				recommendations.Count,
				applicationName,
				logAgentValueId);

			return Ok(recommendations);
		}
		catch (KeyNotFoundException ex)
		{
			// The service reports an unknown environment or application with a
			// KeyNotFoundException, and its message is returned unlogged, just as in
			// GetApplications.
			return NotFound(ApiCollectionHelper.GetApiCollection(StatusCodes.Status404NotFound, ex.Message));
		}
		catch (Exception ex)
		{
			// Any other failure is logged with the application name and environment id so the
			// failing request can be identified.
			var response = ApiCollectionHelper.GetApiCollection(500, "Could not evaluate BizTalk C4 recommendations", ex);
			_logger.LogError(
				ex,
				"BizTalk recommendation failed for '{ApplicationName}' in environment {EnvironmentId}: {ErrorMessage}",
				applicationName,
				logAgentValueId,
				response.GetErrorMessageForLog());
			return StatusCode(500, response);
		}
	}
}
