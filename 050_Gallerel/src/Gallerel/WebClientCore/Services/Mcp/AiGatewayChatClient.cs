/*
 * Adapts the AI gateway to Microsoft.Extensions.AI's IChatClient. ToRequest turns a chat request
 * into a gateway request, AssistantWebApi posts it for the caller fixed at construction, and
 * AiGatewayStreamReader yields the NDJSON reply as ChatResponseUpdate items. GetResponseAsync is
 * that same streaming path merged into one response. One linked deadline covers the send, the
 * status check and every read, and failures surface as typed exceptions before any update is
 * yielded.
 */
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text.Json;

using Microsoft.Extensions.AI;

using Gallerel.AiGateway;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// The browser's view of the AI gateway, shaped as an <see cref="IChatClient"/>.
///
/// <para>
/// This is what lets the ASSISTANT run on the Core server, where a conversation belongs to its user
/// (MoR-133). The orchestration, the headline and the rest earlier already work against
/// <see cref="IChatClient"/>; the gateway is just another client behind it, reachable by every
/// installation because it posts with the browser's already-minted client credentials (MoR-127) and
/// installations are machines rather than origins.
/// </para>
///
/// <para>
/// It speaks the gateway's NDJSON (<see cref="AiGatewayStreamReader"/>), rebuilding the turn as
/// deltas rather than completing it on arrival, which is what lets the model's thinking show while
/// it streams (MoR-127).
/// </para>
///
/// <para>
/// Only what the gateway carries is supported: messages with text and tool content, function
/// declarations, and breaks between calls. Per-request model choice and per-request temperature
/// are not among them, and silently dropping them would be worse than saying so, so they throw:
/// the backend chooses the model (MoR-127).
/// </para>
/// </summary>
public sealed partial class AiGatewayChatClient : IChatClient, IDisposable
{
    private static readonly ChatClientMetadata Metadata = new("gallerel-ai-gateway", null, null);

    private readonly AssistantWebApi _webApi;
    private readonly AssistantCaller _caller;

    /// <summary>The one place a user may speak to the gateway (MoR-127).</summary>
    public const string HttpClientName = "AiGatewayClient";

    public AiGatewayChatClient(AssistantWebApi webApi, AssistantCaller caller)
    {
        _webApi = webApi;
        _caller = caller;
    }

    public async Task<ChatResponse> GetResponseAsync(
        IEnumerable<ChatMessage> messages,
        ChatOptions? options = null,
        CancellationToken cancellationToken = default)
    {
        ChatResponse response = await GetStreamingResponseAsync(messages, options, cancellationToken)
            .ToChatResponseAsync(cancellationToken);
        return response;
    }

    public async IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(
        IEnumerable<ChatMessage> messages,
        ChatOptions? options = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The request is serialized once, before any network work, so an unsupported option or
        // tool throws here. Because this is an async iterator, that throw comes at the first
        // MoveNextAsync, not when the method is called. The same bytes feed every retry attempt
        // below.
        var body = JsonSerializer.SerializeToUtf8Bytes(ToRequest(messages, options), AiGatewayJson.Options);

        using CancellationTokenSource deadline = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        // The backstop bounds the whole exchange, streaming included, because the same token
        // reaches the stream reader. The caller's own token can still cancel sooner.
        deadline.CancelAfter(AiGatewayRoutes.RelayBackstop);

        // ResponseHeadersRead returns once headers arrive, so frames are read as the gateway
        // writes them rather than after the whole answer.
        HttpResponseMessage response = await _webApi.SendAsync(
            _caller,
            () =>
            {
                // A fresh request per attempt (MoR-129), since a retry cannot replay a
                // consumed request.
                var request = new HttpRequestMessage(HttpMethod.Post, "api/AiGateway/chat")
                {
                    Content = new ByteArrayContent(body)
                    {
                        Headers = { ContentType = new MediaTypeHeaderValue("application/json") { CharSet = "utf-8" } },
                    },
                };
                return request;
            },
            HttpClientName,
            HttpCompletionOption.ResponseHeadersRead,
            deadline.Token);

        // The response is disposed when enumeration ends, including when a consumer stops early,
        // and that also closes the stream read from it.
        using (response)
        {
            await AiGatewayException.ThrowIfFailedAsync(response, deadline.Token);

            // MediaType excludes parameters, so application/x-ndjson; charset=utf-8 passes, while
            // a missing Content-Type compares as null and fails.
            if (!string.Equals(
                    response.Content.Headers.ContentType?.MediaType,
                    "application/x-ndjson",
                    StringComparison.OrdinalIgnoreCase))
            {
                // A 200 with no frames is not a proposal. Refuse what did not arrive.
                throw AiGatewayException.Incomplete();
            }

            Stream stream = await response.Content.ReadAsStreamAsync(deadline.Token);

            await foreach (ChatResponseUpdate update in AiGatewayStreamReader.ReadAsync(stream, deadline.Token))
            {
                yield return update;
            }
        }
    }

    public object? GetService(Type serviceType, object? serviceKey = null)
    {
        // Only unkeyed requests are answered. ChatClientMetadata yields Metadata, and any type
        // this instance is, such as IChatClient or object, yields the client itself. Anything
        // else, and any keyed request, yields null.
        return serviceKey is null
            ? serviceType == typeof(ChatClientMetadata)
                ? Metadata
                : serviceType.IsInstanceOfType(this) ? this : null
            : null;
    }

    public void Dispose()
    {
        // Nothing owned. The browser's named client is pooled and reused for every user, so this
        // client must never dispose of it (MoR-127).
    }

    /// <summary>
    /// Refuses options the gateway request cannot carry (it sends messages and tools only), so
    /// none is dropped without notice.
    /// </summary>
    private static void EnsureSupported(ChatOptions options)
    {
        if (options.ResponseFormat is not null || options.Temperature is not null || options.TopP is not null
            || options.TopK is not null || options.MaxOutputTokens is not null || options.Seed is not null
            || options.FrequencyPenalty is not null || options.PresencePenalty is not null || options.StopSequences is { Count: > 0 })
        {
            throw new NotSupportedException("The AI gateway takes messages and tools only; sampling, stop and response-format options are not sent.");
        }
    }

    /// <summary>The gateway request a chat request becomes.</summary>
    public static AiGatewayChatRequest ToRequest(IEnumerable<ChatMessage> messages, ChatOptions? options)
    {
        ArgumentNullException.ThrowIfNull(messages);

        if (options is not null)
        {
            EnsureSupported(options);
        }

        // Null options or null Tools leave tools null rather than empty. ToList forces the check
        // now, so a single non-function tool fails the whole request before anything is sent.
        List<AiGatewayTool>? tools = options?.Tools?
            .Select(tool => tool is AIFunctionDeclaration function
                ? AiGatewayTool.From(function)
                : throw new NotSupportedException(
                    $"The tool '{tool.Name}' is not a function declaration; the AI gateway sends function declarations only."))
            .ToList();

        // AllowMultipleToolCalls is passed as given and stays null when unset, while ToolMode goes
        // through AiGatewayToolModes.ToWire.
        return new AiGatewayChatRequest(
            AiGatewayResults.Encode(messages),
            tools,
            AiGatewayToolModes.ToWire(options?.ToolMode),
            options?.AllowMultipleToolCalls);
    }
}
