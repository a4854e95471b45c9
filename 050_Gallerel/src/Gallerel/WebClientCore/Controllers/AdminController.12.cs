using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Model;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Services;

using static Gallerel.WebClientCore.Authorization.UserRoleOption;

#pragma warning disable IDE0060

namespace Gallerel.WebClientCore.Controllers
{
    public partial class AdminController : Controller
    {
        public async Task<Microsoft.AspNetCore.Mvc.ActionResult> Service(int? id, bool showRelations)
        {
            // ViewBag is passed in so the service can add lookup data for the view.
            var repositoryItemViewModel = await _repositoryService.EditServiceAsync(id, showRelations, ViewBag);

            return View("~/Views/Admin/Service.cshtml", repositoryItemViewModel);
        }



        /// <summary>
        /// The resource, category and application ids are accepted but not passed on; only id
        /// reaches EditMessageType.
        /// </summary>
        public async Task<Microsoft.AspNetCore.Mvc.ActionResult> MessageType(int? id, int? resourceId, int? categoryId, int? applicationId)
        {
            var repositoryItemViewModel = await _repositoryService.EditMessageType(id, ViewBag);

            return View("~/Views/Admin/MessageType.cshtml", repositoryItemViewModel);
        }
    }
}
