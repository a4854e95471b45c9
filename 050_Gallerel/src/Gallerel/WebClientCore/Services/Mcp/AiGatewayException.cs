/*
 * Turns gateway refusals into exceptions. ThrowIfFailedAsync lets a success through untouched and
 * sends a 401 to the session error. Otherwise it reads the body and asks TryReadProblem for a
 * Problem Details type under the gateway's URN prefix, whose suffix becomes Code. A body that
 * fails that test falls back to the code failed with the numeric status. Incomplete supplies the
 * error for streams that stop without finishing.
 */
using System.Net;
using System.Text.Json;

namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// A refusal from the AI gateway, carrying the gateway's own stable error code (MoR-127).
///
/// <para>
/// Every place the gateway can say no answers in one shape, so the code lives in the Problem
/// Details <c>type</c> and is turned back here: the settings form can then say what was wrong
/// rather than "the request failed". That is the difference between a throw and a print.
/// </para>
/// </summary>
public sealed class AiGatewayException : Exception
{
    public AiGatewayException(string code, string message)
        : base(message)
    {
        Code = code;
    }

    /// <summary>The gateway's stable error code, or <c>failed</c> when the refusal was not in one of its shapes.</summary>
    public string Code { get; }

    /// <summary>A stream ended with no completion frame (MoR-131).</summary>
    /// <remarks>
    /// The gateway reports what a response cannot carry only as a frame, since the status line is
    /// already sent when a provider fails mid-answer. A 200 that ends without one is the same loss
    /// seen from the other side, and an absent tool call is what the reference would otherwise
    /// read as models speaking in text instead.
    /// </remarks>
    public static AiGatewayException Incomplete()
    {
        return new AiGatewayException(
            "model-unreachable",
            "The AI gateway ended the answer before it was complete.");
    }

    public static async Task ThrowIfFailedAsync(HttpResponseMessage response, CancellationToken ct)
    {
        if (response.IsSuccessStatusCode)
        {
            // The body is not read on success, so a streaming caller still receives an unread
            // stream.
            return;
        }

        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            // The gateway never asks for the browser's session, so a 401 here is a refusal of it by
            // the Authorization API upstream: the assistant's session lapsed, and only a fresh
            // sign-in re-minting the client credential will put it right.
            throw new AssistantSessionExpiredException();
        }

        string body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        if (TryReadProblem(body, out string code, out string detail))
        {
            throw new AiGatewayException(code, detail);
        }

        // A 502 with an HTML or other non-gateway body, for instance, ends here as "The AI gateway
        // answered 502."
        throw new AiGatewayException("failed", $"The AI gateway answered {(int)response.StatusCode}.");
    }

    private static bool TryReadProblem(string body, out string code, out string detail)
    {
        code = string.Empty;
        detail = string.Empty;
        try
        {
            using JsonDocument document = JsonDocument.Parse(body);
            JsonElement root = document.RootElement;
            // Any one of these makes the body unrecognized: a root that is not an object, such as
            // an array; a missing or non-string type; or a prefix that differs, even only in case.
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("type", out JsonElement type)
                || type.ValueKind != JsonValueKind.String
                || type.GetString() is not { } typeValue
                || !typeValue.StartsWith("urn:gallerel:ai-gateway:", StringComparison.Ordinal))
            {
                return false;
            }

            // For the type urn:gallerel:ai-gateway:model-unreachable the code is
            // model-unreachable, and when there is no string detail the code doubles as the
            // message.
            code = typeValue["urn:gallerel:ai-gateway:".Length..];
            detail = root.TryGetProperty("detail", out JsonElement d) && d.ValueKind == JsonValueKind.String
                ? d.GetString() ?? code
                : code;
            // A type that is exactly the prefix leaves an empty code, so it counts as
            // unrecognized.
            return code.Length > 0;
        }
        catch (JsonException)
        {
            // Unparsable text, including an empty body, means no problem was found rather than
            // raising a new error.
            return false;
        }
    }
}
