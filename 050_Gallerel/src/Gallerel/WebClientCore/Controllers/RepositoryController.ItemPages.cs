/*
 * Serves the repository area's browsing pages. Each list action returns a fixed Razor view,
 * sometimes with a filter model or ViewBag settings, and each detail action hands an id to the
 * shared GetReadOnlyView<T> helper for its entity type. The Article, Snippet, Template and
 * DocumentProfile lists all render one Articles view and differ only in the document type written
 * to ViewBag, while Images and Files share the Images view. Markdown downloads and slug lookups
 * build API paths for the controller's data service and turn a missing result into a 404 or into
 * the error result from GetOrError. A private helper counts active integrations for one system
 * through the same service and records each path it calls in a list the caller owns.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Services;
using Newtonsoft.Json;
using Gallerel.WebClientCore.Filters;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using Microsoft.AspNetCore.Authorization;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Models.Generic.ProductSecurity;
using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.WebClientCore;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Core;

namespace Gallerel.WebClientCore.Controllers
{
    public partial class RepositoryController : Controller
    {
        /// <summary>
        /// Returns the number of active integrations for one system, or 0 when any step inside the
        /// try throws, so a failed call and a real count of zero look the same to the caller.
        /// </summary>
        private async Task<int> CountIntegrationsForSystemInLandscape(List<string> apiCalls, IntegrationLandscapeViewModel viewModel, Gallerel.Libraries.Model.Config.System system)
        {
            try
            {
                // The system's id goes into the route; for SystemId 12 the path is
                // api/integrations/CountActiveBySystemId/12.
                var apiCall = $"api/integrations/CountActiveBySystemId/{system.SystemId.Value}";

                // The path is added to the caller's list before the request is made, so it stays
                // listed even when the fetch or the conversion then throws.
                apiCalls.Add(apiCall);

                var data = await _getDataService.GetDataInApiCollection(apiCall, _jSettings);

                var integrationCount = data.ToObject<int>();

                return integrationCount;
            }
            catch (System.Exception ex)
            {
                // The exception is logged and not rethrown, so one failing count doesn't stop the
                // caller; execution falls through to the return of 0 below.
                _logger.LogError(ex, "There is a problem to count the number of Integrations in the Landscape. ");
            }
            
            return 0;
        }

        /// <summary>
        /// List pages in this controller use Repository_A policies and the matching detail pages
        /// use Repository_AC ones; each action also carries its own feature gate.
        /// </summary>
        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.Guidelines)]
        [Authorize(Policy = "Repository_A:Repository_EndPoints")]
        public ActionResult EndPoints(string filter = null)
        {
            // A null filter, which is the default for this action, goes into the model unchanged.
            FilterViewModel filterViewModel = new FilterViewModel { Filter = filter };

            // The view is named by full path under Views/Admin, so it is found there and not in
            // this controller's own view folder.
            return View("~/Views/Admin/EndPoints.cshtml", filterViewModel);
        }

        /// <summary>
        /// EndPoint is gated by C4ModelDiagram, while the EndPoints list above is gated by
        /// Guidelines.
        /// </summary>
        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_AC:Repository_EndPoints")]
        public async Task<ViewResult> EndPoint(int id)
        {
            // Loading the endpoint and building the read-only page are left entirely to
            // GetReadOnlyView, chosen by the type argument and the id.
            return await this.GetReadOnlyView<EndPoint>(id);

        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.Guidelines)]
        [Authorize(Policy = "Repository_A:Repository_MessageTypes")]
        public ActionResult MessageTypes(string filter = "")
        {
            // Unlike EndPoints, the filter here defaults to an empty string, so the model gets an
            // empty filter, not null, when the request has none.
            FilterViewModel filterViewModel = new FilterViewModel { Filter = filter };

            return View("~/Views/Admin/MessageTypes.cshtml", filterViewModel);
        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.Guidelines)]
        [Authorize(Policy = "Repository_AC:Repository_MessageTypes")]
        public async Task<ViewResult> MessageType(int id)
        {
            return await this.GetReadOnlyView<MessageType>(id);
        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.Systems)]
        [Authorize(Policy = "Repository_A:Repository_Services")]
        public ActionResult Services()
        {
            return View("~/Views/Admin/Services.cshtml");
        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.Systems)]
        [Authorize(Policy = "Repository_AC:Repository_Services")]
        public async Task<ViewResult> Service(int id)
        {
            return await this.GetReadOnlyView<Service>(id);

        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.Systems)]
        [Authorize(Policy = "Repository_A:Repository_Contracts")]
        public ActionResult Contracts()
        {
            return View("~/Views/Admin/Contracts.cshtml");
        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_AC:Repository_Contracts")]
        public async Task<ViewResult> Contract(int id)
        {
            return await this.GetReadOnlyView<Contract>(id);
        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_A:Repository_CustomFields")]
        public ActionResult CustomFields()
        {
            return View("~/Views/Admin/CustomFields.cshtml");
        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_AC:Repository_CustomFields")]
        public async Task<ViewResult> CustomField(int id)
        {
            return await this.GetReadOnlyView<CustomField>(id);
        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_A:Repository_CustomMetaDatas")]
        public ActionResult CustomMetaDatas()
        {
            return View("~/Views/Admin/CustomMetaDatas.cshtml");
        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_AC:Repository_CustomMetaDatas")]
        public async Task<ViewResult> CustomMetaData(int id)
        {
            return await this.GetReadOnlyView<CustomMetaData>(id);
        }

        // Articles/Snippets/Templates.

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult DocumentationHealth()
        {
            // This is the only view in the controller taken from Views/Repository; every other
            // action uses Views/Admin.
            return View("~/Views/Repository/DocumentationHealth.cshtml");
        }
        
        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult Articles()
        {
            // The document type written to ViewBag is the only thing that tells the shared
            // Articles view which list to act as; Snippets, Templates and DocumentProfiles call
            // the same method with their own type before returning the same view.
            RepositoryService.ConfigureArticleWorkspace(ViewBag, ArticleDocumentType.Article);

            return View("~/Views/Admin/Articles.cshtml");
        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult Snippets()
        {
            RepositoryService.ConfigureArticleWorkspace(ViewBag, ArticleDocumentType.Snippet);
            return View("~/Views/Admin/Articles.cshtml");
        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult Templates()
        {
            RepositoryService.ConfigureArticleWorkspace(ViewBag, ArticleDocumentType.Template);
            return View("~/Views/Admin/Articles.cshtml");
        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult DocumentProfiles()
        {
            RepositoryService.ConfigureArticleWorkspace(ViewBag, ArticleDocumentType.DocumentProfile);
            return View("~/Views/Admin/Articles.cshtml");
        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_AC:Repository_Articles")]
        public async Task<ViewResult> Article(int id, int? entityType = null, int? entityId = null)
        {
            // entityType and entityId are optional and passed through as named arguments; both
            // stay null when the request leaves them out.
            return await this.GetReadOnlyView<Article>(id, entityType: entityType, entityId: entityId);
        }

        /// <summary>
        /// Downloads an article as a markdown file via the authenticated main API proxy.
        /// </summary>
        [Authorize(Policy = "Authenticated")]
        public async Task<ActionResult> DownloadArticleMarkdown(int id, string mode = "composed", int? resourceId = null, int? monitorViewId = null)
        {
            // The mode is URL-encoded into the query; with id 7, the default mode and resourceId
            // 3, the path becomes api/Articles/7/Markdown?mode=composed&resourceId=3.
            var apiCall = $"api/Articles/{id}/Markdown?mode={(global::System.Net.WebUtility.UrlEncode(mode))}";
            // Each optional id is appended only when it has a value, and resourceId always comes
            // before monitorViewId when both are given.
            if (resourceId.HasValue) apiCall += $"&resourceId={resourceId.Value}";
            if (monitorViewId.HasValue) apiCall += $"&monitorViewId={monitorViewId.Value}";

            var result = await _getDataService.GetActionDownloadDataAsStringAsync(apiCall);
            // A null result, or a result whose Content is null, gives a 404; content that is empty
            // but not null is still sent as a file.
            if (result?.Content == null) return NotFound();

            // The server's content type and file name are used when present; otherwise
            // text/markdown and a name such as article-7.md are used.
            return File(result.Content, result.ContentType ?? "text/markdown", result.Filename ?? $"article-{id}.md");
        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_AC:Repository_Articles")]
        public async Task<ViewResult> Snippet(int id)
        {
            // A snippet loads as an Article entity; nameof(Article) passes the string "Article" as
            // selectedArticle, the same as Template and DocumentProfile do.
            return await this.GetReadOnlyView<Article>(id, name: nameof(Article));
        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_AC:Repository_Articles")]
        public async Task<ViewResult> Template(int id)
        {
            return await this.GetReadOnlyView<Article>(id, name: nameof(Article));
        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_AC:Repository_Articles")]
        public async Task<ViewResult> DocumentProfile(int id)
        {
            return await this.GetReadOnlyView<Article>(id, name: nameof(Article));
        }

        /// <summary>
        /// Redirects slug URLs to the matching Repository Article, Snippet or Template page.
        /// </summary>
        /// <param name="slug">The requested slug; it is normalized before the lookup.</param>
        /// <returns>A redirect to the matching page, a 404 error view for an empty slug, or the error result when not found.</returns>
        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_AC:Repository_Articles")]
        public async Task<ActionResult> ArticleBySlug(string slug)
        {
            // Normalizing comes before the blank check, so a slug that normalizes to blank takes
            // the 404 path even if the raw value wasn't blank.
            var normalizedSlug = ArticleSlugHelper.Normalize(slug);

            if (string.IsNullOrWhiteSpace(normalizedSlug))
            {
                // The exception is created only to carry its message into the 404 model and is
                // never thrown.
                var invalidSlugException = new System.Exception("The requested item was not found.");
                var errorViewModel = ErrorHelper.CreateError404ViewModel(invalidSlugException, true, "Not found", new List<string>(), invalidSlugException.Message);

                // This early return skips the API entirely.
                return View("Error/404", errorViewModel);
            }

            // GetOrError returns a pair; a null article is the signal to return the error result
            // it supplied instead of redirecting.
            var (article, errorResult) = await this.GetOrError<Article>(async () =>
            {
                // The normalized slug is URL-encoded into the query string, so characters such as
                // & or spaces can't split or change the query.
                var data = await _getDataService.GetDataInApiCollection("api/Articles/GetBySlug?slug=" + global::System.Net.WebUtility.UrlEncode(normalizedSlug), _jSettings);
                return data.ToObject<Article>();
            });

            if (article == null)
            {
                return errorResult;

            }

            // Snippets and Templates get their own detail actions; every other document type,
            // DocumentProfile included, is sent to Article, and all three redirects carry the
            // article's ArticleId as id.
            return article.DocumentType switch
            {
                ArticleDocumentType.Snippet => RedirectToAction(nameof(Snippet), new { id = article.ArticleId}),
                ArticleDocumentType.Template => RedirectToAction(nameof(Template), new { id = article.ArticleId}),
                _ => RedirectToAction(nameof(Article), new { id = article.ArticleId})
            };
        }


        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult Images()
        {
            return View("~/Views/Admin/Images.cshtml");
        }

        [GallerelActivePart(integrationManagerParts: IntegrationManagerLight.C4ModelDiagram)]
        [Authorize(Policy = "Repository_A:Repository_Articles")]
        public ActionResult Files()
        {
            // Setting AssetKind is the only thing that sets Files apart from Images, which renders
            // the same view without it.
            ViewBag.AssetKind = ReferenceKindFile;
            return View("~/Views/Admin/Images.cshtml");
        }

        /// <summary>
        /// Map pages are gated by the Mapify feature rather than by an IntegrationManagerLight
        /// part.
        /// </summary>
        [GallerelActivePart(integrationManagerParts: GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_Maps")]
        public ActionResult Maps()
        {
            return View("~/Views/Admin/Maps.cshtml");
        }

        [GallerelActivePart(integrationManagerParts: GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_AC:Repository_Maps")]
        public async Task<ActionResult> Map(int id)
        {
            // Map passes nameof(Map), the string "Map", as selectedArticle, while the article
            // detail actions pass "Article".
            return await this.GetReadOnlyView<Mapify>(id, name: nameof(Map));
        }
        /// <summary>
        /// The gate combines the Mapify and Metrify flags with AnyOf set to true; Domains and
        /// Domain are the only actions here that use AnyOf.
        /// </summary>
        [GallerelActivePart(integrationManagerParts: GallerelFeatures.Mapify | GallerelFeatures.Metrify, AnyOf = true)]
        [Authorize(Policy = "Repository_A:Repository_Domains")]
        public ActionResult Domains()
        {
            return View("~/Views/Admin/Domains.cshtml");
        }
        [GallerelActivePart(integrationManagerParts: GallerelFeatures.Mapify | GallerelFeatures.Metrify, AnyOf = true)]
        [Authorize(Policy = "Repository_AC:Repository_Domains")]
        public async Task<ViewResult> Domain(int id)
        {
            return await this.GetReadOnlyView<Domain>(id);
        }
        /// <summary>
        /// The process model pages are gated by the BPM feature and use Repository_BPMs policies.
        /// </summary>
        [GallerelActivePart(integrationManagerParts: GallerelFeatures.BPM)]
        [Authorize(Policy = "Repository_A:Repository_BPMs")]
        public ActionResult BPMs()
        {
            return View("~/Views/Admin/BPMs.cshtml");
        }
        [GallerelActivePart(integrationManagerParts: GallerelFeatures.BPM)]
        [Authorize(Policy = "Repository_AC:Repository_BPMs")]
        public async Task<ViewResult> BPM(int id)
        {
            return await this.GetReadOnlyView<BPM>(id);
        }
        /// <summary>
        /// The C4 diagram set list is gated by Mapify, though its policy is named for
        /// C4DiagramSets.
        /// </summary>
        [GallerelActivePart(integrationManagerParts: GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public ActionResult C4DiagramSets()
        {
            return View("~/Views/Admin/C4DiagramSets.cshtml");
        }
    }
}
