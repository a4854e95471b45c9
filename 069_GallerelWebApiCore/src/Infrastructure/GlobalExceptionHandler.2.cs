/*
 * Turns any exception that reaches the ASP.NET Core exception handler into a collection+json error
 * document. Every exception is logged first. A ProductKeyInvalidException becomes a 426 response
 * carrying its own message, and anything else becomes a 500 with a fixed message that keeps the
 * exception details out of the response. Returning true in both branches marks the exception as
 * handled, so no later IExceptionHandler is tried.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebAPICore.Exceptions;

namespace Gallerel.WebAPICore.Infrastructure;

/// <summary>
/// Global exception handler that returns JSON collection+json formatted responses.
/// </summary>
internal sealed class GlobalExceptionHandler : IExceptionHandler
{
    private readonly ILogger<GlobalExceptionHandler> _logger;

    public GlobalExceptionHandler(ILogger<GlobalExceptionHandler> logger)
    {
        _logger = logger;
    }

    public async ValueTask<bool> TryHandleAsync(
        HttpContext httpContext,
        Exception exception,
        CancellationToken cancellationToken)
    {
        _logger.LogError(exception, "GlobalExceptionHandler: Exception occurred: {Message}", exception.Message);

        // Status, content type and the X-ApiCollection-Response header are set before the body is
        // written, because response headers can no longer change once writing starts.
        if (exception is ProductKeyInvalidException productKeyException)
        {
            httpContext.Response.ContentType = "text/javascript";
            httpContext.Response.StatusCode = (int)StatusCodes.Status426UpgradeRequired;

            // The header is appended only when it is absent, so a value set earlier in the
            // pipeline is kept rather than duplicated.
            if (!httpContext.Response.Headers.ContainsKey("X-ApiCollection-Response"))
            {
                httpContext.Response.Headers.Append("X-ApiCollection-Response", "true");
            }

            // Href is the current request URI, so the client can tie the error to the call that
            // failed.
            var result = new ApiCollection
            {
                Collection = new Collection
                {
                    Version = "7.0",
                    Href = httpContext.GetRequestUri(),
                    Error = new Error
                    {
                        Code = ((int)StatusCodes.Status426UpgradeRequired).ToString(),
                        Title = "Invalid Product Key",
                        Message = productKeyException.Message
                    }
                }
            };

            await httpContext.Response.WriteAsJsonAsync(result, cancellationToken);
            return true;
        }

        // Unlike the 426 branch, this document includes an empty Items list, and its Code is the
        // status constant formatted as "500".
        var responseError = new ApiCollection
        {
            Collection = new Collection
            {
                Version = "7.0",
                Href = httpContext.GetRequestUri(),
                Items = new List<Item>(),
                Error = new Error
                {
                    Code = StatusCodes.Status500InternalServerError.ToString(),
                    Title = "Unhandled Exception",
                    Message = "Please review the Web Api diagnostics files for more information."
                }
            }
        };

        httpContext.Response.ContentType = "text/javascript";
        httpContext.Response.StatusCode = StatusCodes.Status500InternalServerError;

        if (!httpContext.Response.Headers.ContainsKey("X-ApiCollection-Response"))
        {
            httpContext.Response.Headers.Append("X-ApiCollection-Response", "true");
        }

        await httpContext.Response.WriteAsJsonAsync(responseError, cancellationToken);
        return true;
    }
}
