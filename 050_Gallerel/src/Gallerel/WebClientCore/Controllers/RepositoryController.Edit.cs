/*
 * Turns a repository kind named in the query into the editor page for that kind. The name is first
 * checked against the administration-only kinds, then matched without regard to case against the
 * editable list, so that the switch below can compare exact spellings. Article-style kinds get
 * extra ViewBag setup before the switch. Each case then asks the repository service for the model,
 * passing the ViewBag along, and renders the matching view.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Controllers
{
    public partial class RepositoryController : Controller
    {
        /// <summary>
        /// Opens the editor for one repository kind; id is passed on as given, and the other query
        /// values apply only to some kinds.
        /// </summary>
        // The gates of the newer Edit (RepositoryController.8.3.cs); the Repository policy also reads the user's settings, which every page's ViewBag needs.
        [Authorize(Policy = "Repository")]
        [GallerelActivePart(IntegrationManagerLight.SaveRepositoryItem)]
        public async Task<ActionResult> Edit(string item, int? id, bool showRelations, int? resourceId, int? categoryId, int? applicationId, int? templateId, int? profileId)
        {
            // Log and monitor views are edited in the administration area (/Admin/LogView/N, /Admin/MonitorView/N).
            foreach (var adminItem in new[] { "LogView", "MonitorView" })
                if (string.Equals(item, adminItem, StringComparison.OrdinalIgnoreCase))
                    return RedirectToAction(adminItem, "Admin", new { id });

            ViewBag.MermaidAutoStart = false;

            // The search returns the entry from the list, not the caller's text, so "article"
            // comes back as "Article".
            var itemMatch = EditableRepositoryItems.FirstOrDefault(candidate =>
                string.Equals(candidate, item, StringComparison.OrdinalIgnoreCase));

            // Null means no entry matched. A null item also ends here, because no comparison with
            // null matches.
            if (itemMatch == null)
            {
                _logger.LogWarning("Unknown repository item '{Item}' requested for edit", item);
                var unknownEx = new Exception(string.Concat("The repository item type '", item, "' is not supported."));
                // View() would otherwise reply with status 200, so the 404 status is set on the
                // response before rendering the error page.
                Response.StatusCode = 404;
                return View("Error/404", ErrorHelper.CreateError404ViewModel(unknownEx, true, "Not found", new List<string>(), unknownEx.Message));
            }

            // Replacing the caller's spelling with the listed one is required, because the switch
            // compares strings by exact, case-sensitive match.
            item = itemMatch;

            // This runs before the switch, so the reserved tag names and the workspace settings
            // are already in the ViewBag when an article-type model is built and its view is
            // rendered. Kinds not found by the lookup skip this step.
            if (ArticleWorkspaceItems.TryGetValue(item, out var documentType))
            {
                ViewBag.ReservedArticleTagNamesSystemParameter = await _repositoryService.GetReservedArticleTagNamesAsync();

                RepositoryService.ConfigureArticleWorkspace(ViewBag, documentType);
            }

            switch (item)
            {
                case "Integration":


                    var integration = await _repositoryService.EditIntegration(id, ViewBag);
                    return View("~/Views/Admin/Integration.cshtml", integration);
                case "System":

                    var system = await _repositoryService.EditSystem(id, ViewBag);
                    return View("~/Views/Admin/System.cshtml", system);

                case "Service":

                    var service = await _repositoryService.EditService(id, showRelations, ViewBag);
                    return View("~/Views/Admin/Service.cshtml", service);

                case "Contract":

                    var contract = await _repositoryService.EditContract(id, ViewBag);
                    return View("~/Views/Admin/Contract.cshtml", contract);

                case "MessageType":

                    var messageType = await _repositoryService.EditMessageType(id, ViewBag);
                    return View("~/Views/Admin/MessageType.cshtml", messageType);

                case "EndPoint":

                    var endPoint = await _repositoryService.EditEndPoint(id, ViewBag);
                    return View("~/Views/Admin/EndPoint.cshtml", endPoint);

                // Article is the only kind that passes templateId and profileId on to EditArticle.
                case "Article":

                    var articleWorkspace = await _repositoryService.EditArticle(id, resourceId, categoryId, applicationId, ArticleDocumentType.Article, ViewBag, templateId, profileId);
                    return View("~/Views/Admin/Article.cshtml", articleWorkspace);

                // Snippet, Template and DocumentProfile use the same EditArticle call and
                // Article.cshtml view as Article, and differ only in the document type they pass.
                case "Snippet":

                    var snippetWorkspace = await _repositoryService.EditArticle(id, resourceId, categoryId, applicationId, ArticleDocumentType.Snippet, ViewBag);
                    return View("~/Views/Admin/Article.cshtml", snippetWorkspace);

                case "Template":

                    var templateWorkspace = await _repositoryService.EditArticle(id, resourceId, categoryId, applicationId, ArticleDocumentType.Template, ViewBag);
                    return View("~/Views/Admin/Article.cshtml", templateWorkspace);

                case "DocumentProfile":

                    var documentProfileWorkspace = await _repositoryService.EditArticle(id, resourceId, categoryId, applicationId, ArticleDocumentType.DocumentProfile, ViewBag);
                    return View("~/Views/Admin/Article.cshtml", documentProfileWorkspace);

                case "CustomField":

                    var customField = await _repositoryService.EditCustomField(id, ViewBag);
                    return View("~/Views/Admin/CustomField.cshtml", customField);

                case "CustomMetaData":

                    var customMetaData = await _repositoryService.EditCustomMetaData(id, ViewBag);
                    return View("~/Views/Admin/CustomMetaData.cshtml", customMetaData);

                case "Map":

                    var map = await _repositoryService.EditMap(id, ViewBag);
                    return View("~/Views/Admin/Map.cshtml", map);

                case "BPM":

                    var bpm = await _repositoryService.EditBPM(id, ViewBag);
                    return View("~/Views/Admin/BPM.cshtml", bpm);

                case "Domain":

                    var domain = await _repositoryService.EditDomain(id, ViewBag);
                    return View("~/Views/Admin/Domain.cshtml", domain);

                // This case is reached only by a name that is in the editable list but has no case
                // here. It throws instead of returning a 404, so adding a name to the list without
                // adding a case fails loudly the first time that kind is opened.
                default:
                    throw new InvalidOperationException(
                        string.Concat("Repository item '", item, "' is listed as editable but has no edit view mapping."));
            }
        }
    }
}
