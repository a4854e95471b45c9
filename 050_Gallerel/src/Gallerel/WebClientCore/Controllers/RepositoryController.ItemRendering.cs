/*
 * Serves C4 architecture-diagram pages and Mermaid diagram text, and renders repository items as
 * partial views for embedding in other pages. RenderRepositoryItem maps a kind string to a
 * permission, an API path, a model type and a view, then fetches and deserializes the item.
 * Articles also get a macro context, filled from settings, the entity, node and resource
 * arguments. ResolveSnippetTokensForDisplayAsync then composes the article and expands its snippet
 * tokens in place. The static helpers build the reader-context query string and the HTML framing
 * for included or missing snippets. Failures are returned as error partial views, not thrown.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.WebClientCore;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models.Error;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Authorization.Services;
using System.IO;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.Libraries.Authorization.Model;
using System.Threading;
using System.Text;

namespace Gallerel.WebClientCore.Controllers
{
    public partial class RepositoryController : Controller
    {
        /// <summary>
        /// The access check runs before any download. A non-null result is a ready-made denial and
        /// is returned unchanged. The diagram text is then returned as UTF-8 plain text.
        /// </summary>
        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public async Task<ActionResult> C4DiagramMermaid(int id)
        {
            var permissionResult = await ValidateC4RepositoryAccessAsync(C4RepositoryUse.Render);
            if (permissionResult != null)
            {
                return permissionResult;
            }

            var downloadResult = await _getDataService.GetActionDownloadDataAsStringAsync($"api/C4Diagrams/{id}/mermaid");

            // The null-conditional covers both a missing download result and a result without
            // content, and both give a 404.
            if (downloadResult?.Content == null)
            {
                return NotFound();
            }

            return File(downloadResult.Content, "text/plain; charset=utf-8");
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public ActionResult C4DiagramCompare()
        {
            return View("~/Views/Admin/C4DiagramCompare.cshtml");
        }

        /// <summary>
        /// Access to the dynamic log view is checked on top of the policy attribute, so holding the
        /// diagram-set policy alone is not enough.
        /// </summary>
        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public ActionResult C4Dynamic(Guid interchangeId)
        {
            if (!CanAccessDynamicLogView())
            {
                return CreateC4ForbiddenResult(GetC4ForbiddenMessage(HttpContext));
            }

            // Only the interchange id reaches the view, through ViewBag; the view itself takes
            // care of loading what it shows.
            ViewBag.InterchangeId = interchangeId;
            return View("~/Views/Admin/C4Dynamic.cshtml");
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public ActionResult ComponentTypes()
        {
            return View("~/Views/Admin/ComponentTypes.cshtml");
        }

        [GallerelActivePart(GallerelFeatures.Mapify)]
        [Authorize(Policy = "Repository_A:Repository_C4DiagramSets")]
        public ActionResult ComponentTypeDetail(int id)
        {
            // Only the id is passed; the view loads the component type itself.
            ViewBag.Id = id;
            return View("~/Views/Repository/ComponentTypeDetail.cshtml");
        }
        /// <summary>
        /// Renders one repository item of the kind named by `what` as a partial view. The optional
        /// node, bound-entity, resource and entity arguments are used only when the item is an
        /// article, to fill its document macros. Errors of every kind come back as error partials,
        /// so callers always receive HTML.
        /// </summary>
        [GallerelActivePart(IntegrationManagerLight.Maps)]
        [Authorize(Policy = "Authenticated")]
        public async Task<PartialViewResult> RenderRepositoryItem(
            int id,
            string what,
            string nodeName = null,
            string nodeType = null,
            string nodeTechnology = null,
            int? nodeComponentTypeId = null,
            string nodeComponentTypeName = null,
            int? nodeComponentTypeIconSource = null,
            string nodeComponentTypeIconReference = null,
            int? boundEntityType = null,
            int? boundEntityId = null,
            int? resourceId = null,
            bool articleBodyOnly = false,
            int? monitorViewId = null,
            int? entityType = null,
            int? entityId = null)
        {
            // Collects every API path requested, so the error partials and log entries can show
            // which calls were attempted.
            var apiCalls = new List<string>();
            var requestUri = String.Empty;
            // An article opened with both a resource id and a monitor view id counts as a reader
            // request. It skips the user-permission check below and forwards both ids to the API.
            var articleRequest = what == ReferenceKindArticle
                && resourceId.HasValue
                && monitorViewId.HasValue;

            // An unknown kind maps to null and is rejected straight away. This switch, the model
            // switch and the view switch must list the same kinds, or a kind passes one step and
            // fails the next.
            var permissionChecked = what switch
            {
                "system" => PermissionObjectTypes.SystemsManage,
                "service" => PermissionObjectTypes.ProcessesManage,
                "contract" => PermissionObjectTypes.ContractsManage,
                "messagetype" => PermissionObjectTypes.MessagesManage,
                "endpoint" => PermissionObjectTypes.EndpointsManage,
                "domain" => PermissionObjectTypes.DomainsManage,
                "bpm" => PermissionObjectTypes.BPMsManage,
                ReferenceKindArticle => PermissionObjectTypes.ArticlesManage,
                _ => (PermissionObjectTypes?)null,
            };

            // Invalid request?
            if (!permissionChecked.HasValue ||
                (!articleRequest && !Permission.IsPermitted(_settings.UserPermissions, permissionChecked.Value)))
            {
                var partialViewModel = ExceptionExtensions.CreatePartialViewError500FromException(new Exception("Permission denied"), false, "You do not have permission to view this page", apiCalls);
                return PartialView("Error/500", partialViewModel);
            }

            try
            {
                // Reader ids are forwarded only for reader requests. For example, a kind of
                // "system" with id 42 gives "api/systems/42". A reader article with ids 7 and 3
                // gives "api/{what}s/42?resourceId=7&monitorViewId=3".
                int? readerResourceId = articleRequest ? resourceId : (int?)null;
                int? readerMonitorViewId = articleRequest ? monitorViewId : (int?)null;
                requestUri = $"api/{what}s/{id}{ArticleReaderContextQuery(readerResourceId, readerMonitorViewId)}";
                apiCalls.Add(requestUri);

                var collection = await _getDataService.GetDataInApiCollection(requestUri, _jSettings);

                // The API collection is turned into the concrete model type for the kind, and that
                // type decides the view below.
                object item = what switch
                {
                    "system" => collection.ToObject<Gallerel.Libraries.Model.Config.System>(),
                    "service" => collection.ToObject<Gallerel.Libraries.Model.Config.Service>(),
                    "contract" => collection.ToObject<Gallerel.Libraries.Model.Config.Contract>(),
                    "messagetype" => collection.ToObject<Gallerel.Libraries.Model.Config.MessageType>(),
                    "endpoint" => collection.ToObject<Gallerel.Libraries.Model.Config.EndPoint>(),
                    "domain" => collection.ToObject<Gallerel.Libraries.Model.Config.Domain>(),
                    "bpm" => collection.ToObject<Gallerel.Libraries.Model.Config.BPM>(),
                    ReferenceKindArticle => collection.ToObject<Gallerel.Libraries.Model.Config.Article>(),
                    _ => null,
                };

                var viewName = what switch
                {
                    "system" => "~/Views/Repository/System.cshtml",
                    "service" => "~/Views/Repository/Service.cshtml",
                    "contract" => "~/Views/Repository/Contract.cshtml",
                    "messagetype" => "~/Views/Repository/MessageType.cshtml",
                    "endpoint" => "~/Views/Repository/EndPoint.cshtml",
                    "domain" => "~/Views/Repository/Domain.cshtml",
                    "bpm" => "~/Views/Repository/BPM.cshtml",
                    ReferenceKindArticle => articleBodyOnly ? "~/Views/Monitor/Article.cshtml" : "~/Views/Repository/Article.cshtml",
                    _ => null,
                };

                // This guards against an empty result from deserialization, which is reported as
                // an item that could not be rendered.
                if (item == null || viewName == null)
                {
                    var partialViewModel = ExceptionExtensions.CreatePartialViewError500FromException(new Exception("Not found"), false, "Item could not be rendered", apiCalls);
                    return PartialView("Error/500", partialViewModel);
                }

                // Entity macros are applied before the node fields and before snippet resolution.
                // Snippet resolution only looks up a subject entity link when the context still
                // has no entity context, so entityType and entityId given here take precedence.
                if (item is Article renderedArticle)
                {
                    var macroContext = DocumentMacroRegistry.CreateArticleMacroContext(renderedArticle);
                    macroContext.CustomerName = _settings.CustomerName;
                    macroContext.EnvironmentName = _settings.Environment;
                    macroContext.ProductVersion = RepositoryService.GetProductVersion();
                    await ApplyEntityMacrosAsync(macroContext, entityType, entityId);
                    macroContext.NodeName = nodeName;
                    macroContext.NodeType = NormalizeNodeType(nodeType);
                    macroContext.NodeTechnology = nodeTechnology;
                    await ApplyNodeComponentTypeMacrosAsync(
                        macroContext,
                        boundEntityType,
                        boundEntityId,
                        nodeComponentTypeId,
                        nodeComponentTypeName,
                        nodeComponentTypeIconSource,
                        nodeComponentTypeIconReference);
                    // The resource is fetched whenever a resource id is given, even when this is
                    // not a reader request.
                    if (resourceId.HasValue)
                    {
                        DocumentMacroRegistry.ApplyResource(
                            macroContext,
                            await this.GetApiItemAsync<Resource>($"api/Resources/{resourceId.Value}"));
                    }
                    // The article is rewritten in place before it goes to the view. The reader ids
                    // (null outside reader requests) let the snippet source fetch in the same
                    // reader context.
                    await ResolveSnippetTokensForDisplayAsync(renderedArticle, macroContext, readerResourceId, readerMonitorViewId);
                    // The view receives the filled macro context.
                    ViewBag.DocumentMacroContext = macroContext;
                }
                ViewBag.RenderAsPartial = true;
                ViewBag.Id = id;
                return PartialView(viewName, item);
            }
            catch (HttpRequestException httpEx)
            {
                // Aggregate throws on an empty sequence, so the join is attempted only when at
                // least one call was recorded.
                var csvapiCalls = "";
                if (apiCalls.Count > 0)
                {
                    csvapiCalls = apiCalls.Aggregate((current, next) => current + ", " + next);
                }

                var cleanedString = LogHelper.CleanString(csvapiCalls);
                _logger.LogError(httpEx, cleanedString);

                // The HTTP exception is mapped to both a view name and a model, so the error
                // partial can match the failure.
                var (httpExceptionViewName, viewModelHttpException) = ExceptionExtensions.CreatePartialViewErrorFromWebException(httpEx, false, apiCalls);

                return PartialView(httpExceptionViewName, viewModelHttpException);
            }
            catch (Exception ex)
            {
                var csvapiCalls = apiCalls.Aggregate((current, next) => current + ", " + next);
                var cleanedString = LogHelper.CleanString(csvapiCalls);
                _logger.LogError(ex, cleanedString);

                // Any other failure becomes a generic 500 partial carrying the exception and the
                // attempted calls.
                var partialViewModel = ExceptionExtensions.CreatePartialViewError500FromException(ex, false, "Error in Generation of Integration", apiCalls);
                return PartialView("Error/500", partialViewModel);
            }
        }

        /// <summary>
        /// Fetches custom metadata only when the user holds the given permission. Otherwise it
        /// returns an empty list and makes no API call, so callers can always enumerate the result.
        /// </summary>
        private async Task<List<CustomMetaData>> IsPermittedGetCustomMetaDatas(string requestUri, PermissionObjectTypes objectType)
        {
            // User is allowed?

            List<CustomMetaData> customMetaData;
            if (Permission.IsPermitted(_settings.UserPermissions, objectType))
            {
                var metaDataCollection = await _getDataService.GetDataInApiCollection(requestUri, _jSettings);
                customMetaData = metaDataCollection.ToObject<List<CustomMetaData>>();
            }
            else
            {
                customMetaData = new List<CustomMetaData>();
            }

            return customMetaData;
        }

        /// <summary>
        /// Replaces the article's Content and ContentType with the composed and snippet-expanded
        /// result, so the article is changed in place. A null article is a no-op, and a null macro
        /// context is created from the article.
        /// </summary>
        private async Task ResolveSnippetTokensForDisplayAsync(
            Article article,
            DocumentMacroContext documentMacroContext = null,
            int? resourceId = null,
            int? monitorViewId = null)
        {
            if (article == null)
            {
                return;
            }

            documentMacroContext ??= DocumentMacroRegistry.CreateArticleMacroContext(article);
            documentMacroContext.CustomerName = _settings.CustomerName;
            documentMacroContext.EnvironmentName = _settings.Environment;
            documentMacroContext.ProductVersion = RepositoryService.GetProductVersion();
            // The assignment keeps a user name the caller has already set.
            documentMacroContext.CurrentUserName ??= CurrentUserDisplayName();
            // Without an HTTP context, the path base and host fall back to empty strings, so URLs
            // are built relative to the root.
            var pathBase = HttpContext?.Request?.PathBase.Value ?? string.Empty;
            var currentHost = HttpContext?.Request?.Host.Value ?? string.Empty;
            // A caller-supplied article URL is kept; one is built only when it is blank.
            if (string.IsNullOrWhiteSpace(documentMacroContext.ArticleUrl))
            {
                documentMacroContext.ArticleUrl = HtmlExtensions.BuildArticleUrl(article, pathBase);
            }

            // The subject entity is looked up from the article's links only when nothing set an
            // entity yet, the request is not in a monitor view and the article has an id.
            // Otherwise the link fetch is skipped.
            if (!documentMacroContext.HasEntityContext && !monitorViewId.HasValue && article.ArticleId.HasValue)
            {
                var links = await _repositoryService.GetArticleLinksAsync(article.ArticleId.Value);
                var subjectLink = DocumentMacroRegistry.ResolveSubjectEntityLink(links);
                if (subjectLink != null)
                {
                    await ApplyEntityMacrosAsync(
                        documentMacroContext,
                        (int)subjectLink.EntityType,
                        subjectLink.EntityId);
                }
            }

            // The policy is whatever an earlier step put in ViewBag. The `as` cast yields null
            // when it is absent or of another type.
            var securityPolicy = ViewBag.ArticleSecurityPolicy as ArticleSecurityPolicy;
            // The composer's source gets this controller and the reader ids, so included snippets
            // are fetched in the same reader context as the article.
            var composer = new ArticleMarkdownComposer(new ApiArticleComposerSource(this, resourceId, monitorViewId));
            // Unresolved context macros are dropped rather than left as raw tokens. The callbacks
            // format missing snippets, convert Markdown with the current path base and host, and
            // frame included snippets.
            var options = new ArticleCompositionOptions
            {
                UrlBase = pathBase,
                KeepUnresolvedContextMacros = false,
                FormatMissingSnippet = (token, reason, parentContentType) => BuildMissingSnippetPlaceholder(token, parentContentType, reason),
                RenderMarkdownToHtml = (markdown, context) => Processes.MarkdownConverter.Convert(
                    markdown,
                    false,
                    pathBase,
                    currentHost,
                    context,
                    securityPolicy),
                FrameProfileBasedSnippet = (snippet, content, parentContentType) => BuildIncludedSnippetFrame(snippet, content, parentContentType, pathBase),
            };

            // The raw composition runs first and fixes the final content type that expansion works
            // against. Blank composed content is stored unchanged without expansion.
            ArticleComposition composition = await composer.ComposeRawAsync(article);
            article.ContentType = composition.ContentType;
            article.Content = string.IsNullOrWhiteSpace(composition.Content)
                ? composition.Content
                : await composer.ExpandSnippetsAsync(composition.Content, composition.ContentType, documentMacroContext, options, new List<ArticleCompositionIssue>());
        }

        /// <summary>
        /// Builds the reader-context query, or an empty string unless both ids are present. `first`
        /// picks the separator: (7, 3) gives "?resourceId=7&amp;monitorViewId=3", with first false
        /// it gives "&amp;resourceId=7&amp;monitorViewId=3", and (7, null) gives "".
        /// </summary>
        public static string ArticleReaderContextQuery(int? resourceId, int? monitorViewId, bool first = true)
        {
            if (!resourceId.HasValue || !monitorViewId.HasValue)
            {
                return string.Empty;
            }

            return $"{(first ? "?" : "&")}resourceId={resourceId.Value}&monitorViewId={monitorViewId.Value}";
        }

        /// <summary>
        /// Wraps an included snippet's rendered content in a bordered div with a header that links
        /// to the snippet's edit page. The title falls back to the slug, then to an empty string,
        /// and both the title and the URL are HTML-encoded.
        /// </summary>
        private static string BuildIncludedSnippetFrame(Article snippet, string content, ArticleContentType parentContentType, string pathBase)
        {
            var title = global::System.Net.WebUtility.HtmlEncode(string.IsNullOrWhiteSpace(snippet.Title) ? snippet.Slug ?? string.Empty : snippet.Title);
            var editUrl = global::System.Net.WebUtility.HtmlEncode(BuildPath(pathBase, $"/Repository/Snippet/{snippet.ArticleId}/Edit"));
            var header = $"<div class=\"article-included-snippet-header small text-muted d-flex justify-content-between align-items-center mb-2\"><span><i class=\"far fa-fw fa-puzzle-piece\"></i> {title}</span><a href=\"{editUrl}\" data-testid=\"included-snippet-edit-notes\"><i class=\"far fa-fw fa-pen-to-square\"></i> Edit notes for {title}</a></div>";
            // Markdown parents get blank lines around each HTML piece so the markup stays apart
            // from the surrounding Markdown blocks. Other content types only need newlines.
            var separator = parentContentType == ArticleContentType.MarkDown ? "\n\n" : "\n";

            return $"{separator}<div class=\"article-included-snippet border rounded p-3 mb-3\" data-testid=\"included-snippet-frame\" data-snippet-id=\"{snippet.ArticleId}\">{separator}{header}{separator}{content}{separator}</div>{separator}";
        }

        /// <summary>
        /// Builds the inline red notice shown in place of a snippet that could not be resolved,
        /// with the HTML-encoded token and an optional reason.
        /// </summary>
        private static string BuildMissingSnippetPlaceholder(string token, ArticleContentType parentContentType, string reason)
        {
            var encodedToken = global::System.Net.WebUtility.HtmlEncode(token);
            var detail = "Missing snippet '" + encodedToken + "'";
            if (!string.IsNullOrWhiteSpace(reason))
            {
                detail = detail + " (" + reason + ")";
            }

            // In Markdown the span is padded with blank lines so it stands as its own block and
            // does not merge into the neighbouring text.
            if (parentContentType == ArticleContentType.MarkDown)
            {
                return "\n\n<span class=\"text-danger\">" + detail + "</span>\n\n";
            }

            return "<span class=\"text-danger\">" + detail + "</span>";
        }
    }
}
