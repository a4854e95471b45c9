/*
 * Prepares the repository edit page and the helpers behind document reference links and reports.
 * Edit first checks access and loads the repository view model. It then takes one of two paths: a
 * document-type item gets a composite, a preselected template, token sources and optional profile
 * composition through the articles API, while any other item is fetched as a plain repository
 * object by name. Extra view state goes into ViewBag. For existing documents a second pass clears
 * some ViewBag entries and repeats the template and profile steps, so the order of those blocks
 * decides what the view receives. Static helpers build base-aware links for reference tokens and
 * fold reference items into a sorted, counted report, and a nested source class lets composition
 * code fetch snippets and profiles through this controller.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Humanizer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewEngines;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Gallerel.Libraries.Authorization;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Models;

namespace Gallerel.WebClientCore.Controllers {
    public partial class RepositoryController : Microsoft.AspNetCore.Mvc.Controller {
        /// <summary>
        /// Numeric tokens point at the article by id and any other token at the slug lookup,
        /// URL-encoded; with base "/app", token "42" gives "/app/Repository/Article/42" and "intro
        /// page" gives "/app/Repository/ArticleBySlug?slug=intro+page". int.TryParse also accepts a
        /// leading sign, so "-3" takes the id route.
        /// </summary>
        private static string BuildNdaResolvedUrl(string token, string pathBase) {
            if (int.TryParse(token, out _)) {
                return BuildPath(pathBase, $"/Repository/Article/{token}");
            }

            return BuildPath(pathBase, $"/Repository/ArticleBySlug?slug={(global::System.Net.WebUtility.UrlEncode(token))}");
        }

        /// <summary>
        /// Uses the same numeric-or-name split as BuildNdaResolvedUrl, but for shared asset files.
        /// The name form puts the token into the path escaped, so "logo big.png" under base "/"
        /// becomes "/api/SharedAssets/name/logo%20big.png/File".
        /// </summary>
        private static string BuildSharedAssetResolvedUrl(string token, string pathBase) {
            if (int.TryParse(token, out _)) {
                return BuildPath(pathBase, $"/api/SharedAssets/{token}/File");
            }

            return BuildPath(pathBase, $"/api/SharedAssets/name/{Uri.EscapeDataString(token)}/File");
        }

        /// <summary>
        /// Joins an optional application base path with a relative path, making sure the relative
        /// part starts with a slash and the base has no trailing slash.
        /// </summary>
        private static string BuildPath(string pathBase, string relativePath) {
            // A blank relative path becomes "/", and one without a leading slash gets one, so "x"
            // becomes "/x".
            var normalizedRelativePath = string.IsNullOrWhiteSpace(relativePath)
                ? "/"
                : relativePath.StartsWith('/')
                    ? relativePath
                    : $"/{relativePath}";

            // An empty base or the root "/" adds nothing, which keeps a root base from producing
            // "//x".
            if (string.IsNullOrWhiteSpace(pathBase) || pathBase == "/")
                return normalizedRelativePath;

            // All trailing slashes are trimmed from the base, so "/app//" plus "x" gives "/app/x".
            return pathBase.TrimEnd('/') + normalizedRelativePath;
        }

        /// <summary>
        /// Drops null entries, sorts by Kind and then by Token ignoring case, and counts each
        /// status by a case-insensitive match against the four reference status constants. A null
        /// collection makes the LINQ call throw, while an empty one gives all zeros and no
        /// warnings.
        /// </summary>
        private static DocumentReferenceReport CreateReferenceReport(IReadOnlyCollection<DocumentReferenceItem> items) {
            var normalizedItems = items
                .Where(item => item != null)
                .OrderBy(item => item.Kind)
                .ThenBy(item => item.Token, StringComparer.OrdinalIgnoreCase)
                .ToList();

            // HasWarnings is true for any item that is not resolved, including a status outside
            // the four known ones, so Total can exceed the sum of the counts; statuses Resolved,
            // missing and "Stale" give Total 3, Resolved 1, Missing 1 and HasWarnings true.
            return new DocumentReferenceReport {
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
        /// Maps the item names that open the document workspace to their document type, matched
        /// without regard to case; "Article" gets the Article page (Create From Template).
        /// </summary>
        private static readonly Dictionary<string, ArticleDocumentType> ArticleWorkspaceItems = new(StringComparer.OrdinalIgnoreCase) {
            ["Article"] = ArticleDocumentType.Article,
            ["Snippet"] = ArticleDocumentType.Snippet,
            ["Template"] = ArticleDocumentType.Template,
            ["DocumentProfile"] = ArticleDocumentType.DocumentProfile
        };

        /// <summary>
        /// These names use the same spelling as the keys above and the cases of the switch in Edit,
        /// which matches ordinally and is case-sensitive.
        /// </summary>
        private static readonly string[] EditableRepositoryItems = [
            "Integration",
            "System",
            "Service",
            "Contract",
            "MessageType",
            "EndPoint",
            "Article",
            "Snippet",
            "Template",
            "DocumentProfile",
            "CustomField",
            "CustomMetaData",
            "Map",
            "BPM",
            "Domain"
        ];



        /// <summary>
        /// Error message when missing permission to access resource.
        /// </summary>
        /// <param name="permissionObjectType"></param>
        /// <returns></returns>
        private string ErrorAccessLevel(List<PermissionObjectTypes> permissionObjectType, bool asHtml = true) {
            // Builds "Access level X is required", joining several types with Humanizer's
            // collection formatting. With asHtml each type is wrapped in strong tags, so types A
            // and B give "Access level <strong>A</strong> and <strong>B</strong> is required".
            StringBuilder errorMessage = new StringBuilder();

            errorMessage.Append("Access level ");

            if (asHtml) {
                errorMessage.Append(permissionObjectType.Humanize(type => $"<strong>{type}</strong>"));
            }
            else {
                errorMessage.Append(permissionObjectType.Humanize());
            }

            errorMessage.Append(" is required");

            return errorMessage.ToString();
        }


        /// <summary>
        /// Source of full Nested Documents composite without broadening the request-scoped controller boundaries.
        /// </summary>
        private sealed class ApiArticleComposerSource : IArticleComposerSource {
            /// <summary>
            /// Holds the controller so every call reuses its data service, serializer settings and
            /// logger, and fixes the resource and monitor view context for every lookup.
            /// </summary>
            private readonly RepositoryController controller;
            private readonly int? resourceId;
            private readonly int? monitorViewId;

            public ApiArticleComposerSource(RepositoryController controller, int? resourceId, int? monitorViewId) {
                this.controller = controller;
                this.resourceId = resourceId;
                this.monitorViewId = monitorViewId;
            }

            /// <summary>
            /// Snippet slugs are resolved through the controller's token lookup with the stored
            /// context.
            /// </summary>
            public Task<Article?> GetSnippetBySlugAsync(string slug) {
                return this.controller.GetArticleByTokenAsync(slug, this.resourceId, this.monitorViewId);
            }

            public async Task<Gallerel.Libraries.Model.Config.DocumentProfileComposite?> ComposeProfileAsync(Article root) {
                // A root without an id cannot be composed, so it yields null without any call.
                if (!root.ArticleId.HasValue) {
                    return null;
                }

                try {
                    // The query string comes from ArticleReaderContextQuery with unpinned defaults
                    // included, so the composite reflects the stored resource and monitor view.
                    var api = $"api/Articles/{root.ArticleId.Value}/Composite{RepositoryController.ArticleReaderContextQuery(this.resourceId, this.monitorViewId)}";
                    var collection = await this.controller._getDataService.GetDataInApiCollection(api, this.controller._jSettings, null);
                    return collection?.ToObject<Gallerel.Libraries.Model.Config.DocumentProfileComposite>();
                }
                catch (Exception ex) {
                    // Errors are logged and turned into null, so callers must handle a missing
                    // composite.
                    this.controller._logger.LogError(ex, "Failed to compose profile-based Article {ArticleId}", root.ArticleId.Value);
                    return null;
                }
            }
        }

        /// <summary>
        /// Carries content and an optional numeric content type; both may be null.
        /// </summary>
        public sealed class DocumentReferenceVerificationRequest {
            public string? Content { get; set; }
            public int? ContentType { get; set; }
        }

        /// <summary>
        /// Counters filled by CreateReferenceReport; Items holds the sorted, non-null entries and
        /// starts as an empty list.
        /// </summary>
        public sealed class DocumentReferenceReport {
            public int Total { get; set; }
            public int Resolved { get; set; }
            public int Missing { get; set; }
            public int Deleted { get; set; }
            public int TypeMismatch { get; set; }
            public bool HasWarnings { get; set; }
            public List<DocumentReferenceItem> Items { get; set; } = new();
        }

        /// <summary>
        /// Kind and Token are the sort keys used by CreateReferenceReport, and the string members
        /// start empty rather than null.
        /// </summary>
        public sealed class DocumentReferenceItem {
            public string Kind { get; set; } = string.Empty;
            public string Token { get; set; } = string.Empty;
            public string DisplayToken { get; set; } = string.Empty;
            /// <summary>
            /// A new item counts as missing until a status is set.
            /// </summary>
            public string Status { get; set; } = ReferenceStatusMissing;
            public string? Reason { get; set; }
            public int? TargetId { get; set; }
            public string? Title { get; set; }
            public string? Href { get; set; }
            public string? ResolvedUrl { get; set; }
            public bool Unused { get; set; }
        }
    }
}
