/*
 * Turns any unhandled exception in the ASP.NET Core pipeline into a logged JSON error reply in a
 * collection format. An invalid product key gets status 426 with its own message passed to the
 * client. Every other exception gets status 500 with a fixed message that points to the
 * diagnostics files, which keeps the exception text out of the reply. Both paths mark the reply
 * with the X-ApiCollection-Response header and return true, which tells ASP.NET Core the exception
 * is handled so no later handler runs.
 */
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Exceptions;

namespace Gallerel.WebAPICore.Infrastructure
{
    internal sealed class GlobalExceptionHandler : IExceptionHandler
    {
        private readonly ILogger<GlobalExceptionHandler> _logger;

        public GlobalExceptionHandler(ILogger<GlobalExceptionHandler> logger)
        {
            _logger = logger;
        }

        public async ValueTask<bool> TryHandleAsync(HttpContext httpContext, Exception exception, CancellationToken cancellationToken)
        {
            // Logging happens before either branch, so every exception reaches the log with its
            // stack trace, including the product key case.
            _logger.LogError(exception, "GlobalExceptionHandler: Exception occurred: {Message}", exception.Message);

            if (exception is ProductKeyInvalidException productKeyInvalidException)
            {
                httpContext.Response.ContentType = "text/javascript";
                // 426 is the HTTP Upgrade Required status. It is set before the body is written,
                // because the status and headers cannot change once the response has started.
                httpContext.Response.StatusCode = 426;

                // The check stops the header from being appended a second time if an earlier step
                // already added it.
                if (!httpContext.Response.Headers.ContainsKey("X-ApiCollection-Response"))
                {
                    httpContext.Response.Headers.Append("X-ApiCollection-Response", "true");
                }

                // The exception's own message is exposed only in this branch.
                var productKeyApiColletionResponse = new ApiCollection()
                {
                    Collection = new Collection()
                    {
                        Version = "7.0",
                        Href = httpContext.GetRequestUri(),
                        Error = new Error()
                        {
                            Code = 426.ToString(),
                            Title = "Invalid Product Key",
                            Message = productKeyInvalidException.Message
                        }
                    }
                };

                await httpContext.Response.WriteAsJsonAsync(productKeyApiColletionResponse, cancellationToken);

                return true;
            }

            // Unlike the product key reply, this body includes an empty Items list alongside the
            // error.
            var apiCollectionErrorResponse = new ApiCollection()
            {
                Collection = new Collection()
                {
                    Version = "7.0",
                    Href = httpContext.GetRequestUri(),
                    Items = new List<Item>(),
                    Error = new Error()
                    {
                        Code = 500.ToString(),
                        Title = "Unhandled Exception",
                        Message = "Please review the Web Api diagnostics files for more information."
                    }
                }
            };

            httpContext.Response.ContentType = "text/javascript";
            httpContext.Response.StatusCode = 500;

            if (!httpContext.Response.Headers.ContainsKey("X-ApiCollection-Response"))
            {
                httpContext.Response.Headers.Append("X-ApiCollection-Response", "true");
            }

            // WriteAsJsonAsync serializes with System.Text.Json, so the Newtonsoft settings from
            // WebApiJson do not shape this body.
            await httpContext.Response.WriteAsJsonAsync(apiCollectionErrorResponse, cancellationToken);

            return true;
        }
    }
}
