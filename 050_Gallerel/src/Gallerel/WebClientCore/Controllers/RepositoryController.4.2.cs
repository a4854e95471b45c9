/*
 * Serves the repository workspace pages: most areas pair a list action, which returns a fixed
 * Razor view by absolute path, with a detail action that hands an id to GetReadOnlyView<T>. The
 * four article-family list actions share one view and differ only in the ArticleDocumentType that
 * RepositoryService.ConfigureArticleWorkspace writes into ViewBag. ArticleBySlug looks up an
 * article through the API and redirects to the matching per-id action, and DownloadArticleMarkdown
 * passes an API download through as a file. Access is gated by Authorize policies and, on every
 * action except the Markdown download, a GallerelActivePart attribute.
 * CountIntegrationsForSystemInLandscape is a private helper that asks the API for a count and
 * records the endpoint it called.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Authorization.Model;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Error;
using Gallerel.WebClientCore.Services;

namespace Gallerel.WebClientCore.Controllers
{
    public partial class RepositoryController : Controller
    {
        /// <summary>
        /// Method that counts the number of enabled integrations that connects to a <see cref="Gallerel.Libraries.Model.Config.System"/>
        /// </summary>
        /// <param name="apiCalls"></param>
        /// <param name="viewModel"></param>
        /// <param name="system"></param>
        /// <returns></returns>
        private async Task<int> CountIntegrationsForSystemInLandscape(List<string> apiCalls, IntegrationLandscapeViewModel viewModel, Gallerel.Libraries.Model.Config.System system)
        {
            // The whole lookup sits in this try, so any exception (from reading SystemId, the
            // request or the conversion) is logged and the method returns 0; callers cannot tell a
            // real zero from a failure.
            try
            {
                #region Get number of connected ACTIVE integrations

                var apiEndpoint = $"api/integrations/CountActiveBySystemId/{system.SystemId.Value}";
                // The endpoint is added to the caller's list before the request is made, so it is
                // recorded even when the call then fails; repeated calls keep appending to the
                // same list.
                apiCalls.Add(apiEndpoint);
                var integrationCountForSystem = await _getDataService.GetDataInApiCollection(apiEndpoint, _jSettings);

                // Converts the returned payload to an int; a payload that cannot convert throws
                // and ends up in the catch below.
                return integrationCountForSystem.ToObject<int>();

                #endregion
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "There is a problem to count the number of Integrations in the Landscape. ");
            }

            // Reached only through the catch, so 0 here means the count could not be obtained.
            return 0;
        }

        #region EDIT WORKSPACES

        #region EndPoints
        /// <summary>
        /// filter arrives from the query string and reaches the view through FilterViewModel; here
        /// it defaults to null, while MessageTypes defaults to an empty string.
        /// </summary>
        [GallerelActivePart(IntegrationManagerLight.EndPoints)]
        [Authorize(Policy = "Repository_A:Repository_EndPoints")]
        public ActionResult EndPoints(string filter = null)
        {
            return View(viewName: "~/Views/Admin/EndPoints.cshtml", model: new FilterViewModel { Filter = filter });
        }

        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_AC:Repository_EndPoints")]
        public async Task<ViewResult> EndPoint(int id)
        {
            // Both optional arguments are null here, unlike Snippet, Template, DocumentProfile and
            // Map, which pass a name as the third argument.
            var viewResult = await GetReadOnlyView<Gallerel.Libraries.Model.Config.EndPoint>(id, null, null);

            return viewResult;
        }
        #endregion

        #region MessageTypes
        [GallerelActivePart(IntegrationManagerLight.EndPoints)]
        [Authorize(Policy = "Repository_A:Repository_MessageTypes")]
        public ActionResult MessageTypes(string filter = "")
        {
            // Same pattern as EndPoints: the optional filter is wrapped in a FilterViewModel so
            // the list view can start pre-filtered.
            return View(viewName: "~/Views/Admin/MessageTypes.cshtml", model: new FilterViewModel { Filter = filter });
        }

        [GallerelActivePart(IntegrationManagerLight.EndPoints)]
        [Authorize(Policy = "Repository_AC:Repository_MessageTypes")]
        public async Task<ViewResult> MessageType(int id)
        {
            var viewResult = await GetReadOnlyView<MessageType>(id, null, null);

            return viewResult;
        }
        #endregion

        #region Services
        [GallerelActivePart(IntegrationManagerLight.Services)]
        [Authorize(Policy = "Repository_A:Repository_Services")]
        public ActionResult Services()
        {
            // Unlike EndPoints and MessageTypes, this list view gets no model, so it takes no
            // filter.
            return View("~/Views/Admin/Services.cshtml");
        }

        [GallerelActivePart(IntegrationManagerLight.Services)]
        [Authorize(Policy = "Repository_AC:Repository_Services")]
        public async Task<ViewResult> Service(int id)
        {
            var viewResult = await GetReadOnlyView<Service>(id, null, null);

            return viewResult;
        }
        #endregion


        #region Contract
        [GallerelActivePart(IntegrationManagerLight.Services)]
        [Authorize(Policy = "Repository_A:Repository_Contracts")]
        public ActionResult Contracts()
        {
            return View("~/Views/Admin/Contracts.cshtml");
        }

        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_AC:Repository_Contracts")]
        public async Task<ViewResult> Contract(int id)
        {
            var viewResult = await GetReadOnlyView<Contract>(id, null, null);

            return viewResult;
        }
        #endregion

        #region CustomFields
        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_A:Repository_CustomFields")]
        public ActionResult CustomFields()
        {
            return View("~/Views/Admin/CustomFields.cshtml");
        }

        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_AC:Repository_CustomFields")]
        public async Task<ViewResult> CustomField(int id)
        {
            var viewResult = await GetReadOnlyView<CustomField>(id, null, null);

            return viewResult;
        }
        #endregion

        #region CustomMetaDatas
        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_A:Repository_CustomMetaDatas")]
        public ActionResult CustomMetaDatas()
        {
            return View("~/Views/Admin/CustomMetaDatas.cshtml");
        }

        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_AC:Repository_CustomMetaDatas")]
        public async Task<ViewResult> CustomMetaData(int id)
        {
            var viewResult = await GetReadOnlyView<CustomMetaData>(id, null, null);

            return viewResult;
        }
        #endregion

        #region DocumentationHealth
        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult DocumentationHealth()
        {
            return View("~/Views/Repository/DocumentationHealth.cshtml");
        }
        #endregion

        #region Articles / Snippets / Templates / DocumentProfiles
        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult Articles()
        {
            // Articles, Snippets, Templates and DocumentProfiles all render Articles.cshtml; the
            // ArticleDocumentType written into ViewBag here is their only difference.
            RepositoryService.ConfigureArticleWorkspace(ViewBag, ArticleDocumentType.Article);

            return View("~/Views/Admin/Articles.cshtml");
        }

        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult Snippets()
        {
            RepositoryService.ConfigureArticleWorkspace(ViewBag, ArticleDocumentType.Snippet);

            return View("~/Views/Admin/Articles.cshtml");
        }

        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult Templates()
        {
            RepositoryService.ConfigureArticleWorkspace(ViewBag, ArticleDocumentType.Template);

            return View("~/Views/Admin/Articles.cshtml");
        }

        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult DocumentProfiles()
        {
            RepositoryService.ConfigureArticleWorkspace(ViewBag, ArticleDocumentType.DocumentProfile);

            return View("~/Views/Admin/Articles.cshtml");
        }

        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_AC:Repository_Articles")]
        public async Task<ViewResult> Article(int id)
        {
            var viewResult = await GetReadOnlyView<Article>(id, null, null);

            return viewResult;
        }

        /// <summary>
        /// Downloads a single documentation article as Markdown.
        /// </summary>
        [Authorize(Policy = "Authenticated")]
        public async Task<ActionResult> DownloadArticleMarkdown(int id, string mode = "composed", int? resourceId = null, int? monitorViewId = null)
        {
            // mode is a free caller string, so it is URL-encoded; the optional ids are integers
            // and need none. Since mode is always present, the extras are appended with &, e.g. id
            // 7 and resourceId 3 give api/Articles/7/Markdown?mode=composed&resourceId=3.
            var apiEndpoint = $"api/Articles/{id}/Markdown?mode={WebUtility.UrlEncode(mode)}";
            if (resourceId.HasValue)
            {
                apiEndpoint += $"&resourceId={resourceId.Value}";
            }
            if (monitorViewId.HasValue)
            {
                apiEndpoint += $"&monitorViewId={monitorViewId.Value}";
            }
            var result = await _getDataService.GetActionDownloadDataAsStringAsync(apiEndpoint);

            // A null result and a result with null Content both end as a plain 404.
            if (result?.Content == null)
            {
                return NotFound();
            }

            // Missing metadata falls back to text/markdown and a name built from the id, so
            // article 7 downloads as article-7.md.
            return File(result.Content, result.ContentType ?? "text/markdown", result.Filename ?? $"article-{id}.md");
        }

        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_AC:Repository_Articles")]
        public async Task<ViewResult> Snippet(int id)
        {
            // Snippet, Template and DocumentProfile all load an Article and pass "Article" as the
            // third argument, so the three share one detail path.
            var viewResult = await GetReadOnlyView<Article>(id, null, "Article");

            return viewResult;
        }

        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_AC:Repository_Articles")]
        public async Task<ViewResult> Template(int id)
        {
            var viewResult = await GetReadOnlyView<Article>(id, null, "Article");

            return viewResult;
        }

        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_AC:Repository_Articles")]
        public async Task<ViewResult> DocumentProfile(int id)
        {
            var viewResult = await GetReadOnlyView<Article>(id, null, "Article");

            return viewResult;
        }

        /// <summary>
        /// Slug-based entry point for an Article, Snippet, Template or DocumentProfile.
        /// Resolves the row by its normalized slug, then redirects to the per-id view action.
        /// </summary>
        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_AC:Repository_Articles")]
        public async Task<ActionResult> ArticleBySlug(string slug)
        {
            // The check runs on the normalized value, so a slug that is null, blank or normalizes
            // to blank gets the 404 view without any API call.
            var normalizedSlug = ArticleSlugHelper.Normalize(slug);
            if (string.IsNullOrWhiteSpace(normalizedSlug))
            {
                var notFound = new System.Exception("The requested item was not found.");
                // The 404 model is built from a locally created exception whose message doubles as
                // the text shown; the empty list is passed in the slot where
                // CountIntegrationsForSystemInLandscape-style callers collect API calls, since
                // none were made.
                var notFoundResult = ErrorHelper.CreateError404ViewModel(notFound, true, "Not found", new List<string>(), notFound.Message);
                return View("Error/404", notFoundResult);
            }

            // GetOrError runs the lambda and returns a tuple; the code below treats a null first
            // item as failure and returns the second item, the error view, in that case.
            var (result, viewResult) = await GetOrError<Article>(async () =>
            {
                // The normalized slug, not the raw one, is encoded into the query, so the lookup
                // uses the same form that was checked above.
                var apiEndpoint = $"api/Articles/GetBySlug?slug={WebUtility.UrlEncode(normalizedSlug)}";
                var data = await _getDataService.GetDataInApiCollection(apiEndpoint, _jSettings);
                return data.ToObject<Article>();
            });

            if (result == null)
            {
                return viewResult;
            }

            // Only Snippet and Template get their own action; every other type, DocumentProfile
            // included, goes to Article. Example: DocumentType Snippet with ArticleId 12 redirects
            // to Snippet with id 12.
            var target = result.DocumentType switch
            {
                ArticleDocumentType.Snippet => RedirectToAction(nameof(Snippet), new { id = result.ArticleId }),
                ArticleDocumentType.Template => RedirectToAction(nameof(Template), new { id = result.ArticleId }),
                _ => RedirectToAction(nameof(Article), new { id = result.ArticleId })
            };

            return target;
        }
        #endregion

        #region Images
        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult Images()
        {
            return View("~/Views/Admin/Images.cshtml");
        }

        [GallerelActivePart(IntegrationManagerLight.Articles)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult Files()
        {
            // Files reuses the Images view and differs only by this ViewBag value; Images leaves
            // AssetKind unset.
            ViewBag.AssetKind = ReferenceKindFile;
            return View("~/Views/Admin/Images.cshtml");
        }
        #endregion

        #region Mapify
        /// <summary>
        /// The Mapify and BPM areas are gated by GallerelFeatures values, while the areas above use
        /// IntegrationManagerLight values.
        /// </summary>
        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_Maps")]
        public ActionResult Maps()
        {
            return View("~/Views/Admin/Maps.cshtml");
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_AC:Repository_Maps")]
        public async Task<ActionResult> Map(int id)
        {
            // Like the article-family detail actions, this passes a name ("Map") as the third
            // argument and returns the result as an ActionResult.
            var viewResult = await GetReadOnlyView<Mapify>(id, null, "Map");

            return viewResult;
        }
        #endregion
        #endregion

        #region BPM
        [GallerelActivePart(GallerelFeatures.BPM)]
        [Authorize(Policy = "Repository_A:Repository_Domains")]
        public ActionResult Domains()
        {
            return View("~/Views/Admin/Domains.cshtml");
        }

        [GallerelActivePart(GallerelFeatures.BPM)]
        [Authorize(Policy = "Repository_AC:Repository_Domains")]
        public async Task<ViewResult> Domain(int id)
        {
            var viewResult = await GetReadOnlyView<Domain>(id, null, null);

            return viewResult;
        }

        [GallerelActivePart(GallerelFeatures.BPM)]
        [Authorize(Policy = "Repository_A:Repository_BPMs")]
        public ActionResult BPMs()
        {
            return View("~/Views/Admin/BPMs.cshtml");
        }

        [GallerelActivePart(GallerelFeatures.BPM)]
        [Authorize(Policy = "Repository_AC:Repository_BPMs")]
        public async Task<ViewResult> BPM(int id)
        {
            var viewResult = await GetReadOnlyView<Gallerel.Libraries.Model.Config.BPM>(id, null, null);

            return viewResult;
        }
        #endregion

        #region C4DiagramSets
        /// <summary>
        /// C4 diagram sets are gated by the Mapify feature, not by a feature of their own.
        /// </summary>
        [GallerelActivePart(feature: GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public ActionResult C4DiagramSets()
        {
            return View("~/Views/Admin/C4DiagramSets.cshtml");
        }

        /// <summary>
        /// This detail action uses the same "Repository_A" policy as the list action, whereas the
        /// other detail actions here use "Repository_AC" policies.
        /// </summary>
        [GallerelActivePart(feature: GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> C4DiagramSetDetail(int id)
        {
            // The detail view gets no model, so this ViewBag value is the only place it learns
            // which diagram set to show; it is set before validation and so is also present when
            // an error result is returned.
            ViewBag.C4DiagramSetId = id;

            // A non-null result means access or loading failed and is returned as is, with
            // "Diagram Set Not Found" as its text; null means the page can render.
            var diagramSetLoadError = await ValidateC4DiagramSetAccessAsync(id, "Diagram Set Not Found");
            if (diagramSetLoadError != null)
            {
                return diagramSetLoadError;
            }

            return View("~/Views/Admin/C4DiagramSetDetail.cshtml");
        }

        #endregion
    }
}
