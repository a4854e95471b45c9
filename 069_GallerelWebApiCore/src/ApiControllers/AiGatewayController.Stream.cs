// The streaming turn of AiGatewayController.Chat: relays the model's updates as NDJSON lines.
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.AI;
using Gallerel.AiGateway;

namespace Gallerel.WebApiCore.ApiControllers;

public sealed partial class AiGatewayController
{
    /// <summary>
    /// Writes each projected update as one line and ends with the done line; once the response has
    /// started, a failure or the deadline becomes an in-band error line.
    /// </summary>
    private async Task<IActionResult> StreamAsync(IChatClient client, IReadOnlyList<ChatMessage> messages, ChatOptions options, string provider, CancellationToken ct)
    {
        CancellationToken aborted = HttpContext.RequestAborted;
        bool answered = false;

        Response.ContentType = AiGatewayRoutes.NdjsonMediaType;

        try
        {
            await foreach (ChatResponseUpdate update in client.GetStreamingResponseAsync(messages, options, ct))
            {
                answered = true;
                await this.WriteLineAsync(new AiGatewayLine(AiGatewayUpdates.Project(update)), ct);
            }

            await this.WriteLineAsync(AiGatewayLine.Finished, ct);
        }
        catch (OperationCanceledException) when (aborted.IsCancellationRequested)
        {
            // The caller left: nobody reads an error line.
        }
        catch (OperationCanceledException)
        {
            await this.WriteErrorLineOrAbortAsync(answered ? DidNotFinish : DidNotAnswer, aborted);
        }
        catch (Exception ex)
        {
            this.logger.LogWarning(ex, "The {Provider} model call failed", provider);
            await this.WriteErrorLineOrAbortAsync(ex.Message, aborted);
        }

        return new EmptyResult();
    }
}
