/*
 * Turns an unusable Log API response into an exception whose message names the status or parse
 * failure, a sanitised request URI and a bounded body excerpt. ForStatus handles non-success
 * answers and, for a 400 only, also pulls the service's own one-line reason into ApiErrorMessage.
 * ForUnreadableBody and ReadCollection handle bodies that are not valid Collection+JSON.
 * SanitizeUri, Excerpt and OneLine bound every piece of request or response text, and
 * ReadErrorBodyAsync lets a failed body read leave the original error intact.
 */
using System.Net;
using System.Resources;
using System.Text;
using System.Web;

using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

using Newtonsoft.Json;

namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// A response from the Log API that cannot be used, carrying the diagnostics needed to judge it: status,
/// URI and a bounded excerpt of the body.
/// </summary>
public sealed class LogApiResponseException : Exception
{
    /// <summary>The longest searchJson value kept on record.</summary>
    public const int MaxSearchJsonLength = 200;

    /// <summary>The longest response body echoed; enough to read the Log API's Collection+JSON error object.</summary>
    public const int MaxErrorBodyLength = 2048;

    /// <summary>The longest prefix of an unreadable response kept on record.</summary>
    public const int MaxUnreadableBodyLength = 500;

    /// <summary>
    /// Constructor for callers' own messages; it never sets ApiErrorMessage, which stays null.
    /// </summary>
    public LogApiResponseException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Used only by ForStatus, the one path that can fill ApiErrorMessage; no inner exception is
    /// attached.
    /// </summary>
    private LogApiResponseException(string message, string? apiErrorMessage)
        : base(message)
    {
        ApiErrorMessage = apiErrorMessage;
    }

    /// <summary>
    /// The Log API's own reason for a 400, read from its Collection+JSON error object and kept free of
    /// the request URI, so downstream classification can inspect it without inheriting a searchJson
    /// excerpt that echoes a Log View's parameters. Null when the body cannot supply one.
    /// </summary>
    public string? ApiErrorMessage { get; }

    /// <summary>
    /// Builds the exception for a non-success status, with the response body echoed verbatim (bounded),
    /// so the service's own explanation of an HTTP 400 is preserved rather than collapsed into a
    /// deserialisation failure.
    /// </summary>
    /// <param name="reason">The failure reason the status classifies to, if any; named in the message.</param>
    public static LogApiResponseException ForStatus(HttpStatusCode status, FlowSearchFailureReason? reason, string? requestUri, string? body)
    {
        // Example: a 401 with a reason reads "401 (Unauthorized), classified as" followed by that
        // reason; with a null reason the clause is left out.
        var classified = reason is { } failureReason ? $", classified as {failureReason}" : string.Empty;

        return new(
            $"The server answered {(int)status} ({status}){classified}. Request: GET {SanitizeUri(requestUri)}. " +
            $"Response body: {Excerpt(body, MaxErrorBodyLength)}",
            status == HttpStatusCode.BadRequest ? ReadApiErrorMessage(body) : null);
    }

    /// <summary>
    /// Extracts the message from the Log API's Collection+JSON error object, or null when the body does
    /// not hold one. A 400's reason is corroboration and never a requirement: a gateway may answer with a
    /// non-JSON body.
    /// </summary>
    public static string? ReadApiErrorMessage(string? body)
    {
        // Whitespace-only bodies are skipped without attempting a parse.
        if (string.IsNullOrWhiteSpace(body))
        {
            return null;
        }

        try
        {
            // Each step is null-conditional, so valid JSON that lacks a collection, an error or a
            // message yields null rather than throwing. A message that is present is cut to one
            // line of at most MaxApiErrorMessageLength characters.
            return OneLine(JsonConvert.DeserializeObject<ApiCollection>(body)?.Collection?.Error?.Message, MaxApiErrorMessageLength);
        }
        catch (JsonException)
        {
            return null; // Not a Collection+JSON error object: fall back to the caller's own excerpt handling.
        }
    }

    /// <summary>
    /// The Log API's reason reduced to one line, bounded.
    /// </summary>
    private static string? OneLine(string? text, int maxLength)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        var line = new StringBuilder(text.Length);

        foreach (var ch in text)
        {
            // Whitespace and control characters both act as separators. A run of them becomes one
            // space, and leading ones add nothing because the line is still empty; for example,
            // "Bad", CR, LF, tab, "request" becomes "Bad request".
            if (char.IsWhiteSpace(ch) || char.IsControl(ch))
            {
                // A control character in an API-supplied message must not cut the line (which would defeat
                // the cap below) or break the host's log entry; collapse it with the rest of the whitespace.
                if (line.Length > 0 && line[^1] != ' ')
                {
                    line.Append(' ');
                }

                continue;
            }

            line.Append(ch);
        }

        // Trailing separators leave one trailing space, which is trimmed here. A text made only of
        // separators ends up empty and returns null.
        var text1 = line.ToString().TrimEnd();

        if (text1.Length == 0)
        {
            return null;
        }

        // Example: a 350-character line with a cap of 300 keeps the first 300 characters, trims
        // any trailing space and appends "...", so the result can reach 303 characters.
        return text1.Length > maxLength
            ? text1[..maxLength].TrimEnd() + "..."
            : text1;
    }

    /// <summary>
    /// The cap ReadApiErrorMessage applies to the single reason line; it is smaller than
    /// MaxErrorBodyLength.
    /// </summary>
    public const int MaxApiErrorMessageLength = 300;

    /// <summary>The most helpful reading of an unreadable response: what the service sent, bounded.</summary>
    public static LogApiResponseException ForUnreadableBody(string? requestUri, string? contentType, string? body, Exception? innerException) =>
        new($"The response could not be read as JSON. Request: GET {SanitizeUri(requestUri)}. " +
            $"Content-Type: {(string.IsNullOrEmpty(contentType) ? "(none)" : contentType)}. " +
            $"Response body: {Excerpt(body, MaxUnreadableBodyLength)}", innerException);

    /// <summary>
    /// Reads an error response's body for the diagnostics, tolerating one that cannot be read: the
    /// surfaced exception is useless if the read that fails it throws.
    /// </summary>
    internal static async Task<string?> ReadErrorBodyAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        // Same filter as the token request: a cancellation of this call's token propagates, and
        // any other failure returns null. The caller can then still build its exception, with
        // "(empty)" from Excerpt in place of the body.
        try
        {
            return await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            return null; // Cancellation propagates; diagnostics on top of a shutdown serve no one.
        }
    }

    /// <summary>
    /// Reads a response body as a Collection+JSON collection; a body that cannot be read, or reads as
    /// nothing, fails with the given message and an inner exception describing the response.
    /// </summary>
    internal static ApiCollection ReadCollection(LogApiResponseBody response, string requestUri, string failureMessage)
    {
        ApiCollection? collection;

        try
        {
            // Newtonsoft returns null for a body such as the JSON literal null; that case is
            // handled below, alongside parse errors.
            collection = JsonConvert.DeserializeObject<ApiCollection>(response.Text);
        }
        catch (JsonException jsonException)
        {
            // The caller's message is the outer one. The response diagnostics ride as the inner
            // exception, with the JSON error nested beneath them.
            throw new InvalidOperationException(failureMessage, ForUnreadableBody(requestUri, response.ContentType, response.Text, jsonException));
        }

        // No parse error exists in this case, so the inner diagnostics carry no further inner
        // exception.
        return collection ?? throw new InvalidOperationException(failureMessage, ForUnreadableBody(requestUri, response.ContentType, response.Text, null));
    }

    /// <summary>
    /// A request URI reduced to its scheme, authority and path, keeping only the logViewId parameter and
    /// a bounded excerpt of searchJson; every other query parameter is dropped.
    /// </summary>
    public static string SanitizeUri(string? requestUri)
    {
        // A null, relative or malformed URI yields a placeholder rather than throwing.
        if (!Uri.TryCreate(requestUri, UriKind.Absolute, out var uri))
        {
            return "(unparseable URI)";
        }

        // Authority leaves out user info and a scheme's default port. The query is rebuilt below,
        // and the fragment is dropped.
        var builder = new StringBuilder($"{uri.Scheme}://{uri.Authority}{uri.AbsolutePath}");
        // ParseQueryString decodes values, so kept values appear decoded, and repeated keys come
        // back comma-joined. A parameter without "=" has a null key, which matches neither name
        // and is dropped.
        var query = HttpUtility.ParseQueryString(uri.Query);

        // The first kept parameter opens with "?" and each later one with "&". For example,
        // "token=a&logViewId=7" keeps only "?logViewId=7", and a query with neither parameter
        // leaves the URI ending at its path.
        var separator = '?';

        foreach (var key in query.AllKeys)
        {
            if (string.Equals(key, "logViewId", StringComparison.OrdinalIgnoreCase))
            {
                builder.Append(separator).Append(key).Append('=').Append(query[key]);
                separator = '&';
            }
            else if (string.Equals(key, "searchJson", StringComparison.OrdinalIgnoreCase))
            {
                builder.Append(separator).Append(key).Append('=').Append(Excerpt(query[key], MaxSearchJsonLength));
                separator = '&';
            }
        }

        return builder.ToString();
    }

    /// <summary>A bounded, null-safe view of free text, marking whatever was cut off.</summary>
    public static string Excerpt(string? text, int maxLength)
    {
        // Null and empty both read "(empty)", while whitespace-only text is returned unchanged.
        if (string.IsNullOrEmpty(text))
        {
            return "(empty)";
        }

        // Example: a 5000-character body capped at 2048 keeps the first 2048 characters followed
        // by "... (truncated, 5000 characters in all)".
        return text.Length > maxLength
            ? $"{text[..maxLength]}... (truncated, {text.Length} characters in all)"
            : text;
    }
}
