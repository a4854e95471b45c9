/*
 * Pairs an immutable record of one run's inputs with a mutable result that gathers bound counts,
 * document links, link types and warnings; the result's collections start empty and are filled in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.WebAPICore.Services.BizTalkArticles;

/// <summary>
/// Immutable run context for generated BizTalk Article output.
/// </summary>
public sealed record BizTalkArticleRunContext(
    long LogAgentValueId,
    IReadOnlyCollection<string> DiagramApplicationNames,
    int? DiagramSetId,
    bool GenerateGallerelRepositoryArtifacts,
    bool AddMonitoring,
    int? BizTalkMonitorAgentId,
    string DomainUser,
    Guid CorrelationId);

/// <summary>
/// Bound discovery rows plus artifacts that the Article writer needs to link from generated documents.
/// </summary>
public sealed class BizTalkArticleBindingResult
{
    public int EndPointsBound { get; set; }

    public int IntegrationsBound { get; set; }

    public int ServicesBound { get; set; }

    /// <summary>
    /// Ordinal keys treat keys differing only in case as distinct; each key's list must be created
    /// before links are added.
    /// </summary>
    public Dictionary<string, List<GeneratedDocumentLink>> LinksByGenerationKey { get; } = new(StringComparer.Ordinal);

    public List<ArticleLinkEntityType> OwnedLinkTypes { get; } = [];

    public List<ArticleLinkEntityType> BuildingBlockOwnedLinkTypes { get; } = [];

    /// <summary>
    /// Get-only and initialized empty, so it is never null and can only be appended to.
    /// </summary>
    public List<string> Warnings { get; } = [];
}
