/*
 * Checks the references embedded in a document's text against the web API and returns a summary
 * report; it also holds a read-only view helper and the edit action with its role and lock checks.
 * VerifyDocumentReferences extracts reference tokens and verifies them concurrently, sending each
 * to a verifier chosen by kind: snippet, article, image, file or icon. Each verifier builds an
 * item marked missing, and fills in target id, title, link and status only once its lookup finds a
 * target. CreateReferenceReport then sorts the items and counts them by status. All lookups go
 * through _getDataService with _jSettings, and every link is prefixed with the request's path base
 * by BuildPath.
 */
using Humanizer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.AuthorizationBase;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Pages.Shared;
using Gallerel.WebClientCore.Services;
using Gallerel.WebClientCore.ViewModels.RepositoryViewModels;
using Gallerel.WebClientCore.ViewModels.RepositoryViewModels.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Gallerel.WebClientCore.Controllers
{
    public partial class RepositoryController : Controller
    {
        /// <summary>
        /// Missing or blank content returns an empty report (Total 0, HasWarnings false) rather
        /// than an error, so the client always receives the same JSON shape.
        /// </summary>
        [HttpPost]
        [Authorize(Policy = PolicyName.Repository)]
        public async Task<IActionResult> VerifyDocumentReferences([FromBody] DocumentReferenceVerificationRequest request)
        {
            if (request == null || string.IsNullOrWhiteSpace(request.Content))
            {
                return Json(CreateReferenceReport(new List<DocumentReferenceItem>()));
            }

            // PathBase keeps generated links valid when the app is hosted under a sub-path; if it
            // is absent the empty string makes BuildPath produce root-relative links.
            var pathBase = HttpContext?.Request?.PathBase.Value ?? string.Empty;
            var report = await BuildDocumentReferenceReportAsync(request.Content, pathBase);

            return Json(report);
        }

        private async Task<DocumentReferenceReport> BuildDocumentReferenceReportAsync(string content, string pathBase)
        {
            // Returns early with an empty report when the content has no recognised tokens, so no
            // API calls are made.
            var references = ArticleReferenceTokens.ExtractReferences(content);
            if (references.Count == 0)
            {
                return CreateReferenceReport(new List<DocumentReferenceItem>());
            }

            // Every verification is started before any is awaited, so the lookups run concurrently
            // and each reference costs at least one API call; this method does not merge repeated
            // tokens, so each yields its own item.
            var verificationTasks = references
                .Select(reference => VerifyDocumentReferenceAsync(reference, pathBase))
                .ToArray();

            // Task.WhenAll returns results in input order, and null items are dropped here; final
            // ordering is decided by CreateReferenceReport.
            var items = (await Task.WhenAll(verificationTasks))
                .Where(item => item != null)
                .ToList();

            return CreateReferenceReport(items!);
        }

        private Task<DocumentReferenceItem> VerifyDocumentReferenceAsync(ArticleReference reference, string pathBase)
        {
            // Image and file references share one verifier, which differs only in the label and
            // expected asset kind. Any other kind produces an immediate missing item whose Kind is
            // the lower-cased enum name.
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

        /// <summary>
        /// Maps the classifier result to the report's status string; any value not listed is
        /// reported as missing.
        /// </summary>
        private static string ReferenceStatusName(ReferenceTargetStatus status)
        {
            return status switch
            {
                ReferenceTargetStatus.Resolved => ReferenceStatusResolved,
                ReferenceTargetStatus.Deleted => ReferenceStatusDeleted,
                ReferenceTargetStatus.TypeMismatch => ReferenceStatusTypeMismatch,
                _ => ReferenceStatusMissing
            };
        }

        /// <summary>
        /// Unlike articles and assets, a snippet item gets no ResolvedUrl, and its Href is set only
        /// when the loaded article has an id.
        /// </summary>
        private async Task<DocumentReferenceItem> VerifySnippetReferenceAsync(string token, string pathBase)
        {
            var item = new DocumentReferenceItem
            {
                Kind = ReferenceKindSnippet,
                Token = token,
                DisplayToken = $"{{nds}}/{token}",
                Status = ReferenceStatusMissing
            };

            var article = await GetArticleByTokenAsync(token);
            if (article == null)
            {
                item.Reason = "Snippet not found";
                return item;
            }

            item.TargetId = article.ArticleId;
            // Falls back to the slug when the title is blank, so the report always shows some
            // label for a found target.
            item.Title = string.IsNullOrWhiteSpace(article.Title) ? article.Slug : article.Title;
            item.Href = article.ArticleId.HasValue ? BuildPath(pathBase, $"/Repository/Snippet/{article.ArticleId.Value}") : null;

            // Classified against the snippet document type, so an article that exists but is
            // another type gives, for example, "Expected snippet, found ArticleTemplate".
            var status = ReferenceTargetClassifier.Classify(article, ArticleDocumentType.Snippet);
            item.Status = ReferenceStatusName(status);
            item.Reason = status switch
            {
                ReferenceTargetStatus.Deleted => "Snippet is deleted",
                ReferenceTargetStatus.TypeMismatch => $"Expected snippet, found {article.DocumentType}",
                _ => null
            };

            return item;
        }

        /// <summary>
        /// ResolvedUrl is derived from the token alone before the lookup, so it is present even
        /// when the article is not found.
        /// </summary>
        private async Task<DocumentReferenceItem> VerifyArticleReferenceAsync(string token, string pathBase)
        {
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

            // Classified with no expected type; only the deleted case gets a reason, so any other
            // non-resolved status is reported without one.
            var status = ReferenceTargetClassifier.Classify(article);
            item.Status = ReferenceStatusName(status);
            item.Reason = status == ReferenceTargetStatus.Deleted ? "Article is deleted" : null;

            return item;
        }

        /// <summary>
        /// The triple braces emit a literal brace around the computed prefix: for kind image and
        /// token "logo.png" DisplayToken becomes "{ndi}/logo.png", and any other kind uses "ndf".
        /// </summary>
        private async Task<DocumentReferenceItem> VerifySharedAssetReferenceAsync(string token, string kind, AssetKind expectedKind, string pathBase)
        {
            var item = new DocumentReferenceItem
            {
                Kind = kind,
                Token = token,
                DisplayToken = $"{{{(kind == ReferenceKindImage ? "ndi" : "ndf")}}}/{token}",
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
            item.Href = BuildPath(pathBase, $"/api/SharedAssets/{asset.SharedAssetId}/File");

            // The classifier compares the asset against expectedKind; a file found where an image
            // was expected gives "Expected Image, found File".
            var status = ReferenceTargetClassifier.Classify(asset, expectedKind);
            item.Status = ReferenceStatusName(status);
            item.Reason = status switch
            {
                ReferenceTargetStatus.Deleted => "Shared asset is deleted",
                ReferenceTargetStatus.TypeMismatch => $"Expected {expectedKind}, found {asset.AssetKind}",
                _ => null
            };

            return item;
        }

        /// <summary>
        /// Icons go through no classifier: any icon found is reported as resolved, and its Href is
        /// the same URL as ResolvedUrl.
        /// </summary>
        private async Task<DocumentReferenceItem> VerifyCustomIconReferenceAsync(string token, string pathBase)
        {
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
            // Shows "Category / Name" when a category exists, otherwise the name alone.
            item.Title = string.IsNullOrWhiteSpace(icon.Category) ? icon.Name : $"{icon.Category} / {icon.Name}";
            item.Href = item.ResolvedUrl;
            item.Status = ReferenceStatusResolved;

            return item;
        }

        /// <summary>
        /// Only numeric tokens can match; a non-numeric token returns null without calling the API.
        /// The whole custom icon list is fetched and searched by id, so each icon reference fetches
        /// the list again.
        /// </summary>
        private async Task<IconAssetModel> GetCustomIconByTokenAsync(string token)
        {
            if (!int.TryParse(token, out var iconAssetId))
            {
                return null;
            }

            var apiCollection = await _getDataService.GetDataInApiCollection("api/icons/custom", _jSettings);

            if (apiCollection?.Collection?.Items?.Count > 0)
            {
                var icons = apiCollection.ToObject<List<IconAssetModel>>();
                return icons?.FirstOrDefault(candidate => candidate.IconAssetId == iconAssetId);
            }

            return null;
        }

        /// <summary>
        /// A numeric token is looked up by id and any other token by URL-encoded slug, so a slug
        /// made only of digits is treated as an id. An empty collection is reported as not found.
        /// </summary>
        private async Task<Article?> GetArticleByTokenAsync(string token)
        {
            var relativeRequest = int.TryParse(token, out var articleId)
                ? $"api/Articles/{articleId}"
                : $"api/Articles/GetBySlug?slug={WebUtility.UrlEncode(token)}";

            var apiCollection = await _getDataService.GetDataInApiCollection(relativeRequest, _jSettings);

            if (apiCollection?.Collection?.Items?.Count > 0)
            {
                return apiCollection.ToObject<Article>();
            }

            return null;
        }

        /// <summary>
        /// In the numeric branch expectedKind is not used; a wrong asset kind is caught later by
        /// the classifier. An empty body or a deserialization error both return null and so read as
        /// "not found".
        /// </summary>
        private async Task<SharedAsset?> GetSharedAssetByTokenAsync(string token, AssetKind expectedKind)
        {
            if (int.TryParse(token, out var sharedAssetId))
            {
                var itemJson = await _getDataService.GetData($"api/SharedAssets/{sharedAssetId}");
                if (string.IsNullOrWhiteSpace(itemJson))
                {
                    return null;
                }

                try
                {
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<SharedAsset>(itemJson, _jSettings);
                }
                catch
                {
                    return null;
                }
            }

            // A name token is searched within the expected kind, including archived assets, but
            // only the first page of 100 results is examined, so a matching asset beyond those
            // results is not found.
            var kind = expectedKind == AssetKind.Image ? ReferenceKindImage : ReferenceKindFile;
            var relativeRequest = $"api/SharedAssets?kind={kind}&search={WebUtility.UrlEncode(token)}&page=1&pageSize=100&includeArchived=true";
            var json = await _getDataService.GetData(relativeRequest);
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                var assets = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SharedAsset>>(json, _jSettings);
                if (assets == null || assets.Count == 0)
                {
                    return null;
                }

                // Search results are narrowed to an exact name match ignoring case, and the first
                // such match wins.
                return assets.FirstOrDefault(asset => string.Equals(asset.Name, token, StringComparison.OrdinalIgnoreCase));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Chooses the workspace page from the document type; an article with no id links to the
        /// generic article page instead.
        /// </summary>
        private static string BuildArticleWorkspaceHref(Article article, string pathBase)
        {
            if (article.ArticleId == null)
            {
                return BuildPath(pathBase, "/Repository/Article");
            }

            var segment = article.DocumentType switch
            {
                ArticleDocumentType.Snippet => "Snippet",
                ArticleDocumentType.ArticleTemplate => "Template",
                ArticleDocumentType.DocumentProfile => "DocumentProfile",
                _ => "Article"
            };

            return BuildPath(pathBase, $"/Repository/{segment}/{article.ArticleId.Value}");
        }

        /// <summary>
        /// Uses the same id-or-slug split as GetArticleByTokenAsync, so the link points to whatever
        /// the lookup would resolve.
        /// </summary>
        private static string BuildNdaResolvedUrl(string token, string pathBase)
        {
            return int.TryParse(token, out _)
                ? BuildPath(pathBase, $"/Repository/Article/{token}")
                : BuildPath(pathBase, $"/Repository/ArticleBySlug?slug={WebUtility.UrlEncode(token)}");
        }

        /// <summary>
        /// Names go into a path segment, so Uri.EscapeDataString is used (space becomes %20),
        /// unlike the query-string encoding used for slugs.
        /// </summary>
        private static string BuildSharedAssetResolvedUrl(string token, string pathBase)
        {
            return int.TryParse(token, out _)
                ? BuildPath(pathBase, $"/api/SharedAssets/{token}/File")
                : BuildPath(pathBase, $"/api/SharedAssets/name/{Uri.EscapeDataString(token)}/File");
        }

        /// <summary>
        /// Ensures exactly one slash at the join: pathBase "/app/" with "Repository/Article" gives
        /// "/app/Repository/Article". A blank or "/" pathBase returns only the relative path, and a
        /// blank relative path becomes "/".
        /// </summary>
        private static string BuildPath(string pathBase, string relativePath)
        {
            var normalizedRelativePath = string.IsNullOrWhiteSpace(relativePath)
                ? "/"
                : relativePath.StartsWith('/') ? relativePath : "/" + relativePath;

            if (string.IsNullOrWhiteSpace(pathBase) || pathBase == "/")
            {
                return normalizedRelativePath;
            }

            return pathBase.TrimEnd('/') + normalizedRelativePath;
        }

        /// <summary>
        /// Items are ordered by Kind and then by Token ignoring case, so the report order does not
        /// depend on where references appear in the text. Statuses are counted ignoring case, and
        /// HasWarnings is true as soon as any item is not resolved.
        /// </summary>
        private static DocumentReferenceReport CreateReferenceReport(IReadOnlyCollection<DocumentReferenceItem> items)
        {
            var normalizedItems = items
                .Where(item => item != null)
                .OrderBy(item => item.Kind)
                .ThenBy(item => item.Token, StringComparer.OrdinalIgnoreCase)
                .ToList();

            return new DocumentReferenceReport
            {
                Total = normalizedItems.Count,
                Resolved = normalizedItems.Count(item => string.Equals(item.Status, ReferenceStatusResolved, StringComparison.OrdinalIgnoreCase)),
                Missing = normalizedItems.Count(item => string.Equals(item.Status, ReferenceStatusMissing, StringComparison.OrdinalIgnoreCase)),
                Deleted = normalizedItems.Count(item => string.Equals(item.Status, ReferenceStatusDeleted, StringComparison.OrdinalIgnoreCase)),
                TypeMismatch = normalizedItems.Count(item => string.Equals(item.Status, ReferenceStatusTypeMismatch, StringComparison.OrdinalIgnoreCase)),
                HasWarnings = normalizedItems.Any(item => !string.Equals(item.Status, ReferenceStatusResolved, StringComparison.OrdinalIgnoreCase)),
                Items = normalizedItems
            };
        }

        /// <summary>
        /// GetOrError runs the supplied getter, or DefaultGetter for id and name when none is
        /// given; a null result means it produced an error view, which is returned unchanged.
        /// </summary>
        private async Task<ViewResult> GetReadOnlyView<T>(int id, Func<Task<T>> GetViewModel = null, string name = null)
        {
            var (result, viewResult) = await this.GetOrError(async () => (GetViewModel == null) ? await this.DefaultGetter<T>(id, name) : await GetViewModel.Invoke());

            if (result == null)
            {
                return viewResult;
            }

            ViewBag.ProductVersionSystemParameter = await _repositoryService.GetProductVersionAsync();
            // Only article models get their snippet tokens resolved for display before rendering;
            // other models are shown as loaded.
            if (result is Article editor)
            {
                await ResolveSnippetTokensForDisplayAsync(editor);
            }

            // Enables Mermaid diagrams, rendered as soon as the page loads; Edit sets the same
            // flags.
            ViewBag.SupportMermaid = true;
            ViewBag.MermaidAutoStart = true;
            ViewBag.Id = id;

            return View(name, result);
        }

        /// <summary>
        /// item is used both as the API path prefix for loading ("{item}/{id}") and as the name of
        /// the view rendered on success.
        /// </summary>
        [GallerelActivePart(IntegrationManagerLight.Repository)]
        [Authorize(Policy = PolicyName.Repository)]
        public async Task<ViewResult> Edit(string item, int? id, int? resourceId = null, int? categoryId = null, int? applicationId = null, int? templateId = null, bool showRelations = false, int? profileId = null)
        {
            if (id != null)
            {
                var itemEntity = await _getDataService.GetData($"{item}/{id}");
                var article = itemEntity.ToObject<Gallerel.Libraries.Model.Config.Article>(_jSettings);
                // A lock applies only to non-administrators; administrators may edit locked
                // articles.
                var articleIsLocked = (article?.IsLocked == true && !User.IsInRole(Gallerel.Libraries.Models.Generic.Config.Role.Administrator));

                // The role check runs before the lock check, so a user without a role always sees
                // the three-role message. A locked article blocks every remaining user and shows a
                // message naming Administrator and Configurator.
                if (!(User.IsInRole(Gallerel.Libraries.Models.Generic.Config.Role.Administrator) || User.IsInRole(Gallerel.Libraries.Models.Generic.Config.Role.Configurator) || User.IsInRole(Gallerel.Libraries.Models.Generic.Config.Role.Editor)))
                {
                    return View(
                        "Error",
                        new ErrorViewModel
                        {
                            ErrorMessage = ErrorAccessLevel(new List<Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes>
                                                            {
                                                                Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Administrator,
                                                                Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Configurator,
                                                                Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Editor
                                                            })
                        });
                }
                else
                    if (articleIsLocked)
                    return View(
                        "Error",
                        new ErrorViewModel
                        {
                            ErrorMessage = ErrorAccessLevel(new List<Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes>
                                                            {Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Administrator, Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Configurator})
                        });
            }
            else
                if (!(User.IsInRole(Gallerel.Libraries.Models.Generic.Config.Role.Administrator) || User.IsInRole(Gallerel.Libraries.Models.Generic.Config.Role.Configurator) || User.IsInRole(Gallerel.Libraries.Models.Generic.Config.Role.Editor)))
                return View(
                    "Error",
                    new ErrorViewModel
                    {
                        ErrorMessage = ErrorAccessLevel(new List<Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes>
                                                        {
                                                            Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Administrator,
                                                            Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Configurator,
                                                            Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Editor
                                                        })
                    });

            // Reached only by users who passed the checks, and sets the same ViewBag values as the
            // read-only view.
            ViewBag.ProductVersionSystemParameter = await _repositoryService.GetProductVersionAsync();
            ViewBag.SupportMermaid = true;
            ViewBag.MermaidAutoStart = true;
            ViewBag.Id = id;

            return View(item);
        }

        /// <summary>
        /// Produces "Access level … is required" with the names joined by Humanizer into a readable
        /// list; with asHtml each name is wrapped in strong tags, which Edit relies on through the
        /// default.
        /// </summary>
        private string ErrorAccessLevel(List<Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes> permissionObjectType, bool asHtml = true)
        {
            var answer = new StringBuilder();

            answer.Append("Access level ");
            if (asHtml)
            {
                answer.Append(permissionObjectType.Humanize(a => $"<strong>{a}</strong>"));
            }
            else
            {
                answer.Append(permissionObjectType.Humanize());
            }

            answer.Append(" is required");

            return answer.ToString();
        }
    }
}
