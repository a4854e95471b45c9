/*
 * Turns a documentation page looked up by slug into a markdown export. On bad input it returns a
 * plain message string; otherwise it returns an ArticleMarkdownDto. The slug must match a
 * top-level, non-deleted article that is not a Document Profile. Raw mode returns the stored
 * source untouched. Composed mode first builds composition options and a macro context from the
 * configured Web Client address, an optional resource, an explicit or link-derived entity and an
 * optional C4 node, and only then runs the composer. Problems found while building the context go
 * into one shared issues list, which is put ahead of the composer's own unresolved tokens.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Core;
using Gallerel.Libraries.Models.Generic.Artifacts.Extensions;

namespace Gallerel.Core.McpServer.Features.ArticleExport.Application;

/// <summary>
/// Core docs Pillar 1: composes a published document - one page (an Article) or a whole book (a
/// Document Profile) - into portable markdown through <see cref="Gallerel.Libraries.Core.ArticleMarkdownComposer"/>, the same
/// engine the web renders Print with. Raw mode hands back the stored markdown unchanged; composed
/// mode resolves every token by Gallerel's own contract, with the URLs pointed at the Web Client so
/// the result reads standalone (A15).
/// </summary>
/// <remarks>
/// Parent execution contract: docs 22 R12-DEC-1, R12-002, R13-DOC-18 (macros matter most to
/// developers), R14-W5-DEC-1, R14-W5-DEC-3, R14-W5-003, R14-W5-006.
/// Rules observed: A15, R12-002.
/// </remarks>
public sealed class ArticleMarkdownToolService : IArticleMarkdownToolService
{
	/// <summary>
	/// Passed unchanged to every new ArticleMarkdownComposer; every other lookup goes through
	/// _lookup.
	/// </summary>
	private readonly IArticleComposerSource _source;
	private readonly IArticleExportLookup _lookup;

	public ArticleMarkdownToolService(IArticleComposerSource source, IArticleExportLookup lookup)
	{
		_source = source;
		_lookup = lookup;
	}

	/// <inheritdoc />
	public async Task<object> ExportAsync(
		string? slug,
		string? mode,
		int? resourceId,
		int? c4DiagramId,
		int? c4NodeId,
		int? entityType,
		int? entityId,
		string? actingUser,
		CancellationToken ct = default)
	{
		// Every validation failure returns a string rather than a DTO, so callers must check which
		// type they got.
		if (string.IsNullOrWhiteSpace(slug))
		{
			return "A slug is required.";
		}

		// A null or blank mode counts as composed; see TryParseMode.
		if (!TryParseMode(mode, out var compositionMode))
		{
			return $"Unknown mode '{mode}'. Use 'composed' or 'raw'.";
		}

		var article = _lookup.GetBySlug(slug.Trim());
		// All of these cases give the same message, and the message echoes the slug untrimmed.
		if (article is null || article.ArticleId is null || article.ParentId is not null || article.IsDeleted)
		{
			return $"No document found with slug '{slug}'.";
		}

		// A Group has no body, so the caller is sent to another tool instead of getting empty
		// markdown.
		if (article.DocumentType == ArticleDocumentType.Group)
		{
			return $"'{slug}' is a Document Profile; it has no markdown of its own. Read its structure with get_document_profile.";
		}

		// The token is checked once here, before any composer work starts.
		ct.ThrowIfCancellationRequested();
		var composer = new ArticleMarkdownComposer(_source);

		// Raw: the stored source, every token intact. Building a macro context would cost the
		// lookup round trips for nothing, and raw is exactly "what is in the box" (R12-002).
		if (compositionMode == ArticleCompositionMode.Raw)
		{
			// Raw results report only the composer's unresolved tokens; the configuration and
			// context issues below are never gathered on this path.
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

		// Collects issues the service itself finds, such as missing configuration, resource or
		// node, before composition runs.
		var issues = new List<ArticleCompositionIssue>();
		var options = new ArticleCompositionOptions
		{
			// An export is a finished artefact: a reviewer comment has no place in it, but the
			// stored provenance and unresolved tokens must survive (R12-DEC-1, R14-W5-DEC-3).
			KeepUnresolvedContextMacros = true
		};

		// A15: point every macro link and image at the Web Client itself, so the exported
		// markdown reads on its own without a repository behind it. The Web Client address is
		// server configuration - the ProductArtifactsPath system parameter - not a caller
		// choice; without it the export stays root-relative and the caller is told as much.
		var webClientUri = GetWebClientUri();
		// When there is no address, UrlBase stays null, and in C# null + "/" evaluates to "/", so
		// entity links become root-relative.
		if (webClientUri is null)
		{
			issues.Add(new ArticleCompositionIssue
			{
				Kind = ArticleCompositionIssueKind.MissingConfiguration,
				Token = ArtifactTypes.WebClient,
				Reason = "The ProductArtifactsPath system parameter has no Web Client address; links stay root-relative."
			});
		}
		else
		{
			options.UrlBase = webClientUri;
		}

		// Built with the possibly null UrlBase, after the configuration issue has been recorded.
		var context = BuildContext(article, options.UrlBase, resourceId, actingUser, issues);
		// The explicit entity goes first; the subject-link fallback below runs only if the context
		// still has no entity afterwards.
		DocumentEntityMacroContext.Apply(
			context,
			GetEntity(entityType, entityId),
			options.UrlBase + "/",
			options.UrlBase);

		// C4 node context wins over every other scope (R14-W5-DEC-3): an export bound to a node
		// renders that node's identity, and leaves the diagram.* macros as tokens.
		if (c4DiagramId is not null && c4NodeId is not null)
		{
			// Both ids are needed; if only one is given, node scope is skipped without an issue.
			await ApplyNodeContextAsync(context, c4DiagramId.Value, c4NodeId.Value, options.UrlBase, issues);
		}

		// The subject entity renders the entity.* macros. An explicitly supplied one is used as-is;
		// failing that, every Repository::* link on the article is walked and the subject-named one
		// (or a lone repository link) is looked up - so an architecture.* macro renders without the
		// caller needing to know the owning entity's id (R14-W5-006).
		if (!context.HasEntityContext)
		{
			// ArticleId cannot be null here, because the lookup check above already returned for
			// that case.
			var links = await _lookup.GetEntityLinksAsync(article.ArticleId!.Value);
			var subjectLink = DocumentMacroRegistry.ResolveSubjectEntityLink(links);
			DocumentEntityMacroContext.Apply(
				context,
				subjectLink is null ? null : GetEntity((int)subjectLink.EntityType, subjectLink.EntityId),
				options.UrlBase + "/",
				options.UrlBase);
		}

		var composition = await composer.ComposeAsync(article, context, options);
		// InsertRange at index 0 puts the service's issues first, in the order they were added,
		// ahead of the composer's.
		composition.Unresolved.InsertRange(0, issues);

		return new ArticleMarkdownDto(
			article.ArticleId!.Value,
			article.Title,
			article.Slug ?? string.Empty,
			(byte)article.DocumentType,
			"composed",
			(byte)composition.ContentType,
			composition.Content ?? string.Empty,
			composition.Unresolved.Select(issue => new ArticleMarkdownIssueDto(issue.Kind.ToString(), issue.Token, issue.Reason)).ToList());
	}

	/// <summary>
	/// Builds the macro context: the page-level scopes (user, article, diagram) always resolve;
	/// the resource scope resolves only when the caller names a resource.
	/// </summary>
	private DocumentMacroContext BuildContext(
		Article article,
		string? urlBase,
		int? resourceId,
		string? actingUser,
		List<ArticleCompositionIssue> issues)
	{
		// SafeParameter is passed as a delegate, so a parameter read that throws becomes a null
		// value instead of failing the build.
		var context = DocumentMacroRegistry.BuildExportContext(article, urlBase, SafeParameter, actingUser);

		var effectiveResourceId = DocumentMacroRegistry.ResolveExportResourceId(article, resourceId);
		// The resource is looked up only when the registry returns an id.
		if (effectiveResourceId is not null)
		{
			// A missing resource is recorded as an issue instead of failing the export.
			var resource = _lookup.GetResource(effectiveResourceId.Value);
			if (resource is null)
			{
				issues.Add(new ArticleCompositionIssue
				{
					Kind = ArticleCompositionIssueKind.MissingContext,
					Token = "resource",
					Reason = $"Resource {effectiveResourceId.Value} was not found; the resource.* macros stay as tokens."
				});
			}
			else
			{
				DocumentMacroRegistry.ApplyResource(context, resource);
			}
		}

		return context;
	}

	/// <summary>
	/// Resolves the C4 diagram node and applies its node scope to the context.
	/// </summary>
	private async Task ApplyNodeContextAsync(
		DocumentMacroContext context,
		int diagramId,
		int nodeId,
		string? urlBase,
		List<ArticleCompositionIssue> issues)
	{
		// On a miss the node fields on the context stay unset, and a single issue explains why.
		var node = await _lookup.GetC4NodeAsync(diagramId, nodeId);
		if (node is null)
		{
			issues.Add(new ArticleCompositionIssue
			{
				Kind = ArticleCompositionIssueKind.MissingContext,
				Token = "node",
				Reason = $"Node {nodeId} of diagram {diagramId} was not found; the node.* macros stay as tokens."
			});
			return;
		}

		// Each field prefers the resolved or entity value and falls back to the node's own value.
		context.NodeName = node.EntityName ?? node.DisplayName;
		context.NodeType = node.C4ElementKind.ToString();
		context.NodeTechnology = node.ResolvedTechnology ?? node.Technology;

		// None means no repository lookup; any other value is converted through byte into
		// ArticleLinkEntityType.
		var repositoryEntity = node.RepositoryEntityType == C4NodeEntityType.None
			? null
			: _lookup.GetEntity((ArticleLinkEntityType)(byte)node.RepositoryEntityType, node.RepositoryEntityId);

		// The repository entity, when there is one, supplies the overrides every other consumer
		// uses: its own EntityType drives the lookup (a component stacked with a resource picks
		// its type icon from the resource, R14-W5-DEC-5).
		NodeEntityMacroContext.Apply(
			context,
			repositoryEntity,
			node.ResolvedComponentTypeName ?? node.ComponentTypeName,
			(IconSourceType)(node.ComponentTypeIconSource ?? 0),
			node.ComponentTypeIconReference,
			$"{urlBase}/",
			urlBase);
	}

	/// <summary>
	/// Loads the repository entity for a typed link. The entity macros are resolved only for
	/// canonical entities that keep engineering data (R14-W5-003), so anything else is left
	/// unresolved rather than guessed at.
	/// </summary>
	private DocumentEntityInfo? GetEntity(int? entityType, int? entityId)
	{
		// Gives null for a missing type or id, an id of zero or less, or a kind the registry
		// rejects; for example, type 3 with id 0 gives null.
		if (entityType is null || entityId is null || entityId <= 0 || !DocumentMacroRegistry.IsEntityMacroKind((ArticleLinkEntityType)(byte)entityType.Value))
		{
			return null;
		}

		return _lookup.GetEntity((ArticleLinkEntityType)(byte)entityType.Value, entityId);
	}

	/// <summary>
	/// The canonical Web Client address from the <c>ProductArtifactsPath</c> system parameter,
	/// or <see langword="null"/> when it is absent. A15: the export points links at the Web
	/// Client, and that address is server configuration rather than a caller choice.
	/// </summary>
	private string? GetWebClientUri()
	{
		// Because the read goes through SafeParameter, a lookup that throws ends up here as null,
		// the same as an absent parameter.
		var raw = SafeParameter(SystemParameterKeys.ProductArtifactsPath);
		if (string.IsNullOrWhiteSpace(raw))
		{
			return null;
		}

		try
		{
			var uri = raw.GetArtifactFromJsonString(ArtifactTypes.WebClient)?.Uri;
			// The trailing slash is trimmed so that callers adding "/" get exactly one; for
			// example, "host/app/" becomes "host/app", then "host/app/".
			return string.IsNullOrWhiteSpace(uri) ? null : uri.TrimEnd('/');
		}
		catch (Exception)
		{
			// A malformed parameter must not fail the export; the caller just gets root-relative links.
			return null;
		}
	}

	/// <summary>
	/// Reads a SystemParameter the export genuinely consults, where a missing or unreadable
	/// parameter is a non-answer (the server base address does not exist) rather than a failed
	/// lookup.
	/// </summary>
	private string? SafeParameter(string key)
	{
		try
		{
			// Any exception from the lookup is treated as "no value", never as an error.
			return _lookup.GetSystemParameterValue(key);
		}
		catch (Exception)
		{
			return null;
		}
	}

	private static bool TryParseMode(string? mode, out ArticleCompositionMode resolved)
	{
		// A blank mode defaults to Composed and succeeds.
		if (string.IsNullOrWhiteSpace(mode))
		{
			resolved = ArticleCompositionMode.Composed;
			return true;
		}

		// ignoreCase accepts values such as "RAW". IsDefined is needed because Enum.TryParse also
		// accepts numeric text such as "7", which would otherwise parse into an undefined member.
		return Enum.TryParse(mode.Trim(), ignoreCase: true, out resolved) && Enum.IsDefined(resolved);
	}
}
