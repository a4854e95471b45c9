/*
 * Defines an empty requirement and the handler that checks it. The handler reads the
 * authentication mode from the current settings on every check. In "OpenId" and "WindowsAuth"
 * modes it succeeds for an authenticated user and fails otherwise. Any other mode neither succeeds
 * nor fails, so the requirement is met only if another handler marks it as met.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;

using Gallerel.Libraries.AspNetCore.SettingsModels;

namespace Gallerel.LogApiCore.Auth;

public class AuthenticatedAuthorizationRequirement : IAuthorizationRequirement
{
}

public class AuthenticatedAuthorizationHandler : AuthorizationHandler<AuthenticatedAuthorizationRequirement>
{
    private readonly IOptionsMonitor<ServicesSettingsModel> _optionsMonitor;

    public AuthenticatedAuthorizationHandler(
        IOptionsMonitor<ServicesSettingsModel> optionsMonitor)
    {
        this._optionsMonitor = optionsMonitor;
    }

    protected override Task HandleRequirementAsync(
        AuthorizationHandlerContext context,
        AuthenticatedAuthorizationRequirement requirement)
    {
        // CurrentValue picks up settings reloaded at runtime, with no restart.
        var settings = this._optionsMonitor.CurrentValue;

        switch (settings.Authenticationtype)
        {
            case "OpenId":
                if (context.User.Identity.IsAuthenticated)
                {
                    context.Succeed(requirement);
                    return Task.CompletedTask;
                }
                else
                {
                    // Fail makes the whole authorization check fail, even if another handler calls
                    // Succeed.
                    context.Fail();
                }

                break;
            case "WindowsAuth":
                if (context.User?.Identity?.IsAuthenticated == true)
                {
                    context.Succeed(requirement);
                }
                else
                {
                    context.Fail();
                }

                break;
            default:
                // Leaves the requirement pending rather than denying it outright.
                break;
        }

        return Task.CompletedTask;
    }
}
