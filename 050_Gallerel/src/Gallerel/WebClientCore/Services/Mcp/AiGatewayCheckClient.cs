/*
 * Runs the gateway's self-check as an empty POST under one linked deadline and buffers the full
 * body. AiGatewayException.ThrowIfFailedAsync turns refusals into typed errors, and only then is
 * the body parsed as AiGatewayCheck.
 */
using System.Text.Json;

using Gallerel.AiGateway;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// The browser's reading of the gateway's own check of itself, <c>POST api/AiGateway/check</c>.
///
/// <para>
/// Its answer carries no model reply, so the deadline is declared rather than observed: install
/// could not move its giving-up point, because what it timed was the answer, whereas this service is
/// only asked when a person chooses to press open wide (MoR-131).
/// </para>
/// </summary>
public sealed class AiGatewayCheckClient
{
    private readonly AssistantWebApi _webApi;

    public AiGatewayCheckClient(AssistantWebApi webApi)
    {
        _webApi = webApi;
    }

    public async Task<AiGatewayCheck> CheckAsync(AssistantCaller caller, CancellationToken ct)
    {
        using CancellationTokenSource deadline = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // CheckTimeout caps connecting, buffering and reading together, and the caller's token can
        // still cancel sooner.
        deadline.CancelAfter(AiGatewayRoutes.CheckTimeout);

        using HttpResponseMessage response = await _webApi.SendAsync(
                caller,
                () => new HttpRequestMessage(HttpMethod.Post, "api/AiGateway/check"),
                AiGatewayChatClient.HttpClientName,
                HttpCompletionOption.ResponseContentRead,
                deadline.Token)
            .ConfigureAwait(false);

        await AiGatewayException.ThrowIfFailedAsync(response, deadline.Token).ConfigureAwait(false);

        string content = await response.Content.ReadAsStringAsync(deadline.Token).ConfigureAwait(false);
        try
        {
            // A literal JSON null deserializes to null and gets the code failed. The exception
            // thrown by ?? is not a JsonException, so it passes the catch unchanged.
            return JsonSerializer.Deserialize<AiGatewayCheck>(content, AiGatewayJson.Options)
                   ?? throw new AiGatewayException("failed", "The AI gateway's check was empty.");
        }
        catch (JsonException ex)
        {
            // An empty or malformed body lands here, so every unreadable answer reports the code
            // failed along with the parser's message.
            throw new AiGatewayException("failed", $"The AI gateway's check could not be read: {ex.Message}");
        }
    }
}
