/*
 * Handles an administrator's PUT that creates or updates a monitoring agent keyed by the GUID in
 * the route. Put runs its checks in a fixed order: Content-Type through IsJsonMediaType, then the
 * id, then the body that ReadBodyAsync parses. Each failed check returns early with a problem
 * response that ProblemWithCode tags with a "code" extension. Omitted optional values get defaults
 * before the manager's upsert, whose result picks 409, 201 or 200. Every successful upsert is
 * followed by a sync notification, but a failed notification is only logged and never changes the
 * response.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.WebAPICore.Services;
using Newtonsoft.Json;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// Registers a Monitoring Agent by its <c>uniqueId</c>, so an agent can register itself without
/// a number handed out by the portal.
/// </summary>
/// <remarks>
/// PUT is an idempotent upsert by UniqueId: the first call inserts the agent (201), repeated calls
/// update it (200). Registration is administrator only. Request body: a JSON object carrying the
/// MonitorAgent properties (Name and ServiceURL required; Description, PollingInterval,
/// AuthenticationEnabled, AuthenticationKey, InstallationPath optional); Newtonsoft.Json
/// deserializes it.
/// <para>
/// Success 200 {MonitorAgentId, Created} on update and 201 with a Location header on insert.
/// Problems are RFC 7807 with a machine-readable "code" extension: 400 invalid_body /
/// invalid_service_url / polling_interval_out_of_range / empty_id, 409 name_conflict,
/// 415 unsupported_media_type, 500 internal_error.
/// </para>
/// </remarks>
[ApiController]
[Route("api/AgentRegistrations")]
[OutputCache(PolicyName = "NoCache")]
[Authorize(Policy = "Administrator")]
public class AgentRegistrationsController : ControllerBase
{
    /// <summary>
    /// The seeded authentication key, byte-equal to the monitoring agent's well-known default.
    /// </summary>
    public const string DefaultAuthenticationKey = "<default-agent-authentication-key>";

    private readonly ILogger<AgentRegistrationsController> _logger;
    /// <summary>
    /// Does the insert-or-update by unique id and reports name conflicts through its result.
    /// </summary>
    private readonly Gallerel.Libraries.Core.AgentRegistrationManager _registrationManager;
    /// <summary>
    /// Told about the agent after each successful upsert; its failures are logged as warnings and
    /// never reach the caller.
    /// </summary>
    private readonly IMonitorAgentSyncNotifier _syncNotifier;

    /// <summary>
    /// Initializes a new instance of the <see cref="AgentRegistrationsController"/> class.
    /// </summary>
    public AgentRegistrationsController(
        ILogger<AgentRegistrationsController> logger,
        Gallerel.Libraries.Core.AgentRegistrationManager registrationManager,
        IMonitorAgentSyncNotifier syncNotifier)
    {
        _logger = logger;
        _registrationManager = registrationManager;
        _syncNotifier = syncNotifier;
    }

    /// <summary>
    /// Creates or updates the Monitoring Agent registered under the given UniqueId. See the type
    /// remarks for the request body and the status codes.
    /// </summary>
    [ProducesResponseType(typeof(AgentRegistrationResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(AgentRegistrationResult), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status415UnsupportedMediaType)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status500InternalServerError)]
    [HttpPut("{uniqueId:guid}")]
    public async Task<IActionResult> Put(Guid uniqueId)
    {
        try
        {
            // The media type is checked before the body is read, so a wrong or missing
            // Content-Type answers 415 without consuming the body.
            if (!IsJsonMediaType(Request.ContentType))
            {
                return ProblemWithCode(
                    StatusCodes.Status415UnsupportedMediaType,
                    "unsupported_media_type",
                    "Content-Type must be application/json or a media type ending in +json; got '" + Request.ContentType + "'.");
            }

            // The route constraint accepts any well-formed GUID, so Guid.Empty gets through it and
            // is rejected here instead.
            if (uniqueId == Guid.Empty)
            {
                return ProblemWithCode(
                    StatusCodes.Status400BadRequest,
                    "empty_id",
                    "The agent id must not be the empty GUID.");
            }

            // Null means the body was malformed JSON, had the wrong shape or was the literal null.
            // A cancelled read propagates to the outer catch.
            AgentRegistrationRequest? request = await ReadBodyAsync(HttpContext.RequestAborted);

            if (request == null)
            {
                return ProblemWithCode(
                    StatusCodes.Status400BadRequest,
                    "invalid_body",
                    "The request body must carry the registration as a JSON object.");
            }

            // Trimming before the length check means "  abc  " is stored as "abc" and a name of
            // only spaces counts as empty. The trimmed value is also the one sent to the upsert
            // and quoted in the conflict message.
            string? name = request.Name?.Trim();

            if (string.IsNullOrEmpty(name) || name.Length > 256)
            {
                return ProblemWithCode(
                    StatusCodes.Status400BadRequest,
                    "invalid_body",
                    "Name is required and must be at most 256 characters.");
            }

            // The conditions short-circuit, so Uri.TryCreate only sees a non-blank string of at
            // most 1024 characters, and serviceUri is read only after it parsed. A relative path
            // or an ftp URL fails here. The untrimmed string, not serviceUri, is what gets stored.
            if (string.IsNullOrWhiteSpace(request.ServiceURL)
                || request.ServiceURL.Length > 1024
                || !Uri.TryCreate(request.ServiceURL, UriKind.Absolute, out Uri? serviceUri)
                || (serviceUri.Scheme != Uri.UriSchemeHttp && serviceUri.Scheme != Uri.UriSchemeHttps))
            {
                return ProblemWithCode(
                    StatusCodes.Status400BadRequest,
                    "invalid_service_url",
                    "ServiceURL is required and must be an absolute http or https URL of at most 1024 characters.");
            }

            // Only a supplied value is range-checked: 29 is rejected, 30 passes, and an absent
            // value becomes 60 below.
            if (request.PollingInterval.HasValue && request.PollingInterval.Value < 30)
            {
                return ProblemWithCode(
                    StatusCodes.Status400BadRequest,
                    "polling_interval_out_of_range",
                    "PollingInterval must be at least 30 seconds.");
            }

            // When a field is absent, its lifted length comparison is false, so missing values
            // pass this check.
            if (request.AuthenticationKey?.Length > 255 || request.InstallationPath?.Length > 1024)
            {
                return ProblemWithCode(
                    StatusCodes.Status400BadRequest,
                    "invalid_body",
                    "AuthenticationKey must be at most 255 characters and InstallationPath at most 1024 characters.");
            }

            int pollingInterval = request.PollingInterval ?? 60;
            bool authenticationEnabled = request.AuthenticationEnabled ?? true;

            // A blank or whitespace key falls back to the shared default constant.
            string authenticationKey = string.IsNullOrWhiteSpace(request.AuthenticationKey)
                ? DefaultAuthenticationKey
                : request.AuthenticationKey;

            // A new sequential GUID is generated on every call, updates included.
            Gallerel.Libraries.DAL.Config.AgentRegistrationUpsertResult result =
                await _registrationManager.UpsertByUniqueIdAsync(
                    uniqueId,
                    name,
                    request.Description,
                    request.ServiceURL,
                    pollingInterval,
                    authenticationEnabled,
                    authenticationKey,
                    request.InstallationPath,
                    Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

            if (result.NameConflict)
            {
                return ProblemWithCode(
                    StatusCodes.Status409Conflict,
                    "name_conflict",
                    "The name '" + name + "' is already used by a Monitoring Agent with a different UniqueId (soft-deleted agents included). Register under another name, e.g. by setting Registration__Name.");
            }

            // The null-forgiving read expects an id whenever NameConflict is false. If it is
            // missing, this throws and the outer catch answers 500.
            int monitorAgentId = result.MonitorAgentId!.Value;

            // The upsert is already done at this point, so a failed or cancelled sync is logged as
            // a warning and the success response still goes out.
            try
            {
                await _syncNotifier.TrySyncAsync(monitorAgentId, HttpContext.RequestAborted);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(
                    ex,
                    "Uri: '{AgentRegistrations_Put_RequestUri}', {AgentRegistrations_Put_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    ex.Message);
            }

            if (result.Inserted)
            {
                // PathBase keeps the Location correct under a virtual path: PathBase "/portal" and
                // id 42 give "/portal/api/MonitorAgents/42".
                Response.Headers.Location = $"{Request.PathBase}/api/MonitorAgents/{monitorAgentId}";

                return StatusCode(StatusCodes.Status201Created, new AgentRegistrationResult
                {
                    MonitorAgentId = monitorAgentId,
                    Created = true,
                });
            }

            return Ok(new AgentRegistrationResult
            {
                MonitorAgentId = monitorAgentId,
                Created = false,
            });
        }
        catch (OperationCanceledException) when (HttpContext.RequestAborted.IsCancellationRequested)
        {
            // The caller has gone, so nothing is written. The filter sends any cancellation the
            // request did not cause to the 500 handler.
            return new EmptyResult();
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Uri: '{AgentRegistrations_Put_RequestUri}', {AgentRegistrations_Put_ErrorMessage}",
                HttpContext.GetRequestUriString(),
                ex.Message);

            return ProblemWithCode(
                StatusCodes.Status500InternalServerError,
                "internal_error",
                "Could not register the Monitoring Agent.");
        }
    }

    /// <summary>
    /// Builds the standard ProblemDetails through ControllerBase.Problem, then adds the code as an
    /// extension member. The JSON therefore carries a top-level "code" next to status and detail.
    /// </summary>
    private ObjectResult ProblemWithCode(int statusCode, string code, string detail)
    {
        ObjectResult result = Problem(detail: detail, statusCode: statusCode);

        if (result.Value is ProblemDetails problemDetails)
        {
            problemDetails.Extensions["code"] = code;
        }

        return result;
    }

    /// <summary>
    /// Accepts application/json and any +json suffix type, such as application/merge-patch+json.
    /// Case and parameters like charset are ignored. An empty or unparsable header returns false.
    /// </summary>
    private static bool IsJsonMediaType(string? contentType)
    {
        if (string.IsNullOrEmpty(contentType)
            || !MediaTypeHeaderValue.TryParse(contentType, out MediaTypeHeaderValue? media))
        {
            return false;
        }

        StringSegment mediaType = media.MediaType;

        return StringSegment.Equals(mediaType, "application/json", StringComparison.OrdinalIgnoreCase)
               || mediaType.EndsWith("+json", StringComparison.OrdinalIgnoreCase);
    }

    private async Task<AgentRegistrationRequest?> ReadBodyAsync(CancellationToken cancellationToken)
    {
        using StreamReader reader = new StreamReader(Request.Body);
        string json = await reader.ReadToEndAsync(cancellationToken);

        try
        {
            // Newtonsoft's reader and serialization errors, such as a JSON array in place of an
            // object, both derive from JsonException and become null here.
            return JsonConvert.DeserializeObject<AgentRegistrationRequest?>(json);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
