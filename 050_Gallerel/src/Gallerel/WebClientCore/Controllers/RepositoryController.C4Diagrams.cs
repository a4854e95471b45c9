/*
 * Serves the C4 diagram pages of the repository area. The set detail, diagram detail and designer
 * pages first validate access to the diagram set, then read the user's edit right for that set.
 * The designer also requires Manage use of the repository and fetches the diagram from the API.
 * The legacy routes look a diagram up by id through the API and permanently redirect to its
 * set-based address. API errors and exceptions become a 404 error page, while a forbidden answer
 * from the API is returned as the API reported it. All actions put their ids and rights into
 * ViewBag for the Razor views.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Error;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Controllers
{
    public partial class RepositoryController : Controller
    {
        /// <summary>
        /// Every action carries the same two gates: the Mapify feature must be active, and the
        /// policy name joins two permission names with a colon, giving
        /// "Repository_A:Repository_C4DiagramSets".
        /// </summary>
        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(PermissionObjectTypes.Repository_A) + ":" + nameof(PermissionObjectTypes.Repository_C4DiagramSets))]
        public async Task<ActionResult> C4DiagramSetDetail(int id)
        {
            // The view takes the set id from ViewBag rather than from a model, and the value is
            // stored before the access check runs.
            ViewBag.C4DiagramSetId = id;

            // A non-null result is the finished failure response and is returned unchanged. Null
            // means the set may be shown.
            var diagramSetAccessFailure = await ValidateC4DiagramSetAccessAsync(id, "Diagram Set Not Found");
            if (diagramSetAccessFailure != null)
            {
                return diagramSetAccessFailure;
            }

            // Only the set-specific edit right is passed to the view here. No create or modify
            // model is built for this page.
            ViewBag.CanModifyC4 = await CanModifyC4DiagramSetAsync(id);
            return View("~/Views/Admin/C4DiagramSetDetail.cshtml");
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(PermissionObjectTypes.Repository_A) + ":" + nameof(PermissionObjectTypes.Repository_C4DiagramSets))]
        public async Task<ActionResult> C4DiagramDetail(int setId, int id)
        {
            ViewBag.C4DiagramSetId = setId;
            ViewBag.C4DiagramId = id;

            // The set is checked before the repository. A missing set therefore produces the set's
            // not-found message even when the user also lacks View use of the repository.
            var diagramSetAccessFailure = await ValidateC4DiagramSetAccessAsync(setId, "Diagram Set Not Found");
            if (diagramSetAccessFailure != null)
            {
                return diagramSetAccessFailure;
            }

            var repositoryAccessFailure = await ValidateC4RepositoryAccessAsync(C4RepositoryUse.View);
            if (repositoryAccessFailure != null)
            {
                return repositoryAccessFailure;
            }

            // The same value drives both ViewBag and the model's modify flag, so the two cannot
            // disagree.
            var canModifyC4 = await CanModifyC4DiagramSetAsync(setId);
            ViewBag.CanModifyC4 = canModifyC4;

            // Create is never offered on the detail page. The NgShow values are string literals
            // for the client-side template, not booleans.
            var ri = new RepositoryItemViewModel("C4 Diagram")
            {
                PermittedCreateOrModify = new PermittedCreateOrModify()
                {
                    IsPermittedCreate = false,
                    IsPermittedModify = canModifyC4,
                    NgShowCreate = "false",
                    NgShowModify = "true"
                }
            };

            return View("~/Views/Admin/C4DiagramDetail.cshtml", ri);
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(PermissionObjectTypes.Repository_A) + ":" + nameof(PermissionObjectTypes.Repository_C4DiagramSets))]
        public async Task<ActionResult> C4Diagrams()
        {

            // Renders the listing with no model and no ViewBag values. Only the attribute gates
            // apply.
            return View("~/Views/Admin/C4Diagrams.cshtml");

        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(PermissionObjectTypes.Repository_A) + ":" + nameof(PermissionObjectTypes.Repository_C4DiagramSets))]
        public async Task<ActionResult> C4DiagramDesign(int setId, int id)
        {
            ViewBag.C4DiagramSetId = setId;
            ViewBag.C4DiagramId = id;

            var diagramSetAccessFailure = await ValidateC4DiagramSetAccessAsync(setId, "Diagram Set Not Found");
            if (diagramSetAccessFailure != null)
            {
                return diagramSetAccessFailure;
            }

            // Editing is required before the Manage repository check. A user who cannot edit the
            // set gets the C4 forbidden message built from the current request, and the repository
            // is never queried.
            var canModifyC4 = await CanModifyC4DiagramSetAsync(setId);
            ViewBag.CanModifyC4 = canModifyC4;
            if (!canModifyC4)
            {
                return CreateC4ForbiddenResult(GetC4ForbiddenMessage(HttpContext));
            }

            var repositoryAccessFailure = await ValidateC4RepositoryAccessAsync(C4RepositoryUse.Manage);
            if (repositoryAccessFailure != null)
            {
                return repositoryAccessFailure;
            }

            try
            {
                // The diagram is fetched only to confirm that it exists and may be read. The
                // response is not used after these checks.
                var apiCollectionResponseFromServer = await _getDataService.GetDataInApiCollection(
                    $"api/C4Diagrams/{id}",
                    _jSettings
                );

                // A forbidden answer from the API is checked before the error field, so it is
                // returned as forbidden and not as not found.
                var c4DiagramForbiddenResult = C4ForbiddenFromApi(apiCollectionResponseFromServer);
                if (c4DiagramForbiddenResult != null)
                {
                    return c4DiagramForbiddenResult;
                }

                // The API error is raised as an exception so that the catch block builds the same
                // 404 page as a failed call. The id-based message is used only when the error has
                // no message of its own.
                if (apiCollectionResponseFromServer?.Collection?.Error != null)
                {
                    throw new System.Exception(
                        apiCollectionResponseFromServer.Collection.Error.Message ??
                        $"The provided C4 diagram id '{id}' does not match with any of the existing diagrams.");
                }
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "C4 Diagram {DiagramId} not found", id);
                // The 404 page is built with the title "Diagram Not Found". Setting UseLayout
                // makes the partial view render as a full page.
                var pem = ex.CreatePartialViewError404FromException(true, "Diagram Not Found", new List<string>(), "");

                ViewBag.UseLayout = true;
                return PartialView("Error/404", pem);
            }

            // The create right comes from the general Process_C permission, independently of the
            // set's edit right. So the designer may offer create while modify is false, or the
            // other way around.
            var permittedCreate = Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.Process_C);

            var ri = new RepositoryItemViewModel("C4 Diagram")
            {
                PermittedCreateOrModify = new PermittedCreateOrModify()
                {
                    IsPermittedCreate = permittedCreate,
                    IsPermittedModify = canModifyC4,
                    NgShowCreate = "true",
                    NgShowModify = "true"
                }
            };

            return View("~/Views/Admin/C4DiagramDesigner.cshtml", ri);
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(PermissionObjectTypes.Repository_A) + ":" + nameof(PermissionObjectTypes.Repository_C4DiagramSets))]
        public async Task<ActionResult> C4DiagramDesignRedirect(int id)
        {
            try
            {
                var apiCollectionResponseFromServer = await _getDataService.GetDataInApiCollection(
                    $"api/C4Diagrams/{id}",
                    _jSettings
                );

                var c4DiagramForbiddenResult = C4ForbiddenFromApi(apiCollectionResponseFromServer);
                if (c4DiagramForbiddenResult != null)
                {
                    return c4DiagramForbiddenResult;
                }

                if (apiCollectionResponseFromServer?.Collection?.Error != null)
                {
                    throw new System.Exception(
                        apiCollectionResponseFromServer.Collection.Error.Message ??
                        $"The provided C4 diagram id '{id}' does not match with any of the existing diagrams.");
                }

                var diagram = apiCollectionResponseFromServer?.ToObject<Gallerel.Libraries.Model.Config.C4DiagramModel>();

                // A set id above zero means the diagram belongs to a set. For example, diagram 42
                // in set 7 redirects to /Repository/C4DiagramSets/7/Diagrams/42/design.
                if (diagram != null && diagram.C4DiagramSetId > 0)
                {
                    return RedirectPermanent($"/Repository/C4DiagramSets/{diagram.C4DiagramSetId}/Diagrams/{id}/design");
                }
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "C4 Diagram {DiagramId} not found", id);
                var pem = ex.CreatePartialViewError404FromException(true, "Diagram Not Found", new List<string>(), "");

                ViewBag.UseLayout = true;
                return PartialView("Error/404", pem);
            }

            // Reached when the response converts to null or the set id is zero or less. The result
            // is a bare 404 status, not the error page built in the catch block.
            return NotFound();
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(PermissionObjectTypes.Repository_A) + ":" + nameof(PermissionObjectTypes.Repository_C4DiagramSets))]
        public async Task<ActionResult> C4DiagramView(int id)
        {
            try
            {
                var apiCollectionResponseFromServer = await _getDataService.GetDataInApiCollection(
                    $"api/C4Diagrams/{id}",
                    _jSettings
                );

                var c4DiagramForbiddenResult = C4ForbiddenFromApi(apiCollectionResponseFromServer);
                if (c4DiagramForbiddenResult != null)
                {
                    return c4DiagramForbiddenResult;
                }

                if (apiCollectionResponseFromServer?.Collection?.Error != null)
                {
                    throw new System.Exception(
                        apiCollectionResponseFromServer.Collection.Error.Message ??
                        $"The provided C4 diagram id '{id}' does not match with any of the existing diagrams.");
                }

                var diagram = apiCollectionResponseFromServer?.ToObject<Gallerel.Libraries.Model.Config.C4DiagramModel>();

                if (diagram != null && diagram.C4DiagramSetId > 0)
                {
                    // The permanent redirect points at the set-based detail address. Browsers may
                    // cache it, so the old link keeps resolving there.
                    return RedirectPermanent($"/Repository/C4DiagramSets/{diagram.C4DiagramSetId}/Diagrams/{id}");
                }
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "C4 Diagram {DiagramId} not found", id);
                var pem = ex.CreatePartialViewError404FromException(true, "Diagram Not Found", new List<string>(), "");

                ViewBag.UseLayout = true;
                return PartialView("Error/404", pem);
            }

            // The diagram id is set only after the lookup has succeeded. The Mermaid rendering
            // flag is passed to the view as false.
            ViewBag.C4DiagramId = id;
            ViewBag.MermaidAutoStart = false;

            // No set is known here, so the modify right cannot come from the set-specific check.
            // It comes from either the Process_M or the Repository_C4Diagrams permission.
            var permittedModify = Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.Process_M) ||
                                  Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.Repository_C4Diagrams);

            var ri = new RepositoryItemViewModel("C4 Diagram")
            {
                PermittedCreateOrModify = new PermittedCreateOrModify()
                {
                    IsPermittedCreate = false,
                    IsPermittedModify = permittedModify,
                    NgShowCreate = "false",
                    NgShowModify = "true"
                }
            };
            return View("~/Views/Admin/C4DiagramView.cshtml", ri);
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = nameof(PermissionObjectTypes.Repository_A) + ":" + nameof(PermissionObjectTypes.Repository_C4DiagramSets))]
        public async Task<ActionResult> C4DiagramRedirectById(int id)
        {
            try
            {
                var apiCollectionResponseFromServer = await _getDataService.GetDataInApiCollection(
                    $"api/C4Diagrams/{id}",
                    _jSettings
                );

                var c4DiagramForbiddenResult = C4ForbiddenFromApi(apiCollectionResponseFromServer);
                if (c4DiagramForbiddenResult != null)
                {
                    return c4DiagramForbiddenResult;
                }

                if (apiCollectionResponseFromServer?.Collection?.Error != null)
                {
                    throw new System.Exception(
                        apiCollectionResponseFromServer.Collection.Error.Message ??
                        $"The provided C4 diagram id '{id}' does not match with any of the existing diagrams.");
                }

                var diagram = apiCollectionResponseFromServer?.ToObject<Gallerel.Libraries.Model.Config.C4DiagramModel>();
                // Unlike the other redirect actions, this one has no path that ends in a bare 404
                // status. Every successful lookup leads to one of the two redirects.
                if (diagram != null && diagram.C4DiagramSetId > 0)
                {
                    return RedirectPermanent($"/Repository/C4DiagramSets/{diagram.C4DiagramSetId}/Diagrams/{id}");
                }

                // Reached when the response converts to null or the set id is zero or less. Both
                // cases are sent permanently to the per-diagram view address.
                return RedirectPermanent($"/Repository/C4Diagrams/{id}/view");
            }
            catch (System.Exception ex)
            {
                // A failed call, a thrown API error and a failed conversion all end here with the
                // same 404 page.
                _logger.LogError(ex, "C4 Diagram {DiagramId} not found", id);
                var pem = ex.CreatePartialViewError404FromException(true, "Diagram Not Found", new List<string>(), "");

                ViewBag.UseLayout = true;
                return PartialView("Error/404", pem);
            }
        }
    }
}
