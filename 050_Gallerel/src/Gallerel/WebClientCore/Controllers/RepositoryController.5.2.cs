/*
 * Serves the C4 diagram pages of the repository area: each action sits behind the Mapify feature
 * attribute and the same authorization policy, then adds its own checks. The detail and design
 * actions first check the diagram set through ValidateC4DiagramSetAccessAsync and stop on any
 * result it returns. The design action also needs the C4Diagram permission and a successful API
 * lookup of the diagram. The redirect actions fetch the diagram by id and send the browser to the
 * set-scoped URL when the diagram has a positive set id. Lookup failures are logged and shown as
 * the 404 error partial with layout.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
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
using static Gallerel.WebClientCore.Helpers.Strings;
using Gallerel.WebClientCore.Controllers;
using Microsoft.AspNetCore.Authorization;

namespace Gallerel.WebClientCore.Controllers
{
    public partial class RepositoryController : Controller
    {
        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> C4DiagramDetail(int setId, int id)
        {
            // The ids go into ViewBag before the set check, so they are already set whichever
            // result the action returns.
            ViewBag.C4DiagramSetId = setId;
            ViewBag.C4DiagramId = id;

            // Check if diagram set exists and user has access
            var setValidation = await ValidateC4DiagramSetAccessAsync(setId, "Diagram Set Not Found");
            // Any non-null result from the set check is returned as is and ends the action, so the
            // view is built only for a set that passed the check.
            if (setValidation != null) return setValidation;

            var canModifyC4 = Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.C4Diagram);
            // Detail pages never offer create. Modify follows the C4Diagram permission, and the
            // NgShow flags are passed as the strings "false" and "true".
            RepositoryItemViewModel vm = new("C4 Diagram")
            {
                PermittedCreateOrModify = new PermittedCreateOrModify
                {
                    IsPermittedCreate = false,
                    IsPermittedModify = canModifyC4,
                    NgShowCreate = "false",
                    NgShowModify = "true"
                }
            };

            return View("~/Views/Admin/C4DiagramDetail.cshtml", vm);
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> C4Diagrams()
        {
            return View("~/Views/Admin/C4Diagrams.cshtml");
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> C4DiagramDesign(int setId, int id)
        {
            ViewBag.C4DiagramSetId = setId;
            ViewBag.C4DiagramId = id;

            // Check if diagram set exists and user has access
            var setValidation = await ValidateC4DiagramSetAccessAsync(setId, "Diagram Set Not Found");
            // The design page checks the set before the edit permission. A missing or inaccessible
            // set therefore gives the set result even to users who could not edit.
            if (setValidation != null) return setValidation;

            var canModifyC4 = Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.C4Diagram);
            // Editing needs the C4Diagram permission. Without it the forbidden result is built
            // from a message derived from the current HttpContext, and no API call is made.
            if (!canModifyC4)
            {
                return CreateC4ForbiddenResult(GetC4ForbiddenMessage(HttpContext));
            }

            // Check if diagram exists
            try
            {
                // This lookup only confirms that the diagram exists, and the loaded data is thrown
                // away. A null response or a missing Collection counts as found, because the check
                // below uses null-conditional access.
                var jObject = await _getDataService.GetDataInApiCollection($"api/C4Diagrams/{id}", _jSettings);
                // An API error becomes an exception so that it lands in the shared catch. When the
                // API gives no message, a text naming the id is used instead.
                if (jObject?.Collection?.Error != null)
                    throw new Exception(jObject.Collection.Error.Message ?? $"The provided C4 diagram id '{id}' does not match with any of the existing diagrams.");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "C4 Diagram {DiagramId} not found", id);
                var Error = ex.CreatePartialViewError404FromException(true, "Diagram Not Found");
                ViewBag.UseLayout = true;
                return PartialView("Error/404", Error);
            }

            // Create and modify rights come from different permission objects: create from C4,
            // modify from C4Diagram. A user can hold modify without create.
            var canCreateC4 = Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.C4);
            RepositoryItemViewModel vm2 = new("C4 Diagram")
            {
                PermittedCreateOrModify = new PermittedCreateOrModify
                {
                    IsPermittedCreate = canCreateC4,
                    IsPermittedModify = canModifyC4,
                    NgShowCreate = "true",
                    NgShowModify = "true"
                }
            };

            return View("~/Views/Admin/C4DiagramDesigner.cshtml", vm2);
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> C4DiagramDesignRedirect(int id)
        {
            try
            {
                var jObject = await _getDataService.GetDataInApiCollection($"api/C4Diagrams/{id}", _jSettings);
                if (jObject?.Collection?.Error != null)
                    throw new Exception(jObject.Collection.Error.Message ?? $"The provided C4 diagram id '{id}' does not match with any of the existing diagrams.");

                // The diagram is converted only after the error check passes. A null response
                // leaves diagram null and skips the redirect.
                var diagram = jObject?.ToObject<C4DiagramModel>();
                // A set id of zero or less means the diagram has no set. Here that case gives a
                // plain NotFound, with no error view.
                if (diagram != null && diagram.C4DiagramSetId > 0)
                {
                    // Example: diagram 42 in set 7 redirects with status 301 to
                    // /Repository/C4DiagramSets/7/Diagrams/42/design. Browsers may cache permanent
                    // redirects, so a later change to this target may not reach clients that
                    // already cached it.
                    return RedirectPermanent($"/Repository/C4DiagramSets/{diagram.C4DiagramSetId}/Diagrams/{id}/design");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "C4 Diagram {DiagramId} not found", id);
                var Error = ex.CreatePartialViewError404FromException(true, "Diagram Not Found");
                ViewBag.UseLayout = true;
                return PartialView("Error/404", Error);
            }

            return NotFound();
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> C4DiagramView(int id)
        {
            try
            {
                var jObject = await _getDataService.GetDataInApiCollection($"api/C4Diagrams/{id}", _jSettings);
                if (jObject?.Collection?.Error != null)
                    throw new Exception(jObject.Collection.Error.Message ?? $"The provided C4 diagram id '{id}' does not match with any of the existing diagrams.");

                var diagram = jObject?.ToObject<C4DiagramModel>();
                // Only diagrams with a positive set id are redirected to the set-scoped page.
                // Diagrams without a set, or a null response, fall through and render the
                // stand-alone view below.
                if (diagram != null && diagram.C4DiagramSetId > 0)
                {
                    return RedirectPermanent($"/Repository/C4DiagramSets/{diagram.C4DiagramSetId}/Diagrams/{id}");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "C4 Diagram {DiagramId} not found", id);
                var Error = ex.CreatePartialViewError404FromException(true, "Diagram Not Found");
                ViewBag.UseLayout = true;
                return PartialView("Error/404", Error);
            }

            // Reached only when no redirect happened. MermaidAutoStart is turned off for this
            // stand-alone view.
            ViewBag.C4DiagramId = id;
            ViewBag.MermaidAutoStart = false;

            // Either the general Repository permission or the C4Diagram permission is enough to
            // modify here. This is looser than the design page, which needs C4Diagram.
            bool permittedCreateOrModify = Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.Repository)
                || Permission.IsPermitted(_settings.UserPermissions, PermissionObjectTypes.C4Diagram);
            RepositoryItemViewModel vm = new("C4 Diagram")
            {
                PermittedCreateOrModify = new PermittedCreateOrModify
                {
                    IsPermittedCreate = false,
                    IsPermittedModify = permittedCreateOrModify,
                    NgShowCreate = "false",
                    NgShowModify = "true"
                }
            };

            return View("~/Views/Admin/C4DiagramView.cshtml", vm);
        }

        /// <summary>
        /// Unlike C4DiagramView, this action never renders a page itself. Every successful lookup
        /// ends in a permanent redirect, and failures show the 404 partial.
        /// </summary>
        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> C4DiagramRedirectById(int id)
        {
            try
            {
                var jObject = await _getDataService.GetDataInApiCollection($"api/C4Diagrams/{id}", _jSettings);
                if (jObject?.Collection?.Error != null)
                    throw new Exception(jObject.Collection.Error.Message ?? $"The provided C4 diagram id '{id}' does not match with any of the existing diagrams.");

                var diagram = jObject?.ToObject<C4DiagramModel>();
                if (diagram != null && diagram.C4DiagramSetId > 0)
                {
                    return RedirectPermanent($"/Repository/C4DiagramSets/{diagram.C4DiagramSetId}/Diagrams/{id}");
                }
                else
                {
                    // A diagram without a positive set id, or a null response, goes to the
                    // stand-alone view route for the same id.
                    return RedirectPermanent($"/Repository/C4Diagrams/{id}/view");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "C4 Diagram {DiagramId} not found", id);
                var Error = ex.CreatePartialViewError404FromException(true, "Diagram Not Found");
                ViewBag.UseLayout = true;
                return PartialView("Error/404", Error);
            }
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public ActionResult C4DiagramMermaid(int id)
        {
            // The browser is sent to the API's mermaid endpoint for the id with a 301. No lookup
            // happens here, so an unknown id is handled only by that endpoint.
            return RedirectPermanent($"/api/C4Diagrams/{id}/mermaid");
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public ActionResult C4DiagramCompare()
        {
            return View("~/Views/Admin/C4DiagramCompare.cshtml");
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public ActionResult C4Dynamic(Guid interchangeId)
        {
            // Besides the class-level policy, this page needs CanAccessDynamicLogView to pass.
            // When it fails, the same forbidden result as the design page is returned.
            if (!CanAccessDynamicLogView())
            {
                return CreateC4ForbiddenResult(GetC4ForbiddenMessage(HttpContext));
            }
            // The interchange id reaches the view only through ViewBag. It is not checked against
            // any data before rendering.
            ViewBag.InterchangeId = interchangeId;
            return View("~/Views/Admin/C4Dynamic.cshtml");
        }

        /// <summary>
        /// Component Types view.
        /// </summary>
        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public ActionResult ComponentTypes()
        {
            // Renders with no model and no ViewBag values, unlike the diagram pages above.
            return View("~/Views/Admin/ComponentTypes.cshtml");
        }
    }
}
