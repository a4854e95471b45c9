/*
 * Defines the request, line and health shapes that travel between the core and the AI gateway,
 * plus the route strings and timeouts both sides share. A chat request carries messages, tools
 * copied from function declarations through AiGatewayTool, and a tool mode that
 * AiGatewayToolModes.ToWire turns into a string and FromWire turns back. The reply is an NDJSON
 * stream of AiGatewayLine objects, all serialized with the single AiGatewayJson.Options instance.
 * The stream ends with Finished or, once the response has started, with an in-band AiGatewayError.
 * The check endpoint answers with AiGatewayCheck, whose ModelHealth state is one of three fixed
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.AI;

namespace Gallerel.AiGateway;

// The wire contract between the core and an AI gateway.

/// <summary>Route paths and the timing constants shared by both sides of the stream.</summary>
public static class AiGatewayRoutes
{
    /// <summary>Appended to the gateway url: api/AiGateway/chat.</summary>
    public const string Chat = "api/AiGateway/chat";

    /// <summary>Appended to the gateway url: api/AiGateway/check.</summary>
    public const string Check = "api/AiGateway/check";

    /// <summary>Content type of the relayed stream: one JSON object per line.</summary>
    public const string NdjsonMediaType = "application/x-ndjson";

    /// <summary>Prefix of the problem-details type URIs the gateway answers with.</summary>
    public const string ProblemTypePrefix = "urn:gallerel:ai-gateway:";

    /// Longest silence a relay accepts from the gateway between lines: 2 min 15s.
    public static readonly TimeSpan RelayBackstop = TimeSpan.FromMinutes(2) + TimeSpan.FromSeconds(15);

    /// The gateway's bound on a request: 2 min 30s.
    public static readonly TimeSpan GatewayDeadline = TimeSpan.FromMinutes(2) + TimeSpan.FromSeconds(30);

    /// "Test settings": one model ping.
    public static readonly TimeSpan CheckTimeout = TimeSpan.FromSeconds(30);
}

/// Serializer options for a relayed ChatResponseUpdate: System.Text.Json, based on the
/// Microsoft.Extensions.AI default options. Both ends must use these.
public static class AiGatewayJson
{
    /// <summary>
    /// Builds the options once per process, so both ends serialize a ChatResponseUpdate the same
    /// way.
    /// </summary>
    private static JsonSerializerOptions Create()
    {
        // Copying from AIJsonUtilities.DefaultOptions keeps the library's settings for its AI
        // types and changes only indentation.
        var options = new JsonSerializerOptions(AIJsonUtilities.DefaultOptions)
        {
            // One object per line (NDJSON): pretty-printing would break framing.
            WriteIndented = false
        };
        // Freezing makes any later change to the options throw, so no caller can alter the
        // settings the other end relies on through this shared instance.
        options.MakeReadOnly();
        return options;
    }

    /// <summary>
    /// Initialized when the class is first used; every caller gets the same read-only instance.
    /// </summary>
    public static JsonSerializerOptions Options { get; } = Create();
}

/// <summary>POST api/AiGateway/chat.</summary>
/// <param name="Messages">The prompt.</param>
/// <param name="Tools">The tools the model may call; an empty list means no tools.</param>
/// <param name="ToolMode">The wire spelling of the tool mode, see <see cref="AiGatewayToolModes"/>.</param>
/// <param name="AllowMultipleToolCalls">Whether the model may make more than one tool call.</param>
public sealed record AiGatewayChatRequest(
    IReadOnlyList<ChatMessage> Messages,
    IReadOnlyList<AiGatewayTool> Tools,
    string? ToolMode,
    bool? AllowMultipleToolCalls);

/// <summary>One tool: a name, a description, and the JSON Schema of its arguments.</summary>
public sealed record AiGatewayTool(string Name, string Description, JsonElement JsonSchema)
{
    /// <summary>
    /// Only the name, description and schema travel. On the other side, ToDeclaration rebuilds a
    /// declaration from those same three values.
    /// </summary>
    public static AiGatewayTool From(AIFunctionDeclaration declaration) =>
        new(declaration.Name, declaration.Description, declaration.JsonSchema);

    public AIFunctionDeclaration ToDeclaration() => AIFunctionFactory.CreateDeclaration(Name, Description, JsonSchema);
}

/// <summary>
/// One NDJSON line of the relayed stream: a response update, the "done" sentinel, or an error.
/// </summary>
/// <param name="Update">A response update.</param>
/// <param name="Done">The sentinel that ends the stream.</param>
/// <param name="Error">In-band, after the response has started: there is no status line left to send.</param>
public sealed record AiGatewayLine(ChatResponseUpdate? Update = null, bool? Done = null, AiGatewayError? Error = null)
{
    /// <summary>{ "done": true }.</summary>
    public static AiGatewayLine Finished { get; } = new(Done: true);
}

/// <summary>An in-band error that surfaces after lines were yielded.</summary>
/// <param name="Code">machine, stable.</param>
public sealed record AiGatewayError(string Code, string Message);

/// <summary>Answer to GET api/AiGateway/check.</summary>
public sealed record AiGatewayCheck(bool HasApiKey, string? KeyProblem, string? ConfigProblem, ModelHealth ModelHealth);

/// <summary>Whether the configured model responds.</summary>
public sealed record ModelHealth(string State, string Message)
{
    /// <summary>
    /// The three strings State takes on the wire.
    /// </summary>
    public const string Reachable = "reachable";
    public const string Unreachable = "unreachable";
    public const string Unprobed = "unprobed";

    /// <summary>
    /// Health answer for when the model was not pinged, with the reason carried as Message.
    /// </summary>
    public static ModelHealth NotProbed(string reason) => new(Unprobed, reason);
}

/// <summary>
/// The wire spellings of a chat tool mode (Auto, None, RequireAny, RequireSpecific) on the
/// request that carries one.
/// </summary>
public static class AiGatewayToolModes
{
    public const string Auto = "auto";
    public const string None = "none";
    public const string RequireAny = "require-any";
    /// <summary>
    /// Precedes a function name for RequireSpecific; for example, a mode that requires "search" is
    /// sent as "require:search".
    /// </summary>
    public const string RequirePrefix = "require:";

    /// <summary>The wire spelling of a mode. Null stays null; Required(name) = "require:" + name.</summary>
    public static string? ToWire(ChatToolMode? mode) => mode switch
    {
        null => null,
        NoneChatToolMode => None,
        AutoChatToolMode => Auto,
        RequiredChatToolMode { RequiredFunctionName: null } => RequireAny,
        RequiredChatToolMode required => RequirePrefix + required.RequiredFunctionName,
        _ => throw new NotSupportedException(
            $"The tool mode '{mode.GetType().Name}' cannot be sent to the AI gateway.")
    };

    /// <summary>The mode a wire spelling names. Throws on an unknown spelling.</summary>
    public static ChatToolMode? FromWire(string? value)
    {
        // Null maps back to null, mirroring ToWire, so an absent mode round-trips unchanged.
        if (value is null)
        {
            return null;
        }

        // The ordinal comparison makes the prefix match exact. The length check keeps a bare
        // "require:" from becoming RequireSpecific with an empty name; that value instead falls
        // through to the switch and throws. For example, "require:lookup" (14 characters, longer
        // than the prefix's 8) yields RequireSpecific("lookup").
        if (value.StartsWith(RequirePrefix, StringComparison.Ordinal) && value.Length > RequirePrefix.Length)
        {
            return ChatToolMode.RequireSpecific(value.Substring(RequirePrefix.Length));
        }

        // Matching is exact and case-sensitive, so "Auto" or "require-any " is rejected with an
        // ArgumentException that names the value parameter.
        return value switch
        {
            Auto => ChatToolMode.Auto,
            None => ChatToolMode.None,
            RequireAny => ChatToolMode.RequireAny,
            _ => throw new ArgumentException($"'{value}' is not a tool mode.", nameof(value))
        };
    }
}

/// <summary>
/// What a finished stream produced, for a caller that assembles one.
/// </summary>
/// <param name="Kind">"argumentsJson" (the model answered in calls) or "text".</param>
/// <param name="Value">The arguments object, or the text.</param>
public sealed record AiGatewayResult(string Kind, JsonElement? Value);
