using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace Gallerel.Libraries.AspNetCore;

/// <summary>
///     Middleware that closely replicates Microsoft's ETaggerMiddleware
///     https://github.com/aspnet/Mvc/blob/96015fabb94f63664ff7baf91844668317b4c813/src/Microsoft.AspNetCore.Mvc.Core/Internal/ETaggerMiddleware.cs
/// </summary>
public class ETagMiddleware
{
    private readonly RequestDelegate _next;

    /// <summary>
    /// Initializes a new instance of the <see cref="ETagMiddleware"/> class.
    /// </summary>
    /// <param name="next">The next.</param>
    public ETagMiddleware(RequestDelegate next) => _next = next;

    /// <summary>
    /// Invokes the asynchronous.
    /// </summary>
    /// <param name="context">The context.</param>
    public async Task InvokeAsync(HttpContext context)
    {
        var response = context.Response;
        var originalStream = response.Body;

        try
        {
            // The whole response is buffered in memory so it can be hashed before anything reaches
            // the client; large bodies cost their full size in memory.
            using var ms = new MemoryStream();
            response.Body = ms;

            // Downstream writes land in the buffer, so headers and status can still be changed
            // after this returns.
            await _next(context);

            if (IsEtagSupported(response))
            {
                var etag = CalculateChecksum(ms);
                response.Headers[HeaderNames.ETag] = etag;

                // Exact string match only: a list of tags, a weak W/ tag or "*" in If-None-Match
                // never yields 304.
                if (context.Request.Headers.TryGetValue(HeaderNames.IfNoneMatch, out var requestETag) && etag == requestETag)
                {
                    response.ContentLength = 0;
                    response.StatusCode = StatusCodes.Status304NotModified;
                    response.ContentType = null;

                    // Returns without copying the buffer, so the 304 carries no body.
                    return;
                }
            }

            // Hashing left the position at the end; rewinding is required or nothing is copied.
            ms.Position = 0;
            await ms.CopyToAsync(originalStream);
        }
        finally
        {
            // Restored even on failure so later middleware and the server write to the real
            // stream.
            response.Body = originalStream;
        }
    }

    /// <summary>
    /// Determines whether [is etag supported] [the specified response].
    /// </summary>
    /// <param name="response">The response.</param>
    /// <returns><c>true</c> if [is etag supported] [the specified response]; otherwise, <c>false</c>.</returns>
    private static bool IsEtagSupported(HttpResponse response)
    {
        // Only 200 responses get an ETag; errors, redirects and 204s pass through unchanged.
        if (response.StatusCode != StatusCodes.Status200OK)
        {
            return false;
        }

        // An ETag set downstream is kept as is rather than replaced by the body hash.
        if (response.Headers.ContainsKey(HeaderNames.ETag))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Calculates the checksum.
    /// </summary>
    /// <param name="ms">The ms.</param>
    /// <returns>string.</returns>
    private static string CalculateChecksum(MemoryStream ms)
    {
        string checksum = "";
        using (var algo = SHA1.Create())
        {
            // Hash from the start of the buffer regardless of where the writer left it.
            ms.Position = 0;
            var hash = algo.ComputeHash(ms);
            // Quoted as the header requires; a 20-byte SHA1 encodes to 27 Base64Url characters,
            // e.g. "\"abc...\"".
            checksum = $"\"{WebEncoders.Base64UrlEncode(hash)}\"";
        }
        return checksum;
    }
}
