/*
 * Turns any exception that reaches ASP.NET Core's exception-handler middleware into either a
 * redirect to the /Error page or a Collection+JSON error body. Each exception is logged first, and
 * then the first matching case decides the response. An HttpRequestException carrying 426
 * redirects with the error flagged as coming from the web API. A response that already carries the
 * X-ApiCollection-Response header gets a JSON 500. Polly or task timeouts get a JSON 408. A
 * failure while already serving /Error gets JSON instead of another redirect, and every other
 * failure redirects with the error flagged as coming from the web client.
 */
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Flurl;
using Gallerel.Libraries.AspNetCore.Helpers;
using Microsoft.Extensions.Logging;

namespace Gallerel.WebClientCore.Infrastructure
{
    /// <summary>
    /// Every path through TryHandleAsync returns true, so the middleware treats each exception as
    /// handled and consults no later IExceptionHandler.
    /// </summary>
    internal sealed class GlobalExceptionHandler : IExceptionHandler
    {
        private readonly ILogger<GlobalExceptionHandler> _logger;

        public GlobalExceptionHandler(ILogger<GlobalExceptionHandler> logger)
        {
            _logger = logger;
        }

        public async ValueTask<bool> TryHandleAsync(HttpContext httpContext, Exception exception, CancellationToken cancellationToken)
        {
            // Logging runs before any branch, so each exception is recorded once even when the
            // response is only a redirect.
            _logger.LogError(exception, "WebClient_GlobalExceptionHandler: Exception occurred: {Message}", exception.Message);

            // StatusCode on HttpRequestException is nullable; only an exception that explicitly
            // carries 426 takes this branch, before the JSON envelope below is built.
            if (exception is HttpRequestException httpEx && httpEx.StatusCode == HttpStatusCode.UpgradeRequired)
            {
                var statusCode = 426;
                // TrimForQuery caps the message at 512 before URL encoding, which keeps the
                // redirect query string bounded for long exception messages.
                var encodedMessage = Url.Encode(QueryStringHelper.TrimForQuery(exception.Message, 512), false);
                var encodedException = Url.Encode(QueryStringHelper.TrimForQuery(exception.Message, 512), false);

                // The flags mark the web API rather than the web client as the failing side.
                var url = $"/Error?you=false&webClient=false&webApi=true&statusCode={statusCode}&messageEncoded={encodedMessage}&exceptionEncoded={encodedException}&useLayout=false";

                // Redirect only sets the status and Location header; no body is written on this
                // path.
                httpContext.Response.Redirect(url);

                return true;
            }

            // One envelope serves every JSON branch below; its default code 500 and message are
            // overwritten only in the timeout branch.
            var response = new ApiCollection
            {
                Collection = new Collection
                {
                    Version = "7.0",
                    Href = httpContext.GetRequestUri(),
                    Items = [],
                    Error = new Error
                    {
                        Code = "500",
                        Title = "Unhandled Exception",
                        Message = $"Please review the Web Client diagnostics files for more information."
                    }
                }
            };

            // Check if the request is an API request.
            if (httpContext.Response.Headers.ContainsKey("X-ApiCollection-Response"))
            {
                httpContext.Response.ContentType = "text/javascript";
                httpContext.Response.StatusCode = 500;

                // Written with status 500 regardless of the exception type, because API callers
                // are told to inspect diagnostics rather than given the cause.
                await httpContext.Response.WriteAsJsonAsync(response, cancellationToken);
            }
            else
            {
                // Polly's TimeoutRejectedException uses a special status code.
                if (exception is Polly.Timeout.TimeoutRejectedException or TaskCanceledException)
                {
                    // Code and message are replaced on the shared envelope, so the JSON body and
                    // the HTTP status both report 408.
                    response.Collection.Error.Message = "The request timed out. Please try again later.";
                    response.Collection.Error.Code = "408";

                    httpContext.Response.StatusCode = 408; // 200 fungerar ej längre med .NET 9.0
                    await httpContext.Response.WriteAsJsonAsync(response, cancellationToken);
                    return true;
                }

                // An HttpRequestException with StatusCode 404 yields 404; one with no status code,
                // or any other exception type, yields 500.
                var statusCode = exception is HttpRequestException httpRequestException && httpRequestException.StatusCode.HasValue
                ? (int)httpRequestException.StatusCode.Value
                : (int)HttpStatusCode.InternalServerError;

                var encodedMessage = Url.Encode(QueryStringHelper.TrimForQuery(exception.Message, 512), false);
                var encodedException = Url.Encode(QueryStringHelper.TrimForQuery(exception.Message, 512), false);

                // Unlike the 426 branch, these flags mark the web client as the failing side.
                var url = $"/Error?you=false&webClient=true&webApi=false&statusCode={statusCode}&messageEncoded={encodedMessage}&exceptionEncoded={encodedException}&useLayout=false";

                // StartsWithSegments matches "/Error" and "/Error/..." but not "/Errors", and it
                // ignores case by default. Writing JSON here keeps a failing error page from
                // redirecting to itself in a loop. The HTTP status is the derived one, while the
                // body still says 500.
                if (httpContext.Request.Path.StartsWithSegments("/Error"))
                {
                    httpContext.Response.StatusCode = statusCode;
                    await httpContext.Response.WriteAsJsonAsync(response, cancellationToken);
                    return true;
                }

                // Reached for every non-API, non-timeout failure outside /Error.
                httpContext.Response.Redirect(url);
            }

            return true;
        }
    }
}
