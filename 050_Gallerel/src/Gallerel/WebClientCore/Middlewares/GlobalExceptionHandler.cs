/*
 * Turns any unhandled exception in the web client into either a redirect to the /Error page or a
 * JSON error collection. TryHandleAsync logs the exception first, then tests cases in a fixed
 * order: a 426 from the Web API redirects with webApi=true; requests carrying the
 * X-ApiCollection-Response header get a 500 JSON body; Polly timeouts or task cancellations get a
 * 408 JSON body; anything else redirects with webClient=true. Every branch returns true, so
 * ASP.NET Core treats the exception as handled and runs no later handler.
 */
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Polly.Timeout;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Middlewares
{
    sealed class GlobalExceptionHandler(Microsoft.Extensions.Logging.ILogger<GlobalExceptionHandler> logger) : IExceptionHandler
    {
        private readonly ILogger<GlobalExceptionHandler> _logger = logger;

        public async ValueTask<bool> TryHandleAsync(HttpContext httpContext, Exception exception, CancellationToken cancellationToken)
        {
            // Logging happens before any branch, so every exception is recorded, whether it ends
            // in a redirect or in a JSON body.
            _logger.LogError(exception, "WebClient_GlobalExceptionHandler: Exception occurred: {Message}", exception.Message);

            // IF WebApi returns 426 Upgrade Required, we need to redirect to the error page to provide guidance on how to update the WebClient.
            if (exception is HttpRequestException { StatusCode: HttpStatusCode.UpgradeRequired })
            {
                const int statusCode = (int)HttpStatusCode.UpgradeRequired;

                var redirectUrl = $"/Error?you=false&webClient=false&webApi=true&statusCode={statusCode}&message={Uri.EscapeDataString(exception.Message ?? string.Empty)}&Url={Uri.EscapeDataString(httpContext.GetRequestUriString() ?? string.Empty)}&Method={httpContext.Request.Method}&useLayout=false";

                // Redirect sends a 302 with a Location header, so the error page is rendered by
                // the browser's follow-up request rather than by this one.
                httpContext.Response.Redirect(redirectUrl);

                return true;
            }

            // The model is built once, before the branches, so the header branch sends it
            // unchanged with code "500" and the timeout branch overwrites its code and message,
            // turning "500" into "408".
            ApiCollection model = new()
            {
                Collection = new Collection
                {
                    Version = "7.0",
                    Href = httpContext.GetRequestUri(),
                    Items = [],
                    Error = new Error
                    {
                        Code = ((int)HttpStatusCode.InternalServerError).ToString(),
                        Title = "Unhandled Exception",
                        Message = "Please review the Web Client diagnostics files for more information."
                    }
                }
            };

            // If the request is for an API (e.g., it has a specific header), we can return a JSON response.
            if (httpContext.Request.Headers.ContainsKey("X-ApiCollection-Response"))
            {
                httpContext.Response.ContentType = "text/javascript";
                httpContext.Response.StatusCode = (int)HttpStatusCode.InternalServerError;

                await httpContext.Response.WriteAsJsonAsync(model, cancellationToken);

                return true;
            }

            // The header check runs first, so a timed-out request that carries the header still
            // gets the 500 JSON body, never this 408 one.
            if (exception is TimeoutRejectedException || exception is TaskCanceledException)
            {
                model.Collection.Error.Message = "The request timed out. Please try again later.";
                model.Collection.Error.Code = ((int)HttpStatusCode.RequestTimeout).ToString();
                httpContext.Response.StatusCode = (int)HttpStatusCode.RequestTimeout;

                await httpContext.Response.WriteAsJsonAsync(model, cancellationToken);

                return true;
            }                

            // For regular web requests, we can redirect to an error page.
            int statusCodeInt = exception is HttpRequestException httpEx && httpEx.StatusCode.HasValue
                ? (int)httpEx.StatusCode.Value
                : (int)HttpStatusCode.InternalServerError;

            // statusCode comes from the HttpRequestException when it has one, so a 404 from the
            // API yields statusCode=404, and any other exception yields 500. Message and Url are
            // escaped so that characters such as & or spaces cannot split the query string.
            var url = $"/Error?you=false&webClient=true&webApi=false&statusCode={statusCodeInt}&message={Uri.EscapeDataString(exception.Message ?? string.Empty)}&Url={Uri.EscapeDataString(httpContext.GetRequestUriString() ?? string.Empty)}&Method={httpContext.Request.Method}&useLayout=false";

            httpContext.Response.Redirect(url);

            return true;
        }
    }
}
