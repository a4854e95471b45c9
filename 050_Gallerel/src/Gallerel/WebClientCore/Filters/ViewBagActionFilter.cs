/*
 * Fills the ViewBag of each MVC action before it runs. It sets feature flags read from the web
 * API's system parameters, plus user and environment data from the scoped settings. Flags are
 * loaded only for controllers other than Error, while the user and environment values are set for
 * all of them. Everything is written before next() so the action and its views can read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LazyCache;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.WebClientCore.Helpers;

namespace Gallerel.WebClientCore.Filters;

public class ViewBagActionFilter : ActionFilterAttribute
{
    public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var cache = context.HttpContext.RequestServices.GetService<IAppCache>();
        var settings = context.HttpContext.RequestServices.GetService<ScopedSettings>().Settings;
        var controller = context.Controller as Controller;

        // Set ViewBag properties that we want to use in all views
        if (controller?.ControllerContext.ActionDescriptor.ControllerName != "Error")
        {
            var getDataService = context.HttpContext.RequestServices.GetService<GetDataService>();

            // Display Contracts (or Agreements)
            var key = "api/systemParameters/UseContracts";
            // UseContracts and DisableCustomFields are fetched from the API on every request; only
            // UseActiveDirectoryGroups below goes through the cache.
            var useContractsModel = await getDataService.GetDataInApiCollection(key);
            var useContracts = useContractsModel.ToBolean();

            // Disable CustomFields (free text with simple validations)
            key = "api/systemParameters/DisableCustomFields";
            var disableCustomFieldsModel = await getDataService.GetDataInApiCollection(key);
            var disableCustomFields = disableCustomFieldsModel.ToBolean();

            // Use Active Directory Groups
            key = "api/systemParameters/UseActiveDirectoryGroups";
            // Cached for 15 minutes with the API path as key, so a change to this parameter can
            // take up to that long to show.
            controller.ViewBag.UseActiveDirectoryGroups = await cache.GetOrAdd(key, async () =>
            {
                var returnValue = await getDataService.GetDataInApiCollection(key);
                return returnValue.ToBolean();
            }, TimeSpan.FromMinutes(15));

            key = "api/settings/ActiveParts";
            controller.ViewBag.ActiveParts = GallerelFeaturesHelper.Get(cache, getDataService);
            controller.ViewBag.UseContracts = useContracts;
            controller.ViewBag.DisableCustomFields = disableCustomFields;

            // AI featur flags for main MCP chat and diagram agent.
            key = "api/systemParameters/AI";
            var enableMcpChat = false;
            var enableDiagramAiAssistance = false;
            var enableAiForBizTalk = false;
            try
            {
                var aiSettingsCollection = await getDataService.GetDataInApiCollection(key);
                // Only the first item's Data is parsed. An empty collection or a null Parse result
                // leaves all three AI flags false, and so does any exception, which the catch
                // below swallows.
                if (aiSettingsCollection?.Collection?.Items?.Count > 0 &&
                    Libraries.Model.Config.SystemParameters.AiSettings.Parse(aiSettingsCollection.Collection.Items[0].Data?.ToString()) is { } aiSettings)
                {
                    var aiFlags = aiSettings.Flags;
                    enableMcpChat = aiFlags.EnableMcpChat;
                    enableDiagramAiAssistance = aiFlags.EnableDiagramAiAssistance;
                    enableAiForBizTalk = aiFlags.EnableAiForBizTalk;
                }
            }
            catch
            {
                // Keep the default disabled state when AI settings cannot be read.
            }

            controller.ViewBag.EnableMcpChat = enableMcpChat;
            controller.ViewBag.EnableDiagramAiAssistance = enableDiagramAiAssistance;
            controller.ViewBag.EnableAiForBizTalk = enableAiForBizTalk;
        }
        // When there are no settings, a placeholder uses the identity name as the user, with no
        // roles and no permissions. The lookups below then still work, and
        // currentUserIsAdministrator comes out false.
        if (settings == null)
        {
            settings = new Libraries.Model.Api.v5.Settings
            {
                CurrentUser = new Libraries.Model.Config.User { DomainUserName = context.HttpContext.User.Identity.Name, Roles = new List<Libraries.Model.Config.Role>() },
                CustomerName = "UnKnown",
                Environment = "UnKnown",
                EnvironmentColor = "UnKnown",
                UserPermissions = new List<Libraries.Model.Config.Permission>()
            };
        }
        controller.ViewBag.UserPermissions = settings.UserPermissions;
        controller.ViewBag.currentUser = settings.CurrentUser;
        // A user counts as an administrator when any of their roles has RoleId 0.
        controller.ViewBag.currentUserIsAdministrator = settings.CurrentUser.Roles.Any(r => r.RoleId == 0);
        controller.ViewBag.customerName = settings.CustomerName;
        controller.ViewBag.environmentName = settings.Environment;
        controller.ViewBag.environmentColor = settings.EnvironmentColor;

        // Called only after every ViewBag value is set, so the action and its view see them.
        await next();
    }
}
