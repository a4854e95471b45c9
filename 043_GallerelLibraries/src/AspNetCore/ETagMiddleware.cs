/*
 * Middleware that buffers each downstream response in memory, hashes it and sets a quoted ETag
 * header. When the request's If-None-Match equals that tag, it replies 304 with an empty body
 * instead of sending the buffered content. The original body stream is swapped out for the buffer
 * before calling the next component and is always put back afterwards.
 */
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace Gallerel.Libraries.AspNetCore;

public class ETagMiddleware
{
    private readonly RequestDelegate _next;

    public ETagMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        var response = context.Response;
        var originalStream = response.Body;

        try
        {
            // Using a MemoryStream as a buffer.
            // Otherwise, the response length is not known (chunked the data).
            await using var ms = new MemoryStream();

            // Switching the memory stream, so the response body will be written
            // to our MemoryStream-buffer object.
            response.Body = ms;

            // Processing the response.
            await _next(context);

            // Only 200 responses that do not already carry an ETag get one.
            if (IsEtagSupported(response))
            {
                // SHA-1 yields 20 bytes, which Base64Url-encode to 27 characters; with quotes the
                // tag is 29 characters.
                var checksum = CalculateChecksum(ms);

                response.Headers[HeaderNames.ETag] = checksum;

                // The header matches only when it holds exactly this one quoted tag as a single
                // value.
                if (context.Request.Headers.TryGetValue(HeaderNames.IfNoneMatch, out var requestETag) &&
                    checksum == requestETag)
                {
                    // The buffer is never copied, so nothing is written to the client's stream.
                    response.ContentLength = 0;
                    response.StatusCode = StatusCodes.Status304NotModified;
                    response.ContentType = null;
                    return;
                }
            }

            // Copying the data from the memory-buffer to original stream object.
            ms.Position = 0;
            // Reached for every response that was not answered with 304, whether or not an ETag
            // was set.
            await ms.CopyToAsync(originalStream);
        }
        finally
        {
            // Restored even when the pipeline throws, so outer middleware never writes to the
            // disposed buffer.
            response.Body = originalStream;
        }
    }

    private static bool IsEtagSupported(HttpResponse response)
    {
        if (response.StatusCode != 200)
        {
            return false;
        }

        if (response.Headers.ContainsKey(HeaderNames.ETag))
        {
            return false;
        }

        return true;
    }

    private static string CalculateChecksum(MemoryStream ms)
    {
        var checksum = "";

        using (var hash = SHA1.Create())
        {
            // Computing the checksum from the buffer
            ms.Position = 0;
            // The position was reset just above because the pipeline leaves the buffer positioned
            // at its end; ComputeHash then reads to the end.
            var hashBytes = hash.ComputeHash(ms);
            checksum = "\"" + WebEncoders.Base64UrlEncode(hashBytes) + "\"";
        }

        return checksum;
    }
}
