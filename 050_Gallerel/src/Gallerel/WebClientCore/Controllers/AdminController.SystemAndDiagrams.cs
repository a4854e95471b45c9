/*
 * Admin-only MVC pages for system settings, log databases and agents, user notifications, BPMs,
 * domains, maps and C4 diagrams. Most actions just render a view, putting route ids or seed JSON
 * into ViewBag for the page to load its own data. BPM, Domain and Map hand ViewBag to the
 * repository service, which builds the model. C4DiagramDesign is the only action here that calls
 * the backend API before rendering, and it falls back to a 404 partial. Three C4 actions share one
 * redirect helper, told apart by a boolean flag.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models.Error;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Extensions;
using System.Collections.Generic;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Authorization;
using Gallerel.WebClientCore.Helpers;
using Gallerel.Libraries.Model;
using Microsoft.AspNetCore.Http;
using Gallerel.WebClientCore.Services;
using Newtonsoft.Json;

namespace Gallerel.WebClientCore.Controllers
{
    public partial class AdminController : Controller
    {
        /// <summary>
        /// Every action in this file carries this policy, named after the enum member, so all of
        /// them are gated to administrators.
        /// </summary>
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult LogDatabase(int? id)
        {
            ViewBag.Id = id;

            // View(string) treats the text as a view name, so a present id selects the "Edit Log
            // Database" view and a null id selects "Add Log Database".
            return View(id.HasValue ? "Edit Log Database" : "Add Log Database");
        }

        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult LogDatabases()
        {
            return View();
        }

        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult LogDatabasesUpdateGuide()
        {
            return View();
        }

        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult DownloadAgents()
        {
            return View();
        }

        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        [Route("Admin/SystemParameter/{key}")]
        public ActionResult SystemParameter(string key)
        {
            ViewBag.Key = key;

            return View();
        }

        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult SystemParameters()
        {
            return View();
        }

        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult AiSettings()
        {
            return View();
        }

        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        [Route("Admin/ManageLicense")]
        public ActionResult ManageLicense()
        {
            return View();
        }


        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult UserNotification(int? id)
        {
            // On the add path id is null, so the view receives a null Id.
            ViewBag.Id = id;

            // Seeds the add form as JSON. EndDate is the end of the current year, so it lands
            // on or after today; StartDate is today and the notice starts INACTIVE.
            ViewBag.UserNotificationModel = JsonConvert.SerializeObject(new UserNotification()
            {
                Title = "",
                Content = "",
                StartDate = DateTime.Today,
                EndDate = DateTimes.EndOf(DateTime.Today, DateTimes.Unit.Year),
                Status = UserNotificationStatus.INACTIVE,
                IsPromoted = false,
                IsGlobal = false,
            });

            // The id goes in as the model, boxed from int?, which is null when adding; it is not
            // read as a view name.
            return View(id);
        }

        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult UserNotifications()
        {
            return View();
        }

        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult LogAgents()
        {
            return View();
        }

        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult LogAgent(int? id)
        {
            // Seeds the form with an empty agent serialized to JSON; LogAgentValueId starts at 0.
            ViewBag.LogAgentModel = JsonConvert.SerializeObject(new LogAgent()
            {
                Name = "",
                LogAgentValueId = 0,
                Description = "",
                WebSite = ""
            });

            // ViewBag.Id is assigned only when editing, so on the add path the view sees no Id at
            // all.
            if (id != null)
            {
                ViewBag.Id = id;
            }

            // The cast to object makes the title string the model, not a view name, so the default
            // LogAgent view renders with "Edit Log Agent" or "Add Log Agent" as its model.
            return View((object)(id.HasValue ? "Edit Log Agent" : "Add Log Agent"));
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult Maps()
        {
            // The explicit path pins the view file rather than resolving it from the action name.
            return View("~/Views/Admin/Maps.cshtml");
        }


        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult BPMs()
        {
            return View();
        }

        // A BPM's, a Domain's and a Map's edit pages (/Admin/BPM/N, /Admin/Domain/N, /Admin/Map/N, their lists' edit links)
        // with the model the repository's editor gives them (RepositoryController.Edit); the first commit's actions
        // (AdminController.6.2.cs) do not compile yet.
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public async Task<ActionResult> BPM(int? id) => View(await _repositoryService.EditBPM(id, ViewBag));

        /// <summary>
        /// Like BPM, the awaited service call receives ViewBag and may fill it, and its result
        /// becomes the model.
        /// </summary>
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public async Task<ActionResult> Domain(int? id) => View(await _repositoryService.EditDomain(id, ViewBag));

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public async Task<ActionResult> Map(int? id) => View(await _repositoryService.EditMap(id, ViewBag));



        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult Domains()
        {
            return View();
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult C4DiagramSets() => View("~/Views/Admin/C4DiagramSets.cshtml");

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult C4DiagramSetDetail(int id)
        {
            // Only the set id is passed on; the page loads the set's contents itself.
            ViewBag.C4DiagramSetId = id;
            return View("~/Views/Admin/C4DiagramSetDetail.cshtml");
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public async Task<ActionResult> C4DiagramDetail(int setId, int id)
        {
            ViewBag.C4DiagramSetId = setId;
            ViewBag.C4DiagramId = id;

            // Fixed at true; the administrator policy on the action is the only gate applied here.
            var isPermittedModify = true;

            // The detail page hides creation ("false") and shows modification ("true").
            var model = new RepositoryItemViewModel("C4 Diagram")
            {
                PermittedCreateOrModify = new PermittedCreateOrModify()
                {
                    IsPermittedCreate = false,
                    IsPermittedModify = isPermittedModify,
                    NgShowCreate = "false", // Programatic switch UI/UX
                    NgShowModify = "true" // Programatic switch UI/UX
                }
            };

            return View("~/Views/Admin/C4DiagramDetail.cshtml", model);
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult C4Diagrams() => View("~/Views/Admin/C4Diagrams.cshtml");

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public async Task<ActionResult> C4DiagramDesign(int setId, int id)
        {
            // Introduce this early so it can be sent down to the404 page.
            // Navivation Data.PartialData.C4Diagrams.Breadcrumb
            ViewBag.C4DiagramSetId = setId;
            ViewBag.C4DiagramId = id;

            try
            {
                // includeRestricted=true asks the API to include restricted diagrams in the
                // lookup.
                var url = $"api/C4Diagrams/{id}?includeRestricted=true";

                // This request only checks that the diagram exists; its data is not passed to the
                // view.
                var collectionResult = await _getDataService.GetDataInApiCollection(url, _jsonSerializerSettings);

                // With the null-conditionals, a null result or a null Collection counts as found;
                // only an explicit Error leads to the 404 page.
                if (collectionResult?.Collection?.Error != null)
                {
                    // With no error message, id 42 yields "The provided C4 diagram id '42' does
                    // not match with any of the existing diagrams."
                    throw new Exception(collectionResult.Collection.Error.Message ?? $"The provided C4 diagram id '{id}' does not match with any of the existing diagrams.");
                }
            }
            catch (Exception exception)
            {
                // Any exception from the API call lands here, along with the thrown error, and is
                // logged with the id as a structured property.
                _logger.LogError(exception, "C4 Diagram {DiagramId} not found", id);
                var errorViewModel = exception.CreatePartialViewError404FromException(useLayout: true, "Diagram Not Found", new List<string>(), "");

                // UseLayout is set with the partial view so the 404 page renders inside the site
                // layout with the breadcrumb ids set above.
                ViewBag.UseLayout = true;
                return PartialView("Error/404", errorViewModel);
            }

            var isPermittedModify = true;

            // Unlike the detail page, the designer allows and shows both creation and
            // modification.
            var model = new RepositoryItemViewModel("C4 Diagram")
            {
                PermittedCreateOrModify = new PermittedCreateOrModify()
                {
                    IsPermittedCreate = true,
                    IsPermittedModify = isPermittedModify,
                    NgShowCreate = "true", // Programatic switch UI/UX
                    NgShowModify = "true" // Programatic switch UI/UX
                }
            };

            return View("~/Views/Admin/C4DiagramDesigner.cshtml", model);
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public async Task<ActionResult> C4DiagramDesignRedirect(int id) => await RedirectToAdminC4DiagramAsync(id, true);

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public async Task<ActionResult> C4DiagramView(int id)
            => await RedirectToAdminC4DiagramAsync(id, false);

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public async Task<ActionResult> C4DiagramRedirectById(int id)
            => await RedirectToAdminC4DiagramAsync(id, false);

        /// <summary>
        /// A permanent (301) redirect can be cached by browsers, so changing this target may not
        /// reach clients that already followed it.
        /// </summary>
        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult C4DiagramMermaid(int id)
            => RedirectPermanent($"/api/C4Diagrams/{id}/mermaid?includeRestricted=true");

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult C4DiagramCompare() => View("~/Views/Admin/C4DiagramCompare.cshtml");

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(UserRoleOption.Administrator))]
        public ActionResult C4Dynamic(Guid interchangeId)
        {
            // The interchange id goes to the view through ViewBag; no lookup happens on the server
            // here.
            ViewBag.InterchangeId = interchangeId;

            return View("~/Views/Admin/C4Dynamic.cshtml");
        }
    }
}
