/*
 * Renders one repository item as a partial view, choosing the API route, model type and view from
 * the item kind in `what`, after checking the user's permission for that kind. Articles take an
 * extra path before rendering. A macro context is filled from settings, node parameters, the bound
 * repository entity, the current user and an optional resource, and then snippet tokens in the
 * article body are expanded in place. Permission, not-found and request failures all return an
 * error partial view instead of throwing. The private helpers share `_getDataService` and
 * `_jSettings` for every Web API read.
 */
#nullable enable

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models.Error;
using Gallerel.WebClientCore.Processes;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

using IntegrationManagerLight = Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight;

namespace Gallerel.WebClientCore.Controllers
{
    public partial class RepositoryController : Controller
    {
        /// <summary>
        /// Loads the item of kind `what` with the given id and renders it; every node and resource
        /// parameter is used only when the item is an article.
        /// </summary>
        [GallerelActivePart(IntegrationManagerLight.Integrations)]
        [Authorize(Policy = "Repository_A:Repository_Integrations")]
        public async Task<PartialViewResult> RenderRepositoryItem(int id, string what, string? nodeName = null, string? nodeType = null, string? nodeTechnology = null, int? nodeComponentTypeId = null, string? nodeComponentTypeName = null, int? nodeComponentTypeIconSource = null, string? nodeComponentTypeIconReference = null, int? boundEntityType = null, int? boundEntityId = null, int? resourceId = null, string? resourceName = null, string? resourceType = null, string? resourceEnvironment = null, string? resourceCategory = null, string? resourceApplication = null, string? resourceDescription = null, string? resourceAgentName = null, string? resourceLogText = null, string? resourceState = null, bool articleBodyOnly = false)
        {
            // Keep track of API Calls for debugging purposes
            var apiCalls = new List<string>();

            // Assigned inside the try block; it stays empty when the request is refused before any
            // API call is made.
            var requestUrl = string.Empty;

            // Any `what` outside these eight kinds maps to null and is refused below, so an
            // unknown kind never reaches the Web API; this switch must list the same kinds as the
            // model and view switches further down.
            PermissionObjectTypes? permission = what switch
            {
                "system" => PermissionObjectTypes.Repository_Systems,
                "service" => PermissionObjectTypes.Repository_Services,
                "contract" => PermissionObjectTypes.Repository_Contracts,
                "messagetype" => PermissionObjectTypes.Repository_MessageTypes,
                "endpoint" => PermissionObjectTypes.Repository_EndPoints,
                "domain" => PermissionObjectTypes.Repository_Domains,
                "bpm" => PermissionObjectTypes.Repository_BPM,
                ReferenceKindArticle => PermissionObjectTypes.Repository_Articles,
                _ => null
            };

            // The permission check runs before any request, so a refused user leaves `apiCalls`
            // empty in the error model.
            if (!permission.HasValue || !Permission.IsPermitted(_settings.UserPermissions, permission.Value))
            {
                // A refused permission is reported through the generic 500 error view, with a
                // fixed message rather than a 403 result.
                var errorModel = ExceptionExtensions.CreatePartialViewError500FromException(new Exception("Permission denied"), isLocal: false, extendedMessage: "You do not have permission to view this page", apiCalls, redirectLoopInformation: "");
                return PartialView("Error/500", errorModel);
            }

            try
            {
                // The route is the kind with an "s" appended, so `what` "messagetype" and id 42
                // give "api/messagetypes/42".
                requestUrl = $"api/{what}s/{id}";
                // Recorded before the call so that the catch blocks can log and report which
                // request failed.
                apiCalls.Add(requestUrl);

                var content = await _getDataService.GetDataInApiCollection(requestUrl, _jSettings);

                // Deserializes the same JSON into the model class for the kind; JSON that
                // deserializes to null is treated as not found below.
                object? result = what switch
                {
                    "system" => content.ToObject<Libraries.Model.Config.System>(),
                    "service" => content.ToObject<Libraries.Model.Config.Service>(),
                    "contract" => content.ToObject<Libraries.Model.Config.Contract>(),
                    "messagetype" => content.ToObject<Libraries.Model.Config.MessageType>(),
                    "endpoint" => content.ToObject<Libraries.Model.Config.EndPoint>(),
                    "domain" => content.ToObject<Libraries.Model.Config.Domain>(),
                    "bpm" => content.ToObject<Libraries.Model.Config.BPM>(),
                    ReferenceKindArticle => content.ToObject<Libraries.Model.Config.Article>(),
                    _ => null
                };

                // For articles, `articleBodyOnly` switches to the Monitor article view instead of
                // the full repository article page.
                string? viewPath = what switch
                {
                    "system" => "~/Views/Repository/System.cshtml",
                    "service" => "~/Views/Repository/Service.cshtml",
                    "contract" => "~/Views/Repository/Contract.cshtml",
                    "messagetype" => "~/Views/Repository/MessageType.cshtml",
                    "endpoint" => "~/Views/Repository/EndPoint.cshtml",
                    "domain" => "~/Views/Repository/Domain.cshtml",
                    "bpm" => "~/Views/Repository/BPM.cshtml",
                    ReferenceKindArticle => articleBodyOnly ? "~/Views/Monitor/Article.cshtml" : "~/Views/Repository/Article.cshtml",
                    _ => null
                };

                // Both values come from switches over the same kind, so either one being null
                // means the item could not be mapped or read.
                if (result == null || viewPath == null)
                {
                    var notFoundModel = ExceptionExtensions.CreatePartialViewError500FromException(new Exception("Not found"), isLocal: false, extendedMessage: "Item could not be rendered", apiCalls, redirectLoopInformation: "");
                    return PartialView("Error/500", notFoundModel);
                }

                // Only articles need macros and snippet expansion; every other kind goes straight
                // to its view.
                var renderedArticle = result as Article;

                if (renderedArticle != null)
                {
                    // Settings and request values are layered onto the context in order, and later
                    // steps may overwrite earlier ones.
                    var macroContext = DocumentMacroRegistry.CreateArticleMacroContext(renderedArticle);
                    macroContext.CustomerName = _settings.CustomerName;
                    macroContext.EnvironmentName = _settings.Environment;
                    macroContext.ProductVersion = await _repositoryService.GetProductVersionAsync();
                    macroContext.NodeName = nodeName;
                    // A numeric node type is converted to its enum name so that macros always see
                    // a name.
                    macroContext.NodeType = NormalizeNodeType(nodeType);
                    macroContext.NodeTechnology = nodeTechnology;

                    // Resolves the node's component type and bound entity. Both lookups log and
                    // fall back on failure, so they never stop the article from rendering.
                    await ApplyNodeComponentTypeMacrosAsync(
                        macroContext,
                        boundEntityType,
                        boundEntityId,
                        nodeComponentTypeId,
                        nodeComponentTypeName,
                        nodeComponentTypeIconSource,
                        nodeComponentTypeIconReference);

                    // When the display name is blank, the domain user name is used instead.
                    if (_settings?.CurrentUser != null)
                    {
                        macroContext.CurrentUserName = _settings.CurrentUser.Name;

                        if (string.IsNullOrWhiteSpace(macroContext.CurrentUserName))
                        {
                            macroContext.CurrentUserName = _settings.CurrentUser.DomainUserName;
                        }
                    }

                    // The stored resource is read first, so that explicit request values can
                    // override single fields of it afterwards.
                    if (resourceId.HasValue)
                    {
                        // A null API response throws here and is handled by the general catch,
                        // which renders the whole item as a 500 error.
                        var resource = await GetApiItemAsync<Resource>($"api/Resources/{resourceId.Value}");
                        DocumentMacroRegistry.ApplyResource(macroContext, resource);
                    }

                    // A non-blank request value wins; for example, a `resourceName` of "  " keeps
                    // the name taken from the API resource.
                    macroContext.ResourceName = string.IsNullOrWhiteSpace(resourceName) ? macroContext.ResourceName : resourceName;
                    macroContext.ResourceType = string.IsNullOrWhiteSpace(resourceType) ? macroContext.ResourceType : resourceType;
                    macroContext.ResourceEnvironment = string.IsNullOrWhiteSpace(resourceEnvironment) ? macroContext.ResourceEnvironment : resourceEnvironment;
                    macroContext.ResourceCategory = string.IsNullOrWhiteSpace(resourceCategory) ? macroContext.ResourceCategory : resourceCategory;
                    macroContext.ResourceApplication = string.IsNullOrWhiteSpace(resourceApplication) ? macroContext.ResourceApplication : resourceApplication;
                    macroContext.ResourceDescription = string.IsNullOrWhiteSpace(resourceDescription) ? macroContext.ResourceDescription : resourceDescription;
                    macroContext.ResourceAgentName = string.IsNullOrWhiteSpace(resourceAgentName) ? macroContext.ResourceAgentName : resourceAgentName;
                    macroContext.ResourceLogText = string.IsNullOrWhiteSpace(resourceLogText) ? macroContext.ResourceLogText : resourceLogText;
                    macroContext.ResourceState = string.IsNullOrWhiteSpace(resourceState) ? macroContext.ResourceState : resourceState;

                    // Rewrites `renderedArticle.Content` in place, so the view receives the
                    // expanded body through `result`.
                    await ResolveSnippetTokensForDisplayAsync(renderedArticle, macroContext);
                    ViewBag.DocumentMacroContext = macroContext;
                }

                // Views read this flag to render without their full page layout.
                ViewBag.RenderAsPartial = true;

                // Make the repository item's id available in the ViewBag for views that need it.
                ViewBag.Id = id;

                return PartialView(viewPath, result);
            }
            catch (HttpRequestException ex)
            {
                // Joins the recorded calls with ", "; for example, ["api/systems/5"] gives
                // "api/systems/5".
                var requestUri = "";
                if (apiCalls.Count > 0)
                {
                    requestUri = apiCalls.Aggregate((current, next) => current + ", " + next);
                }

                _logger.LogError(ex, LogHelper.CleanString(requestUri));

                // Returns both the error view path and the model, so the error view can depend on
                // the failed response.
                var (errorUrl, errorModel) = ExceptionExtensions.CreatePartialViewErrorFromWebException(ex, false, apiCalls);
                return PartialView(errorUrl, errorModel);
            }
            catch (Exception ex)
            {
                // Covers any other failure, including deserialization errors and failed resource
                // reads, after the request URL has been recorded.
                var requestUri = apiCalls.Aggregate((current, next) => current + ", " + next);
                _logger.LogError(ex, LogHelper.CleanString(requestUri));
                var errorModel = ExceptionExtensions.CreatePartialViewError500FromException(ex, isLocal: false, extendedMessage: "Error in Generation of Integration", apiCalls, redirectLoopInformation: "");
                return PartialView("Error/500", errorModel);
            }
        }

        /// <summary>
        /// Returns an empty list without calling the API when the user lacks permission for
        /// `objectType`, so callers never need a null check.
        /// </summary>
        private async Task<List<CustomMetaData>> IsPermittedGetCustomMetaDatas(string requestUri, PermissionObjectTypes objectType)
        {
            if (Permission.IsPermitted(_settings.UserPermissions, objectType))
            {
                // The URI is used as given; callers build it.
                var content = await _getDataService.GetDataInApiCollection(requestUri, _jSettings);
                return content.ToObject<List<CustomMetaData>>();

            }

            return [];
        }

        /// <summary>
        /// Replaces the article body with its composed and snippet-expanded form; when no context
        /// is passed, one is created from the article.
        /// </summary>
        private async Task ResolveSnippetTokensForDisplayAsync(Article article, DocumentMacroContext? documentMacroContext = null)
        {
            if (article == null)
            {
                return;
            }

            if (documentMacroContext == null)
            {
                documentMacroContext = DocumentMacroRegistry.CreateArticleMacroContext(article);
            }

            // Overwrites these values even on a context supplied by the caller.
            documentMacroContext.CustomerName = _settings.CustomerName;
            documentMacroContext.EnvironmentName = _settings.Environment;
            documentMacroContext.ProductVersion = await _repositoryService.GetProductVersionAsync();

            // The path base prefixes generated links, such as snippet edit links and markdown
            // URLs, so they work when the app is hosted under a sub-path.
            var pathBase = this.HttpContext?.Request?.PathBase.Value ?? string.Empty;
            var currentHost = this.HttpContext?.Request?.Host.Value ?? string.Empty;

            // The composer reads referenced articles through this controller.
            var composer = new ArticleMarkdownComposer(new ApiArticleComposerSource(this));

            // With `KeepUnresolvedContextMacros` false, macros that the context cannot resolve are
            // not kept in the output. The three callbacks decide how missing snippets, markdown
            // and included snippets appear.
            var options = new ArticleCompositionOptions
            {
                UrlBase = pathBase,
                KeepUnresolvedContextMacros = false,
                FormatMissingSnippet = (token, reason, parentContentType) => BuildMissingSnippetPlaceholder(token, parentContentType, reason),
                RenderMarkdownToHtml = (markdown, context) => MarkdownConverter.Convert(markdown, false, pathBase, currentHost, context),
                FrameProfileBasedSnippet = (snippet, content, parentContentType) => BuildIncludedSnippetFrame(snippet, content, parentContentType, pathBase)
            };

            // The raw composition decides the content type, which is copied onto the article
            // before any expansion.
            var distributable = await composer.ComposeRawAsync(article);

            article.ContentType = distributable.ContentType;

            // A blank body has nothing to expand, so it is stored as composed and expansion is
            // skipped.
            if (string.IsNullOrWhiteSpace(distributable.Content))
            {
                article.Content = distributable.Content;
                return;
            }

            // The expansion receives the composed content type so that the callbacks can format
            // each inserted piece for Markdown or for other content.
            article.Content = await composer.ExpandSnippetsAsync(
                distributable.Content,
                distributable.ContentType,
                documentMacroContext,
                options);
        }

        /// <summary>
        /// Wraps an included snippet's content in a bordered block with a header that shows its
        /// title and a link for editing it.
        /// </summary>
        private static string BuildIncludedSnippetFrame(Article snippet, string content, ArticleContentType parentContentType, string pathBase)
        {
            // Falls back from the title to the slug and then to an empty string, so the header
            // never shows null.
            var title = !string.IsNullOrWhiteSpace(snippet.Title) ? snippet.Title : snippet.Slug ?? string.Empty;
            var encodedTitle = WebUtility.HtmlEncode(title);
            // The edit path for the snippet's id is joined with the path base by `BuildPath` and
            // HTML-encoded for the href attribute.
            var editUri = WebUtility.HtmlEncode(BuildPath(pathBase, $"/Repository/Snippet/{snippet.ArticleId}/Edit"));

            var header = "<div class=\"article-included-snippet-header small text-muted d-flex justify-content-between align-items-center mb-2\">"
                + $"<span><i class=\"far fa-fw fa-puzzle-piece\"></i> {encodedTitle}</span>"
                + $"<a href=\"{editUri}\" data-testid=\"included-snippet-edit-notes\"><i class=\"far fa-fw fa-pen-to-square\"></i> Edit notes for {encodedTitle}</a></div>";

            // In Markdown, blank lines around the HTML block keep it apart from the surrounding
            // paragraphs; other content types only need a newline.
            var separator = parentContentType == ArticleContentType.Markdown ? "\n\n" : "\n";
            return $"{separator}<div class=\"article-included-snippet border rounded p-3 mb-3\" data-testid=\"included-snippet-frame\" data-snippet-id=\"{snippet.ArticleId}\">{separator}{header}{separator}{content}{separator}</div>{separator}";
        }

        /// <summary>
        /// Builds a red inline notice for a snippet token that could not be resolved, with the
        /// reason in parentheses when one is given.
        /// </summary>
        private static string BuildMissingSnippetPlaceholder(string token, ArticleContentType parentContentType, string reason)
        {
            // The token is HTML-encoded before it goes into the markup; the reason is appended as
            // given.
            var escapedToken = WebUtility.HtmlEncode(token);
            var message = $"Missing snippet '{escapedToken}'";

            if (!string.IsNullOrWhiteSpace(reason))
            {
                message += $" ({reason})";
            }

            // Blank lines in Markdown place the notice in its own block.
            return parentContentType == ArticleContentType.Markdown
                ? $"\n\n<span class=\"text-danger\">{message}</span>\n\n"
                : $"<span class=\"text-danger\">{message}</span>";
        }

        /// <summary>
        /// Adds the node and component type macros to the render context.
        /// </summary>
        private async Task ApplyNodeComponentTypeMacrosAsync(DocumentMacroContext macroContext, int? boundEntityType, int? boundEntityId, int? nodeComponentTypeId, string? nodeComponentTypeName, int? nodeComponentTypeIconSource, string? nodeComponentTypeIconReference)
        {
            // Default to the Component Type values passed in for the node.
            var name = nodeComponentTypeName;
            // A null icon source becomes the enum's default value.
            var iconSource = (IconSourceType?)nodeComponentTypeIconSource ?? default;
            var iconReference = nodeComponentTypeIconReference;

            // A stored Component Type id takes precedence over the passed values.
            if (nodeComponentTypeId.HasValue && nodeComponentTypeId.Value > 0)
            {
                // A failed lookup is logged as a warning and the values passed in are kept, so the
                // article still renders.
                try
                {
                    var content = await _getDataService.GetDataInApiCollection($"api/C4ComponentTypes/{nodeComponentTypeId.Value}", _jSettings);
                    var componentType = content?.ToObject<C4ComponentTypeModel>();

                    // A null response leaves the passed values unchanged.
                    if (componentType != null)
                    {
                        name = componentType.Name;
                        iconSource = componentType.IconSource;
                        iconReference = componentType.IconReference;
                    }
                }
                catch (Exception exc)
                {
                    _logger.LogWarning(exc, "Could not resolve Component Type {ComponentTypeId} for the node macros; using the node's resolved values", nodeComponentTypeId);
                }
            }

            // Resolves to null when no entity is bound or its read failed.
            var entity = await GetNodeEntityAsync(boundEntityType, boundEntityId);

            // Passes the application root URL and the path base so that entity links and icon
            // paths can be built relative to the site.
            NodeEntityMacroContext.Apply(macroContext, entity, name, iconSource, iconReference, this.Url.Content("~/"), this.HttpContext?.Request?.PathBase.Value ?? string.Empty);
        }

        /// <summary>
        /// Reads the repository item the node is bound to, used to resolve the @Node object macros.
        /// </summary>
        private async Task<NodeEntityInfo?> GetNodeEntityAsync(int? boundEntityType, int? boundEntityId)
        {
            // Returns null when the type or id is missing, or when the id is zero or negative,
            // without making an API call.
            if (!boundEntityType.HasValue || !boundEntityId.HasValue || boundEntityId.Value <= 0)
            {
                return null;
            }

            try
            {
                // Entity types without a case here fall through to return null.
                switch ((C4NodeEntityType)boundEntityType.Value)
                {
                    case C4NodeEntityType.System:
                        var system = await GetApiItemAsync<Libraries.Model.Config.System>($"api/Systems/{boundEntityId.Value}");
                        return NodeEntityInfo.From(system);

                    case C4NodeEntityType.Service:
                        var service = await GetApiItemAsync<Libraries.Model.Config.Service>($"api/Services/{boundEntityId.Value}");
                        return NodeEntityInfo.From(service);

                    case C4NodeEntityType.Integration:
                        var integration = await GetApiItemAsync<Libraries.Model.Config.Integration>($"api/Integrations/{boundEntityId.Value}");
                        return NodeEntityInfo.From(integration);

                    case C4NodeEntityType.Contract:
                        var contract = await GetApiItemAsync<Libraries.Model.Config.Contract>($"api/Contracts/{boundEntityId.Value}");
                        return NodeEntityInfo.From(contract);

                    case C4NodeEntityType.MessageType:
                        var messageType = await GetApiItemAsync<Libraries.Model.Config.MessageType>($"api/MessageTypes/{boundEntityId.Value}");
                        return NodeEntityInfo.From(messageType);
                }
            }
            catch (Exception exc)
            {
                // Any read failure is logged and leads to null, so the node macros simply lack the
                // entity.
                _logger.LogWarning(exc, "Could not read the bound entity {EntityType} {EntityId} for the node macros", boundEntityType, boundEntityId);
            }

            return null;
        }

        /// <summary>
        /// Reads one item and deserializes it to `T`. It throws when the response is null, so
        /// callers must catch.
        /// </summary>
        private async Task<T> GetApiItemAsync<T>(string requestUri)
        {
            var content = await _getDataService.GetDataInApiCollection(requestUri, _jSettings);

            if (content == null)
            {
                throw new InvalidOperationException("The Web API returned an empty response for " + requestUri);
            }

            // The null-forgiving operator only silences the warning; a JSON null can still give a
            // null `T`.
            return content.ToObject<T>()!;
        }

        /// <summary>
        /// Node types may arrive as a numeric code or as the enum name; numeric codes are converted to the name.
        /// </summary>
        private static string? NormalizeNodeType(string? nodeType)
        {
            // Null or whitespace input is returned unchanged.
            if (string.IsNullOrWhiteSpace(nodeType))
            {
                return nodeType;
            }

            // Only integers defined in `C4ElementKind` are converted; an undefined code such as
            // "99" stays the string "99".
            if (int.TryParse(nodeType, out var code) && Enum.IsDefined(typeof(C4ElementKind), code))
            {
                return ((C4ElementKind)code).ToString();
            }

            // Non-numeric input is assumed to be a name already and is passed through.
            return nodeType;
        }
    }
}
