/*
 * Handles idempotent registration of Monitoring Agents over an authenticated, uncached HTTP PUT
 * keyed by a client-chosen GUID. Put checks the media type, the id and the body fields in turn,
 * then fills in defaults and hands everything to the repository's upsert. The upsert result
 * decides between a 409 name conflict, a 201 with a Location header for a new row, and a 200 for
 * an existing one. A sync notification runs between the upsert and the response and is allowed to
 * fail. Every error leaves through ProblemWithCode, so clients always get problem+json carrying a
 * machine-readable code.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.DAL.Config;
using Gallerel.WebAPICore.Services;
using Newtonsoft.Json;

namespace Gallerel.WebApiCore.ApiControllers
{
  [ApiController()]
  [Microsoft.AspNetCore.Mvc.Route("api/AgentRegistrations")]
  [OutputCache(PolicyName = "NoCache")]
  [Authorize(Policy = "Administrator")]
  public class AgentRegistrationsController : ControllerBase
  {
    private readonly ILogger<AgentRegistrationsController> _logger;
    private readonly IAgentRegistrationsRepository _repository;
    private readonly IMonitorAgentSyncNotifier _syncNotifier;

    public const string DefaultAuthenticationKey = "YOUR-DEFAULT-AUTHENTICATION-KEY";

    public AgentRegistrationsController(
      ILogger<AgentRegistrationsController> logger,
      IAgentRegistrationsRepository repository,
      IMonitorAgentSyncNotifier syncNotifier)
    {
      _logger = logger;
      _repository = repository;
      _syncNotifier = syncNotifier;
    }

    /// <summary>
    /// Registers a Monitoring Agent by its client-generated UniqueId (the idempotent registration endpoint used by RegisterApp). Returns the current MonitorAgentId with Created=true (HTTP 201) for a new agent, or Created=false (HTTP 200) for an agent that was already registered.
    /// </summary>
    [ProducesResponseType(typeof(AgentRegistrationResult), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(AgentRegistrationResult), StatusCodes.Status201Created)]
    [ProducesResponseType(typeof(Microsoft.AspNetCore.Mvc.ProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(Microsoft.AspNetCore.Mvc.ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(Microsoft.AspNetCore.Mvc.ProblemDetails), StatusCodes.Status415UnsupportedMediaType)]
    [ProducesResponseType(typeof(Microsoft.AspNetCore.Mvc.ProblemDetails), StatusCodes.Status500InternalServerError)]
    [Microsoft.AspNetCore.Mvc.Route("{uniqueId:guid}")]
    [HttpPut()]
    public async Task<IActionResult> Put(Guid uniqueId)
    {
      // The outer try turns unexpected failures into a logged 500, and turns an abort by the
      // client into an empty result.
      try
      {
        // Media type enforcement: a non-JSON body (e.g. form-encoded) is rejected with a 415 in the error contract rather than escalated to a 500.
        if (!IsJsonMediaType(this.Request.ContentType))
        {
          return this.ProblemWithCode(StatusCodes.Status415UnsupportedMediaType, "unsupported_media_type", $"Content-Type must be application/json or a media type ending in +json; got '{this.Request.ContentType}'.");
        }

        // The route constraint only guarantees a well-formed GUID, so the all-zero GUID still has
        // to be rejected here.
        if (uniqueId == Guid.Empty)
        {
          return this.ProblemWithCode(StatusCodes.Status400BadRequest, "empty_id", "The agent id must not be the empty GUID.");
        }

        // The body is read and parsed by hand rather than bound with [FromBody], so malformed JSON
        // becomes a null that maps to invalid_body instead of a framework error.
        AgentRegistrationRequest? request = await this.ReadBodyAsync(this.HttpContext.RequestAborted);

        if (request == null)
        {
          return this.ProblemWithCode(StatusCodes.Status400BadRequest, "invalid_body", "The request body must carry the registration as a JSON object.");
        }

        // Trimming comes before the length check, so "  abc  " is stored as "abc" (3 characters),
        // and a name of only whitespace becomes empty and is rejected.
        string? name = request.Name?.Trim();

        if (string.IsNullOrEmpty(name) || name.Length > 256)
        {
          return this.ProblemWithCode(StatusCodes.Status400BadRequest, "invalid_body", "Name is required and must be at most 256 characters.");
        }

        if (string.IsNullOrWhiteSpace(request.ServiceURL)
          || request.ServiceURL.Length > 1024
          || !Uri.TryCreate(request.ServiceURL, UriKind.Absolute, out var serviceUri)
          || (serviceUri.Scheme != Uri.UriSchemeHttp && serviceUri.Scheme != Uri.UriSchemeHttps))
        {
          return this.ProblemWithCode(StatusCodes.Status400BadRequest, "invalid_service_url", "ServiceURL is required and must be an absolute http or https URL of at most 1024 characters.");
        }

        // This pattern is false for null, so an omitted interval passes here and becomes 60 below.
        // A value of 29 is rejected and 30 is accepted.
        if (request.PollingInterval is < 30)
        {
          return this.ProblemWithCode(StatusCodes.Status400BadRequest, "polling_interval_out_of_range", "PollingInterval must be at least 30 seconds.");
        }

        // Null-conditional lengths compare as false when the field is null, so omitted keys and
        // paths pass this check.
        if ((request.AuthenticationKey?.Length > 255)
          || (request.InstallationPath?.Length > 1024))
        {
          return this.ProblemWithCode(StatusCodes.Status400BadRequest, "invalid_body", "AuthenticationKey must be at most 255 characters and InstallationPath at most 1024 characters.");
        }

        // Defaults when omitted from the body: polling interval 60 seconds, authentication enabled, and the default key above when no authentication key was given.
        int pollingInterval = request.PollingInterval ?? 60;
        bool authenticationEnabled = request.AuthenticationEnabled ?? true;
        string authenticationKey = string.IsNullOrWhiteSpace(request.AuthenticationKey) ? DefaultAuthenticationKey : request.AuthenticationKey;

        // All validation is done before this call, so the repository only ever receives a trimmed
        // name and an absolute http(s) URL. A fresh sequential GUID is generated for each call.
        AgentRegistrationUpsertResult result = await _repository.UpsertByUniqueIdAsync(uniqueId, name, request.Description, request.ServiceURL, pollingInterval, authenticationEnabled, authenticationKey, request.InstallationPath, (Guid)SequentialGuid.NewSequentialGuid());

        if (result.NameConflict)
        {
          // The name is already taken by a different UniqueId, soft-deleted agents included.
          return this.ProblemWithCode(StatusCodes.Status409Conflict, "name_conflict", $"The name '{name}' is already used by a Monitoring Agent with a different UniqueId (soft-deleted agents included). Register under another name, e.g. by setting Registration__Name.");
        }

        // This relies on the repository setting MonitorAgentId whenever there is no name conflict.
        // If it is null, .Value throws and the outer catch returns 500.
        int monitorAgentId = result.MonitorAgentId!.Value;

        // Non-fatal: a registration must never fail because the sync notification failed.
        try
        {
          // The inner catch also swallows an OperationCanceledException raised here, so the
          // response is still attempted after a warning is logged.
          await _syncNotifier.TrySyncAsync(monitorAgentId, this.HttpContext.RequestAborted);
        }
        catch (Exception ex)
        {
          _logger.LogWarning(ex, "Uri: '{AgentRegistrations_Put_RequestUri}', {AgentRegistrations_Put_ErrorMessage}", this.HttpContext.GetRequestUriString(), ex.Message);
        }

        if (result.Inserted)
        {
          // PathBase is prefixed so that the link stays correct when the app is mounted under a
          // sub-path. For example, PathBase "/g" with id 42 gives "/g/api/MonitorAgents/42".
          this.Response.Headers.Location = $"{this.Request.PathBase}/api/MonitorAgents/{monitorAgentId}";

          return this.StatusCode(StatusCodes.Status201Created, new AgentRegistrationResult { MonitorAgentId = monitorAgentId, Created = true });
        }

        return this.Ok(new AgentRegistrationResult { MonitorAgentId = monitorAgentId, Created = false });
      }
      catch (OperationCanceledException) when (this.HttpContext.RequestAborted.IsCancellationRequested)
      {
        // The filter limits this branch to cancellation caused by the client's own abort, and
        // nothing is written back because the client is gone. Any other cancellation falls through
        // to the 500 handler.
        return new EmptyResult();
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Uri: '{AgentRegistrations_Put_RequestUri}', {AgentRegistrations_Put_ErrorMessage}", this.HttpContext.GetRequestUriString(), ex.Message);

        return this.ProblemWithCode(StatusCodes.Status500InternalServerError, "internal_error", "Could not register the Monitoring Agent.");
      }
    }

    /// <summary>
    /// Wraps ControllerBase.Problem so that every error response shares one shape: the status, the
    /// detail text, and an extra "code" member that clients can switch on.
    /// </summary>
    private ObjectResult ProblemWithCode(int statusCode, string code, string detail)
    {
      // Standard problem+json with an additional 'code' member carrying the machine-readable error code.
      ObjectResult result = this.Problem(detail: detail, statusCode: statusCode);

      // The type test guards against a factory that yields a value other than ProblemDetails. In
      // that case the response simply lacks "code".
      if (result.Value is Microsoft.AspNetCore.Mvc.ProblemDetails problem)
      {
        problem.Extensions["code"] = code;
      }

      return result;
    }

    /// <summary>
    /// Only the parsed media type is compared, so parameters are ignored. "application/json;
    /// charset=utf-8" and "application/problem+json" pass, while "text/plain", an unparsable value,
    /// null and empty fail.
    /// </summary>
    private static bool IsJsonMediaType(string? contentType)
    {
      return !string.IsNullOrEmpty(contentType)
        && Microsoft.Net.Http.Headers.MediaTypeHeaderValue.TryParse(contentType, out var mediaType)
        && (mediaType.MediaType.Equals("application/json", StringComparison.OrdinalIgnoreCase) || mediaType.MediaType.EndsWith("+json", StringComparison.OrdinalIgnoreCase));
    }

    private async Task<AgentRegistrationRequest?> ReadBodyAsync(CancellationToken cancellationToken)
    {
      using StreamReader reader = new StreamReader(this.Request.Body);

      // Reading uses the request-abort token, so a disconnect surfaces as
      // OperationCanceledException and is caught by Put's filtered handler.
      string json = await reader.ReadToEndAsync(cancellationToken);

      try
      {
        // JSON text that deserializes to null, such as the literal null, also yields null and is
        // reported as invalid_body by Put.
        return JsonConvert.DeserializeObject<AgentRegistrationRequest>(json);
      }
      catch (JsonException)
      {
        return null;
      }
    }
  }
}
