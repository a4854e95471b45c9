/*
 * Handles any exception a request leaves unhandled by logging it and then always reporting it as
 * handled. A failure on the Error page itself is written out as plain text. An upgrade-required
 * response from a called service redirects to the Error page flagged as a Web API error. When the
 * response is marked as an API collection response, it gets a JSON error body. Timeouts get a 408
 * JSON body, and everything else redirects to the Error page flagged as a Web Client error,
 * carrying the status code and the trimmed, URL-encoded message. Each redirect adds
 * ErrorPageLayout's bare-layout query when the request is not a page navigation.
 */
using Microsoft.AspNetCore.Diagnostics;
using Flurl;
using Microsoft.Extensions.Primitives;

using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

using Polly.Timeout;

using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Infrastructure;

/// <inheritdoc />
public sealed class GlobalExceptionHandler(ILogger<GlobalExceptionHandler> logger) : IExceptionHandler
{
    /// <inheritdoc />
    public async ValueTask<bool> TryHandleAsync(HttpContext httpContext, Exception exception, CancellationToken cancellationToken)
    {
        // Logged before any branch, so every exception is recorded whichever way the response
        // goes.
        logger.LogError(exception, "WebClient_GlobalExceptionHandler: Exception occurred: {Message}", exception.Message);

        // The Error page's own URLs are a dead end to redirect to: an exception raised while the Error
        // page is rendering would send it back to itself. The failure is written to the response
        // directly instead, so that the user is left with the reason the page could not be shown.
        if (ErrorPageLayout.IsErrorPage(httpContext.Request))
        {
            await WriteErrorPageFailureAsync(httpContext, exception, cancellationToken);
            return true;
        }

        // A 426 status on an HttpRequestException is the only case reported as the Web API's
        // error, with webApi=true, rather than the Web Client's.
        if (exception is HttpRequestException httpRequestException &&
            httpRequestException.StatusCode == HttpStatusCode.UpgradeRequired)
        {
            var statusCode = 426;
            // The message is cut to at most 512 characters before encoding, which keeps the query
            // string bounded; passing false to Url.Encode encodes spaces as %20, not +.
            var messageEncoded = Url.Encode(
                QueryStringHelper.TrimForQuery(exception.Message, maxLength: 512),
                false);
            var exceptionEncoded = Url.Encode(
                QueryStringHelper.TrimForQuery(exception.Message, maxLength: 512),
                false);
            // BareQuery appends &useLayout=false unless the request is a browser-tab navigation,
            // so a script that follows the redirect gets the bare layout.
            var errorPageUrl = $"/Error?you=false&webClient=false&webApi=true&statusCode={statusCode}&messageEncoded={messageEncoded}&exceptionEncoded={exceptionEncoded}{ErrorPageLayout.BareQuery(httpContext.Request)}";
            httpContext.Response.Redirect(errorPageUrl);
            return true;
        }

        // The default body has code 500 and a generic message; the timeout branch below edits this
        // same object before writing it.
        var apiErrorResult = new ApiCollection
        {
            Collection = new Collection
            {
                Version = "7.0",
                Href = httpContext.GetRequestUri(),
                Items = [],
                Error = new Error
                {
                    Code = 500.ToString(),
                    Title = "Unhandled Exception",
                    Message = "Please review the Web Client diagnostics files for more information."
                }
            }
        };

        // The check is on the response headers, so the header must already have been set on this
        // response earlier in handling the request; only then is the error written as JSON in
        // place of a redirect.
        if (httpContext.Response.Headers.ContainsKey("X-ApiCollection-Response"))
        {
            httpContext.Response.ContentType = "text/javascript";
            httpContext.Response.StatusCode = 500;
            await httpContext.Response.WriteAsJsonAsync(apiErrorResult, cancellationToken);
        }
        else
        {
            // Reached only when that header is absent: Polly's TimeoutRejectedException and
            // TaskCanceledException both count as a timeout and are answered with 408 in JSON
            // rather than a redirect.
            if (exception is TimeoutRejectedException or TaskCanceledException)
            {
                apiErrorResult.Collection.Error.Message = "The request timed out. Please try again later.";
                apiErrorResult.Collection.Error.Code = 408.ToString();
                httpContext.Response.StatusCode = 408; // Request timed out.

                await httpContext.Response.WriteAsJsonAsync(apiErrorResult, cancellationToken);
                return true;
            }

            // An HttpRequestException that carries a status passes it on; for example, a 404 from
            // a called service redirects with statusCode=404. One with no status, or any other
            // exception, gives 500.
            var statusCode = exception is HttpRequestException httpEx && httpEx.StatusCode != null
                ? (int)httpEx.StatusCode
                : 500; // Internal Server Error

            var messageEncoded = Url.Encode(
                QueryStringHelper.TrimForQuery(exception.Message, maxLength: 512),
                false);
            var exceptionEncoded = Url.Encode(
                QueryStringHelper.TrimForQuery(exception.Message, maxLength: 512),
                false);
            var errorPageUrl = $"/Error?you=false&webClient=true&webApi=false&statusCode={statusCode}&messageEncoded={messageEncoded}&exceptionEncoded={exceptionEncoded}{ErrorPageLayout.BareQuery(httpContext.Request)}";
            httpContext.Response.Redirect(errorPageUrl);
        }

        // Every path returns true, so no later IExceptionHandler runs and the exception handling
        // middleware does not rethrow it.
        return true;
    }

    /// <summary>
    /// Builds a short plain-text report of the Error page's own failure, adding the first error's
    /// message when the Error page URL carried one.
    /// </summary>
    private static async Task WriteErrorPageFailureAsync(HttpContext httpContext, Exception exception, CancellationToken cancellationToken)
    {
        var body = new System.Text.StringBuilder();
        body.AppendLine("The Gallerel Web Client could not show its error page.");
        body.AppendLine();
        body.AppendLine($"Error page failure: {exception.GetType().Name}: {exception.Message}");

        var firstError = FirstError(httpContext.Request);
        if (!string.IsNullOrWhiteSpace(firstError))
        {
            body.AppendLine($"First error: {firstError}");
        }

        body.AppendLine();
        body.AppendLine("See the Web Client diagnostics files for details.");

        httpContext.Response.StatusCode = StatusCodes.Status500InternalServerError;
        httpContext.Response.ContentType = "text/plain; charset=utf-8";
        // no-store keeps this one-off failure text out of caches, and nosniff has the browser
        // treat the body strictly as the declared plain text.
        httpContext.Response.Headers.CacheControl = "no-store";
        httpContext.Response.Headers.XContentTypeOptions = "nosniff";
        await httpContext.Response.WriteAsync(body.ToString(), cancellationToken);
    }

    /// <summary>
    /// Reads the message that the first redirect put on the Error page URL: messageEncoded decoded
    /// when present, otherwise the plain message parameter, which may be empty.
    /// </summary>
    private static string FirstError(HttpRequest request)
    {
        var messageEncoded = request.Query["messageEncoded"].ToString();
        return string.IsNullOrWhiteSpace(messageEncoded) ? request.Query["message"].ToString() : messageEncoded;
    }
}
