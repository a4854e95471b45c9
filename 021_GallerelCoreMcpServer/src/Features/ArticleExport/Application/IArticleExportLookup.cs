/*
 * Declares the lookups export resolution needs: an article by slug, a resource, a system
 * parameter, a C4 node and a node entity; only the C4 node lookup is asynchronous.
 */
namespace Gallerel.Core.McpServer.Features.ArticleExport.Application;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

/// <summary>Read-only lookups for article export resolution.</summary>
public interface IArticleExportLookup
{
    Article? GetBySlug(string slug);
    Resource? GetResource(int resourceId);
    string GetSystemParameterValue(string key);
    Task<C4DiagramNodeModel?> GetC4NodeAsync(int diagramId, int nodeId);
    NodeEntityInfo? GetNodeEntity(C4NodeEntityType type, int? id);
}
