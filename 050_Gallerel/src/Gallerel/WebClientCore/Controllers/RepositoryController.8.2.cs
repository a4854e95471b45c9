/*
 * Extends the partial RepositoryController with an adapter that lets an article composer read
 * snippets and composite document profiles through the controller's own data service, logger and
 * JSON settings. It also adds two static tables of repository item names, and the request and
 * report shapes used when checking document references. The adapter holds no state of its own
 * beyond a reference to the controller, so it works only through that controller instance.
 */
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

using LazyCache;

using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Authorization.Services;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.WebClientCore.Filters;
using Gallerel.WebClientCore.Services;
using Gallerel.WebClientCore.Models;

using Gallerel.WebClientCore.Controllers;

using WebOptimizer;

using static Gallerel.WebClientCore.Controllers.RepositoryController;

namespace Gallerel.WebClientCore.Controllers;

/// <summary>
/// Repository homepage.
/// </summary>
public partial class RepositoryController : Controller
{
    /// <summary>
    /// Implements IArticleComposerSource by passing each call to the enclosing controller, which as
    /// a nested class it may reach into for private members.
    /// </summary>
    private sealed class ApiArticleComposerSource : IArticleComposerSource
    {
        private readonly RepositoryController controller;

        public ApiArticleComposerSource(RepositoryController controller)
        {
            this.controller = controller;
        }

        public Task<Article?> GetSnippetBySlugAsync(string slug)
            => controller.GetArticleByTokenAsync(slug);

        /// <summary>
        /// Returns null rather than throwing when the root has no id, when the API call fails, or
        /// when no collection comes back, so callers must treat null as "no profile".
        /// </summary>
        public async Task<DocumentProfileComposite?> ComposeProfileAsync(Article root)
        {
            if (!root.ArticleId.HasValue)
            {
                return null;
            }

            try
            {
                // The route embeds the root's id; for example, ArticleId 42 requests
                // api/Articles/42/Composite.
                var dataCollection = await controller._getDataService.GetDataInApiCollection(
                    $"api/Articles/{root.ArticleId.Value}/Composite",
                    controller._jSettings);

                // The null-conditional turns a missing collection into a null result instead of an
                // exception.
                return dataCollection?.ToObject<DocumentProfileComposite>();
            }
            catch (Exception ex)
            {
                // The exception is logged with the article id and then swallowed, so a failed
                // composition does not reach the caller.
                controller._logger.LogError(ex, "Failed to compose profile-based Article {ArticleId}", root.ArticleId.Value);
                return null;
            }
        }
    }

    /// <summary>
    /// Lookup ignores case, so "snippet" and "SNIPPET" both map to ArticleDocumentType.Snippet; any
    /// name outside these four has no entry.
    /// </summary>
    private static readonly Dictionary<string, ArticleDocumentType> ArticleWorkspaceItems = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Article"] = ArticleDocumentType.Article,
        ["Snippet"] = ArticleDocumentType.Snippet,
        ["Template"] = ArticleDocumentType.Template,
        ["DocumentProfile"] = ArticleDocumentType.DocumentProfile
    };

    private static readonly string[] EditableRepositoryItems =
    [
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
    /// Request body holding the content whose references are to be checked; either member may be
    /// null.
    /// </summary>
    public sealed class DocumentReferenceVerificationRequest
    {
        public string? Content { get; set; }
        public int? ContentType { get; set; }
    }

    public sealed class DocumentReferenceReport
    {
        public int Total { get; set; }
        public int Resolved { get; set; }
        public int Missing { get; set; }
        public int Deleted { get; set; }
        public int TypeMismatch { get; set; }
        public bool HasWarnings { get; set; }
        public List<DocumentReferenceItem> Items { get; set; } = new();
    }

    public sealed class DocumentReferenceItem
    {
        public string Kind { get; set; } = string.Empty;
        public string Token { get; set; } = string.Empty;
        public string DisplayToken { get; set; } = string.Empty;
        /// <summary>
        /// Each item starts as "missing" until other code sets a different status.
        /// </summary>
        public string Status { get; set; } = "missing";
        public string? Reason { get; set; }
        public int? TargetId { get; set; }
        public string? Title { get; set; }
        public string? Href { get; set; }
        public string? ResolvedUrl { get; set; }
    }
}
