using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.Libraries.Authorization.Policies
{
    using Settings = Gallerel.Libraries.Model.Api.v5.Settings;
    /// <summary>
    /// Implements policy
    /// Authorization in asp.net core is controlled with the AuthorizeAttribute attribute and its various parameters.
    /// In its most basic form, applying the [Authorize] attribute to a controller, action, or Razor Page, 
    /// limits access to that component to authenticated users.
    /// 
    /// Source: https://learn.microsoft.com/en-us/aspnet/core/security/authorization/simple
    /// </summary>
    public class IsAdministratorAuthorizationRequirement : IAuthorizationRequirement
    {
    }

    /// <summary>
    /// Handler for IsAdministratorAuthorizationRequirement
    /// </summary>
    public class IsAdministratorAuthorizationHandler : AuthorizationHandler<IsAdministratorAuthorizationRequirement>
    {
        readonly IServiceScopeFactory _serviceScopeFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="IsAdministratorAuthorizationHandler"/> class.
        /// </summary>
        /// <param name="serviceScopeFactory"></param>
        public IsAdministratorAuthorizationHandler(IServiceScopeFactory serviceScopeFactory)
        {
            _serviceScopeFactory = serviceScopeFactory;
        }

        /// <summary>
        /// Makes a decision if authorization is allowed based on a specific requirement.
        /// </summary>
        /// <param name="context">The authorization context.</param>
        /// <param name="requirement">The requirement to evaluate.</param>
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, IsAdministratorAuthorizationRequirement requirement)
        {
            using var scope = _serviceScopeFactory.CreateScope();
            var recipeService = scope.ServiceProvider.GetRequiredService<Settings>();
            var httpContextAccess = scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>();
            var loggerAdmin = scope.ServiceProvider.GetRequiredService<ILogger<IsAdministratorAuthorizationHandler>>();

            var currentUser = recipeService.CurrentUser;

            if (currentUser != null)
            {
                if (currentUser.Roles.Any(r => r.RoleId == 0))
                {
                    context.Succeed(requirement);
                    return Task.CompletedTask;
                }
            }

            // Log error
            loggerAdmin.LogWarning("********************************** IsAdministratorAuthorizationRequirement *********************************************");
            loggerAdmin.LogWarning("IsAdministratorAuthorizationRequirement -- Request Path: {RequestUri}", httpContextAccess.HttpContext.Request.Path);
            loggerAdmin.LogWarning("IsAdministratorAuthorizationRequirement -- Request Host: {RequestUri}", httpContextAccess.HttpContext.Request.Host);
            loggerAdmin.LogError("IsAdministratorAuthorizationRequirement -- IsAuthenticated: {RequestUri}", httpContextAccess.HttpContext?.User.Identity.IsAuthenticated);

            if (context.Resource is AuthorizationFilterContext filterContext)
                filterContext.Result = new RedirectResult("/Error/GlobalError/403");

            return Task.CompletedTask;
        }
    }
}
