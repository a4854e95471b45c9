/*
 * An MVC action filter that fills the controller's ViewBag with values the shared layout reads
 * before each action runs. When scoped settings resolve, it fetches system flags through the data
 * service, caching one of them for 15 minutes. It also stores the active parts, filtered
 * permissions and a reduced copy of the current user. When settings are missing, it writes
 * placeholder defaults built from the request identity. It then awaits next so the action
 * proceeds.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace Gallerel.WebClientCore.Filters
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using LazyCache;

    using Gallerel.Libraries.AspNetCore.Helpers;
    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.Libraries.Authorization.Services;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.WebClientCore.Helpers;
    using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

    public class PluginViewBagActionFilter : ActionFilterAttribute
    {
        /// <summary>
        /// On Action Executing
        /// </summary>
        public override async Task OnActionExecutionAsync(
            ActionExecutingContext context,
            ActionExecutionDelegate next)
        {
            // GetService returns null for unregistered services, so each service is null-checked
            // below instead of throwing.
            IAppCache cache = context.HttpContext.RequestServices.GetService<IAppCache>();

            ScopedSettings scopedSettings = context.HttpContext.RequestServices.GetService<ScopedSettings>();
            var settings = scopedSettings?.Settings;

            if (settings != null && context.Controller is Controller controller)
            {
                GetDataService getDataService = context.HttpContext.RequestServices.GetService<GetDataService>();
                // If either service is missing, the flag and ActiveParts entries stay unset, but
                // the user and environment entries below are still written.
                if (getDataService != null && cache != null)
                {
                    // These two flags are fetched one after another on every request without
                    // caching. Comparing to true makes a null collection count as false.
                    ApiCollection? applicationContractsCollection = await getDataService.GetDataInApiCollection(
                        "api/systemParameters/UseContracts");
                    bool useContracts = applicationContractsCollection?.ToBolean() == true;

                    ApiCollection? disableCustomFieldsCollection = await getDataService.GetDataInApiCollection(
                        "api/systemParameters/DisableCustomFields");
                    bool disableCustomFields = disableCustomFieldsCollection?.ToBolean() == true;

                    // The same string serves as both the API path and the cache key. GetOrAdd only
                    // runs the fetch on a miss.
                    string cacheKey = "api/systemParameters/UseActiveDirectoryGroups";
                    controller.ViewBag.UseActiveDirectoryGroups = await cache.GetOrAdd(
                        cacheKey,
                        async () =>
                        {
                            ApiCollection? collection = await getDataService.GetDataInApiCollection(cacheKey);
                            return collection?.ToBolean() == true;
                        },
                        TimeSpan.FromMinutes(15));

                    controller.ViewBag.ActiveParts = GallerelFeaturesHelper.Get(cache, getDataService);
                    controller.ViewBag.UseContracts = useContracts;
                    controller.ViewBag.DisableCustomFields = disableCustomFields;
                }

                // Only the user id and domain name are copied, with empty roles. The administrator
                // flag is forced to false whatever the settings hold.
                controller.ViewBag.UserPermissions = PluginSecurityHelper.FilterPermissionsForPluginContext(settings.UserPermissions);
                controller.ViewBag.currentUser = new User
                {
                    UserId = settings.CurrentUser.UserId,
                    DomainUserName = settings.CurrentUser.DomainUserName,
                    Roles = new List<Role>(),
                };
                controller.ViewBag.currentUserIsAdministrator = false;
                controller.ViewBag.customerName = settings.CustomerName;
                controller.ViewBag.environmentName = settings.Environment;
                controller.ViewBag.environmentColor = settings.EnvironmentColor;
            }
            else if (context.Controller is Controller fallbackController)
            {
                // Always apply default values so the layout never hits a null ViewBag property.
                fallbackController.ViewBag.UserPermissions = new List<Permission>();
                // The name falls back to "Unknown" when the identity has no name. The #808080
                // colour is a neutral grey.
                fallbackController.ViewBag.currentUser = new User
                {
                    DomainUserName = context.HttpContext.User.Identity?.Name ?? "Unknown",
                    Roles = new List<Role>(),
                };
                fallbackController.ViewBag.currentUserIsAdministrator = false;
                fallbackController.ViewBag.customerName = "Unknown";
                fallbackController.ViewBag.environmentName = "Unknown";
                fallbackController.ViewBag.environmentColor = "#808080";
            }

            // Runs after the ViewBag is populated so the action and its view see these values.
            // Nothing is done after the action.
            await next();
        }
    }
}
