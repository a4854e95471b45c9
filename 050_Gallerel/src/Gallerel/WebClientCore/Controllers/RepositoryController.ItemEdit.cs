/*
 * Serves the admin edit page for one repository item. The requested type name is matched
 * case-insensitively against the editable list and replaced by that list's canonical spelling. An
 * unknown type gets a 404 error view, while article-like types first have their workspace values
 * put into ViewBag. A case-sensitive switch then passes the id and ViewBag to the matching
 * repository service edit call and renders the result with that type's admin view. Every entry in
 * the editable list needs a case in the switch, because an entry without one throws at request
 * time.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;

using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Services;

using System.Security.Claims;
using System.Text.Json;

namespace Gallerel.WebClientCore.Controllers
{
    /// <summary>
    /// Controller for managing repository configuration items.
    /// </summary>
    [ViewBagActionFilter(Order = int.MinValue)]
    public partial class RepositoryController : Controller
    {
        /// <summary>
        /// Shows the edit page for a repository item of the given type.
        /// </summary>
        /// <param name="id">Identifier of the item to edit.</param>
        /// <param name="item">The repository item type to edit.</param>
        /// <param name="showRelations">Whether relations are shown when editing a Service.</param>
        /// <param name="resourceId">Optional resource identifier, passed on when editing an Article, Snippet, Template or DocumentProfile.</param>
        /// <param name="categoryId">Optional category identifier, passed on when editing an Article, Snippet, Template or DocumentProfile.</param>
        /// <param name="applicationId">Optional application identifier, passed on when editing an Article, Snippet, Template or DocumentProfile.</param>
        /// <param name="templateId">Optional template identifier, passed on when editing an Article.</param>
        /// <param name="profileId">Optional profile identifier, passed on when editing an Article.</param>
        /// <returns>
        /// <para>If the item type is not supported; Returns Error/404 with status code 404</para>
        /// <para>If type is Integration; Returns Admin/Integration.cshtml</para>
        /// <para>If type is System; Returns Admin/System.cshtml</para>
        /// <para>If type is Service; Returns Admin/Service.cshtml</para>
        /// <para>If type is Contract; Returns Admin/Contract.cshtml</para>
        /// <para>If type is MessageType; Returns Admin/MessageType.cshtml</para>
        /// <para>If type is EndPoint; Returns Admin/EndPoint.cshtml</para>
        /// <para>If type is Article, Snippet, Template or DocumentProfile; Returns Admin/Article.cshtml</para>
        /// <para>If type is CustomField; Returns Admin/CustomField.cshtml</para>
        /// <para>If type is CustomMetaData; Returns Admin/CustomMetaData.cshtml</para>
        /// <para>If type is Map; Returns Admin/Map.cshtml</para>
        /// <para>If type is BPM; Returns Admin/BPM.cshtml</para>
        /// <para>If type is Domain; Returns Admin/Domain.cshtml</para>
        /// </returns>
        // GET: /Repository/ItemEdit?id=<id>&item=<item>
        [HttpGet]
        [ProtectPage(ApplicationPage.SystemAdministration)]
        [OutputCache(PolicyName = "ResourceProfilesRole")]
        public async Task<ViewResult> ItemEdit(int? id, string? item, bool showRelations = false, int? resourceId = null, int? categoryId = null, int? applicationId = null, int? templateId = null, int? profileId = null)
        {
            // Set before any branch, so the flag is also false when the 404 page is rendered.
            this.ViewBag.MermaidAutoStart = false;

            // Ordinal, case-insensitive match, so "system", "SYSTEM" and "System" all resolve to
            // the same entry. A null or unlisted item yields null, because string.Equals only
            // returns true for an equal non-null string here.
            var itemType = EditableRepositoryItems.FirstOrDefault(editableItem =>
                string.Equals(editableItem, item, StringComparison.OrdinalIgnoreCase));

            if (itemType is null)
            {
                // The raw, unnormalised value is logged, so the log shows what the caller actually
                // sent, including a null.
                _logger.LogWarning("Unknown repository item '{Item}' requested for edit", item);

                // The exception is only built to carry the message into the error view model. It
                // is never thrown.
                var ex = new Exception($"The repository item type '{item}' is not supported.");
                // Without this line, the error view would be served with the default 200 status,
                // because View only picks the page.
                this.Response.StatusCode = 404;
                return View("Error/404", Helpers.ErrorHelper.CreateError404ViewModel(ex, true, "Not found", new List<string>(), ex.Message));
            }

            // Replaces the caller's spelling with the canonical one. The lookup below and the
            // case-sensitive switch depend on it, since "service" would match no case but
            // "Service" does.
            item = itemType;

            // Only types that have an entry here get the extra workspace setup. The out value is
            // the document type that this entry maps to.
            if (ArticleWorkspaceItems.TryGetValue(item, out var workspaceDocumentType))
            {
                // Loaded before the service edit call, so ViewBag already holds the reserved tag
                // names when it is passed on.
                this.ViewBag.ReservedArticleTagNamesSystemParameter =
                    await _repositoryService.GetReservedArticleTagNamesAsync();

                // Configures the shared ViewBag for the mapped document type. This step is skipped
                // for non-article types, which leaves their ViewBag untouched.
                global::Gallerel.WebClientCore.Services.RepositoryService.ConfigureArticleWorkspace(
                    this.ViewBag,
                    workspaceDocumentType);
            }

            // The case labels must match the canonical spellings exactly, because the comparison
            // here is ordinal and case-sensitive.
            switch (item)
            {
                case "Integration":
                    {
                        var result = await _repositoryService.EditIntegration(id, ViewBag);

                        return View("~/Views/Admin/Integration.cshtml", result);
                    }

                case "System":
                    {
                        var result = await _repositoryService.EditSystem(id, ViewBag);

                        return View("~/Views/Admin/System.cshtml", result);
                    }

                case "Service":
                    {
                        // Only the Service edit receives showRelations. For every other type the
                        // flag is accepted but never passed on.
                        var result = await _repositoryService.EditService(id, showRelations, ViewBag);

                        return View("~/Views/Admin/Service.cshtml", result);
                    }

                case "Contract":
                    {
                        var result = await _repositoryService.EditContract(id, ViewBag);

                        return View("~/Views/Admin/Contract.cshtml", result);
                    }

                case "MessageType":
                    {
                        var result = await _repositoryService.EditMessageType(id, ViewBag);

                        return View("~/Views/Admin/MessageType.cshtml", result);
                    }

                case "EndPoint":
                    {
                        var result = await _repositoryService.EditEndPoint(id, ViewBag);

                        return View("~/Views/Admin/EndPoint.cshtml", result);
                    }

                case "Article":
                    {
                        // Only the article case forwards templateId and profileId (a new Article
                        // from a Template or a Document Profile). Snippet, Template and
                        // DocumentProfile ignore them even when they are supplied.
                        var result = await _repositoryService.EditArticle(id, resourceId, categoryId, applicationId, ArticleDocumentType.Article, ViewBag, templateId, profileId);

                        return View("~/Views/Admin/Article.cshtml", result);
                    }

                case "Snippet":
                    {
                        // Same Article view and edit call as above, distinguished only by the
                        // document type argument.
                        var result = await _repositoryService.EditArticle(id, resourceId, categoryId, applicationId, ArticleDocumentType.Snippet, ViewBag);

                        return View("~/Views/Admin/Article.cshtml", result);
                    }

                case "Template":
                    {
                        // A template is edited through the article editor, with the Template
                        // document type.
                        var result = await _repositoryService.EditArticle(id, resourceId, categoryId, applicationId, ArticleDocumentType.Template, ViewBag);

                        return View("~/Views/Admin/Article.cshtml", result);
                    }

                case "DocumentProfile":
                    {
                        // Document profiles also share the Article view and differ only by
                        // document type.
                        var result = await _repositoryService.EditArticle(id, resourceId, categoryId, applicationId, ArticleDocumentType.DocumentProfile, ViewBag);

                        return View("~/Views/Admin/Article.cshtml", result);
                    }

                case "CustomField":
                    {
                        var result = await _repositoryService.EditCustomField(id, ViewBag);

                        return View("~/Views/Admin/CustomField.cshtml", result);
                    }

                case "CustomMetaData":
                    {
                        var result = await _repositoryService.EditCustomMetaData(id, ViewBag);

                        return View("~/Views/Admin/CustomMetaData.cshtml", result);
                    }

                case "Map":
                    {
                        var result = await _repositoryService.EditMap(id, ViewBag);

                        return View("~/Views/Admin/Map.cshtml", result);
                    }

                case "BPM":
                    {
                        // The id is passed straight through, so a null id reaches the edit call
                        // unchanged, as it does for every other type.
                        var result = await _repositoryService.EditBPM(id, ViewBag);

                        return View("~/Views/Admin/BPM.cshtml", result);
                    }

                case "Domain":
                    {
                        var result = await _repositoryService.EditDomain(id, ViewBag);

                        return View("~/Views/Admin/Domain.cshtml", result);
                    }

                // Reached only when a name passes the editable-list check but has no case above.
                // An example is a newly listed type with no view mapping yet.
                default:
                    // Thrown rather than returning 404, so a mismatch between the editable list
                    // and this switch shows up as a server error instead of looking like an
                    // unknown type.
                    throw new InvalidOperationException(
                        $"Repository item '{item}' is listed as editable but has no edit view mapping.");
            }
        }
    }
}
