/*
 * Composes one SQL Server batch that collects starting items per selected type through filter
 * queries, optionally walks their links in a temp-table loop, then pages the result. The static
 * members supply default link and type sets on their own. BuildPagedSearchQuery calls the private
 * builders in a fixed order: table setup, seed inserts, then either frontier seeding plus the
 * discovery loop or direct relation inserts, then materialization, paging, count and relation
 * queries. It joins their output into one string. All statements share the temp tables and
 * @TotalEligibleNodeCount, so the text must run as one batch, in that order, on one session.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System.Collections.Immutable;
using System.Data;

namespace Gallerel.Libraries.DAL.Helpers;

/// <summary>
/// Provides relation lookup helpers for Flow maps and related nodes.
/// </summary>
public partial class RepositoryRelationsHelper : FlowSearchHelper
{
    /// <summary>
    /// Returns directed From/To pairs. Contract links are appended after the base edges only when
    /// useContracts is true, so the contract-free list is always a prefix of the contract list.
    /// </summary>
    public static ImmutableList<(MapType From, MapType To)> GetDefaultRelations(bool useContracts)
    {
        List<(MapType From, MapType To)> edges =
        [
            (MapType.Map, MapType.Receiver),
            (MapType.Receiver, MapType.Schedule),
            (MapType.Schedule, MapType.SendPort),
            (MapType.SendPort, MapType.Backend),
            (MapType.SendPort, MapType.BackendInformation),
            (MapType.Schedule, MapType.ReceivePort),
            (MapType.ReceivePort, MapType.Listener),
            (MapType.SchemaType, MapType.ListenerInformation),
            (MapType.ListenerInformation, MapType.BackendInformation),
            (MapType.OrchestrationType, MapType.ProcessingSend),
            (MapType.OrchestrationType, MapType.OrchestrationSend),
            (MapType.OrchestrationType, MapType.ProcessingReceive),
            (MapType.OrchestrationReceive, MapType.SchemaType),
            (MapType.OrchestrationReceive, MapType.OrchestrationType),
            (MapType.ProcessingBackend, MapType.ProcessingReceive),
            (MapType.ProcessingBackend, MapType.Backend)
        ];

        if (useContracts)
        {
            edges.AddRange(
            [
                (MapType.Contract, MapType.Schedule),
                (MapType.Contract, MapType.Receiver),
                (MapType.Contract, MapType.SendPort),
                (MapType.Contract, MapType.SchemaReferencedByMapType)
            ]);
        }

        return [.. edges];
    }

    /// <summary>
    /// Selects every type that appears in a default relation, in first-appearance order. Without
    /// contracts, Contract and SchemaReferencedByMapType never appear, because only the contract
    /// edges name them.
    /// </summary>
    public static ImmutableList<MapType> GetDefaultSelectedMapTypes(bool useContracts)
    {
        return [.. GetDefaultRelations(useContracts)
            .SelectMany(tpl => new List<MapType> { tpl.From, tpl.To })
            .Distinct()];
    }

    /// <summary>
    /// Unlike the defaults, this keeps every enum value, including types no default relation links.
    /// Contract is the only value filtered out, and only when useContracts is false.
    /// </summary>
    public static ImmutableList<MapType> GetAllMapTypes(bool useContracts)
    {
        return [.. Enum.GetValues<MapType>()
            .Where(e => e != MapType.Contract || useContracts)];
    }

    private string BuildPagedSearchQuery(
        ISearchMapRelationsParameters parameters,
        List<MapType> selectedTypes,
        List<(MapType From, MapType To)> selectedRelations,
        List<FilterGroup> filterGroups,
        bool hasFilters
    )
    {
        // Expansion needs filters, so without filters the seeds are never expanded, whatever
        // IncludeRelated says.
        bool shouldIncludeRelatedNodes = parameters.IncludeRelated && hasFilters;
        // Seeds are tagged with depth 0 when filtered and -1 otherwise. Frontier seeding filters
        // on this same value and runs only in the filtered case.
        int seedVisibleDepth = hasFilters ? 0 : -1;
        // A negative depth counts as 0, which skips the discovery loop below.
        int requestedSearchDepth = Math.Max(parameters.SearchDepth, 0);
        (int currentPage, int pageSize) = GetPagingSettings(parameters);
        // Page numbers below 1 fall back to 1. A page size of 0 or less becomes int.MaxValue, so
        // NumberOfItems = 0 returns every eligible item on one page.
        int page = currentPage > 0 ? currentPage : 1;
        int numberOfItems = pageSize > 0 ? pageSize : int.MaxValue;
        // Keeps RelationStructure's order, not the caller's, and drops any selected pair
        // RelationStructure lacks. The loop's candidate inserts are emitted in this order.
        var orderedSelectedRelations = RelationStructure
            .Where(selectedRelations.Contains)
            .ToList();

        var sqlStatements = new List<string>();

        // Must come first: every later statement reads or writes the tables declared here.
        sqlStatements.Add(BuildWorkingTableDeclarationsSql());

        // ToDictionary throws ArgumentException if selectedTypes repeats a type, so callers must
        // pass distinct types.
        var seedIdQueryByMapType = selectedTypes
            .ToDictionary(
                mapType => mapType,
                mapType => BuildSeedIdQuery(mapType, filterGroups, _filterParameters));

        foreach ((MapType mapType, string idQuery) in seedIdQueryByMapType)
        {
            sqlStatements.Add(BuildDiscoveredNodeInsertSql(mapType, idQuery, seedVisibleDepth));
        }

        if (shouldIncludeRelatedNodes)
        {
            foreach (MapType mapType in seedIdQueryByMapType.Keys)
            {
                sqlStatements.Add(BuildFrontierSeedInsertSql(mapType, seedVisibleDepth));
            }

            // With depth 0 or no known relation, the seeded frontier is left unused and no
            // relations are discovered.
            if (requestedSearchDepth > 0 && orderedSelectedRelations.Count > 0)
            {
                sqlStatements.Add(BuildExpandedDiscoveryLoopSql(
                    orderedSelectedRelations,
                    [.. selectedTypes],
                    requestedSearchDepth,
                    parameters.AllowBackwardsTraversal));
            }
        }
        else
        {
            // Without expansion, links between seeds are inserted directly for each effective
            // relation and the path of selected pairs FindFilteredOnlyEffectiveRelations returns
            // for it.
            foreach ((MapType fromType, MapType toType, List<(MapType From, MapType To)> path) in FindFilteredOnlyEffectiveRelations(selectedTypes, selectedRelations))
            {
                sqlStatements.Add(BuildDiscoveredRelationInsertSql(fromType, toType, path));
            }
        }

        // These run after discovery because they read the discovered nodes and relations. The
        // paged steps depend on the eligible set built here.
        sqlStatements.Add(BuildEligibleNodeMaterializationSql(parameters.OnlyWithRelations));
        sqlStatements.Add(BuildPagedNodeMaterializationSql(selectedTypes, page, numberOfItems));
        sqlStatements.AddRange(BuildPagedSelectionQueries(selectedTypes));
        sqlStatements.Add(BuildTotalCountQuerySql());
        sqlStatements.Add(BuildPagedRelationQuerySql());

        // Blank builder results are skipped. Statements are separated only by blank lines, with no
        // batch separator, so temp tables and the declared variable stay in scope for every
        // statement.
        return string.Join("\n\n", sqlStatements.Where(statement => !string.IsNullOrWhiteSpace(statement)));
    }

    /// <summary>
    /// Only the concrete SearchMapRelationsParameters carries paging. Any other implementation gets
    /// page 1 with the default page size.
    /// </summary>
    private static (int CurrentPage, int PageSize) GetPagingSettings(ISearchMapRelationsParameters parameters)
    {
        return parameters is SearchMapRelationsParameters searchParameters
            ? (searchParameters.Page, searchParameters.NumberOfItems)
            : (1, SearchMapRelationsParameters.DefaultNumberOfItems);
    }

    /// <summary>
    /// Drops and recreates every working table, so the batch also runs on a session where an
    /// earlier run left them behind. These literal names must match the table-name members the
    /// other builders use. The four state tables share one key over the whole state. A node reached
    /// from another last visible node, at another depth or under another direction lock is
    /// therefore a separate state. The unique index on CandidateStates uses IGNORE_DUP_KEY, so
    /// duplicate candidates from several relation inserts are discarded with a warning instead of
    /// failing.
    /// </summary>
    private static string BuildWorkingTableDeclarationsSql()
    {
        return """
        DROP TABLE IF EXISTS #DiscoveredNodes;
        DROP TABLE IF EXISTS #EligibleNodes;
        DROP TABLE IF EXISTS #DiscoveredRelations;
        DROP TABLE IF EXISTS #Frontier;
        DROP TABLE IF EXISTS #NextFrontier;
        DROP TABLE IF EXISTS #SeenStates;
        DROP TABLE IF EXISTS #CandidateStates;
        DROP TABLE IF EXISTS #PagedNodeCandidates;
        DROP TABLE IF EXISTS #PagedNodes;

        CREATE TABLE #DiscoveredNodes (
            [Type] INT NOT NULL,
            [Id] INT NOT NULL,
            [VisibleDepth] INT NOT NULL,
            INDEX IX_DiscoveredNodes_TypeId NONCLUSTERED ([Type], [Id])
        );

        CREATE TABLE #EligibleNodes (
            [Type] INT NOT NULL,
            [Id] INT NOT NULL,
            [VisibleDepth] INT NOT NULL,
            PRIMARY KEY ([Type], [Id])
        );

        CREATE TABLE #DiscoveredRelations (
            [Id] INT NOT NULL,
            [Type] INT NOT NULL,
            [OtherId] INT NOT NULL,
            [OtherType] INT NOT NULL,
            [RelationType] INT NOT NULL,
            INDEX IX_DiscoveredRelations_TypeId NONCLUSTERED ([Type], [Id]),
            INDEX IX_DiscoveredRelations_OtherTypeId NONCLUSTERED ([OtherType], [OtherId])
        );

        CREATE TABLE #Frontier (
            [CurrentType] INT NOT NULL,
            [CurrentId] INT NOT NULL,
            [LastVisibleType] INT NOT NULL,
            [LastVisibleId] INT NOT NULL,
            [VisibleDepth] INT NOT NULL,
            [DirectionLock] TINYINT NOT NULL,
            PRIMARY KEY ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock])
        );

        CREATE TABLE #NextFrontier (
            [CurrentType] INT NOT NULL,
            [CurrentId] INT NOT NULL,
            [LastVisibleType] INT NOT NULL,
            [LastVisibleId] INT NOT NULL,
            [VisibleDepth] INT NOT NULL,
            [DirectionLock] TINYINT NOT NULL,
            PRIMARY KEY ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock])
        );

        CREATE TABLE #SeenStates (
            [CurrentType] INT NOT NULL,
            [CurrentId] INT NOT NULL,
            [LastVisibleType] INT NOT NULL,
            [LastVisibleId] INT NOT NULL,
            [VisibleDepth] INT NOT NULL,
            [DirectionLock] TINYINT NOT NULL,
            PRIMARY KEY ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock])
        );

        CREATE TABLE #CandidateStates (
            [CurrentType] INT NOT NULL,
            [CurrentId] INT NOT NULL,
            [LastVisibleType] INT NOT NULL,
            [LastVisibleId] INT NOT NULL,
            [VisibleDepth] INT NOT NULL,
            [DirectionLock] TINYINT NOT NULL,
            [SourceVisibleType] INT NOT NULL,
            [SourceVisibleId] INT NOT NULL,
            [ReachedVisible] BIT NOT NULL
        );

        CREATE CLUSTERED INDEX IX_CandidateStates_State ON #CandidateStates ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock]);
        CREATE UNIQUE NONCLUSTERED INDEX IX_CandidateStates_UniqueRow ON #CandidateStates ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock], [SourceVisibleType], [SourceVisibleId], [ReachedVisible]) WITH (IGNORE_DUP_KEY = ON);
        CREATE NONCLUSTERED INDEX IX_CandidateStates_ReachedVisible ON #CandidateStates ([ReachedVisible]) INCLUDE ([CurrentType], [CurrentId], [VisibleDepth], [SourceVisibleType], [SourceVisibleId]);

        CREATE TABLE #PagedNodeCandidates (
            [Type] INT NOT NULL,
            [Id] INT NOT NULL,
            [VisibleDepth] INT NOT NULL,
            [Name] NVARCHAR(MAX) NULL,
            PRIMARY KEY ([Type], [Id])
        );

        CREATE TABLE #PagedNodes (
            [Type] INT NOT NULL,
            [Id] INT NOT NULL,
            [VisibleDepth] INT NOT NULL,
            [Name] NVARCHAR(MAX) NULL,
            PRIMARY KEY ([Type], [Id])
        );

        DECLARE @TotalEligibleNodeCount BIGINT = 0;
        """;
    }

    /// <summary>
    /// Wraps the seed query as a derived table, so it must return an Id column. Each row gets the
    /// enum's integer value as Type and the given depth. The table has no unique key, so one node
    /// can be stored more than once.
    /// </summary>
    private string BuildDiscoveredNodeInsertSql(
        MapType mapType,
        string idQuery,
        int visibleDepth)
    {
        return $"""
        INSERT INTO {DiscoveredNodesTableName} ([Type], [Id], [VisibleDepth])
        SELECT {(int)mapType}, Seed.[Id], {visibleDepth}
        FROM (
        {IndentSql(idQuery)}
        ) Seed;
        """;
    }

    /// <summary>
    /// Turns each seed of one type into a traversal state that is its own last visible node, at
    /// depth 0. DirectionLock 0 means no direction is fixed yet. Only seeds with the given depth
    /// are taken, and on the one calling path that depth is 0.
    /// </summary>
    private string BuildFrontierSeedInsertSql(MapType mapType, int visibleDepth)
    {
        string selectClause = $"""
        SELECT
            {(int)mapType} AS [CurrentType],
            Seed.[Id] AS [CurrentId],
            {(int)mapType} AS [LastVisibleType],
            Seed.[Id] AS [LastVisibleId],
            0 AS [VisibleDepth],
            0 AS [DirectionLock]
            FROM {DiscoveredNodesTableName} Seed
            WHERE Seed.[Type] = {(int)mapType}
              AND Seed.[VisibleDepth] = {visibleDepth}
        """;

        // The same rows also go into SeenStates, so the loop never queues the starting states
        // again.
        return $"""
        INSERT INTO {FrontierTableName} ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock])
        {selectClause};

        INSERT INTO {SeenStatesTableName} ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock])
        {selectClause};
        """;
    }

    /// <summary>
    /// Emits a breadth-first walk over traversal states. For each selected relation, the flags tell
    /// whether the type reached forward (To) or backward (From) is selected and therefore shown.
    /// </summary>
    private string BuildExpandedDiscoveryLoopSql(
        List<(MapType From, MapType To)> orderedSelectedRelations,
        HashSet<MapType> selectedTypeSet,
        int maxVisibleDepth,
        bool allowBackwardsTraversal)
    {
        var candidateInsertSql = new List<string>();

        foreach ((MapType fromType, MapType toType) in orderedSelectedRelations)
        {
            candidateInsertSql.Add(BuildCandidateInsertSql(
                (fromType, toType),
                selectedTypeSet.Contains(toType),
                selectedTypeSet.Contains(fromType),
                maxVisibleDepth,
                allowBackwardsTraversal));
        }

        // Every relation found by the walk is written with this fixed RelationType value.
        int discoveredRelationTypeValue = 16;

        // Each round clears the candidates, runs every relation's candidate insert against the
        // current frontier, and keeps only the candidate states not yet in SeenStates as the next
        // frontier. It records nodes and links reached at a visible node, marks the new states
        // seen and swaps them in as the frontier. The loop ends when a round produces no unseen
        // state.
        return $"""
        WHILE EXISTS (SELECT 1 FROM {FrontierTableName})
        BEGIN
            DELETE FROM {CandidateStatesTableName};

        {IndentSql(string.Join("\n\n", candidateInsertSql))}

            DELETE FROM {NextFrontierTableName};

            INSERT INTO {NextFrontierTableName} ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock])
            SELECT DISTINCT
                Candidate.[CurrentType],
                Candidate.[CurrentId],
                Candidate.[LastVisibleType],
                Candidate.[LastVisibleId],
                Candidate.[VisibleDepth],
                Candidate.[DirectionLock]
            FROM {CandidateStatesTableName} Candidate
            WHERE NOT EXISTS (
                SELECT 1
                FROM {SeenStatesTableName} Seen
                WHERE Seen.[CurrentType] = Candidate.[CurrentType]
                  AND Seen.[CurrentId] = Candidate.[CurrentId]
                  AND Seen.[LastVisibleType] = Candidate.[LastVisibleType]
                  AND Seen.[LastVisibleId] = Candidate.[LastVisibleId]
                  AND Seen.[VisibleDepth] = Candidate.[VisibleDepth]
                  AND Seen.[DirectionLock] = Candidate.[DirectionLock]
            );

            INSERT INTO {DiscoveredNodesTableName} ([Type], [Id], [VisibleDepth])
            SELECT DISTINCT
                Candidate.[CurrentType],
                Candidate.[CurrentId],
                Candidate.[VisibleDepth]
            FROM {CandidateStatesTableName} Candidate
            WHERE Candidate.[ReachedVisible] = 1;

            INSERT INTO {DiscoveredRelationsTableName} ([Id], [Type], [OtherId], [OtherType], [RelationType])
            SELECT DISTINCT
                Candidate.[SourceVisibleId],
                Candidate.[SourceVisibleType],
                Candidate.[CurrentId],
                Candidate.[CurrentType],
                {discoveredRelationTypeValue}
            FROM {CandidateStatesTableName} Candidate
            WHERE Candidate.[ReachedVisible] = 1;

            INSERT INTO {SeenStatesTableName} ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock])
            SELECT
                NextState.[CurrentType],
                NextState.[CurrentId],
                NextState.[LastVisibleType],
                NextState.[LastVisibleId],
                NextState.[VisibleDepth],
                NextState.[DirectionLock]
            FROM {NextFrontierTableName} NextState;

            DELETE FROM {FrontierTableName};

            INSERT INTO {FrontierTableName} ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock])
            SELECT
                NextState.[CurrentType],
                NextState.[CurrentId],
                NextState.[LastVisibleType],
                NextState.[LastVisibleId],
                NextState.[VisibleDepth],
                NextState.[DirectionLock]
            FROM {NextFrontierTableName} NextState;
        END
        """;
    }

    /// <summary>
    /// Takes one step across one relation for every frontier state. Example: from a Schedule seed
    /// at depth 0, a step to an unselected SendPort keeps Schedule as the last visible node at
    /// depth 0. The next step to a selected Backend makes Backend the last visible node at depth 1
    /// and records a Schedule-to-Backend link, so hidden types are skipped over.
    /// </summary>
    private string BuildCandidateInsertSql(
        (MapType From, MapType To) edge,
        bool forwardNextTypeIsSelected,
        bool backwardNextTypeIsSelected,
        int maxVisibleDepth,
        bool allowBackwardsTraversal)
    {
        // Inlined as a literal, so the direction CASE below resolves to a constant branch for the
        // whole statement.
        int allowBackwardsTraversalValue = allowBackwardsTraversal ? 1 : 0;
        // Yields 1 only when the next node is of a selected type and is not the last visible node
        // itself. Stepping back onto the node just left therefore never counts as reaching a new
        // one.
        string reachesVisibleExpression = """
        CASE
            WHEN TraversalPair.[NextTypeIsSelected] = 0 THEN 0
            WHEN TraversalPair.[LastVisibleType] = TraversalPair.[NextType] AND TraversalPair.[LastVisibleId] = TraversalPair.[NextId] THEN 0
            ELSE 1
        END
        """;
        // A step onto a hidden node keeps the previous visible node as the anchor. A step onto a
        // visible node makes that node the new anchor.
        string currentTypeExpression = $"CASE WHEN {reachesVisibleExpression} = 1 THEN TraversalPair.[NextType] ELSE TraversalPair.[LastVisibleType] END";
        string currentIdExpression = $"CASE WHEN {reachesVisibleExpression} = 1 THEN TraversalPair.[NextId] ELSE TraversalPair.[LastVisibleId] END";
        // Depth counts only visible nodes, so hidden intermediates do not use up the search depth.
        string nextVisibleDepthExpression = $"TraversalPair.[VisibleDepth] + CASE WHEN {reachesVisibleExpression} = 1 THEN 1 ELSE 0 END";
        // With backwards traversal allowed, the lock always stays 0. Otherwise the first step
        // fixes the lock to that pair's DirectionValue, and later steps keep it.
        string directionLockExpression = $"CASE WHEN {allowBackwardsTraversalValue} = 1 THEN 0 WHEN TraversalPair.[DirectionLock] = 0 THEN TraversalPair.[DirectionValue] ELSE TraversalPair.[DirectionLock] END";

        // The expressions here read the pair columns NextType, NextId, LastVisibleType,
        // LastVisibleId, VisibleDepth, DirectionLock, DirectionValue and NextTypeIsSelected from
        // this query.
        string sourceQuery = BuildTraversalPairsQuery(edge, forwardNextTypeIsSelected, backwardNextTypeIsSelected, maxVisibleDepth, allowBackwardsTraversal);

        // The source columns keep the anchor from before the step, so a row with ReachedVisible =
        // 1 links the previous visible node to the newly reached one.
        return $"""
        INSERT INTO {CandidateStatesTableName} ([CurrentType], [CurrentId], [LastVisibleType], [LastVisibleId], [VisibleDepth], [DirectionLock], [SourceVisibleType], [SourceVisibleId], [ReachedVisible])
        SELECT
            TraversalPair.[NextType],
            TraversalPair.[NextId],
            {currentTypeExpression},
            {currentIdExpression},
            {nextVisibleDepthExpression},
            {directionLockExpression},
            TraversalPair.[LastVisibleType],
            TraversalPair.[LastVisibleId],
            {reachesVisibleExpression}
        FROM (
        {IndentSql(sourceQuery)}
        ) TraversalPair;
        """;
    }

    public ImmutableList<(MapType, MapType)> GetRelationStructure()
    {
        return this.RelationStructure;
    }
}
