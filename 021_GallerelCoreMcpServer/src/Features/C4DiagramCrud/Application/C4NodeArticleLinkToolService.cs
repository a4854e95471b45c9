using Microsoft.Data.SqlClient;
using Gallerel.Core.McpServer.Features.Articles.Application;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Core.McpServer.Features.C4DiagramCrud.Application;

/// <summary>Application service for the MCP C4 node-article link tools.</summary>
public sealed class C4NodeArticleLinkToolService : IC4NodeArticleLinkToolService
{
    private readonly IC4DiagramService _diagrams;
    private readonly Gallerel.Libraries.DAL.Config.IC4DiagramNodeArticlesRepository _links;
    private readonly IArticleWriteStore _articles;

    public C4NodeArticleLinkToolService(
        IC4DiagramService diagrams,
        Gallerel.Libraries.DAL.Config.IC4DiagramNodeArticlesRepository links,
        IArticleWriteStore articles)
    {
        _diagrams = diagrams;
        _links = links;
        _articles = articles;
    }

    /// <summary>
    /// Resolves the diagram, verifies the node belongs to it, resolves the slug to a linkable article,
    /// inserts the link (duplicates guarded by a pre-check and the SQL unique index), and returns a
    /// <see cref="C4NodeArticleLinkDto"/> or an error message.
    /// </summary>
    public async Task<object> LinkAsync(int diagramId, int nodeId, string slug, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(slug))
            return "A slug is required.";

        var diagram = await _diagrams.GetByIdAsync(diagramId);
        if (diagram == null)
            return $"No C4 diagram found with id {diagramId}.";

        // With no DAL-level "select node by id" (nodes live nested on the diagram aggregate),
        // verify the node belongs to this diagram from the already-loaded model so nodeId is
        // never trusted blindly.
        if (!(diagram.Nodes ?? new List<C4DiagramNodeModel>()).Any(n => n.C4DiagramNodeId == nodeId))
            return $"Node {nodeId} does not belong to diagram {diagramId}.";

        // Resolve the slug to a publishable Article via the slug-indexed point lookup.
        var article = _articles.GetBySlug(slug.Trim());
        // Only top-level articles qualify: those with no id, a parent, or a deleted flag are all
        // reported as not found.
        if (article?.ArticleId == null || article.ParentId != null || article.IsDeleted)
            return $"No document found with slug '{slug}'.";

        if (article.DocumentType == ArticleDocumentType.DocumentProfile)
            return $"'{slug}' is a document profile; only articles, snippets and templates can be linked to a node.";

        // This pre-check only gives a friendly message; two concurrent calls can both pass it, and
        // the catch below handles that case.
        var existing = await _links.SelectByC4DiagramNodeIdAsync(nodeId);
        var existingLinks = existing ?? [];
        if (existingLinks.Any(link => link.ArticleId == article.ArticleId!.Value))
            return $"'{slug}' is already linked to node {nodeId}.";

        // The last point where cancelling does nothing; after the insert starts, the link may be
        // written even if the caller has gone.
        ct.ThrowIfCancellationRequested();

        try
        {
            var linkId = await _links.InsertAsync(
                nodeId,
                article.ArticleId!.Value,
                SequentialGuid.NewSequentialGuid());

            return new C4NodeArticleLinkDto(
                linkId,
                diagramId,
                nodeId,
                article.ArticleId!.Value,
                article.Slug ?? string.Empty,
                article.Title);
        }
        catch (SqlException ex) when (ex.Number is 2601 or 2627)
        {
            // Race past the pre-check; the DB unique index is the backstop. Genuine duplicates only.
            return $"'{slug}' is already linked to node {nodeId}.";
        }
    }
}
