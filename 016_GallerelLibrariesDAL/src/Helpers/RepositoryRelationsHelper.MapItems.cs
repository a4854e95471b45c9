/*
 * Builds SQL Server batch text for the search and resolve screens, and SQL conditions for tag and
 * custom-metadata filters. The search batch copies every item of the chosen map types into a
 * working table, keeps the rows whose name contains the filter, and ranks them by edit distance or
 * a fallback. It then returns one page of rows and two counts. The resolve batch maps an ordered
 * id/type list to names and keeps the caller's order. Both public builders set _includeDeleted and
 * refresh the relation structure before reading Aliases, TableNames or ColumnNames. Metadata
 * conditions need _currentFilterMapType to be set first.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Helpers;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;

namespace Gallerel.Libraries.DAL.Helpers
{
	/// <summary>
	/// The DAL Helper class <c>RepositoryRelationsHelper</c> converts Child MapTypes to a SELECT query, used for searching for them.
	/// 
	/// Example of resulting query:
	/// 
	/// SELECT
	/// 	[Field91].[DBRelation8_child_ArtifactId] AS [Id],
	///       COALESCE([Artefact].DeploymentKey + ' (v.'+ Field90.[Version]+')', ' Undefined') AS [Name],
	///       ....
	///		
	/// </summary>
	public partial class RepositoryRelationsHelper : FlowSearchHelper
	{
		/// <summary>
		/// Accepts only a two-element JSON array of integers. For example, [42,3] becomes (42,
		/// (MapType)3) when 3 is a defined MapType other than None. Any other shape, a negative id,
		/// or an undefined or None type throws ArgumentException.
		/// </summary>
		private static (int Id, MapType Type) ParseExactMatchTuple(JToken token)
		{
			if (token is not JArray tupleToken || tupleToken.Count != 2)
			{
				throw new ArgumentException("ExactMatch filters must use JSON tuples in the format [id,type].");
			}

			// The token types are checked before Value<int> is called, so a string such as "42" or
			// a float is rejected instead of being converted.
			if (tupleToken[0]?.Type != JTokenType.Integer)
			{
				throw new ArgumentException("ExactMatch tuple ids must be integers.");
			}

			if (tupleToken[1]?.Type != JTokenType.Integer)
			{
				throw new ArgumentException("ExactMatch tuple types must be integers.");
			}

			var id = tupleToken[0].Value<int>();
			var type = tupleToken[1].Value<int>();

			if (id < 0)
			{
				throw new ArgumentException("ExactMatch tuple ids must be positive (or 0) integers.");
			}

			// Enum.IsDefined runs before the cast, so an arbitrary integer never becomes an
			// undefined MapType value.
			if (!Enum.IsDefined(typeof(MapType), type) || type == (int)MapType.None)
			{
				throw new ArgumentException($"ExactMatch tuple type '{type}' is not a supported MapType.");
			}

			return (id, (MapType)type);
		}

		/// <summary>
		/// "NOT IN (" also contains " IN (", so the NOT IN check is needed. For example, "NOT IN ("
		/// returns false here and true from IsNotInExactMatchOperator.
		/// </summary>
		private static bool IsInExactMatchOperator(MathematicalOperator mathematicalOperator)
		{
			return mathematicalOperator.Operator.IndexOf(" IN (", StringComparison.OrdinalIgnoreCase) > -1 &&
				!IsNotInExactMatchOperator(mathematicalOperator);
		}

		private static bool IsNotInExactMatchOperator(MathematicalOperator mathematicalOperator)
		{
			return mathematicalOperator.Operator.IndexOf("NOT IN", StringComparison.OrdinalIgnoreCase) > -1;
		}

		private static bool IsNotEqualsExactMatchOperator(MathematicalOperator mathematicalOperator)
		{
			return mathematicalOperator.Operator.IndexOf("<>", StringComparison.OrdinalIgnoreCase) > -1;
		}

		/// <summary>
		/// Each id becomes its own parameter through Parameterize, which also receives the
		/// parameters list. The strings it returns are joined with commas for use inside an IN
		/// list, so ids 5 and 7 give two comma-separated entries. Invariant culture keeps culture
		/// formatting out of the digits.
		/// </summary>
		private string JoinExactMatchParameters(IEnumerable<int> ids, List<string> parameters)
		{
			return string.Join(",", ids.Select(id => this.Parameterize(id.ToString(CultureInfo.InvariantCulture), parameters)));
		}

		/// <summary>
		/// Builds a server-backed SQL query for searching map object candidates.
		/// </summary>
		public string GetSearchMapItemsQuery(List<MapType> selectedMapTypes, bool includeDeleted)
		{
			// This is instance state, and it keeps its value after the call returns, so later
			// builds on the same helper see whatever was set last.
			_includeDeleted = includeDeleted;
			this.RefreshRelationStructure(); // To get the latest MapType checksum

			// GetSelectedTypes may narrow the requested list. If nothing is left, no insert
			// statement could be produced, so the method throws instead.
			var mapTypesToInclude = this.GetSelectedTypes(selectedMapTypes);
			if (mapTypesToInclude.Count == 0)
			{
				throw new ArgumentException("At least one MapType must be selected", nameof(selectedMapTypes));
			}

			// The order of statements matters. The tables must exist before the inserts, and the
			// normalization step declares @filterPattern, @fetch and @offset, which the later
			// statements read. @filter, @numberOfItems and @page are assigned but never declared
			// here, so the caller must supply them as parameters. The batch returns three result
			// sets in this order: the page rows, the filtered count and the unfiltered count.
			var statements = new List<string>
			{
				BuildSearchMapItemsWorkingTablesSql(),
				BuildSearchMapItemsParameterNormalizationSql()
			};

			statements.AddRange(mapTypesToInclude.Select(BuildSearchMapItemsInsertSql));
			statements.Add(BuildSearchMapItemsFilterSql());
			statements.Add(BuildSearchMapItemsSelectSql());
			statements.Add($"SELECT COUNT(*) AS [TotalNumberOfItems] FROM {FilteredMapItemsTableName};");
			statements.Add($"SELECT COUNT(*) AS [TotalUnfilteredNumberOfItems] FROM {AllMapItemsTableName};");

			return string.Join("\n\n", statements);
		}

		/// <summary>
		/// Builds a server-backed settings query for resolving an ordered list of map object ids and map types.
		/// </summary>
		public string GetMapItemsQuery(List<(int Id, MapType Type)> mapItems)
		{
			// null input throws. An empty list gives the empty result shape instead.
			ArgumentNullException.ThrowIfNull(mapItems);

			// This is always true here, so ids of deleted items still resolve to a name.
			_includeDeleted = true;
			this.RefreshRelationStructure();

			var normalizedItems = NormalizeRequestedMapItems(mapItems);
			if (normalizedItems.Count == 0)
			{
				// A zero-row result with the same four columns lets the caller read the result the
				// same way whether or not anything was requested.
				return BuildEmptyMapObjectQuery();
			}

			var mapTypes = normalizedItems.Select(item => item.Type).Distinct().ToList();

			var statements = new List<string>
			{
				BuildRequestedMapItemsWorkingTablesSql(normalizedItems)
			};

			// One insert is built per distinct type. Requested ids with no matching row produce
			// nothing, so the output can be shorter than the input. Sorting by Ordinal restores
			// the caller's order across the per-type inserts.
			statements.AddRange(mapTypes.Select(BuildGetMapItemsInsertSql));
			statements.Add($@"SELECT [Id], [Name], [Type], [Depth]
FROM {ResolvedMapItemsTableName}
ORDER BY [Ordinal];");

			return string.Join("\n\n", statements);
		}

		/// <summary>
		/// The all-items table feeds both the LIKE filter and the unfiltered count. In the filtered
		/// table, RowId numbers the rows 1..n in insert order, which the fallback ranking loop uses
		/// to walk them. ExactDistance stays NULL until a ranking pass fills it.
		/// </summary>
		private static string BuildSearchMapItemsWorkingTablesSql()
		{
			return $@"DROP TABLE IF EXISTS {AllMapItemsTableName};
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

		/// <summary>
		/// Each item is stored as its id, computed name, the map type as an integer, and Depth 0.
		/// The selection where clauses are joined with AND, and the WHERE keyword is left out when
		/// there are none. NOLOCK lets the read see uncommitted rows.
		/// </summary>
		private string BuildSearchMapItemsInsertSql(MapType mapType)
		{
			var whereClauses = new List<string>();
			this.AddMapTypeSelectionWhereClauses(mapType, whereClauses);

			var whereSql = whereClauses.Count > 0
				? "\nWHERE " + string.Join("\nAND ", whereClauses)
				: string.Empty;

			return $@"INSERT INTO {AllMapItemsTableName} ([Id], [Name], [Type], [Depth])
SELECT
    {Aliases[mapType]}.{ColumnNames[mapType]} AS [Id],
    {GetNodeNameSql(mapType, Aliases[mapType])} AS [Name],
    {(int)mapType} AS [Type],
    0 AS [Depth]
FROM {TableNames[mapType]} {Aliases[mapType]} WITH (NOLOCK){whereSql};";
		}

		private static string BuildSearchMapItemsFilterSql()
		{
			return $@"INSERT INTO {FilteredMapItemsTableName} ([Id], [Name], [Type], [Depth])
SELECT [Id], [Name], [Type], [Depth]
FROM {AllMapItemsTableName}
WHERE @filter IS NULL
   OR COALESCE([Name], N'') LIKE @filterPattern;";
		}

		private static string BuildSearchMapItemsParameterNormalizationSql()
		{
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
		/// With no filter, rows are ordered by name, type and id. With a filter, EDIT_DISTANCE
		/// scores each name against the filter and the lowest distance sorts first. The UPDATE runs
		/// through sp_executesql, so an error there, such as an unavailable EDIT_DISTANCE, is
		/// handled by the TRY block and passes control to CATCH. Names are cut to 4000 characters
		/// to fit the NVARCHAR(4000) argument. The doubled quotes become N'' inside the dynamic
		/// statement.
		/// </summary>
		private static string BuildSearchMapItemsSelectSql()
		{
			// When the filtered table has at most SimplifiedDistanceRowCountCutoff rows, CATCH
			// scores each row with a lowercase two-pointer count. On a mismatch it skips one
			// character on whichever side lets the strings line up, and adds 1 to the count. For
			// example, filter "abc" against "axbc" scores 1. Reading past the end gives '', which
			// matches ''. @difference returns to 0 for each row because its DECLARE initializer
			// runs again on every pass. Larger tables are instead sorted by DIFFERENCE in
			// descending order.
			return $@"IF @filter IS NULL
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
            N'UPDATE {FilteredMapItemsTableName}
SET [ExactDistance] = EDIT_DISTANCE(CONVERT(NVARCHAR(4000), LEFT(COALESCE([Name], N''''), 4000)), @sortFilter);',
            N'@sortFilter NVARCHAR(4000)',
            @sortFilter = @filter;

        SELECT [Id], [Name], [Type], [Depth]
        FROM {FilteredMapItemsTableName}
        ORDER BY [ExactDistance], [Name], [Type], [Id]
        OFFSET @offset ROWS FETCH NEXT @fetch ROWS ONLY;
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

		/// <summary>
		/// Ordinals, ids and types are all integers and are written straight into the VALUES list
		/// as literals. Ordinals run from 0 to n-1 as assigned by NormalizeRequestedMapItems, so
		/// they are unique, which the Ordinal primary key requires.
		/// </summary>
		private static string BuildRequestedMapItemsWorkingTablesSql(List<(int Ordinal, int Id, MapType Type)> mapItems)
		{
			var values = string.Join(
				$";\n\nINSERT INTO {RequestedMapItemsTableName} ([Ordinal], [Id], [Type])\nVALUES\n    ",
				mapItems.Chunk(1000).Select(chunk => string.Join(",\n    ", chunk.Select(item => $"({item.Ordinal}, {item.Id}, {(int)item.Type})"))));

			return $@"DROP TABLE IF EXISTS {RequestedMapItemsTableName};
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
		/// Only the base where clause is applied, not the search selection clauses. The inner join
		/// on both the requested type and the requested id limits this insert to requested rows of
		/// this map type.
		/// </summary>
		private string BuildGetMapItemsInsertSql(MapType mapType)
		{
			var whereClauses = new List<string>();
			AddMapTypeBaseWhereClause(mapType, whereClauses);

			var whereSql = whereClauses.Count > 0
				? "\nWHERE " + string.Join("\nAND ", whereClauses)
				: string.Empty;

			return $@"INSERT INTO {ResolvedMapItemsTableName} ([Ordinal], [Id], [Name], [Type], [Depth])
SELECT
    Requested.[Ordinal],
    {Aliases[mapType]}.{ColumnNames[mapType]} AS [Id],
    {GetNodeNameSql(mapType, Aliases[mapType])} AS [Name],
    {(int)mapType} AS [Type],
    0 AS [Depth]
FROM {RequestedMapItemsTableName} Requested
INNER JOIN {TableNames[mapType]} {Aliases[mapType]} WITH (NOLOCK) ON Requested.[Type] = {(int)mapType} AND Requested.[Id] = {Aliases[mapType]}.{ColumnNames[mapType]}{whereSql};";
		}

		/// <summary>
		/// The first pass checks every item before anything is built, so a single bad id or type
		/// rejects the whole list. The second pass drops types that GetSelectedTypes does not
		/// return. It also drops repeated (id,type) pairs, keeping the first one. Ordinals are then
		/// numbered by kept position. For example, [(5,A),(7,B),(5,A)] with A and B both selected
		/// gives (0,5,A),(1,7,B).
		/// </summary>
		private List<(int Ordinal, int Id, MapType Type)> NormalizeRequestedMapItems(List<(int Id, MapType Type)> mapItems)
		{
			var mapTypes = new List<MapType>(mapItems.Count);

			foreach (var item in mapItems)
			{
				if (item.Id < 0)
				{
					throw new ArgumentException("Map item ids must be positive (or 0).", nameof(mapItems));
				}

				if (item.Type == MapType.None || !Enum.IsDefined(typeof(MapType), item.Type))
				{
					throw new ArgumentException($"Unsupported MapType value '{item.Type}'.", nameof(mapItems));
				}

				mapTypes.Add(item.Type);
			}

			var selectedTypes = GetSelectedTypes(mapTypes).ToHashSet();
			var seen = new HashSet<(int Id, MapType Type)>();
			var normalizedItems = new List<(int Ordinal, int Id, MapType Type)>();

			foreach (var item in mapItems)
			{
				if (!selectedTypes.Contains(item.Type))
				{
					continue;
				}

				if (!seen.Add((item.Id, item.Type)))
				{
					continue;
				}

				normalizedItems.Add((normalizedItems.Count, item.Id, item.Type));
			}

			return normalizedItems;
		}

		/// <summary>
		/// This always returns zero rows and only fixes the column names and types.
		/// </summary>
		private static string BuildEmptyMapObjectQuery()
		{
			return @"SELECT TOP (0)
    CAST(0 AS INT) AS [Id],
    CAST(N'' AS NVARCHAR(MAX)) AS [Name],
    CAST(0 AS INT) AS [Type],
    CAST(0 AS INT) AS [Depth];";
		}

		// Custom metadata filters, and key/value filters on the Tags mapify field,
		// are handled as metadata filters.
		private bool IsMetadataFilter(Gallerel.Libraries.Model.Config.Filter filter)
		{
			// A key/value filter counts only when its field is the Tags field. Every custom
			// metadata filter counts.
			return filter.FilterType == Gallerel.Libraries.Model.Config.FilterType.CustomMetaData ||
				(filter.FilterType == Gallerel.Libraries.Model.Config.FilterType.MapifyField &&
					IsTagsFilter(filter));
		}

		private bool IsTagsFilter(Gallerel.Libraries.Model.Config.Filter filter)
		{
			// Without this early return, a filter with no field could match a Tags id that failed
			// to resolve, since null would equal null.
			if (filter.MapifyFieldId == null)
			{
				return false;
			}

			// The Tags field id is looked up lazily. If the lookup yields null, the cache stays
			// null and the lookup is tried again on the next call.
			if (_tagsMapifyFieldId == null)
			{
				_tagsMapifyFieldId = _repositoryMapifyFieldsContext?.SelectByName("Tags")?.MapifyFieldId;
			}

			return filter.MapifyFieldId == _tagsMapifyFieldId;
		}

		// EXISTS/NOT EXISTS so multiple tags within a group AND together without
		// fan-out duplicates. NOT EXISTS also matches items with zero tags, which
		// is the intuitive "doesn't have this tag" reading.
		private string BuildMetadataFilterSql(Gallerel.Libraries.Model.Config.Filter filter, List<string> parameters)
		{
			// The EXISTS subquery is tied to the outer item through Aliases and ColumnNames for
			// this map type, so a map type must be active.
			if (_currentFilterMapType == null)
			{
				throw new InvalidOperationException("Tags and Custom Metadata filters require an active map type context.");
			}

			var mathematicalOperator = this.GetMathematicalOperator(filter.MathematicalOperatorId);
			var negative = IsNegativeMetadataOperator(mathematicalOperator);
			// source is null when the type cannot be tagged, has no relation to custom values, or
			// has a type that cannot be searched. It is also null when the filter's values cannot
			// be used.
			var source = ResolveMetadataSource(filter, mathematicalOperator, _currentFilterMapType.Value);

			// Invalid or non-resolvable metadata filters must fail-closed before query broadening.
			if (source == null)
			{
				// When no source is found, a positive filter matches no rows and a negated filter
				// matches every row.
				return negative ? "(1 = 1)" : "(1 = 0)";
			}

			// A presence operator checks for a non-empty value. Any other operator is passed on in
			// its positive form, because negation is applied once by NOT EXISTS. For example, "tag
			// <> X" becomes NOT EXISTS(tag = X), which keeps items that do not have tag X.
			var baseCondition = IsPresenceOperator(mathematicalOperator)
				? $"LEN(" + source.ValueColumn + ") > 0"
				: this.CreateSqlWithVarname_Internal(
					source.ComparedColumn,
					source.ComparedColumn,
					filter,
					parameters,
					GetPositiveMetadataOperator(mathematicalOperator),
					source.DataType,
					false).Trim();

			// FromSql always ends with a WHERE clause, so the condition is added with AND. The
			// result has the form (NOT EXISTS (SELECT 1 FROM … WHERE … AND cond)).
			return $"({(negative ? "NOT " : string.Empty)}EXISTS (SELECT 1 {source.FromSql} AND {baseCondition}))";
		}

		private void ParameterizeMetadataFilter(
			Gallerel.Libraries.Model.Config.Filter filter,
			MathematicalOperator mathematicalOperator,
			List<string> parameters,
			MapType? currentMapType)
		{
			// These are the same three conditions under which BuildMetadataFilterSql calls
			// CreateSqlWithVarname_Internal. Parameters are therefore added only for filters that
			// produce a compared value.
			if (currentMapType != null &&
				!IsPresenceOperator(mathematicalOperator) &&
				ResolveMetadataSource(filter, mathematicalOperator, currentMapType.Value) != null)
			{
				this.Parameterize(filter, mathematicalOperator, parameters);
			}
		}

		private MetadataSource ResolveMetadataSource(
			Gallerel.Libraries.Model.Config.Filter filter,
			MathematicalOperator mathematicalOperator,
			MapType mapType)
		{
			// Any filter that is not a CustomMetaDatas filter is treated as a Tags filter here.
			var source = filter.FilterType == Gallerel.Libraries.Model.Config.FilterType.CustomMetaData
				? ResolveCustomMetaDataSource(filter, mapType)
				: ResolveTagsSource(mapType);

			return source == null || !HasUsableValue(filter, mathematicalOperator, source.DataType)
				? null
				: source;
		}

		private static MetadataSource ResolveTagsSource(MapType mapType)
		{
			// Map types missing from TaggableItemTypes get no source, so their tag filters fall
			// back to the fixed true or false condition.
			if (!TaggableItemTypes.TryGetValue(mapType, out var itemType))
			{
				return null;
			}

			var valueColumn = CollateSearchFieldValue("MFT.[Name]");
			return new MetadataSource(
				$@"FROM [TagsInItems] MFI WITH (NOLOCK) " +
				$"JOIN [Tags] MFT WITH (NOLOCK) ON MFT.[TagId] = MFI.[TagId] AND MFT.[IsDeleted] = 0 " +
				$"WHERE MFI.[ItemType] = {(int)itemType} AND MFI.[ItemId] = {Aliases[mapType]}.{ColumnNames[mapType]}",
				"MFT.[Name]",
				valueColumn,
				KnownSearchFieldDataTypes.Text);
		}

		private MetadataSource ResolveCustomMetaDataSource(
			Gallerel.Libraries.Model.Config.Filter filter,
			MapType mapType)
		{
			// Both a custom metadata id and a relation from this map type to CustomValues are
			// required.
			if (filter.CustomMetaDataId == null ||
				!DBRelationStructure.TryGetValue((mapType, MapType.CustomValues), out var relationList))
			{
				return null;
			}

			var customMetaDataType = GetCustomMetaDataType(filter.CustomMetaDataId.Value);
			if (customMetaDataType == null || !CustomMetaData.MapifySearchableTypes.Contains(customMetaDataType.Value))
			{
				return null;
			}

			// Only the first relation in the list is used.
			var relation = relationList.Relations[0];
			var comparedColumn = GetComparedCustomValueColumn(customMetaDataType.Value);
			return new MetadataSource(
				$"FROM {relation.TableName} MFR WITH (NOLOCK) " +
				$"JOIN [CustomValues] MFV WITH (NOLOCK) ON MFV.[CustomValueId] = MFR.[CustomValueId] " +
				$"JOIN [CustomMetaDatas] MFD WITH (NOLOCK) ON MFD.[CustomMetaDataId] = MFV.[CustomMetaDataId] AND MFD.[IsDeleted] = 0 " +
				$"WHERE MFR.{relation.ColumnName} = {Aliases[mapType]}.{ColumnNames[mapType]} " +
				$"AND MFV.[CustomMetaDataId] = {filter.CustomMetaDataId.Value}",
				"MFV.[Value]",
				comparedColumn,
				CustomMetaData.GetKnownSearchFieldDataType(customMetaDataType.Value));
		}

		private static string GetComparedCustomValueColumn(CustomMetaDataType dataType)
		{
			// A uniqueidentifier type compares the CustomValueId instead of the text. A numeric
			// type uses TRY_CONVERT, so a value that is not numeric becomes NULL and fails the
			// comparison. All other types compare the collated text.
			return CustomMetaData.GetKnownSearchFieldDataType(dataType) switch
			{
				KnownSearchFieldDataTypes.GUID => "MFV.[CustomValueId]",
				KnownSearchFieldDataTypes.Double => "TRY_CONVERT(FLOAT, MFV.[Value])",
				_ => CollateSearchFieldValue("MFV.[Value]")
			};
		}

		private CustomMetaDataType? GetCustomMetaDataType(int customMetaDataId)
		{
			// null results are cached too, so an unknown id is looked up at most once for each
			// helper instance.
			if (!_customMetaDataTypesById.TryGetValue(customMetaDataId, out var dataType))
			{
				dataType = _repositoryCustomMetaDatasContext?.SelectById(customMetaDataId, true, false)?.DataType;
				_customMetaDataTypesById[customMetaDataId] = dataType;
			}

			return dataType;
		}

		private static bool HasUsableValue(
			Gallerel.Libraries.Model.Config.Filter filter,
			MathematicalOperator mathematicalOperator,
			KnownSearchFieldDataTypes dataType)
		{
			// A presence operator needs no value. Otherwise there must be at least one parsed
			// value, and every value must pass IsUsableValue. Malformed JSON counts as unusable.
			if (IsPresenceOperator(mathematicalOperator))
			{
				return true;
			}

			var values = ParseClauseValues(filter, mathematicalOperator);
			return values != null && values.Count > 0 && values.All(value => IsUsableValue(value, dataType));
		}

		private static List<string> ParseClauseValues(
			Gallerel.Libraries.Model.Config.Filter filter,
			MathematicalOperator mathematicalOperator)
		{
			// An operator without " IN (" yields a one-item list holding the raw value, which may
			// be null. An IN operator expects a JSON array of strings such as ["a","b"]. An empty
			// value deserializes to null, and malformed JSON returns null.
			if (mathematicalOperator.Operator.IndexOf(" IN (", StringComparison.Ordinal) < 0)
			{
				return [filter.Value];
			}

			try
			{
				return JsonConvert.DeserializeObject<List<string>>(filter.Value ?? string.Empty);
			}
			catch (JsonException)
			{
				return null;
			}
		}
	}
}
