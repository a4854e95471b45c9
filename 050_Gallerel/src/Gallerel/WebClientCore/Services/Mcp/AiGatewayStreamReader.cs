/*
 * Turns the gateway's line-delimited chat stream into chat updates. ReadAsync reads one line at a
 * time and skips blank lines. It hands each other line to Parse and yields the update payloads. An
 * error line becomes an AiGatewayException carrying the gateway's code and message. After the done
 * terminator, only blank lines may remain before the end of the stream. A malformed line, a
 * missing terminator or content after the terminator all raise the Incomplete failure.
 */
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;

using Microsoft.Extensions.AI;

using Gallerel.AiGateway;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>Reads the NDJSON lines of the AI Gateway chat-stream contract.</summary>
public static class AiGatewayStreamReader
{
    static AiGatewayLine Parse(string line)
    {
        AiGatewayLine parsed;
        try
        {
            parsed = JsonSerializer.Deserialize<AiGatewayLine>(line, AiGatewayJson.Options);
        }
        catch (JsonException)
        {
            // JSON syntax errors are reported as the same Incomplete failure as structural ones,
            // so callers handle a single kind of error.
            throw AiGatewayException.Incomplete();
        }

        // Exactly one of update, error or done must be present. For example, a line carrying both
        // an update and done counts 2 and is rejected. A literal null line is also rejected, as is
        // an error without a non-empty code or a non-null message.
        int set = (parsed?.Update is null ? 0 : 1) + (parsed?.Error is null ? 0 : 1)
                + (parsed?.Done == true ? 1 : 0);
        if (parsed is null || set != 1 || (parsed.Error is { } e && (string.IsNullOrEmpty(e.Code) || e.Message is null)))
        {
            throw AiGatewayException.Incomplete();
        }

        return parsed;
    }

    /// <summary>
    /// Yields the gateway's updates; cancellation (<paramref name="ct"/>) abandons the read
    /// without authoring a terminator, so the gateway sees the caller disconnect, not end.
    /// </summary>
    public static async IAsyncEnumerable<ChatResponseUpdate> ReadAsync(
        Stream body, [EnumeratorCancellation] CancellationToken ct)
    {
        using StreamReader reader = new StreamReader(body);
        while (true)
        {
            string? line = await reader.ReadLineAsync(ct);
            if (line is null)
            {
                throw AiGatewayException.Incomplete(); // EOF before the `done` terminator
            }

            if (line.Length == 0)
            {
                continue; // tolerate blank lines; the contract permits them
            }

            AiGatewayLine parsed = Parse(line);
            if (parsed.Update is { } update)
            {
                yield return update;
                continue;
            }

            if (parsed.Error is { } error)
            {
                // An error line ends the stream; updates already yielded remain delivered to the
                // caller.
                throw new AiGatewayException(error.Code, error.Message);
            }

            // `done` terminator: nothing may follow it.
            while (true)
            {
                // After done, reaching end of stream is the only clean finish; any non-blank line
                // here fails the read.
                string? rest = await reader.ReadLineAsync(ct);
                if (rest is null)
                {
                    yield break;
                }

                if (rest.Length == 0)
                {
                    continue;
                }

                throw AiGatewayException.Incomplete();
            }
        }
    }
}
