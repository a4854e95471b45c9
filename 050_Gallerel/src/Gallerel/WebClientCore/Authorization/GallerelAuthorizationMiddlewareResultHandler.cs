/*
 * Decides what the client gets when authorization fails. Successful results and most failures go
 * to the framework's default handler. A forbidden result whose first failure reason is a JSON
 * AuthErrorDto with status 401 or 403 instead redirects to the Error page, carrying the status and
 * a trimmed, URL-encoded message. For 403, the message names the missing permission object types
 * when there are any.
 */
using Flurl;
using Humanizer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Model.Config.Permissions;
using System.Text;

namespace Gallerel.WebClientCore.Authorization;

public class GallerelAuthorizationMiddlewareResultHandler : IAuthorizationMiddlewareResultHandler
{
    private readonly ILogger<AuthorizationMiddlewareResultHandler> _logger;
    private readonly IHttpContextAccessor _httpContextAccessor;

    /// <summary>
    /// A private instance of the framework handler, used for success and for every case that does
    /// not redirect.
    /// </summary>
    private readonly AuthorizationMiddlewareResultHandler _defaultHandler = new();

    public GallerelAuthorizationMiddlewareResultHandler(ILogger<AuthorizationMiddlewareResultHandler> logger, IHttpContextAccessor httpContextAccessor)
    {
        _logger = logger;
        _httpContextAccessor = httpContextAccessor;
    }

    public async Task HandleAsync(RequestDelegate next, HttpContext context, AuthorizationPolicy policy, PolicyAuthorizationResult authorizeResult)
    {
        // Check if the result is successful
        if (authorizeResult.Succeeded)
        {
            await _defaultHandler.HandleAsync(next, context, policy, authorizeResult);
            return;
        }

        // Only the first failure reason is read; its message is deserialized below as JSON.
        var failReason = authorizeResult.AuthorizationFailure?.FailureReasons.FirstOrDefault()?.Message;

        // Check if the failure is due to forbidden (403)

        if (authorizeResult.Forbidden && authorizeResult.AuthorizationFailure is not null && failReason is not null)
        {
            // Stays empty for status codes other than 401 and 403, which sends the request to the
            // default handler after the error is logged.
            string redirectPath = string.Empty;

            AuthErrorDto? authErrorDto = System.Text.Json.JsonSerializer.Deserialize<AuthErrorDto>(failReason);

            if (authErrorDto is not null)
            {
                switch (authErrorDto.StatusCode)
                {
                    case 401:
                        // Redirect to the Unauthorized page
                        redirectPath = $"/Error?you=true&statusCode={authErrorDto.StatusCode}&messageEncoded={Url.Encode(QueryStringHelper.TrimForQuery(authErrorDto.Message))}&useLayout=false";
                        break;

                    case 403:

                        var errorMessage = authErrorDto.MissingPermissionObjectTypes.Count == 0
                            ? authErrorDto.Message :
                            ErrorAccessLevel(authErrorDto.MissingPermissionObjectTypes);

                        // Redirect to the Access denied page
                        redirectPath = $"/Error?you=true&statusCode={authErrorDto.StatusCode}&messageEncoded={Url.Encode(QueryStringHelper.TrimForQuery(errorMessage))}&useLayout=false";
                        break;
                }
            }

            this._logger.LogError("User is not authorized to access the resource");

            if (!string.IsNullOrWhiteSpace(redirectPath))
            {
                // Redirecting answers the request here; next is not called on this path.
                context.Response.Redirect(redirectPath);
            }
            else
            {
                await _defaultHandler.HandleAsync(next, context, policy, authorizeResult);
            }
        }
        else
        {
            // Default behavior for other cases
            await _defaultHandler.HandleAsync(next, context, policy, authorizeResult);
        }
    }
    /// <summary>
    /// Builds the missing-permission text with Humanizer's list joining. In an English culture, two
    /// types give Access level &lt;strong&gt;X&lt;/strong&gt; and &lt;strong&gt;Y&lt;/strong&gt; is
    /// required, and more types are separated by commas before the final and. The one caller leaves
    /// asHtml at true, so names are wrapped in strong tags.
    /// </summary>
    private static string ErrorAccessLevel(List<PermissionObjectTypes> permissionObjectType, bool asHtml = true)
    {
        StringBuilder sb = new();

        sb.Append("Access level ");

        if (asHtml)
        {
            sb.Append(permissionObjectType.Humanize(a => $"<strong>{a}</strong>"));
        }
        else
        {
            sb.Append(permissionObjectType.Humanize());
        }

        sb.Append(" is required");

        return sb.ToString();
    }
}
