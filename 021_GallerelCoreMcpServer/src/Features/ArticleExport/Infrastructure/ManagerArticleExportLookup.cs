/*
 * Implements IArticleExportLookup as thin pass-throughs to the injected managers, the C4 diagram
 * service and NodeEntityLookup. Most methods return the dependency's result unchanged.
 * GetSystemParameterValue instead returns only the parameter's Value, and GetC4NodeAsync loads a
 * whole diagram and picks one node from it. It adds no error handling, so exceptions from the
 * dependencies reach the caller, which is why ArticleMarkdownToolService wraps parameter reads in
 * SafeParameter.
 */
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Core.McpServer.Features.ArticleExport.Application;

namespace Gallerel.Core.McpServer.Features.ArticleExport.Infrastructure;

/// <summary>
/// Production <see cref="IArticleExportLookup"/> delegating to the existing
/// managers and the C4 diagram service.
/// </summary>
public sealed class ManagerArticleExportLookup : IArticleExportLookup
{
    private readonly ArticleManager _articleManager;
    private readonly ResourceManager _resourceManager;
    private readonly SystemParameterManager _systemParameterManager;
    private readonly IC4DiagramService _diagrams;
    private readonly NodeEntityLookup _nodeEntities;

    /// <summary>Constructor.</summary>
    public ManagerArticleExportLookup(
        ArticleManager articleManager,
        ResourceManager resourceManager,
        SystemParameterManager systemParameterManager,
        IC4DiagramService diagrams,
        NodeEntityLookup nodeEntities)
    {
        _articleManager = articleManager;
        _resourceManager = resourceManager;
        _systemParameterManager = systemParameterManager;
        _diagrams = diagrams;
        _nodeEntities = nodeEntities;
    }

    /// <inheritdoc />
    public Article GetBySlug(string slug)
    {
        return _articleManager.GetBySlug(slug);
    }

    /// <inheritdoc />
    public Resource GetResource(int resourceId)
    {
        return _resourceManager.GetById(resourceId);
    }

    /// <inheritdoc />
    public string GetSystemParameterValue(string key)
    {
        // A key with no stored parameter yields null rather than an exception from this method.
        return _systemParameterManager.GetByKey(key)?.Value;
    }

    /// <inheritdoc />
    public async Task<C4DiagramNodeModel> GetC4NodeAsync(int diagramId, int nodeId)
    {
        // The whole diagram is loaded to find one node; a null diagram or null node list returns
        // null, the same as no match.
        var diagram = await _diagrams.GetByIdAsync(diagramId);
        // The first node whose C4DiagramNodeId matches is returned.
        return diagram?.Nodes?.FirstOrDefault(n => n.C4DiagramNodeId == nodeId);
    }

    /// <inheritdoc />
    public NodeEntityInfo GetNodeEntity(C4NodeEntityType type, int? id)
    {
        // The id is nullable and passed on unchanged, so NodeEntityLookup decides what a null id
        // yields.
        return _nodeEntities.Get(type, id);
    }
}
