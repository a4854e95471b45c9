/*
 * Builds SQL fragments and the fixed list of entity-type pairs used for relation lookups. Each
 * private builder returns a parenthesised subquery that projects two columns, an owner key and a
 * related key, named after the ColumnNames entry for that entity type. Such a subquery has the
 * same shape as a link table and can be joined like one. CreateRelationStructure returns the list
 * of (MapType, MapType) pairs, with the Contract pairs included only when asked. The class shares
 * nothing mutable, so these methods can be called in any order.
 */
namespace Gallerel.Libraries.DAL.Helpers;

using System.Collections.Frozen;
using System.Collections.Immutable;

using Log.Helpers;

using Microsoft.Extensions.Logging;

using Models.Repository;

using Gallerel.Libraries.Model.Config.Types;

using Singletons;

/// <summary>
/// Various static methods to use when working with Gallerel..
/// </summary>
public partial class RepositoryRelationsHelper : FlowSearchHelper
{
    /// <summary>
    /// Returns only rows whose ComponentTypeId is set, projected as the entity's key plus
    /// [C4ComponentTypeId], so entities without a component type add no rows to a join.
    /// </summary>
    private static string BuildComponentTypeBridgeSql(MapType entityType)
    {
        // The table and key column both come from lookups keyed by entityType, so a MapType with
        // no entry in TableNames or ColumnNames cannot produce this fragment.
        return $"(SELECT {ColumnNames[entityType]}, [ComponentTypeId] AS [C4ComponentTypeId] FROM {TableNames[entityType]} WITH (NOLOCK) WHERE [ComponentTypeId] IS NOT NULL)";
    }

    /// <summary>
    /// The caller chooses the output name of the related key, so one C4DiagramNodes table can serve
    /// as a bridge to several entity types under different column names.
    /// </summary>
    private static string BuildC4DiagramNodeEntityBridgeSql(C4NodeEntityType entityType, string projectedColumnName)
    {
        // The enum is written into the SQL as its integer value; if (int)entityType were 3, the
        // filter would read [RepositoryEntityType] = 3.
        return $"(SELECT {ColumnNames[MapType.C4DiagramNode]}, [RepositoryEntityId] AS {projectedColumnName} FROM [C4DiagramNodes] WITH (NOLOCK) WHERE [RepositoryEntityType] = {(int)entityType} AND [RepositoryEntityId] IS NOT NULL)";
    }

    /// <summary>
    /// Renames TagId to the Tag key column so the result can be joined like any other tag link; the
    /// caller supplies both the owner column and the tag table.
    /// </summary>
    private static string BuildC4TagSourceSql(string ownerColumnName, string tagTableName)
    {
        return $"(SELECT {ownerColumnName}, [TagId] AS {ColumnNames[MapType.Tag]} FROM {tagTableName} WITH (NOLOCK))";
    }

    /// <summary>
    /// The INNER JOIN keeps only diagram nodes that have at least one article link; a node with two
    /// articles yields two rows.
    /// </summary>
    private static string BuildC4DiagramNodeArticleSourceSql()
    {
        // EntityType is compared as a byte-cast enum value, matching how BuildArticleLinkSourceSql
        // filters the same table.
        return $"(SELECT N.{ColumnNames[MapType.C4DiagramNode]}, NA.{ColumnNames[MapType.Article]} FROM [C4DiagramNodes] N WITH (NOLOCK) INNER JOIN [RepositoryEntitiesInArticles] NA WITH (NOLOCK) ON NA.[EntityType] = {(byte)ArticleLinkEntityType.C4DiagramNode} AND NA.[EntityId] = N.[C4DiagramNodeId])";
    }

    /// <summary>
    /// Renames EntityId to the owner type's key column, so the shared
    /// [RepositoryEntitiesInArticles] table behaves like a dedicated owner-to-article link table
    /// for one entity type.
    /// </summary>
    private static string BuildArticleLinkSourceSql(MapType ownerType, ArticleLinkEntityType entityType)
    {
        return $"(SELECT [EntityId] AS {ColumnNames[ownerType]}, {ColumnNames[MapType.Article]} FROM [RepositoryEntitiesInArticles] WITH (NOLOCK) WHERE [EntityType] = {(byte)entityType})";
    }

    /// <summary>
    /// Creates the list of possible relations between the entity types.
    /// </summary>
    /// <param name="useContracts">if set to <c>true</c> [use contracts].</param>
    /// <returns>ImmutableList&lt;(MapType, MapType)&gt;.</returns>
    public static ImmutableList<(MapType, MapType)> CreateRelationStructure(bool useContracts)
    {
        // These 40 pairs are always present; one of them is Article paired with itself.
        List<(MapType, MapType)> allPossibleRelationsList =
        [
            new(MapType.ApplicationGroup, MapType.Application),
            new(MapType.Application, MapType.Component),
            new(MapType.Component, MapType.Endpoint),
            new(MapType.Endpoint, MapType.TransportJob),
            new(MapType.Endpoint, MapType.LogicalOperation),
            new(MapType.Component, MapType.EndpointGroup),
            new(MapType.Component, MapType.ComponentType),
            new(MapType.ComponentType, MapType.ComponentGroup),
            new(MapType.Component, MapType.ComponentGroup),
            new(MapType.ApplicationGroup, MapType.Zone),
            new(MapType.Application, MapType.Zone),
            new(MapType.Component, MapType.Zone),
            new(MapType.ComponentType, MapType.Zone),
            new(MapType.ComponentGroup, MapType.Zone),
            new(MapType.LogicalOperation, MapType.Zone),
            new(MapType.TransportJob, MapType.Zone),
            new(MapType.ApplicationGroup, MapType.Article),
            new(MapType.Application, MapType.Article),
            new(MapType.Component, MapType.Article),
            new(MapType.TransportJob, MapType.Article),
            new(MapType.LogicalOperation, MapType.Article),
            new(MapType.ComponentGroup, MapType.Article),
            new(MapType.Article, MapType.Article),
            new(MapType.Article, MapType.Tag),
            new(MapType.Article, MapType.Zone),
            new(MapType.ApplicationGroup, MapType.Domain),
            new(MapType.Application, MapType.Domain),
            new(MapType.Component, MapType.Domain),
            new(MapType.TransportJob, MapType.Domain),
            new(MapType.LogicalOperation, MapType.Domain),
            new(MapType.ComponentGroup, MapType.Domain),
            new(MapType.C4NodeEntity, MapType.C4DiagramNode),
            new(MapType.C4NodeEntity, MapType.Tag),
            new(MapType.C4DiagramNode, MapType.Application),
            new(MapType.C4DiagramNode, MapType.Component),
            new(MapType.C4DiagramNode, MapType.ApplicationGroup),
            new(MapType.C4DiagramNode, MapType.ComponentGroup),
            new(MapType.C4DiagramNode, MapType.Article),
            new(MapType.C4DiagramNode, MapType.Tag),
            new(MapType.C4DiagramNode, MapType.Zone)
        ];

        // With contracts enabled, 8 more pairs are added, giving 84 pairs in all instead of 76.
        // They sit between the base pairs and the trailing block, so the position of every later
        // pair depends on the flag.
        if (useContracts)
            allPossibleRelationsList.AddRange(
            [
                new(MapType.Contract, MapType.Component),
                new(MapType.Contract, MapType.Application),
                new(MapType.Contract, MapType.Endpoint),
                new(MapType.Contract, MapType.EndpointGroup),
                new(MapType.Contract, MapType.Zone),
                new(MapType.Contract, MapType.Domain),
                new(MapType.Contract, MapType.Article),
                new(MapType.C4DiagramNode, MapType.Contract)
            ]);

        // These 36 pairs are appended whatever the flag is, covering endpoint groups, logging,
        // messages, message bodies, SPN groups and visualizations.
        allPossibleRelationsList.AddRange(
        [
            new(MapType.EndpointGroup, MapType.Article),
            new(MapType.EndpointGroup, MapType.Zone),

            new(MapType.Logging, MapType.EndpointGroup),
            new(MapType.Logging, MapType.MessageInformation),
            new(MapType.Logging, MapType.MessageContext),
            new(MapType.Logging, MapType.SPN),
            new(MapType.Logging, MapType.MessageBodyValue),
            new(MapType.Logging, MapType.VisualizationParticipantDetails),
            new(MapType.Logging, MapType.Tag),
            new(MapType.Logging, MapType.Message),

            new(MapType.Message, MapType.MessageInformation),
            new(MapType.Message, MapType.MessageContext),
            new(MapType.Message, MapType.EndpointGroup),
            new(MapType.MessageInformation, MapType.EndpointGroup),
            new(MapType.MessageContext, MapType.EndpointGroup),
            new(MapType.MessageInformation, MapType.Article),
            new(MapType.MessageContext, MapType.Article),

            new(MapType.MessageBody, MapType.MessageType),
            new(MapType.MessageBody, MapType.MessageBodyValue),
            new(MapType.MessageBody, MapType.SearchField),
            new(MapType.MessageBody, MapType.VisualizationParticipant),
            new(MapType.MessageBody, MapType.Tag),
            new(MapType.MessageType, MapType.LogicalOperation),
            new(MapType.MessageType, MapType.MessageTypeVersion),
            new(MapType.MessageBodyValue, MapType.SearchField),
            new(MapType.SearchField, MapType.SearchFieldExpression),
            new(MapType.SearchFieldExpression, MapType.ExpressionType),
            new(MapType.TransportJob, MapType.ExpressionType),

            new(MapType.SPNGroup, MapType.SPN),
            new(MapType.SPNGroup, MapType.TransportJob),

            new(MapType.Visualization, MapType.MessageBody),
            new(MapType.Visualization, MapType.Logging),
            new(MapType.Visualization, MapType.VisualizationParticipantDetails),
            new(MapType.Visualization, MapType.C4NodeEntity),
            new(MapType.VisualizationParticipantDetails, MapType.VisualizationParticipant),
            new(MapType.VisualizationParticipant, MapType.VisualizationParticipantGroup)
        ]);

        // The result is an immutable copy, so callers cannot add or remove pairs from what this
        // method built.
        return allPossibleRelationsList.ToImmutableList();
    }
}
