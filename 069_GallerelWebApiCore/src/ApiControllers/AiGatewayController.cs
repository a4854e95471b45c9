/*
 * Serves two administrator endpoints over the stored AI chat configuration. The check reports
 * whether a model client can be built and whether the model answers; the chat endpoint streams
 * replies as newline-delimited JSON. Both read the stored settings first and give the same 403
 * problem when chat is switched off, then decrypt the key and ask the factory for a client. Check
 * always answers 200 with its findings in the body, while Chat turns each failure before streaming
 * into a problem+json response. Every client the factory builds is disposed through DisposeClient,
 * which logs instead of throwing.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.AI;
using Gallerel.AiGateway;
using Gallerel.WebAPICore.Services.AiGateway;
using Gallerel.WebClientCore.Services.Mcp;

namespace Gallerel.WebApiCore.ApiControllers;

/// <summary>
/// The WebAPI endpoints of the AI gateway, for administrators only: a check of the configured
/// model and a streaming chat endpoint.
/// </summary>
/// <remarks>
/// The stored API key is decrypted to build the client, but only whether a key is stored ever
/// goes back out.
/// </remarks>
[ApiController]
[Route("api/AiGateway")]
[Authorize(Policy = "Administrator")]
public sealed partial class AiGatewayController : ControllerBase
{
    /// <summary>
    /// Cached UTF-8 bytes of the line separator, so no line write allocates them again.
    /// </summary>
    private static readonly byte[] NewLine = "\n"u8.ToArray();

    // How long a chat stream is given to deliver its final error line.
    private static readonly TimeSpan ErrorLineBound = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Formatted once at type initialization. The ":0" format rounds to whole seconds, so a
    /// deadline of 90.4 seconds reads as 90.
    /// </summary>
    private static readonly string DidNotAnswer =
        $"The model did not answer within {AiGatewayRoutes.GatewayDeadline.TotalSeconds:0} seconds.";

    private static readonly string DidNotFinish =
        $"The model did not finish within {AiGatewayRoutes.GatewayDeadline.TotalSeconds:0} seconds.";

    private readonly AiGatewaySettings aiGatewaySettings;
    private readonly ChatClientFactory chatClientFactory;
    private readonly ModelHealthProbe modelHealthProbe;
    private readonly ILogger<AiGatewayController> logger;

    public AiGatewayController(
        AiGatewaySettings settings,
        ChatClientFactory chatClientFactory,
        ModelHealthProbe modelHealthProbe,
        ILogger<AiGatewayController> logger)
    {
        aiGatewaySettings = settings;
        this.chatClientFactory = chatClientFactory;
        this.modelHealthProbe = modelHealthProbe;
        this.logger = logger;
    }

    /// <summary>
    /// Checks that the configured provider, model, endpoint and API key produce a model client,
    /// and probes whether the model answers.
    /// </summary>
    /// <returns>An <see cref="AiGatewayCheck"/>; the HTTP status stays 200 even when the check
    /// fails, so a server error cannot be confused with a network one.</returns>
    [HttpPost("check")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(AiGatewayCheck), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
    public async Task<IActionResult> Check()
    {
        CancellationToken ct = HttpContext.RequestAborted;
        // One settings snapshot per request feeds the enabled check, the key decryption and the
        // client build.
        AiGatewayStoredSettings stored = aiGatewaySettings.Read();

        if (!stored.ChatEnabled)
        {
            return NotEnabled();
        }

        // An undecryptable key comes back as key.Problem rather than as an exception.
        AiGatewayKey key = await aiGatewaySettings.DecryptKeyAsync(stored);

        AiGatewayCheck check;

        if (key.Problem != null)
        {
            // The key problem fills the key slot and leaves the client slot null. The same text
            // marks the model as not probed, so the caller can tell which stage failed.
            check = new AiGatewayCheck(stored.HasApiKey, key.Problem, null, ModelHealth.NotProbed(key.Problem));
        }
        else
        {
            ChatClientBuild build = this.chatClientFactory.Build(stored.Config, key.Value);

            // Only the outcome of the build is needed here; the probe below works from the
            // configuration.
            DisposeClient(build.Client);

            // Either a problem or a missing client counts as failure. When the factory gives
            // neither, the fixed fallback text is used.
            if (build.Problem != null || build.Client == null)
            {
                string problem = build.Problem ?? "No model client could be built.";

                check = new AiGatewayCheck(stored.HasApiKey, null, problem, ModelHealth.NotProbed(problem));
            }
            else
            {
                bool keyStored = stored.HasApiKey;
                // The probe works from the configuration and takes the request token, so a
                // disconnect cancels it.
                ModelHealth health = await this.modelHealthProbe.ProbeAsync(stored.Config, ct);

                check = new AiGatewayCheck(keyStored, null, null, health);
            }
        }

        // Serialized with the gateway's own options instead of the MVC formatter, the same options
        // the chat lines use.
        return Content(JsonSerializer.Serialize(check, AiGatewayJson.Options), "application/json");
    }

    /// <summary>
    /// Streams a chat completion from the configured model as newline-delimited JSON lines; a
    /// failure once the stream has started ends it with an error line.
    /// </summary>
    [HttpPost("chat")]
    [Consumes("application/json")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status403Forbidden)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status409Conflict)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status502BadGateway)]
    [ProducesResponseType(typeof(ProblemDetails), StatusCodes.Status503ServiceUnavailable)]
    public async Task<IActionResult> Chat()
    {
        CancellationToken aborted = HttpContext.RequestAborted;

        // A stored configuration the operator has not switched on answers the same explanation
        // the health check gives, before anything else is read or parsed.
        AiGatewayStoredSettings stored = aiGatewaySettings.Read();

        if (!stored.ChatEnabled)
        {
            return NotEnabled();
        }

        AiGatewayChatRequest request;
        ChatToolMode toolMode;

        try
        {
            // A body holding the literal null deserializes to null and becomes an
            // ArgumentException, so it reaches the same 400 branch as other bad bodies.
            request = await JsonSerializer.DeserializeAsync<AiGatewayChatRequest>(
                          Request.Body,
                          AiGatewayJson.Options,
                          aborted)
                      ?? throw new ArgumentException("The body is empty.");

            if (request.Messages == null || request.Messages.Count == 0)
            {
                throw new ArgumentException("A chat request needs at least one message.");
            }

            // Decode every part now so a malformed body is a 400 here rather than a failure
            // buried in the provider stream below.
            AiGatewayResults.Decode(request.Messages);

            // Converted inside the try, so any JsonException, ArgumentException or
            // NotSupportedException it raises also becomes a 400.
            toolMode = AiGatewayToolModes.FromWire(request.ToolMode);
        }
        catch (OperationCanceledException) when (aborted.IsCancellationRequested)
        {
            return new EmptyResult();
        }
        catch (Exception ex) when (ex is JsonException or ArgumentException or NotSupportedException)
        {
            // No type is passed, so this problem carries no URN, unlike the gateway problems. The
            // exception message becomes the detail.
            return ProblemResult(StatusCodes.Status400BadRequest, null, "The body is not an AI gateway chat request.", ex.Message);
        }

        AiGatewayKey key = await aiGatewaySettings.DecryptKeyAsync(stored);

        if (key.Problem != null)
        {
            // Decryption failure stops the chat with a 503 before any client is built.
            return GatewayProblem(StatusCodes.Status503ServiceUnavailable, "key-undecryptable", key.Problem);
        }

        ChatClientBuild build = this.chatClientFactory.Build(stored.Config, key.Value);

        // Only a missing client stops the chat here; any problem text the factory gave becomes the
        // 409 detail.
        if (build.Client == null)
        {
            return GatewayProblem(StatusCodes.Status409Conflict, "not-configured", build.Problem ?? "No model client could be built.");
        }

        // The options mix request values (tools, tool mode, multiple calls) with the stored
        // reasoning setting. A request without tools leaves Tools null, not an empty list.
        ChatOptions options = new ChatOptions
        {
            Tools = request.Tools?.Select(t => t.ToDeclaration()).ToList<AITool>(),
            ToolMode = toolMode,
            AllowMultipleToolCalls = request.AllowMultipleToolCalls,

            // Map the stored ReasoningEffort onto the directive the configured provider reads.
            // See ReasoningMapping.
            Reasoning = ReasoningMapping.For(stored.Config.Provider, stored.Config.ReasoningEffort),
        };

        // The linked source gives the whole gateway turn the chat deadline.
        using CancellationTokenSource call = CancellationTokenSource.CreateLinkedTokenSource(aborted);
        // The timer starts after parsing and the client build, so only the streaming turn counts
        // against GatewayDeadline. A disconnect still cancels call.Token at once.
        call.CancelAfter(AiGatewayRoutes.GatewayDeadline);

        using IDisposable? providerWork = ProviderCallCancellation.Begin(call.Token);

        try
        {
            // Awaited inside the try, so the client is disposed only after streaming has finished.
            return await this.StreamAsync(build.Client, request.Messages, options, stored.Config.Provider, call.Token);
        }
        finally
        {
            // Runs on success, failure and cancellation alike. DisposeClient swallows its own
            // errors, so they never replace the stream's outcome.
            DisposeClient(build.Client);
        }
    }

    // The error line gets a bounded wait of its own rather than the turn's already-spent
    // deadline; a caller that does not take it in time has its connection aborted.
    private async Task WriteErrorLineOrAbortAsync(string message, CancellationToken aborted)
    {
        using CancellationTokenSource bound = CancellationTokenSource.CreateLinkedTokenSource(aborted);
        // Either the caller leaving or the bound running out cancels this write.
        bound.CancelAfter(ErrorLineBound);

        try
        {
            await this.WriteLineAsync(new AiGatewayLine(null, Error: new AiGatewayError("model-unreachable", message)), bound.Token);
        }
        catch (Exception ex) when (ex is OperationCanceledException or IOException)
        {
            this.logger.LogDebug("The AI gateway caller did not take the error line; the connection is aborted");
            // Ends the connection at once rather than leaving a stalled response open.
            this.HttpContext.Abort();
        }
    }

    /// <summary>
    /// Writes one newline-delimited JSON line and flushes it, so the provider's incremental
    /// chunks reach the browser as they arrive instead of when the response completes.
    /// </summary>
    private async Task WriteLineAsync(AiGatewayLine line, CancellationToken ct)
    {
        // Serializing to bytes first means a serialization error is raised before any part of the
        // line is written.
        byte[] json = JsonSerializer.SerializeToUtf8Bytes(line, AiGatewayJson.Options);

        await this.Response.Body.WriteAsync(json, ct);
        await this.Response.Body.WriteAsync(NewLine, ct);
        await this.Response.Body.FlushAsync(ct);
    }

    private ContentResult NotEnabled() => GatewayProblem(
        StatusCodes.Status403Forbidden,
        "not-enabled",
        "AI chat is not enabled. An administrator turns it on on the AI settings page.");

    /// <summary>
    /// The code serves as both the title and the URN suffix. For example, "not-configured" gives
    /// that title and a type ending in "ai-gateway:not-configured".
    /// </summary>
    private ContentResult GatewayProblem(int status, string code, string detail) =>
        ProblemResult(status, "urn:gallerel:ai-gateway:" + code, code, detail);

    /// <summary>
    /// An application/problem+json response, serialized with System.Text.Json.
    /// </summary>
    private ContentResult ProblemResult(int status, string? type, string title, string detail)
    {
        // The MVC factory fills the fields and applies the app's ProblemDetails defaults.
        ProblemDetails problem = ProblemDetailsFactory.CreateProblemDetails(
            this.HttpContext,
            status,
            title,
            type,
            detail);

        // A ContentResult fixes the content type as application/problem+json whatever the Accept
        // header asks for. It is serialized with System.Text.Json's default options.
        return new ContentResult
        {
            StatusCode = status,
            ContentType = "application/problem+json",
            Content = JsonSerializer.Serialize(problem),
        };
    }

    /// <summary>
    /// Accepts null. A dispose failure is logged as a warning and never propagates, because this
    /// runs in finally blocks and before the probe.
    /// </summary>
    private void DisposeClient(IChatClient? client)
    {
        try
        {
            client?.Dispose();
        }
        catch (Exception ex)
        {
            this.logger.LogWarning(ex, "Failed to dispose a model client");
        }
    }
}
