/*
 * Prepares read-only repository views and checks the references inside a document's text.
 * GetReadOnlyView loads a model through GetOrError. When the model is an Article, it builds a
 * macro context, fills it with entity values, resolves snippet tokens against it and hands the
 * context to the view through ViewBag. VerifyDocumentReferences extracts reference tokens from
 * posted content and verifies them concurrently, sending each one to a verifier by kind. Each
 * verifier starts from a "missing" item and upgrades it only after an API lookup and
 * classification succeed. All lookups share _getDataService with _jSettings, and URLs are built
 * relative to the request PathBase.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Model.Api.v5;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Controllers
{
    public partial class RepositoryController : Controller
    {
        /// <summary>
        /// Starts from the node's own type name and icon, replaces them with the Component Type
        /// fetched from the API when the node has a positive type id, and fetches the bound entity
        /// only when an entity type is set. The result is applied to macroContext, so a failed type
        /// lookup degrades to the node values instead of failing the view.
        /// </summary>
        private async Task ApplyNodeComponentTypeMacrosAsync(
            DocumentMacroContext macroContext,
            int? boundEntityType,
            int? boundEntityId,
            int? nodeComponentTypeId,
            string nodeComponentTypeName,
            int? nodeComponentTypeIconSource,
            string nodeComponentTypeIconReference)
        {
            var typeName = nodeComponentTypeName;
            // A null icon source becomes the enum value 0 through GetValueOrDefault.
            var typeIconSource = (IconSourceType)nodeComponentTypeIconSource.GetValueOrDefault();
            var typeIconReference = nodeComponentTypeIconReference;

            // A null, zero or negative id skips the API call, so the node values are used
            // unchanged.
            if (nodeComponentTypeId.HasValue && nodeComponentTypeId.Value > 0)
            {
                try
                {
                    var typeResult = await _getDataService.GetDataInApiCollection(
                        $"api/C4ComponentTypes/{nodeComponentTypeId.Value}",
                        _jSettings);
                    var componentTypeModel = typeResult?.ToObject<C4ComponentTypeModel>();
                    // All three values are replaced together, so the name and the icon always come
                    // from one source; a null field on the fetched model still overwrites the node
                    // value.
                    if (componentTypeModel != null)
                    {
                        typeName = componentTypeModel.Name;
                        typeIconSource = componentTypeModel.IconSource;
                        typeIconReference = componentTypeModel.IconReference;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including one thrown by ToObject, is only logged. Execution
                    // continues with the node values, so the macros are still applied.
                    _logger.LogWarning(
                        ex,
                        "Could not resolve Component Type {ComponentTypeId} for the node macros; using the node's resolved values",
                        nodeComponentTypeId);
                }
            }

            // A null or zero entity type yields a null bound entity without calling the repository
            // service.
            var boundEntity = (boundEntityType.HasValue &&
                boundEntityType.Value != 0)
                ? await _repositoryService.GetMacroEntityAsync(
                    boundEntityType,
                    boundEntityId)
                : null;

            // Passes the app root from Url.Content("~/") and the request PathBase, which falls
            // back to an empty string when there is no HttpContext.
            NodeEntityMacroContext.Apply(
                macroContext,
                boundEntity,
                typeName,
                typeIconSource,
                typeIconReference,
                this.Url.Content("~/"),
                this.HttpContext?.Request?.PathBase.Value ?? string.Empty);
        }

        /// <summary>
        /// Unlike the node variant, this always calls GetMacroEntityAsync and passes a null or zero
        /// type and id through unchecked.
        /// </summary>
        private async Task ApplyEntityMacrosAsync(
            DocumentMacroContext macroContext,
            int? entityType,
            int? entityId)
        {
            var entity = await _repositoryService.GetMacroEntityAsync(entityType, entityId);

            DocumentEntityMacroContext.Apply(
                macroContext,
                entity,
                this.Url.Content("~/"),
                this.HttpContext?.Request?.PathBase.Value ?? string.Empty);
        }

        /// <summary>
        /// Prefers Name and falls back to DomainUserName when Name is null or whitespace. For
        /// example, Name "  " returns DomainUserName. Returns null when there are no settings or no
        /// current user.
        /// </summary>
        private string CurrentUserDisplayName()
        {
            if (_settings?.CurrentUser == null)
            {
                return null;
            }

            if (!string.IsNullOrWhiteSpace(_settings.CurrentUser.Name))
            {
                return _settings.CurrentUser.Name;
            }

            return _settings.CurrentUser.DomainUserName;
        }

        /// <summary>
        /// A null API response throws, with the request URI in the message, rather than returning
        /// default(T).
        /// </summary>
        private async Task<T> GetApiItemAsync<T>(string requestUri)
        {
            var result = await _getDataService.GetDataInApiCollection(requestUri, _jSettings)
                ?? throw new InvalidOperationException($"The Web API returned an empty response for {requestUri}");
            return result.ToObject<T>();
        }

        /// <summary>
        /// A numeric string that matches a defined C4ElementKind value is turned into that member's
        /// name. An undefined number such as "999", a non-numeric value, and a null or blank input
        /// are all returned as given.
        /// </summary>
        private static string NormalizeNodeType(string nodeType)
        {
            if (string.IsNullOrWhiteSpace(nodeType))
            {
                return nodeType;
            }

            if (int.TryParse(nodeType, out var numericValue) &&
                Enum.IsDefined(typeof(C4ElementKind), numericValue))
            {
                return ((C4ElementKind)numericValue).ToString();
            }

            return nodeType;
        }

        /// <summary>
        /// Uses the supplied getter when one is given and otherwise DefaultGetter(id, name). A null
        /// model returns the error view that GetOrError produced.
        /// </summary>
        private async Task<ViewResult> GetReadOnlyView<T>(int id, Func<Task<T>> GetViewModel = null, string name = null, int? entityType = null, int? entityId = null)
        {
            var (result, errorView) = await this.GetOrError(
                async () => GetViewModel == null ?
                    await this.DefaultGetter<T>(id, name) :
                    await GetViewModel());
            if (result == null) return errorView;

            ViewBag.ProductVersion = RepositoryService.GetProductVersion();

            // Only Article models get macros and snippet resolution; every other model type is
            // rendered as loaded.
            if (result is Article combinedArticle)
            {
                var macroContext = DocumentMacroRegistry.CreateArticleMacroContext(combinedArticle);
                // Entity macros go into the context before snippet tokens are resolved with it, so
                // snippet resolution sees a context that already carries the entity values.
                await ApplyEntityMacrosAsync(macroContext, entityType, entityId);
                await ResolveSnippetTokensForDisplayAsync(combinedArticle, macroContext, null, null);

                ViewBag.DocumentMacroContext = macroContext;
            }

            ViewBag.SupportMermaid = true;

            ViewBag.MermaidAutoStart = true;

            ViewBag.Id = id;

            // With a null name, MVC uses the view named after the current action.
            return View(name, result);
        }

        [HttpPost]
        [Authorize(Policy = "Repository")]
        public async Task<IActionResult> VerifyDocumentReferences([FromBody] DocumentReferenceVerificationRequest request)
        {
            // A null request or blank content returns an empty report instead of an error status.
            if (request == null || string.IsNullOrWhiteSpace(request.Content))
            {
                return Json(CreateReferenceReport(new List<DocumentReferenceItem>()));
            }

            var pathBase = HttpContext?.Request?.PathBase.Value ?? string.Empty;
            var report = await BuildDocumentReferenceReportAsync(request.Content, pathBase);
            return Json(report);
        }

        private async Task<DocumentReferenceReport> BuildDocumentReferenceReportAsync(
            string content,
            string pathBase)
        {
            var references = ArticleReferenceTokens.ExtractReferences(content);
            // Content without any recognised token returns an empty report without calling the
            // API.
            if (references.Count == 0)
            {
                return CreateReferenceReport(new List<DocumentReferenceItem>());
            }

            // Select is lazy; Task.WhenAll enumerates it, which starts every verification at once.
            // Results keep the order of the extracted references. If any verification throws,
            // WhenAll rethrows and the whole request fails.
            var tasks = references.Select(async reference =>
            {
                var item = await VerifyDocumentReferenceAsync(reference, pathBase);
                // The Unused flag comes from the extraction step, not from the lookup, so it is
                // copied onto each item here.
                item.Unused = reference.Unused;
                return item;
            });

            var items = await Task.WhenAll(tasks);
            // Null items are dropped, so the report can hold fewer entries than there were
            // references.
            return CreateReferenceReport(items.Where(item => item != null).ToList());
        }

        private Task<DocumentReferenceItem> VerifyDocumentReferenceAsync(
            ArticleReference reference,
            string pathBase)
        {
            // Each supported kind is sent to its verifier. An unsupported kind gets a "missing"
            // item with a reason instead of throwing, and its kind name is lowercased.
            return reference.Kind switch
            {
                ArticleReferenceKind.Snippet => VerifySnippetReferenceAsync(reference.Token, pathBase),
                ArticleReferenceKind.Article => VerifyArticleReferenceAsync(reference.Token, pathBase),
                ArticleReferenceKind.Image => VerifySharedAssetReferenceAsync(reference.Token, ReferenceKindImage, AssetKind.Image, pathBase),
                ArticleReferenceKind.File => VerifySharedAssetReferenceAsync(reference.Token, ReferenceKindFile, AssetKind.File, pathBase),
                ArticleReferenceKind.Icon => VerifyCustomIconReferenceAsync(reference.Token, pathBase),
                _ => Task.FromResult(new DocumentReferenceItem
                {
                    Kind = reference.Kind.ToString().ToLowerInvariant(),
                    Token = reference.Token,
                    DisplayToken = reference.Token,
                    Status = ReferenceStatusMissing,
                    Reason = "Unsupported reference kind"
                })
            };
        }

        private static string ReferenceStatusName(ReferenceTargetStatus status)
        {
            // Any value not listed, including the one for a target that was not found, maps to the
            // missing status.
            return status switch
            {
                ReferenceTargetStatus.Resolved => ReferenceStatusResolved,
                ReferenceTargetStatus.Deleted => ReferenceStatusDeleted,
                ReferenceTargetStatus.TypeMismatch => ReferenceStatusTypeMismatch,
                _ => ReferenceStatusMissing
            };
        }

        private async Task<DocumentReferenceItem> VerifySnippetReferenceAsync(
            string token,
            string pathBase)
        {
            // The item starts as missing, so every early return reports "missing". The escaped
            // braces turn token "intro" into the display text "{nds}/intro".
            var item = new DocumentReferenceItem
            {
                Kind = ReferenceKindSnippet,
                Token = token,
                DisplayToken = $"{{nds}}/{token}",
                Status = ReferenceStatusMissing
            };

            var snippet = await GetArticleByTokenAsync(token);
            if (snippet == null)
            {
                item.Reason = "Snippet not found";
                return item;
            }

            item.TargetId = snippet.ArticleId;
            item.Title = string.IsNullOrWhiteSpace(snippet.Title) ? snippet.Slug : snippet.Title;
            // A snippet without an ArticleId gets no link.
            item.Href = snippet.ArticleId.HasValue ? BuildPath(pathBase, $"/Repository/Snippet/{snippet.ArticleId.Value}") : null;

            // The target must be a snippet; finding an article of another document type gives
            // TypeMismatch, with the found type named in the reason.
            var classification = ReferenceTargetClassifier.Classify(snippet, ArticleDocumentType.Snippet);
            item.Status = ReferenceStatusName(classification);
            item.Reason = classification switch
            {
                ReferenceTargetStatus.Deleted => "Snippet is deleted",
                ReferenceTargetStatus.TypeMismatch => $"Expected snippet, found {snippet.DocumentType}",
                _ => null
            };

            return item;
        }

        private async Task<DocumentReferenceItem> VerifyArticleReferenceAsync(
            string token,
            string pathBase)
        {
            // ResolvedUrl is computed from the token before the lookup, so even a missing article
            // reports the URL the token would resolve to.
            var item = new DocumentReferenceItem
            {
                Kind = ReferenceKindArticle,
                Token = token,
                DisplayToken = $"{{nda}}/{token}",
                Status = ReferenceStatusMissing,
                ResolvedUrl = BuildNdaResolvedUrl(token, pathBase)
            };

            var article = await GetArticleByTokenAsync(token);
            if (article == null)
            {
                item.Reason = "Article not found";
                return item;
            }

            item.TargetId = article.ArticleId;
            item.Title = string.IsNullOrWhiteSpace(article.Title) ? article.Slug : article.Title;
            item.Href = BuildArticleWorkspaceHref(article, pathBase);

            // No expected type is passed, so an article of any document type can match; only
            // deletion adds a reason.
            var classification = ReferenceTargetClassifier.Classify(article, null);
            item.Status = ReferenceStatusName(classification);
            item.Reason = classification == ReferenceTargetStatus.Deleted ? "Article is deleted" : null;

            return item;
        }

        private async Task<DocumentReferenceItem> VerifySharedAssetReferenceAsync(
            string token,
            string kind,
            AssetKind expectedKind,
            string pathBase)
        {
            // "ndi" is used for images and "ndf" for everything else. The triple braces give
            // "{ndi}/logo.png" for token "logo.png".
            var tokenPrefix = kind == ReferenceKindImage ? "ndi" : "ndf";
            var item = new DocumentReferenceItem
            {
                Kind = kind,
                Token = token,
                DisplayToken = $"{{{tokenPrefix}}}/{token}",
                Status = ReferenceStatusMissing,
                ResolvedUrl = BuildSharedAssetResolvedUrl(token, pathBase)
            };

            var asset = await GetSharedAssetByTokenAsync(token, expectedKind);
            if (asset == null)
            {
                item.Reason = "Shared asset not found";
                return item;
            }

            item.TargetId = asset.SharedAssetId;
            item.Title = string.IsNullOrWhiteSpace(asset.Title) ? asset.Name : asset.Title;
            // The link points at the asset's file endpoint rather than at a repository page.
            item.Href = BuildPath(pathBase, $"/api/SharedAssets/{asset.SharedAssetId}/File");

            // The classification checks against the expected kind, so a file token that finds an
            // image becomes TypeMismatch.
            var classification = ReferenceTargetClassifier.Classify(asset, expectedKind);
            item.Status = ReferenceStatusName(classification);
            item.Reason = classification switch
            {
                ReferenceTargetStatus.Deleted => "Shared asset is deleted",
                ReferenceTargetStatus.TypeMismatch => $"Expected {expectedKind}, found {asset.AssetKind}",
                _ => null
            };

            return item;
        }

        private async Task<DocumentReferenceItem> VerifyCustomIconReferenceAsync(
            string token,
            string pathBase)
        {
            // Custom icons are only checked for existence: a found icon is always resolved, with
            // no deleted or type-mismatch check.
            var item = new DocumentReferenceItem
            {
                Kind = ReferenceKindIcon,
                Token = token,
                DisplayToken = $"{{ndx}}/custom/{token}",
                Status = ReferenceStatusMissing,
                ResolvedUrl = BuildPath(pathBase, $"/api/icons/custom/{token}")
            };

            var icon = await GetCustomIconByTokenAsync(token);
            if (icon == null)
            {
                item.Reason = "Custom icon not found";
                return item;
            }

            item.TargetId = icon.IconAssetId;
            // The title is "Category / Name", or just Name when the category is blank.
            item.Title = string.IsNullOrWhiteSpace(icon.Category) ? icon.Name : $"{icon.Category} / {icon.Name}";
            item.Href = item.ResolvedUrl;
            item.Status = ReferenceStatusResolved;
            return item;
        }

        private async Task<IconAssetModel> GetCustomIconByTokenAsync(string token)
        {
            // Icons are looked up by numeric id only; a non-numeric token returns null without an
            // API call.
            if (!int.TryParse(token, out var iconAssetId))
            {
                return null;
            }

            // Fetches the whole custom icon list for every icon reference and searches it in
            // memory by id.
            var result = await _getDataService.GetDataInApiCollection("api/icons/custom", _jSettings);
            if (result?.Collection?.Items?.Count > 0)
            {
                var icons = result.ToObject<List<IconAssetModel>>();
                return icons?.FirstOrDefault(candidate => candidate.IconAssetId == iconAssetId);
            }

            return null;
        }

        private async Task<Article> GetArticleByTokenAsync(
            string token,
            int? resourceId = null,
            int? monitorViewId = null)
        {
            string requestUri;
            // A numeric token such as "42" loads by id with the published filter skipped. Any
            // other token, such as "getting-started", is URL-encoded and loaded by slug with the
            // published filter applied.
            if (int.TryParse(token, out var articleId))
            {
                requestUri = $"api/Articles/{articleId}{ArticleReaderContextQuery(resourceId, monitorViewId)}";
            }
            else
            {
                requestUri = $"api/Articles/GetBySlug?slug={WebUtility.UrlEncode(token)}{ArticleReaderContextQuery(resourceId, monitorViewId)}";
            }

            var result = await _getDataService.GetDataInApiCollection(requestUri, _jSettings);
            // An empty collection is treated the same as no response and returns null.
            if (result?.Collection?.Items?.Count > 0)
            {
                return result.ToObject<Article>();
            }

            return null;
        }

        private async Task<SharedAsset> GetSharedAssetByTokenAsync(string token, AssetKind expectedKind)
        {
            // A numeric token loads the asset directly by id. Empty or undeserializable JSON
            // returns null, which the caller reports as not found.
            if (int.TryParse(token, out var assetId))
            {
                var json = await _getDataService.GetData($"api/SharedAssets/{assetId}");
                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }

                try
                {
                    return JsonConvert.DeserializeObject<SharedAsset>(json, _jSettings);
                }
                catch
                {
                    return null;
                }
            }

            // The kind filter reuses the reference kind strings as the query value.
            var kindName = expectedKind == AssetKind.Image ? ReferenceKindImage : ReferenceKindFile;
            // Only the first page of up to 100 results is searched, and archived assets are
            // included so that deleted targets can still be classified.
            var requestUri = $"api/SharedAssets?kind={kindName}&search={WebUtility.UrlEncode(token)}&page=1&pageSize=100&includeArchived=true";
            var listJson = await _getDataService.GetData(requestUri);
            if (string.IsNullOrWhiteSpace(listJson))
            {
                return null;
            }

            try
            {
                var assets = JsonConvert.DeserializeObject<List<SharedAsset>>(listJson, _jSettings);
                if (assets == null || assets.Count == 0)
                {
                    return null;
                }

                // Whatever the search returns, only an entry whose Name equals the token ignoring
                // case is accepted; the first such entry wins.
                return assets.FirstOrDefault(asset =>
                    string.Equals(asset.Name, token, StringComparison.OrdinalIgnoreCase));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The link goes to the workspace page that matches the document type, and any unlisted
        /// type falls back to the Article page. An article without an id links to the Article page
        /// with no id.
        /// </summary>
        private static string BuildArticleWorkspaceHref(
            Article article,
            string pathBase)
        {
            if (!article.ArticleId.HasValue)
            {
                return BuildPath(pathBase, "/Repository/Article");
            }

            var kind = article.DocumentType switch
            {
                ArticleDocumentType.Snippet => "Snippet",
                ArticleDocumentType.Template => "Template",
                ArticleDocumentType.DocumentProfile => "DocumentProfile",
                _ => "Article"
            };

            return BuildPath(pathBase, $"/Repository/{kind}/{article.ArticleId.Value}");
        }
    }
}
