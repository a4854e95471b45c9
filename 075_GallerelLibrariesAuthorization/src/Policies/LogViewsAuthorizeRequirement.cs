using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using System.Threading.Tasks;

namespace Gallerel.Libraries.Authorization.Policies
{
    using Settings = Gallerel.Libraries.Model.Api.v5.Settings;
    /// <summary>
    /// In Policy-based authorization, a policy consists of one or more requirements registered as part of the authorization service configuration. Policy-based roles checks are declarative. The developer adds policies to pages, actions, controllers, etc., controlling when that flavor of authorization should be evaluated.
    /// 
    /// Source: https://learn.microsoft.com/en-us/aspnet/core/security/authorization/policies
    /// </summary>
    public class LogViewsAuthorizeRequirement : IAuthorizationRequirement
    {
    }

    /// <summary>
    /// Handler for LogViewsAuthorizeRequirement
    /// </summary>
    public class LogViewsAuthorizationHandler : AuthorizationHandler<LogViewsAuthorizeRequirement>
    {
        readonly IServiceScopeFactory _serviceScopeFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogViewsAuthorizationHandler"/> class.
        /// </summary>
        /// <param name="serviceScopeFactory"></param>
        public LogViewsAuthorizationHandler(IServiceScopeFactory serviceScopeFactory)
        {
            _serviceScopeFactory = serviceScopeFactory;
        }

        /// <summary>
        /// Makes a decision if authorization is allowed based on a specific requirement.
        /// </summary>
        /// <param name="context">The authorization context.</param>
        /// <param name="requirement">The requirement to evaluate.</param>
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, LogViewsAuthorizeRequirement requirement)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var recipeService = scope.ServiceProvider.GetRequiredService<Settings>();

            if (Permission.IsPermitted(recipeService.UserPermissions, PermissionObjectTypes.ManageLogViews))
                context.Succeed(requirement);

            return Task.CompletedTask;
        }
    }
}
