/*
 * Builds the SQL text that a relation search between map types runs on. It covers the per-type
 * base WHERE clauses for a path and derived subqueries that link message views to resources,
 * columns, tags and display fields, plus links between articles. It also builds expressions for
 * node names and descriptions and the SELECT list of an edge row. The pieces read the static
 * lookups Aliases, TableNames, ColumnNames and MapifyFieldSqlNames. FormatMapifyField depends on
 * the instance's _currentFilterAlias, and the debug declaration output depends on
 * _filterParameters. The generated SQL refers to @includeDeleted and @valueN parameters, which
 * VariableDeclarationForTest declares for running the text by hand.
 */
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Relations;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.DAL.Helpers;

public partial class RepositoryRelationsHelper : FlowSearchHelper
{
    /// <summary>
    /// Adds base clauses once per distinct map type at either end of any edge in the path. For
    /// example, the path [(MonitorViews, Resources), (Resources, LogViews)] yields the set
    /// {MonitorViews, Resources, LogViews}. Resources has no base clause, so two clauses are added.
    /// </summary>
    private static void AddPathMapTypeWhereClauses(
        List<(MapType, MapType)> path,
        List<string> @where)
    {
        // The set keeps a type that appears on several edges from being handled more than once.
        // AddMapTypeBaseWhereClause also checks for duplicates, against clauses already in the
        // list.
        HashSet<MapType> mapTypes = [];

        foreach ((MapType fromMapType, MapType toMapType) in path)
        {
            mapTypes.Add(fromMapType);
            mapTypes.Add(toMapType);
        }

        foreach (MapType mapType in mapTypes)
        {
            AddMapTypeBaseWhereClause(mapType, @where);
        }
    }

    /// <summary>
    /// Blank clauses are skipped. A clause is added only if an identical string is not already in
    /// the list, so repeated calls for the same type leave one copy.
    /// </summary>
    private static void AddMapTypeBaseWhereClause(
        MapType mapType,
        List<string> @where)
    {
        string baseWhereClause = GetMapTypeBaseWhereClause(mapType);
        if (string.IsNullOrWhiteSpace(baseWhereClause))
        {
            return;
        }

        if (!@where.Contains(baseWhereClause))
        {
            @where.Add(baseWhereClause);
        }
    }

    /// <summary>
    /// MonitorViews and LogViews are both narrowed by [MessageViewType], each with its own enum
    /// value. Categories keeps only rows whose ParentId is NULL. Any other type returns an empty
    /// string, which callers treat as no clause.
    /// </summary>
    private static string GetMapTypeBaseWhereClause(MapType mapType)
    {
        return mapType switch
        {
            MapType.MonitorViews => $"{Aliases[MapType.MonitorViews]}.[MessageViewType] = {(int)MessageViewType.MonitorView}",
            MapType.Categories => Aliases[MapType.Categories] + ".[ParentId] IS NULL",
            MapType.LogViews => $"{Aliases[MapType.LogViews]}.[MessageViewType] = {(int)MessageViewType.LogView}",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Returns a parenthesized derived table of (MessageViewId, projected value) for every resource
    /// that is effectively in a monitor view. Branches 1 and 2 include resources matched by filter
    /// rows with Exclude = 0, and branch 3 includes resources listed explicitly. Branches 4 to 6
    /// collect exclusions, which the LEFT JOIN with the IS NULL test then removes per view and
    /// resource. A NULL filter column or an empty ResourceName matches every resource. The
    /// include-deleted predicates appear only in the include branches, so an exclusion removes a
    /// resource whether or not it is deleted.
    /// </summary>
    private string BuildResourcesInMonitorViewsSourceSql(string projectedColumnName)
    {
        // The column is passed in bracketed form for the output alias but is read from R, so the
        // brackets are stripped first. For example, "[CategoryId]" becomes "CategoryId", and the
        // query reads R.[CategoryId] AS [CategoryId].
        string projectedField = UnwrapSqlIdentifier(projectedColumnName);
        // Each predicate is placed directly after the last join condition inside the ON
        // parentheses. For the SQL to parse, it has to be empty or begin with a connective such as
        // AND.
        string resourceIncludeDeletedPredicate = BuildJoinIncludeDeletedPredicate(
            TableNames[MapType.Resources],
            "R");
        string applicationIncludeDeletedPredicate = BuildJoinIncludeDeletedPredicate(
            TableNames[MapType.Applications],
            "AP");

        // In a $$ raw string, only double braces interpolate. Rows with a NULL projected value are
        // dropped, and DISTINCT collapses resources that share the same value within a view.
        return $$"""
(
    SELECT DISTINCT EffectiveResources.[MessageViewId], EffectiveResources.[ProjectedId] AS {{projectedColumnName}}
    FROM (
        SELECT IncludedResources.[MessageViewId], IncludedResources.[ResourceId], IncludedResources.[ProjectedId]
        FROM (
            ----------------------------------------------------
            -- 1) include resources from ResourcesFilteredInMonitorViews
            --    except ApplicationName
            ----------------------------------------------------
            SELECT RF.[MessageViewId], R.[ResourceId], R.[{{projectedField}}] AS [ProjectedId]
            FROM [ResourcesFilteredInMonitorViews] RF WITH (NOLOCK)
            INNER JOIN [Resources] R WITH (NOLOCK) ON (
                    (RF.[MonitorAgentId] IS NULL OR R.[SourceId] = RF.[MonitorAgentId])
                AND (RF.[CategoryId] IS NULL OR R.[CategoryId] = RF.[CategoryId])
                AND (RF.[ApplicationId] IS NULL OR R.[ApplicationId] = RF.[ApplicationId])
                AND (RF.[ResourceName] IS NULL OR RF.[ResourceName] = '' OR R.[Name] LIKE RF.[ResourceName]){{resourceIncludeDeletedPredicate}}
            )
            WHERE RF.[Exclude] = 0
              AND (RF.[ApplicationName] IS NULL OR RF.[ApplicationName] = '')

            UNION

            ----------------------------------------------------
            -- 2) include resources from ResourcesFilteredInMonitorViews
            --    only ApplicationName
            ----------------------------------------------------
            SELECT RF.[MessageViewId], R.[ResourceId], R.[{{projectedField}}] AS [ProjectedId]
            FROM [ResourcesFilteredInMonitorViews] RF WITH (NOLOCK)
            INNER JOIN [Applications] AP WITH (NOLOCK) ON (
                    AP.[Name] LIKE RF.[ApplicationName]{{applicationIncludeDeletedPredicate}}
            )
            INNER JOIN [Resources] R WITH (NOLOCK) ON (
                    (RF.[MonitorAgentId] IS NULL OR R.[SourceId] = RF.[MonitorAgentId])
                AND (RF.[CategoryId] IS NULL OR R.[CategoryId] = RF.[CategoryId])
                AND R.[ApplicationId] = AP.[ApplicationId]
                AND (RF.[ResourceName] IS NULL OR RF.[ResourceName] = '' OR R.[Name] LIKE RF.[ResourceName]){{resourceIncludeDeletedPredicate}}
            )
            WHERE RF.[Exclude] = 0
              AND RF.[ApplicationName] IS NOT NULL
              AND RF.[ApplicationName] != ''

            UNION

            ----------------------------------------------------
            -- 3) include specific resources from ResourcesInMessageViews
            ----------------------------------------------------
            SELECT RIMV.[MessageViewId], R.[ResourceId], R.[{{projectedField}}] AS [ProjectedId]
            FROM [ResourcesInMessageViews] RIMV WITH (NOLOCK)
            INNER JOIN [Resources] R WITH (NOLOCK) ON (R.[ResourceId] = RIMV.[ResourceId]{{resourceIncludeDeletedPredicate}})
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
)
""";
    }

    /// <summary>
    /// sourceColumnName is inserted as written, so callers pass a usable (for example bracketed)
    /// column name. Message views whose column is NULL produce no row.
    /// </summary>
    private static string BuildMessageViewProjectedSourceSql(
        string sourceColumnName,
        string projectedColumnName)
    {
        return $"""
(
    SELECT MV.[MessageViewId], MV.{sourceColumnName} AS {projectedColumnName}
    FROM [MessageViews] MV WITH (NOLOCK)
    WHERE MV.{sourceColumnName} IS NOT NULL
)
""";
    }

    /// <summary>
    /// Exposes each tag link of a message view as an [ArticleTagId] column, skipping NULL tags.
    /// </summary>
    private static string BuildMessageViewArticleTagSourceSql()
    {
        return """
(
    SELECT TIMV.[MessageViewId], TIMV.[TagId] AS [ArticleTagId]
    FROM [TagsInMessageViews] TIMV WITH (NOLOCK)
    WHERE TIMV.[TagId] IS NOT NULL
)
""";
    }

    private static string BuildEffectiveLogViewDisplayFieldSourceSql()
    {
        return """
(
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
)
""";
    }

    /// <summary>
    /// Trims every leading and trailing bracket: "[Name]" becomes "Name", and an unbracketed name
    /// is returned unchanged.
    /// </summary>
    private static string UnwrapSqlIdentifier(string identifier)
    {
        return identifier.Trim('[', ']');
    }

    /// <summary>
    /// Escapes a string value for an inline SQL literal.
    /// </summary>
    /// <param name="value">Value to escape.</param>
    /// <returns>Escaped SQL literal value.</returns>
    private static string EscapeSqlLiteral(string value)
    {
        // Doubles each single quote, so "it's" becomes "it''s". A null value yields an empty
        // string.
        return value?.Replace("'", "''") ?? string.Empty;
    }

    /// <summary>
    /// Base formatting is used when fullName is false or no filter alias is active. Otherwise the
    /// field is qualified with the alias. When a mapped name from MapifyFieldSqlNames starts with
    /// "[", it is treated as a column and prefixed: alias "F" with "[Title]" gives "F.[Title]". Any
    /// other mapped value, such as a COALESCE expression, is returned as is. nameAs is passed on
    /// only in the base-formatting branches.
    /// </summary>
    protected override string FormatMapifyField(string name, bool fullName = true, bool nameAs = false)
    {
        if (!fullName || string.IsNullOrWhiteSpace(_currentFilterAlias))
        {
            return base.FormatMapifyField(name, fullName, nameAs);
        }

        if (!MapifyFieldSqlNames.TryGetValue(name, out Func<RepositoryRelationsHelper, string> sqlNameFactory))
        {
            return _currentFilterAlias + "." + base.FormatMapifyField(name, fullName, nameAs);
        }

        string sqlName = sqlNameFactory(this);
        return sqlName.StartsWith("[", StringComparison.Ordinal)
            ? _currentFilterAlias + "." + sqlName
            : sqlName;
    }

    /// <summary>
    /// Unlisted types fall back to alias.[Name]. LogStatus is cast to NVARCHAR(64), so this branch
    /// also yields text.
    /// </summary>
    private static string GetNodeNameSql(MapType mapType, string alias)
    {
        return mapType switch
        {
            MapType.Categories => $"{alias}.[Title]",
            MapType.Placeholders => $"{alias}.[Title]",
            MapType.Expressions => $"{alias}.[Expression]",
            MapType.Status => $"CAST({alias}.[LogStatus] AS NVARCHAR(64))",
            MapType.DisplayFields => BuildDisplayFieldNameSql(alias),
            MapType.TimeIntervals => BuildTimeIntervalNameSql(alias),
            _ => alias + ".[Name]"
        };
    }

    /// <summary>
    /// MachineNames returns a typed NULL, so the description column still has an NVARCHAR(MAX)
    /// type.
    /// </summary>
    private static string GetNodeDescriptionSql(MapType mapType, string alias)
    {
        return mapType switch
        {
            MapType.Categories => $"{alias}.[Content]",
            MapType.MachineNames => "CAST(NULL AS NVARCHAR(MAX))",
            MapType.DisplayFields => BuildDisplayFieldDescriptionSql(alias),
            MapType.Placeholders => $"{alias}.[Content]",
            _ => alias + ".[Description]"
        };
    }

    /// <summary>
    /// Takes the first non-NULL name in a fixed order: SearchFields, EventDetails, EventComments,
    /// Repositories, ResourceDetails, ResourceDynamicValues, MapifyFields. TOP (1) keeps each
    /// subquery scalar, and the result is NULL if no source matches.
    /// </summary>
    private static string BuildDisplayFieldNameSql(string alias)
    {
        return $"""
COALESCE(
    (SELECT TOP (1) SF.[Name] FROM [SearchFields] SF WITH (NOLOCK) WHERE SF.[SearchFieldId] = {alias}.[SearchFieldId]),
    (SELECT TOP (1) ED.[Name] FROM [EventDetails] ED WITH (NOLOCK) WHERE ED.[EventDetailId] = {alias}.[EventDetailId]),
    (SELECT TOP (1) EC.[Name] FROM [EventComments] EC WITH (NOLOCK) WHERE EC.[EventCommentId] = {alias}.[EventCommentId]),
    (SELECT TOP (1) R.[Name] FROM [Repositories] R WITH (NOLOCK) WHERE R.[RepositoryId] = {alias}.[RepositoryId]),
    (SELECT TOP (1) RD.[Name] FROM [ResourceDetails] RD WITH (NOLOCK) WHERE RD.[ResourceDetailId] = {alias}.[ResourceDetailId]),
    (SELECT TOP (1) RDV.[Name] FROM [ResourceDynamicValues] RDV WITH (NOLOCK) WHERE RDV.[ResourceDynamicValueId] = {alias}.[ResourceDynamicValueId]),
    (SELECT TOP (1) MF.[Name] FROM [MapifyFields] MF WITH (NOLOCK) WHERE MF.[MapifyFieldId] = {alias}.[MapifyFieldId])
)
""";
    }

    /// <summary>
    /// Uses the same source order as the name. Each column is coalesced on its own, so a NULL
    /// description in the first matching source falls through to the next source. The name and
    /// description can then come from different tables.
    /// </summary>
    private static string BuildDisplayFieldDescriptionSql(string alias)
    {
        return $"""
COALESCE(
    (SELECT TOP (1) SF.[Description] FROM [SearchFields] SF WITH (NOLOCK) WHERE SF.[SearchFieldId] = {alias}.[SearchFieldId]),
    (SELECT TOP (1) ED.[Description] FROM [EventDetails] ED WITH (NOLOCK) WHERE ED.[EventDetailId] = {alias}.[EventDetailId]),
    (SELECT TOP (1) EC.[Description] FROM [EventComments] EC WITH (NOLOCK) WHERE EC.[EventCommentId] = {alias}.[EventCommentId]),
    (SELECT TOP (1) R.[Description] FROM [Repositories] R WITH (NOLOCK) WHERE R.[RepositoryId] = {alias}.[RepositoryId]),
    (SELECT TOP (1) RD.[Description] FROM [ResourceDetails] RD WITH (NOLOCK) WHERE RD.[ResourceDetailId] = {alias}.[ResourceDetailId]),
    (SELECT TOP (1) RDV.[Description] FROM [ResourceDynamicValues] RDV WITH (NOLOCK) WHERE RDV.[ResourceDynamicValueId] = {alias}.[ResourceDynamicValueId]),
    (SELECT TOP (1) MF.[Description] FROM [MapifyFields] MF WITH (NOLOCK) WHERE MF.[MapifyFieldId] = {alias}.[MapifyFieldId])
)
""";
    }

    /// <summary>
    /// Builds "Quantity Unit" plus an optional " - Description". For example, Quantity 5, Unit
    /// Minutes and Description "Retry window" give "5 Minutes - Retry window". A NULL or
    /// whitespace-only description adds nothing. A description longer than 64 characters is cut to
    /// 64 and followed by "...", and an unknown unit reads "Unknown".
    /// </summary>
    private static string BuildTimeIntervalNameSql(string alias)
    {
        return $"""
CONCAT(
    CAST({alias}.[Quantity] AS NVARCHAR(32)),
    N' ',
    CASE {alias}.[Unit]
        WHEN {(int)TimeIntervalUnitType.Seconds} THEN N'Seconds'
        WHEN {(int)TimeIntervalUnitType.Minutes} THEN N'Minutes'
        WHEN {(int)TimeIntervalUnitType.Hours} THEN N'Hours'
        WHEN {(int)TimeIntervalUnitType.Days} THEN N'Days'
        WHEN {(int)TimeIntervalUnitType.Weeks} THEN N'Weeks'
        WHEN {(int)TimeIntervalUnitType.Months} THEN N'Months'
        WHEN {(int)TimeIntervalUnitType.Years} THEN N'Years'
        ELSE N'Unknown'
    END,
    CASE
        WHEN NULLIF(LTRIM(RTRIM(COALESCE({alias}.[Description], N''))), N'') IS NULL THEN N''
        WHEN LEN({alias}.[Description]) > 64 THEN CONCAT(N' - ', LEFT({alias}.[Description], 64), N'...')
        ELSE CONCAT(N' - ', {alias}.[Description])
    END
)
""";
    }

    /// <summary>
    /// Produces the edge row columns Id, Type, OtherId, OtherType and RelationType. Both types and
    /// the relation are written as their integer enum values, and DISTINCT collapses repeated
    /// edges.
    /// </summary>
    private string Select(
        MapType from,
        MapType to,
        RelationType relationType)
    {
        return $"SELECT DISTINCT {Aliases[from]}.{ColumnNames[from]} AS [Id], {(int)from} AS [Type], {TargetAlias(from, to)}.{ColumnNames[to]} AS [OtherId], {(int)to} AS [OtherType], {(int)relationType} AS [RelationType]";
    }

    /// <summary>
    /// When both ends have the same type, the other end needs its own alias, or the Id and OtherId
    /// columns would read the same row.
    /// </summary>
    private static string TargetAlias(MapType from, MapType to)
    {
        return from == to ? SelfEdgeTargetAlias(to) : Aliases[to];
    }

    /// <summary>
    /// Appends "2" to the base alias, so an alias of "A" gives "A2". The query's joins have to
    /// introduce the second copy under that same name.
    /// </summary>
    private static string SelfEdgeTargetAlias(MapType mapType)
    {
        return Aliases[mapType] + "2";
    }

    /// <summary>
    /// Unions five sources of (ArticleId, OtherArticleId) pairs: snippet links, non-deleted snippet
    /// parts from parent to snippet, top-level articles to their document profile, articles to
    /// their source template, and articles to the article they were cloned from. UNION removes
    /// duplicate pairs, and the column names come from the first SELECT.
    /// </summary>
    private static string BuildArticleLinksSourceSql()
    {
        return "(" +
            "SELECT [ArticleId], [SnippetArticleId] AS [OtherArticleId] FROM [SnippetsInArticles] WITH (NOLOCK)" +
            $" UNION SELECT [ParentId], [SnippetArticleId] FROM [Articles] WITH (NOLOCK) WHERE [PartKind] = {(byte)ArticlePartKind.SnippetArticle} AND [IsDeleted] = 0 AND [SnippetArticleId] IS NOT NULL" +
            " UNION SELECT [ArticleId], [DocumentProfileId] FROM [Articles] WITH (NOLOCK) WHERE [DocumentProfileId] IS NOT NULL AND [ParentId] IS NULL" +
            " UNION SELECT [ArticleId], [SourceTemplateId] FROM [Articles] WITH (NOLOCK) WHERE [SourceTemplateId] IS NOT NULL" +
            " UNION SELECT [ArticleId], [ClonedFromArticleId] FROM [Articles] WITH (NOLOCK) WHERE [ClonedFromArticleId] IS NOT NULL" +
            ")";
    }

    /// <summary>
    /// Builds variables and variable declarations for test.
    /// </summary>
    /// <param name="parameters">The search map relations parameters.</param>
    /// <returns>string.</returns>
    /// <exception cref="System.ArgumentNullException">parameters</exception>
    public string VariableDeclarationForTest(ISearchMapRelationsParameters parameters)
    {
        if (parameters == null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        // Uses the parameters collected during the last command build when there are any.
        // Otherwise it recomputes them from the selected map types and filter groups, so the
        // output can reflect an earlier build rather than the given parameters.
        List<string> filterParameters = _filterParameters.Count > 0
            ? [.. _filterParameters]
            : GetFilterParameters(parameters.SelectedMapTypes, parameters.FilterGroups);

        List<string> variableDeclaration = [];

        for (int i = 0; i < filterParameters.Count; i++)
        {
            // Names are 1-based and follow list order, so the second value becomes @value2.
            string sqlParameterName = $"@value{i + 1}";
            variableDeclaration.Add($"DECLARE {sqlParameterName} NVARCHAR(MAX);");
            // Each value is inlined as a Unicode N'...' literal with its quotes doubled.
            variableDeclaration.Add($"SET {sqlParameterName} = N'{EscapeSqlLiteral(filterParameters[i])}';");
        }

        // @includeDeleted is always declared, because the display field subquery reads it.
        variableDeclaration.Add($"DECLARE @includeDeleted BIT = {(parameters.IncludeDeleted ? "1" : "0")}");

        // Lines are joined with "\n", with no trailing newline.
        return string.Join("\n", variableDeclaration);
    }

    /// <summary>
    /// Gets the filter parameter values generated for debug command rendering.
    /// </summary>
    /// <param name="filterGroups">Filter groups that were used to build the SQL command.</param>
    /// <returns>The filter parameter values in SQL parameter order.</returns>
    private List<string> GetDebugFilterParameters(List<FilterGroup> filterGroups)
    {
        List<string> debugFilterParameters = [];
        // Returns an empty list for null or empty groups, without validating anything.
        if (filterGroups == null || filterGroups.Count == 0)
        {
            return debugFilterParameters;
        }

        // Filter types are checked before any value is collected into the list.
        EnsureSupportedFilterTypes(filterGroups);
        CollectFilterParameters(filterGroups, debugFilterParameters);
        return debugFilterParameters;
    }
}
