/*
 * Generates T-SQL that searches repository records as a graph and pages the results, and also
 * supplies the parameter values that SQL needs. GetQuery resets the per-call state, normalises the
 * selected map types and hands off to the paged query builder. The builders below produce the
 * separate statements that a batch runs in this order: traversal steps from a frontier table,
 * inserts of discovered relations, one eligible row per node, ranked pages, the total count and
 * the relations. Exact-match filters read id/type tuples from JSON and become IN, NOT IN, equals
 * or not-equals conditions on the current map type's key column. VariableDeclaration then binds
 * the filter values as @value1..@valueN together with @includeDeleted.
 */
using Dapper;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Gallerel.Libraries.DAL.Helpers;

/// <summary>
/// Class RepositoryRelationsHelper.
/// Implements the <see cref="Gallerel.Libraries.DAL.Log.Helpers.FlowSearchHelper" />
/// </summary>
/// <seealso cref="Gallerel.Libraries.DAL.Log.Helpers.FlowSearchHelper" />
public partial class RepositoryRelationsHelper : FlowSearchHelper
{
    #region Retrieve/Get/Get the Query

    /// <summary>
    /// Gets the query.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <param name="numberOfSelectQueries">The number of select queries.</param>
    /// <returns>System.String.</returns>
    /// <exception cref="System.ArgumentException">At least one MapType must be selected</exception>
    public string GetQuery(ISearchMapRelationsParameters parameters, out int numberOfSelectQueries)
    {
        // A null argument fails at once, before any instance state is changed.
        if (parameters is null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        // The include-deleted choice is stored on the instance before the relation structure is
        // refreshed and any SQL is built.
        this._includeDeleted = parameters.IncludeDeleted;
        this.RefreshRelationStructure();

        var selectedTypes = this.GetSelectedTypes(parameters.SelectedMapTypes);
        // GetSelectedTypes drops All and, when contracts are off, Contract, so a selection that
        // held only those values also ends up here and throws.
        if (selectedTypes.Count == 0)
        {
            throw new ArgumentException("At least one MapType must be selected", nameof(parameters));
        }

        // These lists are cleared on every call, so a reused helper never carries parameters or
        // clauses over from an earlier query.
        this._filterParameters.Clear();
        this._selectionFilterClauses.Clear();

        var filterGroups = parameters.FilterGroups;
        var includeMetadataFilters = filterGroups is not null && filterGroups.Count > 0;

        if (includeMetadataFilters)
        {
            this.EnsureSupportedFilterTypes(filterGroups!);
        }

        // The out value is the number of distinct types kept after normalising, not the number the
        // caller passed in.
        numberOfSelectQueries = selectedTypes.Count;
        var selectedRelations = parameters.SelectedRelations ?? [];
        return this.BuildPagedSearchQuery(parameters, selectedTypes, selectedRelations, filterGroups, includeMetadataFilters);
    }

    /// <inheritdoc />
    protected internal override string CreateSQLFromFilter(Filter filter, LogDatabase logDatabase, List<string> parameters)
    {
        if (filter is null)
        {
            throw new ArgumentNullException(nameof(filter));
        }

        // Exact-match handling runs only when the type is ExactMatch and the filter's
        // MapifyFieldId is the repository's ExactMatch field. A filter that fails either test
        // falls through to the metadata check and then to the base implementation.
        if (filter.FilterType == FilterType.MapifyField && this.IsExactMatchFilter(filter))
        {
            return this.BuildExactMatchSql(filter, parameters);
        }

        if (IsMetadataFilter(filter))
        {
            return this.BuildMetadataFilterSql(filter, parameters);
        }

        return base.CreateSQLFromFilter(filter, logDatabase, parameters);
    }

    private string BuildTraversalPairsQuery(
        (MapType from, MapType to) edge,
        bool forwardNextTypeIsSelected,
        bool backwardNextTypeIsSelected,
        int maxVisibleDepth,
        bool allowBackwardsTraversal)
    {
        // The flag is written into the SQL as a literal 1 or 0, so in the WHERE below the test "1
        // = 1" lets every direction pass.
        var allowBackwardsTraversalParameter = allowBackwardsTraversal ? 1 : 0;
        
        var baseTraversalSql = new StringBuilder();
        baseTraversalSql.Append($"SELECT DISTINCT {Aliases[edge.from]}.{ColumnNames[edge.from]} AS [FromId], {TargetAlias(edge.from, edge.to)}.{ColumnNames[edge.to]} AS [ToId]");

        // The single-edge path query yields the distinct (FromId, ToId) pairs for this edge, with
        // the include-deleted condition applied to its first table.
        var sqlExample = this.BuildPathQuery([edge], baseTraversalSql.ToString(), (firstEdge, where) =>
        {
            AddIncludeDeletedWhereClause(firstEdge.TableName, firstEdge.Alias, where);
        });

        // CROSS APPLY turns each pair into two steps: direction 1 goes from edge.from to edge.to
        // and direction 2 goes back. Each step is joined to the frontier row for its current node.
        // Rows at maxVisibleDepth or deeper are dropped. For example, with a limit of 3 a frontier
        // row at depth 3 adds nothing. When backwards traversal is off, a frontier row with
        // DirectionLock 1 only continues along direction-1 steps, while lock 0 allows both.
        return $"SELECT\r\n" +
               $"    Frontier.[LastVisibleType],\r\n" +
               $"    Frontier.[LastVisibleId],\r\n" +
               $"    Frontier.[VisibleDepth],\r\n" +
               $"    Frontier.[DirectionLock],\r\n" +
               $"    TraversalPair.[CurrentType],\r\n" +
               $"    TraversalPair.[CurrentId],\r\n" +
               $"    TraversalPair.[NextType],\r\n" +
               $"    TraversalPair.[NextId],\r\n" +
               $"    TraversalPair.[DirectionValue],\r\n" +
               $"    TraversalPair.[NextTypeIsSelected]\r\n" +
               $"FROM (\r\n" +
               $"{IndentSql(sqlExample)}\r\n" +
               $") BaseTraversal\r\n" +
               $"CROSS APPLY (VALUES\r\n" +
               $"    ({(int)edge.from}, BaseTraversal.[FromId], {(int)edge.to}, BaseTraversal.[ToId], 1, {(forwardNextTypeIsSelected ? 1 : 0)}),\r\n" +
               $"    ({(int)edge.to}, BaseTraversal.[ToId], {(int)edge.from}, BaseTraversal.[FromId], 2, {(backwardNextTypeIsSelected ? 1 : 0)})\r\n" +
               $") TraversalPair ([CurrentType], [CurrentId], [NextType], [NextId], [DirectionValue], [NextTypeIsSelected])\r\n" +
               $"INNER JOIN {FrontierTableName} Frontier ON Frontier.[CurrentType] = TraversalPair.[CurrentType]\r\n" +
               $"    AND Frontier.[CurrentId] = TraversalPair.[CurrentId]\r\n" +
               $"WHERE Frontier.[VisibleDepth] < {maxVisibleDepth}\r\n" +
               $"  AND ({allowBackwardsTraversalParameter} = 1 OR Frontier.[DirectionLock] = 0 OR Frontier.[DirectionLock] = TraversalPair.[DirectionValue])";
    }

    private string BuildDiscoveredRelationInsertSql(MapType from, MapType to, List<(MapType from, MapType to)> path)
    {
        // The base SELECT produces parent-child relation rows between the two endpoint types.
        // BuildPathQuery then extends it across every edge of the path.
        var baseRelationSql = Select(from, to, RelationType.ParentOfOther);

        var relationQuerySql = this.BuildPathQuery(path, baseRelationSql, (firstEdge, where) =>
        {
            // Both endpoints must already be in the discovered node set, so a relation is only
            // recorded between nodes that the traversal actually reached. Intermediate types on
            // the path are not checked.
            AddIncludeDeletedWhereClause(firstEdge.TableName, firstEdge.Alias, where);
            where.Add(this.BuildNodeSetMembershipPredicate(from, Aliases[from], DiscoveredNodesTableName));
            where.Add(this.BuildNodeSetMembershipPredicate(to, TargetAlias(from, to), DiscoveredNodesTableName));
        });

        return $"INSERT INTO {DiscoveredRelationsTableName} ([Id], [Type], [OtherId], [OtherType], [RelationType])\r\n{relationQuerySql};";
    }

    private string BuildNodeSetMembershipPredicate(MapType mapType, string alias, string nodeTableName)
    {
        // The alias must be the one that the surrounding query uses for this map type's table,
        // because the predicate compares against that alias's key column.
        return $"EXISTS (\r\n" +
               $"        SELECT 1\r\n" +
               $"        FROM {nodeTableName} NodeMembership\r\n" +
               $"        WHERE NodeMembership.[Type] = {(int)mapType}\r\n" +
               $"            AND NodeMembership.[Id] = {alias}.{ColumnNames[mapType]}\r\n" +
               $")";
    }

    private static string BuildEligibleNodeMaterializationSql(bool onlyWithRelations)
    {
        // The relation check sits in WHERE, so nodes with no discovered relation on either side
        // are removed before grouping.
        var onlyWithRelationsWhereClauseSql = onlyWithRelations ? $"WHERE EXISTS (\r\n" +
               $"    SELECT 1\r\n" +
               $"    FROM {DiscoveredRelationsTableName} Relation\r\n" +
               $"    WHERE (Relation.[Type] = Discovered.[Type] AND Relation.[Id] = Discovered.[Id])\r\n" +
               $"       OR (Relation.[OtherType] = Discovered.[Type] AND Relation.[OtherId] = Discovered.[Id])\r\n" +
               $")" : string.Empty;

        // A node reached along several paths collapses to one row that keeps its smallest depth.
        // The total count is set after this insert, so it counts distinct eligible nodes and not
        // pages or paths.
        return $"INSERT INTO {EligibleNodesTableName} ([Type], [Id], [VisibleDepth])\r\n" +
               $"SELECT\r\n" +
               $"    Discovered.[Type],\r\n" +
               $"    Discovered.[Id],\r\n" +
               $"    MIN(Discovered.[VisibleDepth]) AS [VisibleDepth]\r\n" +
               $"FROM {DiscoveredNodesTableName} Discovered\r\n" +
               $"{onlyWithRelationsWhereClauseSql}\r\n" +
               $"GROUP BY Discovered.[Type], Discovered.[Id];\r\n\r\n" +
               $"SET {TotalEligibleNodeCountVariableName} = ISNULL((SELECT COUNT_BIG(1) FROM {EligibleNodesTableName}), 0);";
    }

    private string BuildPagedNodeMaterializationSql(List<MapType> selectedTypes, int page, int numberOfItems)
    {
        // The arithmetic is done in long so that large page numbers cannot overflow int. For
        // example, page 3 with 20 items gives rows 41 to 60, and page 1 gives rows 1 to 20.
        var rangeStart = ((long)page - 1L) * numberOfItems + 1L;
        var rangeEnd = rangeStart + numberOfItems - 1L;

        var eligibleNodeSql = this.BuildEligibleNodeUnionSql(selectedTypes);

        // The leading semicolon ends the INSERT so the WITH clause starts a new statement. Rows
        // are ranked by depth and then name, with Id and Type breaking ties.
        return $"INSERT INTO {PagedNodeCandidatesTableName} ([Type], [Id], [VisibleDepth], [Name])\r\n" +
               $"{eligibleNodeSql};\r\n\r\n" +
               $";WITH RankedNodes AS (\r\n" +
               $"    SELECT\r\n" +
               $"        Candidate.[Type],\r\n" +
               $"        Candidate.[Id],\r\n" +
               $"        Candidate.[VisibleDepth],\r\n" +
               $"        Candidate.[Name],\r\n" +
               $"        ROW_NUMBER() OVER (ORDER BY Candidate.[VisibleDepth], Candidate.[Name], Candidate.[Id], Candidate.[Type]) AS [RowNumber]\r\n" +
               $"    FROM {PagedNodeCandidatesTableName} Candidate\r\n" +
               $")\r\n" +
               $"INSERT INTO {PagedNodesTableName} ([Type], [Id], [VisibleDepth], [Name])\r\n" +
               $"SELECT\r\n" +
               $"    RankedNode.[Type],\r\n" +
               $"    RankedNode.[Id],\r\n" +
               $"    RankedNode.[VisibleDepth],\r\n" +
               $"    RankedNode.[Name]\r\n" +
               $"FROM RankedNodes RankedNode\r\n" +
               $"WHERE RankedNode.[RowNumber] BETWEEN {rangeStart} AND {rangeEnd};";
    }

    private string BuildEligibleNodeUnionSql(List<MapType> selectedTypes)
    {
        // Each branch is limited to its own Type, so UNION ALL adds no duplicates across branches
        // as long as selectedTypes holds each type once.
        var unionSql = new List<string>(selectedTypes.Select(this.BuildEligibleNodeQuerySql));
        return string.Join("\nUNION ALL\n", unionSql);
    }

    private string BuildEligibleNodeQuerySql(MapType mapType)
    {
        // Resource dynamic values get their display name from the first linked record that has
        // one. LEFT JOINs keep the node even when a link is null.
        if (mapType == MapType.ResourceDynamicValue)
        {
            return
               $"SELECT\r\n" +
               $"    EligibleNode.[Type],\r\n" +
               $"    EligibleNode.[Id],\r\n" +
               $"    EligibleNode.[VisibleDepth],\r\n" +
               $"    {BuildDisplayFieldJoinedNameSql("DFSF", "DFED", "DFEC", "DFR", "DFRD", "DFRDV", "DFMF")} AS [Name]\r\n" +
               $"FROM {EligibleNodesTableName} EligibleNode\r\n" +
               $"INNER JOIN {TableNames[mapType]} {Aliases[mapType]} WITH (NOLOCK) ON {Aliases[mapType]}.{ColumnNames[mapType]} = EligibleNode.[Id]\r\n" +
               $"LEFT JOIN [SearchFields] {"DFSF"} WITH (NOLOCK) ON {"DFSF"}.[SearchFieldId] = {Aliases[mapType]}.[SearchFieldId]\r\n" +
               $"LEFT JOIN [EventDetails] {"DFED"} WITH (NOLOCK) ON {"DFED"}.[EventDetailId] = {Aliases[mapType]}.[EventDetailId]\r\n" +
               $"LEFT JOIN [EventComments] {"DFEC"} WITH (NOLOCK) ON {"DFEC"}.[EventCommentId] = {Aliases[mapType]}.[EventCommentId]\r\n" +
               $"LEFT JOIN [Repositories] {"DFR"} WITH (NOLOCK) ON {"DFR"}.[RepositoryId] = {Aliases[mapType]}.[RepositoryId]\r\n" +
               $"LEFT JOIN [ResourceDetails] {"DFRD"} WITH (NOLOCK) ON {"DFRD"}.[ResourceDetailId] = {Aliases[mapType]}.[ResourceDetailId]\r\n" +
               $"LEFT JOIN [ResourceDynamicValues] {"DFRDV"} WITH (NOLOCK) ON {"DFRDV"}.[ResourceDynamicValueId] = {Aliases[mapType]}.[ResourceDynamicValueId]\r\n" +
               $"LEFT JOIN [MapifyFields] {"DFMF"} WITH (NOLOCK) ON {"DFMF"}.[MapifyFieldId] = {Aliases[mapType]}.[MapifyFieldId]\r\n" +
               $"WHERE EligibleNode.[Type] = {(int)mapType}";
        }

        // The INNER JOIN drops any eligible node whose id has no row in its type's table.
        return $"SELECT\r\n" +
               $"    EligibleNode.[Type],\r\n" +
               $"    EligibleNode.[Id],\r\n" +
               $"    EligibleNode.[VisibleDepth],\r\n" +
               $"    {GetNodeNameSql(mapType, Aliases[mapType])} AS [Name]\r\n" +
               $"FROM {EligibleNodesTableName} EligibleNode\r\n" +
               $"INNER JOIN {TableNames[mapType]} {Aliases[mapType]} WITH (NOLOCK) ON {Aliases[mapType]}.{ColumnNames[mapType]} = EligibleNode.[Id]\r\n" +
               $"WHERE EligibleNode.[Type] = {(int)mapType}";
    }

    private static string BuildDisplayFieldJoinedNameSql(
        string searchFieldAlias,
        string eventDetailAlias,
        string eventCommentAlias,
        string repositoryAlias,
        string resourceDetailAlias,
        string resourceDynamicValueAlias,
        string mapifyFieldAlias)
    {
        // COALESCE returns the first non-null name in argument order, so the search field name
        // wins over all the others and the mapify field name is the last fallback. If every name
        // is null the result is NULL.
        return $"COALESCE(\r\n" +
               $"    {searchFieldAlias}.[Name],\r\n" +
               $"    {eventDetailAlias}.[Name],\r\n" +
               $"    {eventCommentAlias}.[Name],\r\n" +
               $"    {repositoryAlias}.[Name],\r\n" +
               $"    {resourceDetailAlias}.[Name],\r\n" +
               $"    {resourceDynamicValueAlias}.[Name],\r\n" +
               $"    {mapifyFieldAlias}.[Name]\r\n" +
               $")";
    }

    private static string BuildTotalCountQuerySql()
    {
        // This reads the variable set by the eligible-node statement, so it only gives a value
        // when it runs later in the same batch.
        return $"SELECT {TotalEligibleNodeCountVariableName} AS [TotalNumberOfItemsAvailable];";
    }

    private static string BuildPagedRelationQuerySql()
    {
        // Relations are kept when either end is any eligible node, not only a node on the current
        // page. DISTINCT removes rows that were inserted more than once through different paths.
        return $"SELECT DISTINCT\r\n" +
               $"    Relation.[Id],\r\n" +
               $"    Relation.[Type],\r\n" +
               $"    Relation.[OtherId],\r\n" +
               $"    Relation.[OtherType],\r\n" +
               $"    Relation.[RelationType]\r\n" +
               $"FROM {DiscoveredRelationsTableName} Relation\r\n" +
               $"WHERE EXISTS (\r\n" +
               $"    SELECT 1 FROM {EligibleNodesTableName} EN\r\n" +
               $"    WHERE EN.[Type] = Relation.[Type] AND EN.[Id] = Relation.[Id]\r\n" +
               $")\r\n" +
               $"   OR EXISTS (\r\n" +
               $"    SELECT 1 FROM {EligibleNodesTableName} EN\r\n" +
               $"    WHERE EN.[Type] = Relation.[OtherType] AND EN.[Id] = Relation.[OtherId]\r\n" +
               $")\r\n" +
               $"ORDER BY Relation.[Type], Relation.[Id], Relation.[OtherType], Relation.[OtherId];";
    }

    /// <summary>
    /// For each selected type this runs a depth-first search along the selected relations, passing
    /// through unselected types until it reaches a selected one. It returns each origin, target and
    /// the chain of edges between them. For example, with A and C selected and relations A→B and
    /// B→C, the search from A yields (A, C, [A→B, B→C]).
    /// </summary>
    private List<(MapType from, MapType to, List<(MapType from, MapType to)> path)> FindFilteredOnlyEffectiveRelations(
        List<MapType> selectedMapTypes,
        List<(MapType from, MapType to)> selectedRelations)
    {
        // The tuple element names differ from the return type's, but C# tuple conversion matches
        // elements by position, so the return is unaffected.
        var results = new List<(MapType origin, MapType target, List<(MapType from, MapType to)> path)>();
        var selectedTypeSet = new HashSet<MapType>(selectedMapTypes);

        void FindTargets(MapType origin, MapType current, List<(MapType from, MapType to)> currentPath, HashSet<MapType> visited)
        {
            foreach (var relation in this.RelationStructure)
            {
                // Edges are followed only in their declared from-to direction.
                if (relation.from != current)
                {
                    continue;
                }

                if (!selectedRelations.Contains(relation))
                {
                    continue;
                }

                // A self-edge never recurses and only counts when it starts at the origin itself.
                // Self-edges on intermediate types are ignored.
                if (relation.from == relation.to)
                {
                    AddDirectSelfEdge(origin, current, relation.to);
                    continue;
                }

                // One visited set is shared for the whole search from a start type. Each type is
                // therefore entered at most once, only the first path found to it is kept, and the
                // origin is never recorded as its own target except through a self-edge.
                if (!visited.Add(relation.to))
                {
                    continue;
                }

                // The path is copied so that sibling branches do not share and change one list.
                var newPath = new List<(MapType from, MapType to)>(currentPath) { relation };

                // The search stops at a selected type and never goes beyond it to reach further
                // types.
                if (selectedTypeSet.Contains(relation.to))
                {
                    results.Add((origin, relation.to, newPath));
                }
                else
                {
                    FindTargets(origin, relation.to, newPath, visited);
                }
            }
        }

        void AddDirectSelfEdge(MapType origin, MapType current, MapType type)
        {
            if (current == origin && selectedTypeSet.Contains(type))
            {
                results.Add((origin, type, [(type, type)]));
            }
        }


        foreach (var startType in selectedMapTypes)
        {
            // The start type is marked as visited from the outset, so cycles back to it are cut
            // off.
            var visited = new HashSet<MapType> { startType };
            FindTargets(startType, startType, [], visited);
        }

        return results;
    }
    #endregion // Retrieve the Query

    #region Variable declaration
    /// <summary>
    /// Variables the declaration.
    /// </summary>
    /// <param name="parameters">The parameters.</param>
    /// <returns>A parameter collection.</returns>
    public DynamicParameters? VariableDeclaration(ISearchMapRelationsParameters parameters)
    {
        if (parameters is null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        var dynamicParameters = new DynamicParameters();
        // Values are bound by position from one upwards: the first returned value becomes @value1,
        // the second @value2, and so on.
        var filterParameterValues = this.GetFilterParameters(parameters.SelectedMapTypes, parameters.FilterGroups);

        for (var index = 0; index < filterParameterValues.Count; index++)
        {
            dynamicParameters.Add($"@value{index + 1}", filterParameterValues[index]);
        }

        // The include-deleted flag is always added, even when no filter values exist.
        dynamicParameters.Add("@includeDeleted", parameters.IncludeDeleted);

        return dynamicParameters;
    }
    #endregion //Variable declaration

    private List<MapType> GetSelectedTypes(List<MapType>? selectedMapTypes)
    {
        // A null or empty list yields no types, and GetQuery then rejects it.
        if (selectedMapTypes is null || selectedMapTypes.Count == 0)
        {
            return [];
        }

        var selectedTypeSet = new HashSet<MapType>();

        foreach (var mapType in selectedMapTypes)
        {
            if (mapType is MapType.All)
            {
                continue;
            }

            // Casting an integer to an enum does not check it, so values outside MapType are
            // rejected here instead of reaching the SQL.
            if (!Enum.IsDefined(typeof(MapType), mapType))
            {
                throw new ArgumentException($"Unsupported MapType value '{mapType}'.", nameof(selectedMapTypes));
            }

            selectedTypeSet.Add(mapType);
        }

        var orderedSelection = new List<MapType>();

        // The result follows the enum's declaration order, not the input order, and duplicates
        // collapse. For example, [Contract, All, Contract] with UseContracts off gives an empty
        // list.
        foreach (var mapType in Enum.GetValues<MapType>()
            .Where(type => type is not MapType.All)
            .Where(selectedTypeSet.Contains))
        {
            if (this.UseContracts || mapType != MapType.Contract)
            {
                orderedSelection.Add(mapType);
            }
        }

        return orderedSelection;
    }

    private bool IsExactMatchFilter(Filter filter)
    {
        // Filters without a MapifyFieldId, or a repository with no ExactMatch field, are never
        // treated as exact matches.
        if (!filter.MapifyFieldId.HasValue)
        {
            return false;
        }

        var exactMatchId = this.GetExactMatchMapifyFieldId();
        return exactMatchId.HasValue && filter.MapifyFieldId.Value == exactMatchId.Value;
    }

    private int? GetExactMatchMapifyFieldId()
    {
        // A found id is cached on the instance. A failed lookup is not cached, so it is tried
        // again on the next call.
        if (this._exactMatchMapifyFieldId.HasValue)
        {
            return this._exactMatchMapifyFieldId.Value;
        }

        if (this._repositoryMapifyFieldsContext is null)
        {
            return null;
        }

        var mapifyField = this._repositoryMapifyFieldsContext.SelectByName("ExactMatch");

        if (mapifyField is null)
        {
            return null;
        }

        this._exactMatchMapifyFieldId = mapifyField.MapifyFieldId;

        if (this._mapifyFieldNamesById is not null)
        {
            // The name map is updated when it exists, and a null field name is stored as an empty
            // string.
            this._mapifyFieldNamesById[mapifyField.MapifyFieldId] = mapifyField.Name ?? string.Empty;
        }

        return this._exactMatchMapifyFieldId.Value;
    }

    private string BuildExactMatchSql(Filter filter, List<string> parameters)
    {
        // The map type context must be set before this is called, because the condition targets
        // that type's alias and key column.
        if (this._currentFilterMapType is null)
        {
            throw new InvalidOperationException("ExactMatch repository filters require an active map type context.");
        }

        var mathematicalOperator = this.GetMathematicalOperator(filter.MathematicalOperatorId);
        var currentMapType = this._currentFilterMapType.Value;
        var exactMatchTuples = this.GetExactMatchIdsForCurrentMapType(filter, mathematicalOperator, currentMapType);
        var field = Aliases[currentMapType] + "." + ColumnNames[currentMapType];

        // An empty id list cannot be passed to IN, so constant conditions stand in for it. NOT IN
        // with nothing to exclude is always true, and IN with nothing to match is always false.
        if (IsNotInExactMatchOperator(mathematicalOperator))
        {
            if (exactMatchTuples.Count == 0)
            {
                return "(1 = 1)";
            }

            return $"({field} NOT IN ({this.JoinExactMatchParameters(exactMatchTuples, parameters)}))";
        }

        if (IsInExactMatchOperator(mathematicalOperator))
        {
            if (exactMatchTuples.Count == 0)
            {
                return "(1 = 0)";
            }

            return $"({field} IN ({this.JoinExactMatchParameters(exactMatchTuples, parameters)}))";
        }

        if (exactMatchTuples.Count == 0)
        {
            // For the other operators, an empty list makes not-equals always true and every other
            // operator always false.
            return IsNotEqualsExactMatchOperator(mathematicalOperator) ? "(1 = 1)" : "(1 = 0)";
        }

        // Only the first id, in parse order, is used for equals or not-equals. Any later ids are
        // ignored.
        var parameterName = this.Parameterize(exactMatchTuples[0].ToString(CultureInfo.InvariantCulture), parameters);
        var operatorText = IsNotEqualsExactMatchOperator(mathematicalOperator) ? "<>" : "=";
        return $"({field} {operatorText} {parameterName})";
    }

    private void ParameterizeExactMatchFilter(Filter filter, MathematicalOperator mathematicalOperator, List<string> parameters, MapType? currentMapType)
    {
        // Every id that matches the map type is registered as a parameter, and a null map type
        // registers the ids of all types.
        var exactMatchTuples = this.GetExactMatchIdsForCurrentMapType(filter, mathematicalOperator, currentMapType);
        foreach (var exactMatchTuple in exactMatchTuples)
        {
            this.Parameterize(exactMatchTuple.ToString(CultureInfo.InvariantCulture), parameters);
        }
    }

    private List<int> GetExactMatchIdsForCurrentMapType(Filter filter, MathematicalOperator mathematicalOperator, MapType? currentMapType)
    {
        var exactMatchTuples = ParseExactMatchTuples(filter, mathematicalOperator);
        if (currentMapType is null)
        {
            // With no current map type, ids of every type are merged. Distinct keeps the first
            // occurrence of each id in order.
            return exactMatchTuples.Select(tuple => tuple.Id).Distinct().ToList();
        }

        return exactMatchTuples
            .Where(tuple => tuple.Type == currentMapType.Value)
            .Select(tuple => tuple.Id)
            .Distinct()
            .ToList();
    }

    private static List<(int Id, MapType Type)> ParseExactMatchTuples(Filter filter, MathematicalOperator mathematicalOperator)
    {
        // A blank value yields no tuples, which leads to the constant conditions in
        // BuildExactMatchSql.
        if (string.IsNullOrWhiteSpace(filter.Value))
        {
            return [];
        }

        try
        {
            var token = Newtonsoft.Json.Linq.JToken.Parse(filter.Value);

            // IN and NOT IN require a JSON array with one tuple per element, and duplicate (Id,
            // Type) pairs are dropped. Every other operator parses the whole value as a single
            // tuple.
            if (IsInExactMatchOperator(mathematicalOperator) || IsNotInExactMatchOperator(mathematicalOperator))
            {
                if (token is not Newtonsoft.Json.Linq.JArray array)
                {
                    throw new ArgumentException("ExactMatch In filters must use JSON arrays of tuples.", nameof(filter));
                }

                return array.Select(ParseExactMatchTuple).Distinct().ToList();
            }

            return [ParseExactMatchTuple(token)];
        }
        catch (Newtonsoft.Json.JsonException exception)
        {
            throw new ArgumentException("ExactMatch filter values must be valid JSON tuples.", nameof(filter), exception);
        }
    }
}
