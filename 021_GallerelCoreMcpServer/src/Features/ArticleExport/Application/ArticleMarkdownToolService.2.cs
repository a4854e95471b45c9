/*
 * Answers the get_article_markdown tool by checking the slug and mode, looking the article up
 * through IArticleExportLookup, and passing it to an ArticleMarkdownComposer built over
 * IArticleComposerSource. Bad input and missing documents come back as plain strings, so callers
 * of ExportAsync get either a message or an ArticleMarkdownDto. In composed mode the Web Client
 * URI, the macro context, an optional resource and an optional C4 node are gathered before
 * composition. Problems found along the way are recorded as issues and placed ahead of the
 * composer's own unresolved items in the response.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Features.ArticleExport.Application;

/// <summary>
/// Serves the <c>get_article_markdown</c> tool: an article's markdown body,
/// either raw as stored or composed with document macros resolved from the
/// macro context and links based on the Web Client root URI.
/// Unresolvable items stay as tokens.
/// </summary>
public sealed class ArticleMarkdownToolService : IArticleMarkdownToolService
{
    /// <summary>
    /// A new composer is built over this source on every export call.
    /// </summary>
    private readonly IArticleComposerSource _source;
    /// <summary>
    /// Serves every read in this class: the article, the resource, system parameters, the C4 node
    /// and its entity.
    /// </summary>
    private readonly IArticleExportLookup _lookup;

    /// <summary>Constructor.</summary>
    public ArticleMarkdownToolService(IArticleComposerSource source, IArticleExportLookup lookup)
    {
        _source = source;
        _lookup = lookup;
    }

    /// <inheritdoc />
    public async Task<object> ExportAsync(
        string slug,
        string mode,
        int? resourceId,
        int? c4DiagramId,
        int? c4NodeId,
        string actingUser,
        CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(slug))
        {
            // Input failures are returned as plain strings through the object return type rather
            // than thrown.
            return "A slug is required.";
        }

        if (!TryParseMode(mode, out var compositionMode))
        {
            return $"Unknown mode '{mode}'. Use 'composed' or 'raw'.";
        }

        // The slug is trimmed for the lookup, but the messages echo the caller's untrimmed text.
        var article = _lookup.GetBySlug(slug.Trim());
        // A null article, a child article, a deleted article or one without an id all fail this
        // pattern and get the same not-found message.
        if (article is not { ArticleId: not null, ParentId: null, IsDeleted: false })
        {
            return $"No document found with slug '{slug}'.";
        }

        if (article.DocumentType == ArticleDocumentType.DocumentProfile)
        {
            return $"'{slug}' is a Document Profile; it has no markdown of its own. Read its structure with get_document_profile.";
        }

        // Cancellation is checked only here; the token is not passed to the lookup or composer
        // calls.
        ct.ThrowIfCancellationRequested();
        var composer = new ArticleMarkdownComposer(_source);

        // Raw view: the stored markdown as persisted, macros not resolved.
        if (compositionMode == ArticleCompositionMode.Raw)
        {
            // The raw path uses no macro context or options, so it never reports pre-composer
            // issues.
            var raw = await composer.ComposeRawAsync(article);
            return new ArticleMarkdownDto(
                article.ArticleId!.Value,
                article.Title,
                article.Slug ?? string.Empty,
                (byte)article.DocumentType,
                "raw",
                (byte)raw.ContentType,
                raw.Content ?? string.Empty,
                raw.Unresolved.Select(issue => new ArticleMarkdownIssueDto(issue.Kind.ToString(), issue.Token, issue.Reason)).ToList());
        }

        // Collects issues found before composition; they are later inserted at the front of the
        // composer's unresolved list.
        var preComposerIssues = new List<ArticleCompositionIssue>();
        var options = new ArticleCompositionOptions
        {
            // Unresolved macros stay as tokens so the caller still sees them
            // and re-compositions can resolve them later.
            KeepUnresolvedContextMacros = true
        };

        var webClientUrl = GetWebClientUri();
        // When no URI is found, options.UrlBase keeps the options object's default and an Artifact
        // issue explains it.
        if (webClientUrl == null)
        {
            preComposerIssues.Add(new ArticleCompositionIssue
            {
                Kind = ArticleCompositionIssueKind.Artifact,
                Token = Gallerel.Libraries.Model.Core.ArtifactTypes.WebClient,
                Reason = "The ProductArtifactsPath system parameter has no Web Client address; links stay root-relative."
            });
        }
        else
        {
            options.UrlBase = webClientUrl;
        }

        // Receives options.UrlBase, so the resource and node steps use the same base as the
        // composer.
        var context = BuildContext(article, options.UrlBase, resourceId, actingUser, preComposerIssues);
        // Node macros are applied only when both ids are given; a single id is ignored without an
        // issue.
        if (c4DiagramId is { } diagramId && c4NodeId is { } nodeId)
        {
            await ApplyNodeContextAsync(context, diagramId, nodeId, options.UrlBase, preComposerIssues);
        }

        var composed = await composer.ComposeAsync(article, context, options);
        // Inserting at index 0 keeps issue order: for example a missing Web Client issue, then a
        // missing resource issue, then the composer's own items.
        composed.Unresolved.InsertRange(0, preComposerIssues);
        return new ArticleMarkdownDto(
            article.ArticleId!.Value,
            article.Title,
            article.Slug ?? string.Empty,
            (byte)article.DocumentType,
            "composed",
            (byte)composed.ContentType,
            composed.Content ?? string.Empty,
            composed.Unresolved.Select(issue => new ArticleMarkdownIssueDto(issue.Kind.ToString(), issue.Token, issue.Reason)).ToList());
    }

    /// <summary>
    /// Build the export macro context and apply the resource.* macros when a
    /// default resource applies.
    /// </summary>
    private DocumentMacroContext BuildContext(
        Article article,
        string urlBase,
        int? resourceId,
        string actingUser,
        List<ArticleCompositionIssue> issues)
    {
        // SafeParameter is passed as the parameter reader, so a failing system parameter lookup
        // yields null instead of an exception.
        var context = DocumentMacroRegistry.BuildExportContext(
            article,
            urlBase,
            parameter => SafeParameter(parameter),
            actingUser);

        // No resource id resolved means the resource.* macros are left alone and no issue is
        // recorded.
        if (DocumentMacroRegistry.ResolveExportResourceId(article, resourceId) is { } resolvedResourceId)
        {
            var resource = _lookup.GetResource(resolvedResourceId);
            if (resource == null)
            {
                issues.Add(new ArticleCompositionIssue
                {
                    Kind = ArticleCompositionIssueKind.Macro,
                    Token = "resource",
                    Reason = $"Resource {resolvedResourceId} was not found; the resource.* macros stay as tokens."
                });
            }
            else
            {
                DocumentMacroRegistry.ApplyResource(context, resource);
            }
        }

        return context;
    }

    /// <summary>Load the C4 node the caller asked for and apply its entity to the context.</summary>
    private async Task ApplyNodeContextAsync(DocumentMacroContext context, int diagramId, int nodeId, string urlBase, List<ArticleCompositionIssue> issues)
    {
        // The lookup returns null both when the diagram is missing and when it has no node with
        // this id.
        var node = await _lookup.GetC4NodeAsync(diagramId, nodeId);
        if (node == null)
        {
            issues.Add(new ArticleCompositionIssue
            {
                Kind = ArticleCompositionIssueKind.Macro,
                Token = "node",
                Reason = $"Node {nodeId} of diagram {diagramId} was not found; the node.* macros stay as tokens."
            });
            return;
        }

        // Each node field falls back to the plain value when the entity or resolved value is null.
        context.NodeName = node.EntityName ?? node.DisplayName;
        context.NodeType = node.C4ElementKind.ToString();
        context.NodeTechnology = node.ResolvedTechnology ?? node.Technology;
        var entity = _lookup.GetNodeEntity(node.RepositoryEntityType, node.RepositoryEntityId);
        // A null icon source becomes the enum's zero value, and the base is passed once with a
        // trailing slash and once as is.
        NodeEntityMacroContext.Apply(
            context,
            entity,
            node.ResolvedComponentTypeName ?? node.ComponentTypeName,
            (Gallerel.Libraries.Model.Config.Types.IconSourceType)node.ComponentTypeIconSource.GetValueOrDefault(),
            node.ComponentTypeIconReference,
            $"{urlBase}/",
            urlBase);
    }

    /// <summary>The Web Client base URI, from the product-artifacts system parameter.</summary>
    private string GetWebClientUri()
    {
        // Read through SafeParameter, so a failing lookup is handled like an empty parameter.
        var artifacts = SafeParameter(SystemParameterKeys.ProductArtifactsPath);
        if (string.IsNullOrWhiteSpace(artifacts))
        {
            return null;
        }

        try
        {
            var uri = Gallerel.Libraries.Models.Generic.Artifacts.Extensions.ArtifactExtension
                .GetArtifactFromJsonString(artifacts, Gallerel.Libraries.Model.Core.ArtifactTypes.WebClient)?.Uri;
            // Trailing slashes are removed, so a value ending in "/app/" becomes "/app" and a
            // later "{urlBase}/" has exactly one slash.
            return string.IsNullOrWhiteSpace(uri) ? null : uri.TrimEnd('/');
        }
        catch (Exception)
        {
            // A parse failure is handled the same as a missing parameter, which leads to the
            // Artifact issue in ExportAsync.
            return null;
        }
    }

    /// <summary>Read a system parameter's value without throwing when it is missing.</summary>
    private string SafeParameter(string key)
    {
        try
        {
            return _lookup.GetSystemParameterValue(key);
        }
        catch (Exception)
        {
            // Any exception becomes null, which callers cannot tell apart from a missing
            // parameter.
            return null;
        }
    }

    /// <summary>Parse the tool's <c>mode</c> input; blank means composed.</summary>
    private static bool TryParseMode(string mode, out ArticleCompositionMode compositionMode)
    {
        // A null, empty or whitespace mode defaults to composed.
        if (string.IsNullOrWhiteSpace(mode))
        {
            compositionMode = ArticleCompositionMode.Composed;
            return true;
        }

        // Parsing ignores case, so "RAW" is accepted; IsDefined rejects numeric strings such as
        // "7" that Enum.TryParse would otherwise turn into an undefined value.
        return Enum.TryParse(mode.Trim(), ignoreCase: true, out compositionMode) && Enum.IsDefined(compositionMode);
    }
}

/// <summary>Markdown response shape for the get_article_markdown tool.</summary>
public record ArticleMarkdownDto(
    int Id,
    string Title,
    string Slug,
    byte DocumentType,
    string Mode,
    byte ContentType,
    string Markdown,
    IReadOnlyList<ArticleMarkdownIssueDto> Unresolved);

/// <summary>One item the composer could not pre-render.</summary>
public record ArticleMarkdownIssueDto(string Kind, string Token, string Reason);
