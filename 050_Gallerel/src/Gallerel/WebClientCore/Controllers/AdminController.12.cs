/*
 * Serves the admin edit pages. Each action asks the shared _repositoryService for a
 * RepositoryItemViewModel, passing ViewBag so the service can add view data, then renders a view
 * under ~/Views/Admin by its full path. Endpoint also works out the related resource, category and
 * application ids and puts them in ViewBag for its view.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.AspNetCore.Hubs;
using Gallerel.Libraries.Authorization.Extensions;
using Gallerel.Libraries.Extensions;
using Gallerel.Model;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Services;

using static Gallerel.Libraries.Authorization.UserClaims;

#pragma warning disable IDE0060

namespace Gallerel.WebClientCore.Controllers
{
    public partial class AdminController : Controller
    {
        public async Task<Microsoft.AspNetCore.Mvc.ActionResult> Service(int? id, bool showRelations)
        {
            var repositoryItemViewModel = await _repositoryService.EditServiceAsync(id, showRelations, ViewBag);

            // The view is named by its full path rather than found by action-name convention.
            return View("~/Views/Admin/Service.cshtml", repositoryItemViewModel);
        }

        public async Task<Microsoft.AspNetCore.Mvc.ActionResult> Environment(int? id, bool showRelations)
        {
            var repositoryItemViewModel = await _repositoryService.EditEnvironmentAsync(id, showRelations, ViewBag);

            return View("~/Views/Admin/Environment.cshtml", repositoryItemViewModel);
        }

        public async Task<Microsoft.AspNetCore.Mvc.ActionResult> Endpoint(int? id, int? resourceId, int? categoryId, int? applicationId)
        {
            // The item is loaded before the ids are resolved, because the fallbacks below read its
            // dependent fields.
            RepositoryItemViewModel repositoryItemViewModel = await _repositoryService.EditEndpoint(id, resourceId, categoryId, applicationId, ViewBag);

#pragma warning disable IDE0040 // Add accessibility modifiers
            // An id supplied in the request wins, and the loaded item's value is used only when
            // the request's id is null. For example, resourceId null with
            // DependentObjectResourceId 7 gives ViewBag.ResourceId 7.
            if (resourceId == null)
                resourceId = repositoryItemViewModel.DependentObjectResourceId;

            ViewBag.ResourceId = resourceId;

            if (categoryId == null)
                categoryId = repositoryItemViewModel.DependentCategoryId;

            ViewBag.CategoryId = categoryId;

            if (applicationId == null)
                applicationId = repositoryItemViewModel.DependentObjectApplicationId;

            ViewBag.ApplicationId = applicationId;
#pragma warning restore IDE0040 // Add accessibility modifiers

            return View("~/Views/Admin/Endpoint.cshtml", repositoryItemViewModel);
        }

        public async Task<Microsoft.AspNetCore.Mvc.ActionResult> MessageType(int? id, int? resourceId, int? categoryId, int? applicationId)
        {
            // Only id and ViewBag are passed to the service here.
            var repositoryItemViewModel = await _repositoryService.EditMessageType(id, ViewBag);

            return View("~/Views/Admin/MessageType.cshtml", repositoryItemViewModel);
        }
    }
}
