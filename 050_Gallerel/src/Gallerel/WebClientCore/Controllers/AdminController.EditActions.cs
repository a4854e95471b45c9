/*
 * Adds two authorized GET edit actions to the admin controller, each passing the route id and the
 * ViewBag to the shared repository service and rendering the returned model in a fixed Admin view;
 * the service decides what to load for a given id.
 */
using System;
using System.Security.Claims;
using System.Security.Permissions;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;

using Newtonsoft.Json;

using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model;
using Gallerel.WebClientCore;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore;
using Gallerel.WebClientCore.Services;

namespace Gallerel.WebClientCore.Controllers
{
    /// <summary>
    /// Admin Controller.
    /// </summary>
    public partial class AdminController : Controller
    {
        /// <summary>
        /// Edits the map.
        /// </summary>
        /// <param name="id">The map identifier.</param>
        /// <returns>An <see cref="ActionResult"/>.</returns>
        [Authorize]
        [HttpGet]
        public async Task<ActionResult> EditMap(int? id)
        {
            // The explicit view path is needed because the action is named EditMap while the view
            // is Map.cshtml, which default lookup would not find; a null id is passed to the
            // service unchanged.
            return View("~/Views/Admin/Map.cshtml", await _repositoryService.EditMap(id, ViewBag));
        }

        /// <summary>
        /// Edits the integration.
        /// </summary>
        /// <param name="id">The integration identifier.</param>
        /// <returns>An <see cref="ActionResult"/>.</returns>
        [Authorize]
        [HttpGet]
        public async Task<ActionResult> EditIntegration(int? id)
        {
            // This follows the same pattern as EditMap: the service can set ViewBag entries before
            // Integration.cshtml renders them.
            return View("~/Views/Admin/Integration.cshtml", await _repositoryService.EditIntegration(id, ViewBag));
        }
    }
}
