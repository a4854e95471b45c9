/*
 * Turns filter groups into SQL text and the matching ordered list of value parameters, then puts
 * together seed queries (distinct ids of one map type) and path queries (a chain of JOINs along
 * relation steps). Filter clauses are built once per map type and cached in
 * _selectionFilterClauses. While one is being built, _currentFilterAlias and _currentFilterMapType
 * make FormatMapifyField prefix columns with that map type's alias. Soft-delete conditions come
 * from GetNotDeletedPredicateBody and are left out whenever _includeDeleted is set. The remaining
 * builders return parenthesised derived-table SQL for relations that are not plain foreign keys.
 */
using Dapper;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace Gallerel.Libraries.DAL.Helpers
{
	public partial class RepositoryRelationsHelper : FlowSearchHelper
	{
		/// <summary>
		/// Int32 values must parse under the invariant culture with at most a leading sign, so "-5"
		/// passes but "1,000" or " 5" do not. Float accepts NumberStyles.Float, so "1e3" passes and
		/// "1,5" does not. Any other data type accepts every non-null string.
		/// </summary>
		private static bool IsUsableValue(string? value, KnownSearchFieldDataTypes dataType)
		{
			return dataType switch
			{
				KnownSearchFieldDataTypes.Integer => int.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _),
				KnownSearchFieldDataTypes.Double => double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _),
				_ => value is not null
			};
		}

		private static bool IsPresenceOperator(MathematicalOperator mathematicalOperator)
		{
			// Matches by display name only, so the operator's Operator text and data type play no
			// part.
			return mathematicalOperator.DisplayName == EmptyOperatorName ||
				   mathematicalOperator.DisplayName == NotEmptyOperatorName;
		}

		private static bool IsNegativeMetadataOperator(MathematicalOperator mathematicalOperator)
		{
			// True for the empty operator and for any operator whose display name has a positive
			// counterpart in PositiveOperatorNames.
			return mathematicalOperator.DisplayName == EmptyOperatorName ||
				   PositiveOperatorNames.ContainsKey(mathematicalOperator.DisplayName);
		}

		private MathematicalOperator GetPositiveMetadataOperator(MathematicalOperator mathematicalOperator)
		{
			// Operators without a positive counterpart are returned unchanged.
			if (!PositiveOperatorNames.TryGetValue(mathematicalOperator.DisplayName, out var positiveName))
			{
				return mathematicalOperator;
			}

			// Looks up the counterpart with the same data type id; Single throws if there is no
			// match or more than one.
			return _mathematicalOperators.Single(mo =>
				mo.DisplayName == positiveName &&
				mo.SearchFieldDataTypeId == mathematicalOperator.SearchFieldDataTypeId);
		}

		private string BuildSeedIdQuery(MapType mapType, List<FilterGroup> filterGroups, List<string> parameters)
		{
			// DISTINCT collapses duplicate ids that the filter conditions could otherwise return
			// for the same row.
			var query = $"SELECT DISTINCT {Aliases[mapType]}.{ColumnNames[mapType]} AS [Id]\nFROM {TableNames[mapType]} {Aliases[mapType]} WITH (NOLOCK)";
			var where = new List<string>();

			// Base and not-deleted conditions are added before the filter clause, so they come
			// first in the WHERE text.
			AddMapTypeSelectionWhereClauses(mapType, where);
			// When a clause for this map type is already cached, it is reused without calling
			// FiltersRecursive again, so parameters is not extended a second time.
			AddFilterWhereClause(mapType, filterGroups, parameters, where);

			// Conditions are joined with AND, one per line, and WHERE is left out when there are
			// none.
			if (where.Count > 0)
			{
				query += "\nWHERE " + string.Join("\nAND ", where);
			}

			return query;
		}

		private string BuildPathQuery(
			List<(MapType TargetMapType, MapType SourceMapType)> path,
			string selectClause,
			Action<DBRelationList, List<string>> populateWhereClauses)
		{
			// path[0] supplies the FROM table, so the path must hold at least one step.
			var target = DBRelationStructure[path[0]];
			var sourceReference = "FROM " + FormatSourceReference(target);

			var joins = new List<string>();
			var aliases = new HashSet<string> { target.Alias };

			// Walks each step's relations in order; alias holds the table that the next relation
			// joins onto. With target alias A and relations B (on BId) then C (on CId), this
			// yields JOIN B ON (B.BId = A.BId) and JOIN C ON (C.CId = B.CId).
			foreach (var part in path)
			{
				var source = DBRelationStructure[part];
				var alias = source.Alias;
				foreach (var relation in source.Relations)
				{
					// A table already in the query is not joined again; it becomes the anchor for
					// the next relation instead, so shared steps between path parts stay one join.
					if (aliases.Contains(relation.Alias))
					{
						alias = relation.Alias;
					}
					else
					{
						// The not-deleted condition goes inside the ON, so soft-deleted rows of
						// the joined table never match.
						var joinPredicate = BuildJoinIncludeDeletedPredicate(relation.TableName, relation.Alias);
						joins.Add($"JOIN {FormatSourceReference(relation)} ON ({relation.Alias}.{relation.ColumnName} = {alias}.{relation.ColumnName}{joinPredicate})");
						aliases.Add(relation.Alias);
						alias = relation.Alias;
					}
				}
			}

			var query = $"{selectClause}\n{sourceReference}\n{string.Join("\n", joins)}";

			var where = new List<string>();
			// The caller's conditions for the target come first, then base conditions for every
			// map type on the path, with duplicates skipped.
			populateWhereClauses(target, where);

			AddPathMapTypeWhereClauses(path, where);

			if (where.Count > 0)
			{
				query += "\nWHERE " + string.Join("\nAND ", where);
			}

			return query;
		}

		private static string FormatSourceReference(DBRelation relation)
		{
			// The NOLOCK hint is added only for relations that set UseNoLock.
			var lockHint = relation.UseNoLock ? " WITH (NOLOCK)" : string.Empty;
			return relation.TableName + " " + relation.Alias + lockHint;
		}

		/// <summary>
		/// The result starts with " AND " so it can be appended inside an ON clause. For a table
		/// with an IsDeleted column and alias R it gives " AND R.[IsDeleted]=0". It is empty when
		/// deleted rows are included or the table has no deletion marker.
		/// </summary>
		private string BuildJoinIncludeDeletedPredicate(string tableName, string alias)
		{
			if (_includeDeleted)
			{
				return string.Empty;
			}

			var body = GetNotDeletedPredicateBody(tableName);
			if (string.IsNullOrEmpty(body))
			{
				return string.Empty;
			}

			return " AND " + alias + "." + body;
		}

		private static string IndentSql(string sql)
		{
			// Normalises CRLF to LF, then indents every line by four spaces, so "A\r\nB" becomes "
			// A\n    B".
			var normalized = sql.Replace("\r\n", "\n");
			return "    " + normalized.Replace("\n", "\n    ");
		}

		private void EnsureSupportedFilterTypes(List<FilterGroup> filterGroups)
		{
			// Walks nested groups too, and throws NotSupportedException at the first filter that
			// is neither Text nor Search.
			RecursiveForEach(filterGroups, (filter, _) =>
			{
				if (filter.FilterType != FilterType.MapifyField &&
					filter.FilterType != FilterType.CustomMetaData)
				{
					throw new NotSupportedException($"Filter type {filter.FilterType} is not supported for repository relation queries.");
				}
			});
		}

		private List<string> GetFilterParameters(List<MapType>? selectedMapTypes, List<FilterGroup> filterGroups)
		{
			List<string> parameters = [];

			// With no filter groups, an empty list is returned and no type check runs.
			if (filterGroups == null || filterGroups.Count == 0)
			{
				return parameters;
			}

			// Validation runs before anything is collected, so an unsupported filter never leaves
			// a partial list.
			EnsureSupportedFilterTypes(filterGroups);

			var selectedTypes = GetSelectedTypes(selectedMapTypes);

			// The whole filter tree is walked once per selected map type, so one filter adds its
			// values once for each type. The order is: types first, then tree order.
			foreach (MapType mapType in selectedTypes)
			{
				CollectFilterParameters(filterGroups, parameters, mapType);
			}

			return parameters;
		}

		private void CollectFilterParameters(
			List<FilterGroup> filterGroups,
			List<string> parameters,
			MapType? currentMapType)
		{
			// Depth-first: a group's own filters come before its nested groups, which must match
			// the order in which placeholders appear in the SQL.
			foreach (FilterGroup filterGroup in filterGroups)
			{
				if (filterGroup.Filters != null && filterGroup.Filters.Count > 0)
				{
					foreach (Filter filter in filterGroup.Filters)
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

			// The branch order matters: exact-match Text filters and metadata filters are handled
			// before the operator text is examined.
			if (filter.FilterType == FilterType.MapifyField && IsExactMatchFilter(filter))
			{
				ParameterizeExactMatchFilter(filter, mathematicalOperator, parameters, currentMapType);
			}
			else if (IsMetadataFilter(filter))
			{
				ParameterizeMetadataFilter(filter, mathematicalOperator, parameters, currentMapType);
			}
			else if (mathematicalOperator.Operator.IndexOf("BETWEEN") > -1)
			{
				// The value must contain " - ", otherwise reading the second part throws. "X - Y"
				// adds X, then Y, then X parsed as a DateTimeOffset, moved back one day and
				// formatted with the current culture's default format.
				var dates = filter.Value.Split([" - "], StringSplitOptions.None);

				Parameterize(dates[0], parameters);
				Parameterize(dates[1], parameters);

				var beginDate = DateTimeOffset.Parse(dates[0]);
				beginDate = beginDate.AddDays(-1);

				Parameterize(beginDate.ToString(), parameters);
			}
			else if (
				mathematicalOperator.Operator.IndexOf("IS NULL") > -1 ||
				mathematicalOperator.Operator.IndexOf("IS NOT NULL") > -1)
			{
				// Null checks take no value, so they add no parameter.
				return;
			}
			else
			{
				Parameterize(filter, mathematicalOperator, parameters);
			}
		}

		private string GetOrBuildFilterClause(MapType mapType, List<FilterGroup> filterGroups, List<string> parameters)
		{
			if (filterGroups == null || filterGroups.Count == 0)
			{
				return string.Empty;
			}

			// One clause is cached per map type, including an empty one, so later queries for the
			// same type reuse it.
			if (_selectionFilterClauses.TryGetValue(mapType, out var selectionFilterClause))
			{
				return selectionFilterClause;
			}

			// These fields redirect FormatMapifyField to this map type's alias only while
			// FiltersRecursive runs. The finally block resets them even if building throws.
			_currentFilterAlias = Aliases[mapType];
			_currentFilterMapType = mapType;

			try
			{
				selectionFilterClause = FiltersRecursive(filterGroups, null, parameters, null);
			}
			finally
			{
				_currentFilterAlias = null;
				_currentFilterMapType = null;
			}

			// A clause made only of empty parenthesis pairs and whitespace, such as "()" or "()
			// ()", is treated as no filter.
			if (string.IsNullOrWhiteSpace(selectionFilterClause.Replace("()", string.Empty)))
			{
				selectionFilterClause = string.Empty;
			}

			_selectionFilterClauses[mapType] = selectionFilterClause;
			return selectionFilterClause;
		}

		private void AddFilterWhereClause(
			MapType mapType,
			List<FilterGroup> filterGroups,
			List<string> parameters,
			List<string> where)
		{
			var filterClause = GetOrBuildFilterClause(mapType, filterGroups, parameters);

			if (string.IsNullOrWhiteSpace(filterClause))
			{
				return;
			}

			// Parentheses keep ORs inside the filter from binding with the surrounding ANDs, and
			// the Contains check stops the same clause from being added twice.
			var clause = $"({filterClause})";
			if (!where.Contains(clause))
			{
				where.Add(clause);
			}
		}

		private void AddMapTypeSelectionWhereClauses(MapType mapType, List<string> where)
		{
			AddMapTypeBaseWhereClause(mapType, where);
			AddIncludeDeletedWhereClause(TableNames[mapType], Aliases[mapType], where);
		}

		/// <summary>
		/// Adds nothing when deleted rows are requested or the table has no deletion marker.
		/// Otherwise the body is prefixed with the alias, and an identical condition is never added
		/// twice.
		/// </summary>
		private void AddIncludeDeletedWhereClause(string tableName, string alias, List<string> where)
		{
			if (_includeDeleted)
			{
				return;
			}

			var body = GetNotDeletedPredicateBody(tableName);
			if (string.IsNullOrEmpty(body))
			{
				return;
			}

			var clause = alias + "." + body;
			if (!where.Contains(clause))
			{
				where.Add(clause);
			}
		}

		private static string GetNotDeletedPredicateBody(string tableName)
		{
			// Per-table overrides are checked first. Otherwise only the presence of the table name
			// in HasIsDeleted matters, not its value. The body is relative to a column, and
			// callers prefix the alias.
			if (NonStandardNotDeletedPredicates.TryGetValue(tableName, out var body))
			{
				return body;
			}

			if (!HasIsDeletedColumn.ContainsKey(tableName))
			{
				return string.Empty;
			}

			return "[IsDeleted]=0";
		}

		private static void AddPathMapTypeWhereClauses(
			List<(MapType TargetMapType, MapType SourceMapType)> path,
			List<string> where)
		{
			// A HashSet gathers both ends of every step, so each map type on the path gets its
			// base condition once.
			var mapTypes = new HashSet<MapType>();

			foreach (var part in path)
			{
				var sourceMapType = part.SourceMapType;
				var targetMapType = part.TargetMapType;

				mapTypes.Add(sourceMapType);
				mapTypes.Add(targetMapType);
			}

			foreach (var mapType in mapTypes)
			{
				AddMapTypeBaseWhereClause(mapType, where);
			}
		}

		private static void AddMapTypeBaseWhereClause(MapType mapType, List<string> where)
		{
			var @base = GetMapTypeBaseWhereClause(mapType);

			if (string.IsNullOrWhiteSpace(@base))
			{
				return;
			}

			if (!where.Contains(@base))
			{
				where.Add(@base);
			}
		}

		private static string GetMapTypeBaseWhereClause(MapType mapType)
		{
			// Map types sharing a table are told apart by a discriminator value. Article keeps
			// only top-level rows, and the asset kinds are written in as their byte values. Other
			// map types get no condition.
			return mapType switch
			{
				MapType.LogView =>
					$"{Aliases[MapType.LogView]}.[MessageViewType] = 0",
				MapType.RepositoryRelation =>
					$"{Aliases[MapType.RepositoryRelation]}.[MessageViewType] = 2",
				MapType.Article =>
					Aliases[MapType.Article] + ".[ParentId] IS NULL",
				MapType.AssetArticleReference =>
					$"{Aliases[MapType.AssetArticleReference]}.[AssetKind] = {(byte)AssetKind.Image}",
				MapType.ArticleReference =>
					$"{Aliases[MapType.ArticleReference]}.[AssetKind] = {(byte)AssetKind.File}",
				_ => string.Empty
			};
		}

		private string BuildResourcesInMonitorViewsSourceSql(string projectedColumnName)
		{
			// Column names may arrive bracketed. The unwrapped name is used inside R.[...] to
			// avoid double brackets, and the original is kept as the output alias.
			var projectedName = UnwrapSqlIdentifier(projectedColumnName);
			// Deleted resources and applications are filtered only in the include branches. The
			// exclude branches match resources whatever their deleted state.
			var resourceDeletedPredicate = BuildJoinIncludeDeletedPredicate(TableNames[MapType.Resource], "R");
			var applicationDeletedPredicate = BuildJoinIncludeDeletedPredicate(TableNames[MapType.Application], "AP");
			// Effective resources per view are the included ones minus the excluded ones, removed
			// through a LEFT JOIN anti-join. NULL or empty filter columns mean "any",
			// ApplicationName is matched with LIKE against Applications in separate branches, and
			// NULL projected values are dropped.
			return $@"(
    SELECT DISTINCT EffectiveResources.[MessageViewId], EffectiveResources.[ProjectedId] AS {projectedColumnName}
    FROM (
        SELECT IncludedResources.[MessageViewId], IncludedResources.[ResourceId], IncludedResources.[ProjectedId]
        FROM (
            ----------------------------------------------------
            -- 1) include resources from ResourcesFilteredInMonitorViews
            --    except ApplicationName
            ----------------------------------------------------
            SELECT RF.[MessageViewId], R.[ResourceId], R.[{projectedName}] AS [ProjectedId]
            FROM [ResourcesFilteredInMonitorViews] RF WITH (NOLOCK)
            INNER JOIN [Resources] R WITH (NOLOCK) ON (
                    (RF.[MonitorAgentId] IS NULL OR R.[SourceId] = RF.[MonitorAgentId])
                AND (RF.[CategoryId] IS NULL OR R.[CategoryId] = RF.[CategoryId])
                AND (RF.[ApplicationId] IS NULL OR R.[ApplicationId] = RF.[ApplicationId])
                AND (RF.[ResourceName] IS NULL OR RF.[ResourceName] = '' OR R.[Name] LIKE RF.[ResourceName]){resourceDeletedPredicate}
            )
            WHERE RF.[Exclude] = 0
              AND (RF.[ApplicationName] IS NULL OR RF.[ApplicationName] = '')

            UNION

            ----------------------------------------------------
            -- 2) include resources from ResourcesFilteredInMonitorViews
            --    only ApplicationName
            ----------------------------------------------------
            SELECT RF.[MessageViewId], R.[ResourceId], R.[{projectedName}] AS [ProjectedId]
            FROM [ResourcesFilteredInMonitorViews] RF WITH (NOLOCK)
            INNER JOIN [Applications] AP WITH (NOLOCK) ON (
                    AP.[Name] LIKE RF.[ApplicationName]{applicationDeletedPredicate}
            )
            INNER JOIN [Resources] R WITH (NOLOCK) ON (
                    (RF.[MonitorAgentId] IS NULL OR R.[SourceId] = RF.[MonitorAgentId])
                AND (RF.[CategoryId] IS NULL OR R.[CategoryId] = RF.[CategoryId])
                AND R.[ApplicationId] = AP.[ApplicationId]
                AND (RF.[ResourceName] IS NULL OR RF.[ResourceName] = '' OR R.[Name] LIKE RF.[ResourceName]){resourceDeletedPredicate}
            )
            WHERE RF.[Exclude] = 0
              AND RF.[ApplicationName] IS NOT NULL
              AND RF.[ApplicationName] != ''

            UNION

            ----------------------------------------------------
            -- 3) include specific resources from ResourcesInMessageViews
            ----------------------------------------------------
            SELECT RIMV.[MessageViewId], R.[ResourceId], R.[{projectedName}] AS [ProjectedId]
            FROM [ResourcesInMessageViews] RIMV WITH (NOLOCK)
            INNER JOIN [Resources] R WITH (NOLOCK) ON (R.[ResourceId] = RIMV.[ResourceId]{resourceDeletedPredicate})
        ) IncludedResources
        LEFT JOIN (
            ----------------------------------------------------
            -- 4) exclude specific resources from ResourcesExcludedFromMessageViews
            ----------------------------------------------------
            SELECT RE.[MessageViewId], RE.[ResourceId]
            FROM [ResourcesExcludedFromMessageViews] RE WITH (NOLOCK)

            UNION

            ----------------------------------------------------
            -- 5) exclude filtered resources from ResourcesFilteredInMonitorViews
            --    except ApplicationName
            ----------------------------------------------------
            SELECT RF.[MessageViewId], R.[ResourceId]
            FROM [ResourcesFilteredInMonitorViews] RF WITH (NOLOCK)
            INNER JOIN [Resources] R WITH (NOLOCK) ON (
                    (RF.[MonitorAgentId] IS NULL OR R.[SourceId] = RF.[MonitorAgentId])
                AND (RF.[CategoryId] IS NULL OR R.[CategoryId] = RF.[CategoryId])
                AND (RF.[ApplicationId] IS NULL OR R.[ApplicationId] = RF.[ApplicationId])
                AND (RF.[ResourceName] IS NULL OR RF.[ResourceName] = '' OR R.[Name] LIKE RF.[ResourceName])
            )
            WHERE RF.[Exclude] = 1
              AND (RF.[ApplicationName] IS NULL OR RF.[ApplicationName] = '')

            UNION

            ----------------------------------------------------
            -- 6) exclude filtered resources from ResourcesFilteredInMonitorViews
            --    only ApplicationName
            ----------------------------------------------------
            SELECT RF.[MessageViewId], R.[ResourceId]
            FROM [ResourcesFilteredInMonitorViews] RF WITH (NOLOCK)
            INNER JOIN [Applications] AP WITH (NOLOCK) ON AP.[Name] LIKE RF.[ApplicationName]
            INNER JOIN [Resources] R WITH (NOLOCK) ON (
                    R.[ApplicationId] = AP.[ApplicationId]
                AND (RF.[MonitorAgentId] IS NULL OR R.[SourceId] = RF.[MonitorAgentId])
                AND (RF.[CategoryId] IS NULL OR R.[CategoryId] = RF.[CategoryId])
                AND (RF.[ResourceName] IS NULL OR RF.[ResourceName] = '' OR R.[Name] LIKE RF.[ResourceName])
            )
            WHERE RF.[Exclude] = 1
              AND RF.[ApplicationName] IS NOT NULL
              AND RF.[ApplicationName] != ''
        ) ExcludedResources ON ExcludedResources.[MessageViewId] = IncludedResources.[MessageViewId]
            AND ExcludedResources.[ResourceId] = IncludedResources.[ResourceId]
        WHERE ExcludedResources.[ResourceId] IS NULL
    ) EffectiveResources
    WHERE EffectiveResources.[ProjectedId] IS NOT NULL
)";
		}

		private static string BuildMessageViewProjectedSourceSql(string sourceColumnName, string projectedColumnName)
		{
			// Both column names are inserted as raw SQL text, so they must already be valid
			// identifiers. Views whose source column is NULL are left out.
			return $@"(
    SELECT MV.[MessageViewId], MV.{sourceColumnName} AS {projectedColumnName}
    FROM [MessageViews] MV WITH (NOLOCK)
    WHERE MV.{sourceColumnName} IS NOT NULL
)";
		}

		private static string BuildAssetArticleReferenceSourceSql(AssetKind assetKind)
		{
			// Each asset kind has its own URI prefix. Kinds other than Share and File fall back to
			// the enum name in braces followed by a slash.
			var effectiveUriPrefix = assetKind switch
			{
				AssetKind.Image => "{ndi}/",
				AssetKind.File => "{ndf}/",
				_ => $"{{{assetKind}}}/"
			};

			// Shares are matched on the Asset id column; every other kind uses the
			// ArticleReference id column.
			var assetColumnName = ColumnNames[assetKind == AssetKind.Image
				? MapType.Asset
				: MapType.ArticleReference];

			// A reference is matched by escaped name or by id, followed by a character outside the
			// identifier set. The appended space lets a reference at the very end of Content still
			// match, and the outer LIKE on the prefix cuts down the candidates first. COALESCE
			// maps child articles to their parent, in line with the Article base condition.
			// Articles here are always limited to non-deleted ones.
			return $@"(
    SELECT DISTINCT COALESCE(ARREF.[ParentId], ARREF.[ArticleId]) AS {ColumnNames[MapType.Article]}, SAREF.{assetColumnName}
    FROM [Articles] ARREF WITH (NOLOCK)
    INNER JOIN [SharedAssets] SAREF WITH (NOLOCK)
        ON SAREF.[AssetKind] = {(byte)assetKind}
        AND (
            ARREF.[Content] + N' ' LIKE N'%{effectiveUriPrefix}' + REPLACE(REPLACE(REPLACE(SAREF.[Name], N'[', N'[[]'), N'_', N'[_]'), N'%', N'[%]') + N'{"[^a-zA-Z0-9_-]%"}'
            OR ARREF.[Content] + N' ' LIKE N'%{effectiveUriPrefix}' + CAST(SAREF.{assetColumnName} AS NVARCHAR(16)) + N'{"[^a-zA-Z0-9_-]%"}'
        )
    WHERE ARREF.[IsDeleted] = 0
    AND ARREF.[Content] LIKE N'%{effectiveUriPrefix}%'
)";
		}

		private static string BuildTagsInItemsSourceSql(ConfigItemTypes itemType, string idColumnName)
		{
			// Keeps tag links for one item type only, with the enum written in as its integer
			// value.
			return $@"(
    SELECT TII.[ItemId] AS {idColumnName}, TII.[TagId]
    FROM [TagsInItems] TII WITH (NOLOCK)
    WHERE TII.[ItemType] = {(int)itemType}
)";
		}

		private static string BuildEffectiveLogViewDisplayFieldSourceSql()
		{
			// Relies on a SQL variable @includeDeleted, so the executing batch must declare it.
			// Display field types 1, 3 and 4 are each checked against the deletion flag of their
			// linked EventDetails, SearchFields or EventComments row, unless deleted rows are
			// included.
			return @"(
    SELECT DISTINCT Candidate.[MessageViewId], Candidate.[DisplayFieldId]
    FROM [dbo].[cnfg_ufnDisplayFieldsInLogView](NULL, @includeDeleted, 1, 1, 1) Candidate
    INNER JOIN [DisplayFields] DF WITH (NOLOCK) ON DF.[DisplayFieldId] = Candidate.[DisplayFieldId]
    LEFT JOIN [EventDetails] ED WITH (NOLOCK) ON ED.[EventDetailId] = DF.[EventDetailId]
    LEFT JOIN [EventComments] EC WITH (NOLOCK) ON EC.[EventCommentId] = DF.[EventCommentId]
    LEFT JOIN [SearchFields] SF WITH (NOLOCK) ON SF.[SearchFieldId] = DF.[SearchFieldId]
    WHERE DF.[DisplayFieldType] IN (1, 3, 4)
      AND (@includeDeleted = 1 OR DF.[IsDeleted] = 0)
      AND (
            (DF.[DisplayFieldType] = 1 AND (@includeDeleted = 1 OR ED.[IsDeleted] = 0))
         OR (DF.[DisplayFieldType] = 3 AND (@includeDeleted = 1 OR SF.[IsDeleted] = 0))
         OR (DF.[DisplayFieldType] = 4 AND (@includeDeleted = 1 OR EC.[IsDeleted] = 0))
      )
)";
		}

		private static string UnwrapSqlIdentifier(string identifier)
		{
			// Trims brackets from both ends only, so "[Name]" becomes "Name".
			return identifier.Trim('[', ']');
		}

		public string VariableDeclarationForTest(ISearchMapRelationsParameters parameters)
		{
			if (parameters is null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}

			// Values already collected are copied into a new list; otherwise they are computed
			// from the parameters.
			var filterParameters = _filterParameters.Count > 0
				? [.. _filterParameters]
				: GetFilterParameters(parameters.SelectedMapTypes, parameters.FilterGroups);

			var statements = new List<string>();

			// Variables are numbered from 1 in list order, so @valueN holds the Nth collected
			// value. Single quotes are doubled, so it's becomes N'it''s'.
			for (var i = 0; i < filterParameters.Count; i++)
			{
				var variableName = $"@value{i + 1}";
				statements.Add("DECLARE " + variableName + " NVARCHAR(MAX);");
				statements.Add($"SET {variableName} = N'{EscapeSqlLiteral(filterParameters[i])}';");
			}

			// Declares the @includeDeleted variable that the display-field source SQL reads.
			statements.Add("DECLARE @includeDeleted BIT = " + (parameters.IncludeDeleted ? "1" : "0"));
			return string.Join("\n", statements);
		}

		private static string EscapeSqlLiteral(string? value)
		{
			// Null becomes an empty literal.
			return value?.Replace("'", "''") ?? string.Empty;
		}

		protected override string FormatMapifyField(string name, bool fullName = true, bool nameAs = false)
		{
			// Alias handling applies only to full names while a filter clause is being built; all
			// other calls keep the base behaviour.
			if (!fullName || string.IsNullOrWhiteSpace(_currentFilterAlias))
			{
				return base.FormatMapifyField(name, fullName, nameAs);
			}

			// Names without a custom builder get the alias in front of the base formatting.
			if (!MapifyFieldSqlNames.TryGetValue(name, out var buildExpression))
			{
				return _currentFilterAlias + "." + base.FormatMapifyField(name, fullName, nameAs);
			}

			var expression = buildExpression(this);
			// Builder results that start with "[" are column references and get the alias. Any
			// other expression is returned unchanged.
			return expression.StartsWith("[", StringComparison.Ordinal) ? _currentFilterAlias + "." + expression : expression;
		}

		/// <summary>
		/// Language-neutral SQL fragment for the row's "name" (the primary label shown to the user),
		/// per MapType.
		/// </summary>
		private static string GetNodeNameSql(MapType mapType, string alias)
		{
			// Each branch yields a text expression; map types without a case fall back to the
			// [Name] column.
			return mapType switch
			{
				MapType.Article => alias + ".[Title]",
				MapType.Expression => alias + ".[Expression]",
				MapType.LogStatusCode => "CAST(" + alias + ".[LogStatus] AS NVARCHAR(64))",
				MapType.DisplayField => BuildDisplayFieldNameSql(alias),
				MapType.MessageView => alias + ".[Title]",
				MapType.MonitorHistoryItem => BuildTimeIntervalNameSql(alias),
				MapType.ResourceOwner => BuildUserNameSql(alias),
				MapType.User => $"CONCAT({alias}.[Domain], N'\\', {alias}.[Name])",
				MapType.SnapshotItem => $"CONCAT({alias}.[Key], N' = ', {alias}.[Value])",
				_ => alias + ".[Name]"
			};
		}

		/// <summary>
		/// Language-neutral SQL fragment for the row's "description" per MapType.
		/// </summary>
		private static string GetNodeDescriptionSql(MapType mapType, string alias)
		{
			// Asset gets a NULL cast to NVARCHAR(MAX), so the description column keeps a text type
			// even though there is no value.
			return mapType switch
			{
				MapType.Article => alias + ".[Content]",
				MapType.Asset => "CAST(NULL AS NVARCHAR(MAX))",
				MapType.DisplayField => BuildDisplayFieldDescriptionSql(alias),
				MapType.MessageView => alias + ".[Content]",
				_ => alias + ".[Description]"
			};
		}

		private static string BuildDisplayFieldNameSql(string alias)
		{
			// Takes the name from the first linked table that has one, in the fixed order listed.
			// TOP (1) keeps each lookup to one value, and the result is NULL when nothing is
			// linked.
			return $@"COALESCE(
    (SELECT TOP (1) SF.[Name] FROM [SearchFields] SF WITH (NOLOCK) WHERE SF.[SearchFieldId] = {alias}.[SearchFieldId]),
    (SELECT TOP (1) ED.[Name] FROM [EventDetails] ED WITH (NOLOCK) WHERE ED.[EventDetailId] = {alias}.[EventDetailId]),
    (SELECT TOP (1) EC.[Name] FROM [EventComments] EC WITH (NOLOCK) WHERE EC.[EventCommentId] = {alias}.[EventCommentId]),
    (SELECT TOP (1) R.[Name] FROM [Repositories] R WITH (NOLOCK) WHERE R.[RepositoryId] = {alias}.[RepositoryId]),
    (SELECT TOP (1) RD.[Name] FROM [ResourceDetails] RD WITH (NOLOCK) WHERE RD.[ResourceDetailId] = {alias}.[ResourceDetailId]),
    (SELECT TOP (1) RDV.[Name] FROM [ResourceDynamicValues] RDV WITH (NOLOCK) WHERE RDV.[ResourceDynamicValueId] = {alias}.[ResourceDynamicValueId]),
    (SELECT TOP (1) MF.[Name] FROM [MapifyFields] MF WITH (NOLOCK) WHERE MF.[MapifyFieldId] = {alias}.[MapifyFieldId])
)";
		}
	}
}
