/*
 * Holds a response body as a string together with its declared Content-Type. The body is read
 * once, so deserialisation and any failure message both use the same text.
 */
namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// A Log API response held as text together with the media type the service declared. Deserialization
/// needs the text; the reason an unreadable response gives needs the media type as well.
/// </summary>
internal readonly record struct LogApiResponseBody(string Text, string? ContentType)
{
    /// <summary>
    /// Buffers the body once, before deserialisation is offered it, so that a response that cannot be
    /// used can still be explained.
    /// </summary>
    internal static async Task<LogApiResponseBody> ReadAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        // ReadAsStringAsync buffers the whole body in memory, and a cancellation of the token
        // propagates.
        var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

        // ToString keeps parameters such as charset, and a response without a Content-Type header
        // gives null.
        return new(text, response.Content.Headers.ContentType?.ToString());
    }
}
