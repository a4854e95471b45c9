/*
 * Each method returns a parenthesized SELECT, read WITH (NOLOCK), that pairs one entity's key
 * column with a related key so it can serve as a derived table in relation joins; enum values are
 * inlined as numeric literals.
 */
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.DAL.Helpers;

public partial class RepositoryRelationsHelper : FlowSearchHelper
{
    /// <summary>
    /// Rows without a component type are dropped, and the key is renamed C4ComponentTypeId.
    /// </summary>
    private static string BuildComponentTypeBridgeSql(MapType entityType) =>
        $"(SELECT {ColumnNames[entityType]}, [ComponentTypeId] AS [C4ComponentTypeId] FROM {TableNames[entityType]} WITH (NOLOCK) WHERE [ComponentTypeId] IS NOT NULL)";

    /// <summary>
    /// projectedColumnName is inserted verbatim, so it must already be a valid column alias.
    /// </summary>
    private static string BuildC4DiagramNodeEntityBridgeSql(C4NodeEntityType entityType, string projectedColumnName) =>
        $"(SELECT {ColumnNames[MapType.C4DiagramNode]}, [RepositoryEntityId] AS {projectedColumnName} FROM [C4DiagramNodes] WITH (NOLOCK) WHERE [RepositoryEntityType] = {(int)entityType} AND [RepositoryEntityId] IS NOT NULL)";

    /// <summary>
    /// Keeps only article links whose EntityType is the diagram-node code.
    /// </summary>
    private static string BuildC4DiagramNodeArticleSourceSql() =>
        $"(SELECT N.{ColumnNames[MapType.C4DiagramNode]}, NA.{ColumnNames[MapType.Article]} FROM [C4DiagramNodes] N WITH (NOLOCK) INNER JOIN [RepositoryEntitiesInArticles] NA WITH (NOLOCK) ON NA.[EntityType] = {(byte)ArticleLinkEntityType.C4DiagramNode} AND NA.[EntityId] = N.[C4DiagramNodeId])";

    /// <summary>
    /// EntityId is renamed to the owner's key column so it joins as that owner.
    /// </summary>
    private static string BuildArticleLinkSourceSql(MapType ownerType, ArticleLinkEntityType entityType) =>
        $"(SELECT [EntityId] AS {ColumnNames[ownerType]}, {ColumnNames[MapType.Article]} FROM [RepositoryEntitiesInArticles] WITH (NOLOCK) WHERE [EntityType] = {(byte)entityType})";
}
