/*
 * Records the outcome of prompt discovery as a state, a reason and the prompts, and maps an
 * exception to that reason. PromptCatalogFailure.Reason reuses McpFailure's cause chain and
 * transport test, so a refused token, an outage and a protocol error each arrive as their own
 * reason.
 */
using System.Net;
using ModelContextProtocol;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// The set of prompts an assistant runs, and whether that list could be had at all.
/// </summary>
/// <remarks>
/// A catalogue that failed is not a catalogue with no prompts, and the consumers must not treat
/// them alike.
/// </remarks>
public sealed record PromptCatalog(string State, string? Reason, IReadOnlyList<ListedPrompt> Prompts)
{
    /// <summary>
    /// Values of State; a Failed catalogue may still carry prompts, so State rather than an empty
    /// list tells failure apart.
    /// </summary>
    public const string Loaded = "loaded";
    public const string Failed = "failed";

    /// <summary>
    /// No prompt was asked for because the connection does not speak MCP prompts at all.
    /// </summary>
    public const string Unsupported = "unsupported";

    /// <summary>
    /// The one value that means "there is nothing to offer".
    /// </summary>
    public static PromptCatalog None { get; } = new(Unsupported, null, []);

    /// <summary>
    /// Reason stays null for a loaded catalogue; an empty list here means the server answered with
    /// no prompts.
    /// </summary>
    public static PromptCatalog LoadedWith(IReadOnlyList<ListedPrompt> prompts) =>
        new(Loaded, null, prompts);

    /// <summary>
    /// <paramref name="known"/> is what was already in hand before the call that failed, so a page
    /// that held a list keeps it.
    /// </summary>
    public static PromptCatalog FailedWith(string reason, IReadOnlyList<ListedPrompt> known) =>
        new(Failed, reason, known);
}

/// <summary>
/// What a prompt-discovery failure means, in the words the workspaces show.
/// </summary>
/// <remarks>
/// A refused access token and an unreachable server are different answers for a reader who is
/// then told to fix something.
/// </remarks>
public static class PromptCatalogFailure
{
    public const string Transport = "transport";
    public const string Unauthorized = "unauthorized";
    public const string Protocol = "protocol";

    /// <summary>
    /// A refusal is a refusal wherever it sits in the chain; otherwise a failure to reach the
    /// server, or running out of time, is the transport's, and an MCP protocol error is a reply the
    /// server did send but this client could not accept.
    /// </summary>
    public static string? Reason(Exception exception)
    {
        var chain = McpFailure.Chain(exception).ToList();

        // Checked first because an HttpRequestException carrying 401 or 403 would also pass
        // IsTransport and be reported as an outage.
        if (chain.Any(e => e is HttpRequestException
            { StatusCode: HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden }))
        {
            return Unauthorized;
        }

        // A timeout, including the one ListPromptsAsync raises, or Polly rejecting an execution
        // counts as transport even when IsTransport says no.
        if (McpFailure.IsTransport(exception) || chain.Any(e => e is TimeoutException or Polly.ExecutionRejectedException))
        {
            return Transport;
        }

        // An exception matching none of these yields null, meaning no known reason.
        return chain.Any(e => e is McpProtocolException) ? Protocol : null;
    }
}

/// <summary>
/// A single prompt argument as a chat workspace needs to present it. Mirrors the MCP
/// protocol's PromptArgument so the workspaces stay independent of MCP types.
/// </summary>
public sealed record ListedPromptArgument(
    string Name,
    string? Description,
    bool Required);
