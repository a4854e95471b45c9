/*
 * Generates SQL Server batch text and the matching positional parameter lists for repository
 * relation lookups. A name search is built over #AllMapItems and #FilteredMapItems temp tables and
 * paged. Requested (id, type) pairs are resolved to names through #RequestedMapItems and
 * #ResolvedMapItems. There is also support for filtered seed-id queries and join paths along
 * DBRelationStructure. Callers share instance state: _includeDeleted is set by the public entry
 * points before RefreshRelationStructure and read by every not-deleted predicate builder, and
 * _selectionFilterClauses caches one filter clause per MapType. Parameter names are appended to a
 * shared list in generation order, so that order must match the placeholders in the SQL.
 */
using Dapper;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.DAL.Log;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.DAL.Models;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Generic;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Gallerel.Libraries.DAL.Helpers
{
	/// <summary>
	/// DAL helper for getting specific relations, e.g: all messageflows connected to an observer etc.
	/// </summary>
	public partial class RepositoryRelationsHelper : FlowSearchHelper
	{

		// Parses a JSON tuple "[id,type]" into an id and a MapType; anything else throws an ArgumentException.
		private static (int id, MapType mapType) ParseExactMatchTuple(JToken? token)
		{
			// A valid tuple is a JSON array of exactly two elements. A null token, an object, [12]
			// or [12,3,4] all fail here, while [12,3] passes on to the element checks.
			if (token is not JArray tupleArray || tupleArray.Count != 2)
			{
				throw new ArgumentException("ExactMatch filters must use JSON tuples in the format [id,type].");
			}

			// Only JSON integer tokens are accepted, so ["12",3] or [12.0,3] throw here instead of
			// being converted by Value<int> below.
			if (tupleArray[0]?.Type != JTokenType.Integer)
			{
				throw new ArgumentException("ExactMatch tuple ids must be integers.");
			}

			if (tupleArray[1]?.Type != JTokenType.Integer)
			{
				throw new ArgumentException("ExactMatch tuple types must be integers.");
			}

			// Conversion runs only after both elements have passed the integer-token checks.
			var id = tupleArray[0].Value<int>();
			var mapType = tupleArray[1].Value<int>();

			if (id < 0)
			{
				throw new ArgumentException("ExactMatch tuple ids must be positive (or 0) integers.");
			}

			// Zero is rejected even if MapType declares it, and so is any integer that MapType
			// does not declare. For example, [5,0] throws here.
			if (!Enum.IsDefined(typeof(MapType), mapType) || mapType == 0)
			{
				throw new ArgumentException($"ExactMatch tuple type '{mapType}' is not a supported MapType.");
			}

			return (id, (MapType)mapType);
		}

		// Multi-select exact match filters use an 'IN (...)' operator.
		private static bool IsInExactMatchOperator(MathematicalOperator mathematicalOperator)
		{
			// Excluding the NOT IN form keeps the two checks disjoint. "x IN (" counts as IN,
			// while "x NOT IN (" counts only as NOT IN. The leading space and the opening
			// parenthesis are part of the match.
			return mathematicalOperator.Operator.IndexOf(" IN (", StringComparison.OrdinalIgnoreCase) > -1 && !IsNotInExactMatchOperator(mathematicalOperator);
		}

		// "NOT IN" is the negated form (' NOT IN (' also contains the substring ' IN (').
		private static bool IsNotInExactMatchOperator(MathematicalOperator mathematicalOperator)
		{
			// The match is case-insensitive and may occur anywhere in the operator text.
			return mathematicalOperator.Operator.IndexOf("NOT IN", StringComparison.OrdinalIgnoreCase) > -1;
		}

		// `<>` is the NOT EQUALS form of the single-select exact match.
		private static bool IsNotEqualsExactMatchOperator(MathematicalOperator mathematicalOperator)
		{
			return mathematicalOperator.Operator.IndexOf("<>", StringComparison.OrdinalIgnoreCase) > -1;
		}

		// Parameterizes each id and joins the resulting parameter names with commas.
		private string JoinExactMatchParameters(IEnumerable<int> ids, List<string> parameters)
		{
			// Each id is formatted with the invariant culture and passed to Parameterize, which
			// appends to parameters. The names it returns are joined with commas for an IN list,
			// and the ids [4,9] add two entries in that order.
			return string.Join(",", ids.Select(id => Parameterize(id.ToString(System.Globalization.CultureInfo.InvariantCulture), parameters)));
		}

		/// <summary>
		/// Builds the Selection query: a #AllMapItems working table is built from the Selection, then the filtered items are
		/// materialized from it and the ordered page, the filtered total and the unfiltered total are returned.
		/// </summary>
		/// <param name="selectedMapTypes"></param>
		/// <param name="includeDeleted">True includes deleted items; false excludes them.</param>
		/// <returns></returns>
		public string GetSearchMapItemsQuery(List<MapType> selectedMapTypes, bool includeDeleted)
		{
			// Set first so that every predicate builder reached during this call reads the
			// requested deleted-items mode.
			_includeDeleted = includeDeleted;
			RefreshRelationStructure();

			var selectedTypes = GetSelectedTypes(selectedMapTypes);

			// An empty selection would create no INSERT into #AllMapItems, so it is refused
			// instead of yielding an always-empty result.
			if (selectedTypes.Count == 0)
			{
				throw new ArgumentException("At least one MapType must be selected", nameof(selectedMapTypes));
			}

			// Section order matters. The tables are created, then the parameter normalization
			// declares @filterPattern, @offset and @fetch for later sections, then one INSERT runs
			// per selected type, then the name filter, the page and the two counts. @filter, @page
			// and @numberOfItems are never declared in the batch, so the caller must supply them.
			var sqlClauses = new List<string>
			{
				BuildSearchMapItemsWorkingTablesSql(),
				BuildSearchMapItemsParameterNormalizationSql()
			};
			sqlClauses.AddRange(selectedTypes.Select(BuildSearchMapItemsInsertSql));
			sqlClauses.Add(BuildSearchMapItemsFilterSql());
			sqlClauses.Add(BuildSearchMapItemsSelectSql());
			sqlClauses.Add("SELECT COUNT(*) AS [TotalNumberOfItems] FROM #FilteredMapItems;");
			// This count is taken before the name filter, so it reports the full Selection size.
			sqlClauses.Add("SELECT COUNT(*) AS [TotalUnfilteredNumberOfItems] FROM #AllMapItems;");

			return string.Join("\n\n", sqlClauses);
		}

		/// <summary>
		/// Builds a query that resolves the requested (id, type) pairs to their names, in request order with duplicate pairs removed.
		/// </summary>
		/// <param name="mapItems"></param>
		/// <returns></returns>
		public string GetMapItemsQuery(List<(int id, MapType mapType)> mapItems)
		{
			ArgumentNullException.ThrowIfNull(mapItems);

			// This mode is applied before RefreshRelationStructure. The per-type insert below adds
			// no not-deleted predicate either, so a deleted item can still resolve to its name.
			_includeDeleted = true;
			RefreshRelationStructure();

			var normalizedMapItems = NormalizeRequestedMapItems(mapItems);

			if (normalizedMapItems.Count == 0)
			{
				// The empty query returns the same four columns with zero rows, so the reader sees
				// the usual result shape.
				return BuildEmptyMapObjectQuery();
			}

			// One INSERT is built per distinct type. Each INSERT joins only the requested rows
			// whose Type equals that type.
			var mapTypes = normalizedMapItems.Select(item => item.mapType).Distinct().ToList();

			var sqlClauses = new List<string>
			{
				BuildRequestedMapItemsWorkingTablesSql(normalizedMapItems)
			};
			sqlClauses.AddRange(mapTypes.Select(BuildGetMapItemsInsertSql));
			// Ordering by Ordinal restores request order. A pair with no matching row is absent
			// from the result because of the inner join.
			sqlClauses.Add(@"SELECT [Id], [Name], [Type], [Depth]
FROM #ResolvedMapItems
ORDER BY [Ordinal];");

			return string.Join("\n\n", sqlClauses);
		}

		/// <summary>
		/// DROP TABLE IF EXISTS lets the batch run again on the same connection. The RowId identity
		/// numbers filtered rows 1..n for the fallback loop, and ExactDistance is filled only by
		/// that loop.
		/// </summary>
		private static string BuildSearchMapItemsWorkingTablesSql()
		{
			return @$"DROP TABLE IF EXISTS {AllMapItemsTableName};
DROP TABLE IF EXISTS {FilteredMapItemsTableName};

CREATE TABLE {AllMapItemsTableName} (
    [Id] INT NOT NULL,
    [Name] NVARCHAR(MAX) NULL,
    [Type] INT NOT NULL,
    [Depth] INT NOT NULL
);

CREATE TABLE {FilteredMapItemsTableName} (
    [RowId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Id] INT NOT NULL,
    [Name] NVARCHAR(MAX) NULL,
    [Type] INT NOT NULL,
    [Depth] INT NOT NULL,
    [ExactDistance] INT NULL
);";
		}

		private string BuildSearchMapItemsInsertSql(MapType mapType)
		{
			// The Selection WHERE combines the type's base clause with the not-deleted predicate.
			// When neither adds anything, the WHERE keyword is omitted entirely. Every row gets
			// Depth 0.
			var where = new List<string>();
			AddMapTypeSelectionWhereClauses(mapType, where);
			var whereClause = where.Count > 0 ? "\nWHERE " + string.Join("\nAND ", where) : string.Empty;

			return @$"INSERT INTO {AllMapItemsTableName} ([Id], [Name], [Type], [Depth])
SELECT
    {Aliases[mapType]}.{ColumnNames[mapType]} AS [Id],
    {GetNodeNameSql(mapType, Aliases[mapType])} AS [Name],
    {(int)mapType} AS [Type],
    0 AS [Depth]
FROM {TableNames[mapType]} {Aliases[mapType]} WITH (NOLOCK){whereClause};";
		}

		private static string BuildSearchMapItemsFilterSql()
		{
			// The name filter is a contains-match (LIKE '%filter%'); @filter IS NULL means no filter, i.e. the complete Selection.
			return @$"INSERT INTO {FilteredMapItemsTableName} ([Id], [Name], [Type], [Depth])
SELECT [Id], [Name], [Type], [Depth]
FROM {AllMapItemsTableName}
WHERE @filter IS NULL
   OR COALESCE([Name], N'') LIKE @filterPattern;";
		}

		private static string BuildSearchMapItemsParameterNormalizationSql()
		{
			// @filter is trimmed ('' -> NULL), @filterPattern = '%' + @filter + '%' with [, % and _ escaped; @page/@numberOfItems are normalized to the OFFSET/FETCH
			// values (@numberOfItems <= 0 or NULL = all items: fetch is the int.MaxValue "all" sentinel, NOT 0).
			return @"DECLARE @filterPattern NVARCHAR(4000);
DECLARE @fetch INT;
DECLARE @offset INT;
DECLARE @computedOffset BIGINT;

SET @filter = NULLIF(LTRIM(RTRIM(@filter)), N'');

IF (@filter IS NOT NULL)
BEGIN
    SET @filterPattern = N'%' + REPLACE(REPLACE(REPLACE(@filter, N'[', N'[[]'), N'%', N'[%]'), N'_', N'[_]') + N'%';
END;

IF (@numberOfItems IS NULL OR @numberOfItems <= 0)
BEGIN
    SET @fetch = 2147483647;
    SET @offset = 0;
END
ELSE
BEGIN
    SET @fetch = @numberOfItems;

    IF (@page IS NULL OR @page <= 1)
    BEGIN
        SET @offset = 0;
    END
    ELSE
    BEGIN
        SET @computedOffset = (CAST(@page AS BIGINT) - 1) * CAST(@fetch AS BIGINT);
        SET @offset = CASE
            WHEN @computedOffset > 2147483647 THEN 2147483647
            ELSE CAST(@computedOffset AS INT)
        END;
    END
END";
		}

		/// <summary>
		/// Without a filter, rows are ordered by Name, Type and Id. With a filter, the
		/// EDIT_DISTANCE ordering runs through sp_executesql, which compiles it at a lower level.
		/// If the server cannot compile or run it, the error lands in the CATCH block instead of
		/// failing the whole batch.
		/// </summary>
		private static string BuildSearchMapItemsSelectSql()
		{
			// In the CATCH path, up to SimplifiedDistanceRowCountCutoff rows are scored one by one
			// by RowId. Larger sets are ordered by DIFFERENCE descending, where a higher score
			// means more alike.
			return @$"IF @filter IS NULL
BEGIN
    SELECT [Id], [Name], [Type], [Depth]
    FROM {FilteredMapItemsTableName}
    ORDER BY [Name], [Type], [Id]
    OFFSET @offset ROWS FETCH NEXT @fetch ROWS ONLY;
END
ELSE
BEGIN
    BEGIN TRY
        EXEC sp_executesql
            N'SELECT [Id], [Name], [Type], [Depth]
FROM {FilteredMapItemsTableName}
ORDER BY EDIT_DISTANCE(CONVERT(NVARCHAR(4000), LEFT(COALESCE([Name], N''''), 4000)), @sortFilter), [Name], [Type], [Id]
OFFSET @sortOffset ROWS FETCH NEXT @sortFetch ROWS ONLY;',
            N'@sortFilter NVARCHAR(4000), @sortOffset INT, @sortFetch INT',
            @sortFilter = @filter,
            @sortOffset = @offset,
            @sortFetch = @fetch;
    END TRY
    BEGIN CATCH
        DECLARE @sortFilterLower NVARCHAR(4000) = LOWER(CONVERT(NVARCHAR(4000), @filter));
        DECLARE @currentRowId INT = 1;
        DECLARE @rowCount INT = (SELECT COUNT(*) FROM {FilteredMapItemsTableName});

        IF @rowCount <= {SimplifiedDistanceRowCountCutoff}
        BEGIN
            WHILE @currentRowId <= @rowCount
            BEGIN
                DECLARE @candidate NVARCHAR(4000) = LOWER(CONVERT(NVARCHAR(4000), LEFT(COALESCE((SELECT [Name] FROM {FilteredMapItemsTableName} WHERE [RowId] = @currentRowId), N''), 4000)));
                DECLARE @filterLength INT = LEN(@sortFilterLower);
                DECLARE @candidateLength INT = LEN(@candidate);
                DECLARE @compareLength INT;
                DECLARE @leftIndex INT;
                DECLARE @rightIndex INT;
                DECLARE @difference INT = 0;
                DECLARE @leftCharacter NVARCHAR(1);
                DECLARE @rightCharacter NVARCHAR(1);

                IF @filterLength = 0
                BEGIN
                    SET @difference = @candidateLength;
                END
                ELSE IF @candidateLength = 0
                BEGIN
                    SET @difference = @filterLength;
                END
                ELSE
                BEGIN
                    SET @compareLength = CASE
                        WHEN @filterLength >= @candidateLength THEN @filterLength
                        ELSE @candidateLength
                    END;

                    SET @leftIndex = 1;
                    SET @rightIndex = 1;

                    WHILE @leftIndex <= @compareLength
                    BEGIN
                        SET @leftCharacter = SUBSTRING(@sortFilterLower, @leftIndex, 1);
                        SET @rightCharacter = SUBSTRING(@candidate, @rightIndex, 1);

                        IF @leftCharacter <> @rightCharacter
                        BEGIN
                            IF @leftCharacter = SUBSTRING(@candidate, @rightIndex + 1, 1)
                            BEGIN
                                SET @rightIndex = @rightIndex + 1;
                            END
                            ELSE IF SUBSTRING(@sortFilterLower, @leftIndex + 1, 1) = @rightCharacter
                            BEGIN
                                SET @leftIndex = @leftIndex + 1;
                            END

                            SET @difference = @difference + 1;
                        END

                        SET @leftIndex = @leftIndex + 1;
                        SET @rightIndex = @rightIndex + 1;
                    END
                END

                UPDATE {FilteredMapItemsTableName}
                SET [ExactDistance] = @difference
                WHERE [RowId] = @currentRowId;

                SET @currentRowId += 1;
            END

            SELECT [Id], [Name], [Type], [Depth]
            FROM {FilteredMapItemsTableName}
            ORDER BY [ExactDistance], [Name], [Type], [Id]
            OFFSET @offset ROWS FETCH NEXT @fetch ROWS ONLY;
        END
        ELSE
        BEGIN
            SELECT [Id], [Name], [Type], [Depth]
            FROM {FilteredMapItemsTableName}
            ORDER BY DIFFERENCE(CONVERT(NVARCHAR(4000), @filter), CONVERT(NVARCHAR(4000), LEFT(COALESCE([Name], N''), 4000))) DESC, [Name], [Type], [Id]
            OFFSET @offset ROWS FETCH NEXT @fetch ROWS ONLY;
        END
    END CATCH
END";
		}

		private static string BuildRequestedMapItemsWorkingTablesSql(List<(int ordinal, int id, MapType mapType)> mapItems)
		{
			// Only validated integers are interpolated into the VALUES list; no user text reaches
			// this SQL. The list is non-empty because the caller returns early on zero items.
			// Rows are split into INSERT statements of at most 1000 rows each, the server's VALUES row limit.
			var values = string.Join($";\n\nINSERT INTO {RequestedMapItemsTableName} ([Ordinal], [Id], [Type])\nVALUES\n    ", mapItems.Chunk(1000).Select(chunk => string.Join(",\n    ", chunk.Select(item => $"({item.ordinal}, {item.id}, {(int)item.mapType})"))));

			// Ordinal is the primary key of both tables, so each normalized position appears once.
			// With 2500 items, the chunk join produces three INSERT statements of 1000, 1000 and
			// 500 rows. The join separator supplies the INSERT header for the second and third
			// chunks.
			return @$"DROP TABLE IF EXISTS {RequestedMapItemsTableName};
DROP TABLE IF EXISTS {ResolvedMapItemsTableName};

CREATE TABLE {RequestedMapItemsTableName} (
    [Ordinal] INT NOT NULL,
    [Id] INT NOT NULL,
    [Type] INT NOT NULL,
    PRIMARY KEY ([Ordinal])
);

CREATE TABLE {ResolvedMapItemsTableName} (
    [Ordinal] INT NOT NULL,
    [Id] INT NOT NULL,
    [Name] NVARCHAR(MAX) NULL,
    [Type] INT NOT NULL,
    [Depth] INT NOT NULL,
    PRIMARY KEY ([Ordinal])
);

INSERT INTO {RequestedMapItemsTableName} ([Ordinal], [Id], [Type])
VALUES
    {values};";
		}

		/// <summary>
		/// The join on Requested.[Type] keeps each per-type INSERT from matching ids that belong to
		/// other types. Only the base type clause is applied, with no not-deleted predicate.
		/// </summary>
		private string BuildGetMapItemsInsertSql(MapType mapType)
		{
			var where = new List<string>();
			AddMapTypeBaseWhereClause(mapType, where);
			var whereClause = where.Count > 0 ? "\nWHERE " + string.Join("\nAND ", where) : string.Empty;

			return @$"INSERT INTO {ResolvedMapItemsTableName} ([Ordinal], [Id], [Name], [Type], [Depth])
SELECT
    Requested.[Ordinal],
    {Aliases[mapType]}.{ColumnNames[mapType]} AS [Id],
    {GetNodeNameSql(mapType, Aliases[mapType])} AS [Name],
    {(int)mapType} AS [Type],
    0 AS [Depth]
FROM {RequestedMapItemsTableName} Requested
INNER JOIN {TableNames[mapType]} {Aliases[mapType]} WITH (NOLOCK) ON Requested.[Type] = {(int)mapType} AND Requested.[Id] = {Aliases[mapType]}.{ColumnNames[mapType]}{whereClause};";
		}

		/// <summary>
		/// The first pass validates every item before anything is dropped, so one invalid pair
		/// fails the whole request. The second pass keeps only types that GetSelectedTypes returns
		/// for the requested ones. It also drops repeated (id, type) pairs, keeping the first, and
		/// numbers the survivors from 0. For example, [(5,A),(7,B),(5,A)] yields ordinal 0 for
		/// (5,A) and ordinal 1 for (7,B).
		/// </summary>
		private List<(int ordinal, int id, MapType mapType)> NormalizeRequestedMapItems(List<(int id, MapType mapType)> mapItems)
		{
			var requestedTypes = new List<MapType>(mapItems.Count);

			foreach (var (id, mapType) in mapItems)
			{
				if (id < 0)
				{
					throw new ArgumentException("Map item ids must be positive (or 0).", nameof(mapItems));
				}

				if ((int)mapType == 0 || !Enum.IsDefined(typeof(MapType), mapType))
				{
					throw new ArgumentException($"Unsupported MapType value '{mapType}'.", nameof(mapItems));
				}

				requestedTypes.Add(mapType);
			}

			var supportedTypes = GetSelectedTypes(requestedTypes).ToHashSet();
			var seenItems = new HashSet<(int id, MapType mapType)>();
			var normalizedItems = new List<(int ordinal, int id, MapType mapType)>();

			foreach (var (id, mapType) in mapItems)
			{
				if (supportedTypes.Contains(mapType) && seenItems.Add((id, mapType)))
				{
					normalizedItems.Add((normalizedItems.Count, id, mapType));
				}
			}

			return normalizedItems;
		}

		/// <summary>
		/// The CASTs fix each column's SQL type, and TOP (0) returns no rows.
		/// </summary>
		private static string BuildEmptyMapObjectQuery()
		{
			return @"SELECT TOP (0)
    CAST(0 AS INT) AS [Id],
    CAST(N'' AS NVARCHAR(MAX)) AS [Name],
    CAST(0 AS INT) AS [Type],
    CAST(0 AS INT) AS [Depth];";
		}

		/// <summary>
		/// The query returns DISTINCT ids of one type, limited by the Selection clauses and then
		/// the filter clause. Because of the filter clause cache, parameters are appended only the
		/// first time this type's clause is built.
		/// </summary>
		private string BuildSeedIdQuery(MapType mapType, List<FilterGroup>? filterGroups, List<string> parameters)
		{
			var sql = $"SELECT DISTINCT {Aliases[mapType]}.{ColumnNames[mapType]} AS [Id]\nFROM {TableNames[mapType]} {Aliases[mapType]} WITH (NOLOCK)";

			var where = new List<string>();
			AddMapTypeSelectionWhereClauses(mapType, where);
			AddFilterWhereClause(mapType, filterGroups, parameters, where);

			if (where.Count > 0)
			{
				sql += "\nWHERE " + string.Join("\nAND ", where);
			}

			return sql;
		}

		/// <summary>
		/// path[0] must exist; its relation supplies the FROM source. Each step walks its relation
		/// chain, and every join equates the same ColumnName on the new alias and the current
		/// anchor alias. WHERE gets the caller's clauses for the base relation first, then the
		/// path's type clauses.
		/// </summary>
		private string BuildPathQuery(
			List<(MapType From, MapType To)> path,
			string selectClause,
			Action<DBRelationList, List<string>> populateWhereClauses)
		{
			var baseRelation = DBRelationStructure[path[0]];
			var sqlClause = $"FROM {FormatSourceReference(baseRelation)}";

			var joins = new List<string>();
			var addedAliases = new HashSet<string>
			{
				baseRelation.Alias
			};

			foreach (var relationKey in path)
			{
				var relation = DBRelationStructure[relationKey];
				var currentAlias = relation.Alias;

				foreach (var dbRelation in relation.Relations)
				{
					// An alias already in the query is not joined again. It becomes the anchor for
					// the next join in the chain, which lets steps that share tables reuse them.
					if (addedAliases.Contains(dbRelation.Alias))
					{
						currentAlias = dbRelation.Alias;
						continue;
					}

					// The not-deleted predicate goes inside the ON condition, so it constrains
					// only the joined table.
					var includeDeletedPredicate = BuildJoinIncludeDeletedPredicate(dbRelation.TableName, dbRelation.Alias);
					joins.Add($"JOIN {FormatSourceReference(dbRelation)} ON ({dbRelation.Alias}.{dbRelation.ColumnName} = {currentAlias}.{dbRelation.ColumnName}{includeDeletedPredicate})");
					addedAliases.Add(dbRelation.Alias);
					currentAlias = dbRelation.Alias;
				}
			}

			sqlClause = $"{selectClause}\n{sqlClause}\n{string.Join("\n", joins)}";

			var where = new List<string>();
			populateWhereClauses(baseRelation, where);
			AddPathMapTypeWhereClauses(path, where);

			if (where.Count > 0)
			{
				sqlClause += "\nWHERE " + string.Join("\nAND ", where);
			}

			return sqlClause;
		}

		private static string FormatSourceReference(DBRelation relation)
		{
			// The NOLOCK hint is appended only when the relation sets UseNoLock, giving "Table
			// Alias" or "Table Alias WITH (NOLOCK)".
			var ANDNOLOCKToken = relation.UseNoLock ? " WITH (NOLOCK)" : string.Empty;
			return relation.TableName + " " + relation.Alias + ANDNOLOCKToken;
		}

		private string BuildIdMembershipPredicate(MapType mapType, string idQuery)
		{
			// The id query becomes an indented IN subquery on the type's id column.
			return $"{Aliases[mapType]}.{ColumnNames[mapType]} IN (\n{IndentSql(idQuery)}\n)";
		}

		// Unless deleted items are included, a joined table gets its not-deleted predicate; tables without one are not constrained.
		private string BuildJoinIncludeDeletedPredicate(string tableName, string alias)
		{
			if (_includeDeleted)
			{
				return string.Empty;
			}

			var predicateBody = GetNotDeletedPredicateBody(tableName);

			// The leading " AND " lets the result be appended directly to an ON condition. For
			// example, alias m on a table with [IsDeleted] gives " AND m.[IsDeleted]=0".
			return string.IsNullOrEmpty(predicateBody) ? string.Empty : $" AND {alias}.{predicateBody}";
		}

		private static string IndentSql(string sql)
		{
			// CRLF is first reduced to LF, so each line gets exactly four leading spaces and the
			// output uses LF line endings.
			var normalized = sql.Replace("\r\n", "\n");
			return "    " + normalized.Replace("\n", "\n    ");
		}

		private void EnsureSupportedFilterTypes(List<FilterGroup>? filterGroups)
		{
			// RecursiveForEach visits filters in nested groups too. The first unsupported filter
			// throws before any parameter is collected.
			RecursiveForEach(filterGroups, (filter, _) =>
			{
				// Allow only PropertyBasedOnSelectedEntitySubType (ExactMatch)
				if (filter.FilterType != FilterType.PropertyBasedOnSelectedEntitySubType)
				{
					throw new NotSupportedException($"Filter type {filter.FilterType} is not supported for repository relation queries.");
				}
			});
		}

		private List<string> GetFilterParameters(List<MapType>? selectedMapTypes, List<FilterGroup>? filterGroups)
		{
			var parameters = new List<string>();

			if (filterGroups == null || filterGroups.Count == 0)
			{
				return parameters;
			}

			// Validation runs only when filters exist, so null or empty filter groups never throw.
			EnsureSupportedFilterTypes(filterGroups);

			// Gets the selected types for the parameter order.
			// WARNING: Do not change the order of the types, it will break the queries.
			foreach (var mapType in GetSelectedTypes(selectedMapTypes))
			{
				CollectFilterParameters(filterGroups, parameters, mapType);
			}

			return parameters;
		}

		private void CollectFilterParameters(List<FilterGroup> filterGroups, List<string> parameters, MapType? currentMapType)
		{
			// Within each group, its filters are parameterized before its nested groups,
			// recursively. This depth-first order fixes the parameter order.
			foreach (var filterGroup in filterGroups)
			{
				if (filterGroup.Filters != null && filterGroup.Filters.Count > 0)
				{
					foreach (var filter in filterGroup.Filters)
					{
						CollectFilterParameter(filter, parameters, currentMapType);
					}
				}

				if (filterGroup.FilterGroups != null && filterGroup.FilterGroups.Count > 0)
				{
					CollectFilterParameters(filterGroup.FilterGroups, parameters, currentMapType);
				}
			}
		}

		private void CollectFilterParameter(Filter filter, List<string> parameters, MapType? currentMapType)
		{
			var mathematicalOperator = GetMathematicalOperator(filter.MathematicalOperatorId);

			// Exact match filters carry a JSON array of [id,type] tuples and are parameterized separately.
			if (filter.FilterType == FilterType.PropertyBasedOnSelectedEntitySubType && IsExactMatchFilter(filter))
			{
				// The exact-match branch returns early, so none of the operator checks below apply
				// to it.
				ParameterizeExactMatchFilter(filter, mathematicalOperator, parameters, currentMapType);
				return;
			}

			if (mathematicalOperator.Operator.IndexOf("BETWEEN") > -1)
			{
				string[] seperator = new string[] { " - " };
				// The value is split on " - ", and only the first two parts are used. Each BETWEEN
				// adds three parameters in order: start, end, and start minus one day formatted
				// with the current culture.
				var splittedValues = filter.Value.Split(seperator, StringSplitOptions.None);

				Parameterize(splittedValues[0], parameters);
				Parameterize(splittedValues[1], parameters);

				var dtOffset = DateTimeOffset.Parse(splittedValues[0]);
				dtOffset = dtOffset.AddDays(-1);
				Parameterize(dtOffset.ToString(), parameters);
				return;
			}

			// These operators take no value, so no parameter is added. "IS NOT NULL" is tested
			// separately because it does not contain "IS NULL".
			if (mathematicalOperator.Operator.IndexOf("IS NULL") > -1 || mathematicalOperator.Operator.IndexOf("IS NOT NULL") > -1)
			{
				return;
			}

			Parameterize(filter, mathematicalOperator, parameters);
		}

		private string GetOrBuildFilterClause(MapType mapType, List<FilterGroup>? filterGroups, List<string> parameters)
		{
			if (filterGroups == null || filterGroups.Count == 0)
			{
				return string.Empty;
			}

			// The clause is cached per type for the helper's lifetime. A later call for the same
			// type returns it without calling FiltersRecursive, so no parameters are appended
			// again.
			if (_selectionFilterClauses.TryGetValue(mapType, out var cachedClause))
			{
				return cachedClause;
			}

			// These fields are set only while FiltersRecursive builds this type's clause. The
			// finally block clears them even if building throws.
			_currentFilterAlias = Aliases[mapType];
			_currentFilterMapType = mapType;

			try
			{
				var clause = FiltersRecursive(filterGroups, null, parameters, null);

				// A clause made only of empty parentheses, such as "(())", counts as no filter and
				// is cached as empty.
				if (string.IsNullOrWhiteSpace(clause.Replace("()", string.Empty)))
				{
					clause = string.Empty;
				}

				_selectionFilterClauses[mapType] = clause;
				return clause;
			}
			finally
			{
				_currentFilterAlias = null;
				_currentFilterMapType = null;
			}
		}

		private void AddFilterWhereClause(MapType mapType, List<FilterGroup>? filterGroups, List<string> parameters, List<string> where)
		{
			var clause = GetOrBuildFilterClause(mapType, filterGroups, parameters);

			if (!string.IsNullOrWhiteSpace(clause))
			{
				// The parentheses keep OR terms inside the clause from mixing with the ANDs that
				// join the WHERE list. An identical wrapped clause already present is not added
				// twice.
				var wrappedClause = "(" + clause + ")";

				if (!where.Contains(wrappedClause))
				{
					where.Add(wrappedClause);
				}
			}
		}

		private void AddMapTypeSelectionWhereClauses(MapType mapType, List<string> where)
		{
			AddMapTypeBaseWhereClause(mapType, where);
			// The Selection clauses are the type's base clause plus its not-deleted predicate, and
			// the latter is checked against the type's own table and alias.
			AddIncludeDeletedWhereClause(TableNames[mapType], Aliases[mapType], where);
		}

		private void AddIncludeDeletedWhereClause(string tableName, string alias, List<string> where)
		{
			// When deleted items are included, no predicate is added. A table without a known
			// not-deleted predicate is not constrained either.
			if (_includeDeleted)
			{
				return;
			}

			var predicateBody = GetNotDeletedPredicateBody(tableName);

			if (string.IsNullOrEmpty(predicateBody))
			{
				return;
			}

			var notDeletedPredicate = $"{alias}.{predicateBody}";

			// The predicate is added only if an identical one is not already present, so repeated
			// calls leave one copy.
			if (!where.Contains(notDeletedPredicate))
			{
				where.Add(notDeletedPredicate);
			}
		}

		// Non-standard tables use their own not-deleted predicate; other tables use [IsDeleted]=0 when they have that column.
		private static string GetNotDeletedPredicateBody(string tableName)
		{
			// Non-standard predicates are looked up first, so a table listed in both dictionaries
			// uses its own predicate rather than [IsDeleted]=0.
			if (NonStandardNotDeletedPredicates.TryGetValue(tableName, out var nonStandardPredicate))
			{
				return nonStandardPredicate;
			}

			return HasIsDeletedColumn.ContainsKey(tableName) ? "[IsDeleted]=0" : string.Empty;
		}

	}

}
