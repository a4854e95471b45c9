/*
 * Turns relations between configuration item kinds into SQL Server text, using static lookup
 * tables keyed by MapType that give each kind its table, alias and key column, plus rules for
 * spotting soft-deleted rows. Select and the DBRelation constructors read Aliases, ColumnNames and
 * TableNames together, so every MapType used in a relation must have an entry in all three. Where
 * a row holds no plain name or description, the static builders give SQL expressions that work one
 * out. MapifyFieldSqlNames reads the instance fields _currentFilterMapType and _currentFilterAlias
 * when called, so those must be set before a filter name is turned into SQL. The small traversal
 * classes carry the state of a walk across relation edges: the current type, the query that yields
 * its ids, the direction lock and the step signatures already used.
 */
using Dapper;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using System.Collections.Immutable;

namespace Gallerel.Libraries.DAL.Helpers
{
    public partial class RepositoryRelationsHelper : FlowSearchHelper
    {
        /// <summary>
        /// Builds a dynamic Description SQL expression for DisplayField filters.
        /// </summary>
        private static string BuildDisplayFieldDescriptionSql(string alias)
        {
            // COALESCE returns the first non-NULL result, so the order of the seven lookups sets
            // their precedence. If a row has both a SearchFieldId and a RepositoryId, the
            // SearchFields description wins. A lookup also yields NULL when its id column is NULL,
            // when no row matches, or when the matched Description is NULL, and the search then
            // moves on to the next table. If all seven are NULL the whole expression is NULL. The
            // alias is pasted in as it is, so it must be an alias already defined in the
            // surrounding query.
            return $@"COALESCE(
    (SELECT TOP (1) SF.[Description] FROM [SearchFields] SF WITH (NOLOCK) WHERE SF.[SearchFieldId] = {alias}.[SearchFieldId]),
    (SELECT TOP (1) ED.[Description] FROM [EventDetails] ED WITH (NOLOCK) WHERE ED.[EventDetailId] = {alias}.[EventDetailId]),
    (SELECT TOP (1) EC.[Description] FROM [EventComments] EC WITH (NOLOCK) WHERE EC.[EventCommentId] = {alias}.[EventCommentId]),
    (SELECT TOP (1) R.[Description] FROM [Repositories] R WITH (NOLOCK) WHERE R.[RepositoryId] = {alias}.[RepositoryId]),
    (SELECT TOP (1) RD.[Description] FROM [ResourceDetails] RD WITH (NOLOCK) WHERE RD.[ResourceDetailId] = {alias}.[ResourceDetailId]),
    (SELECT TOP (1) RDV.[Description] FROM [ResourceDynamicValues] RDV WITH (NOLOCK) WHERE RDV.[ResourceDynamicValueId] = {alias}.[ResourceDynamicValueId]),
    (SELECT TOP (1) MF.[Description] FROM [MapifyFields] MF WITH (NOLOCK) WHERE MF.[MapifyFieldId] = {alias}.[MapifyFieldId])
)";
        }

        /// <summary>
        /// Builds a human-readable time interval name matching TimeInterval.Name.
        /// TimeInterval.Name = CONCAT(Quantity, ' ', UnitName, Description suffix).
        /// </summary>
        private static string BuildTimeIntervalNameSql(string alias)
        {
            // Worked example: Quantity 5, Unit Minutes, Description "Nightly" gives "5 Minutes -
            // Nightly". A NULL, empty or all-blank Description adds no suffix, giving "5 Minutes".
            // A description longer than 64 characters is cut to its first 64 and followed by
            // "...". Unit values not listed give "Unknown". The enum members are cast to int and
            // embedded as literals, so the CASE tracks the current TimeIntervalTypes values. In
            // SQL Server, LEN ignores trailing spaces when it checks the 64 limit.
            return $@"CONCAT(
    CAST({alias}.[Quantity] AS NVARCHAR(32)),
    N' ',
    CASE {alias}.[Unit]
        WHEN {(int)TimeUnit.Seconds} THEN N'Seconds'
        WHEN {(int)TimeUnit.Minutes} THEN N'Minutes'
        WHEN {(int)TimeUnit.Hours} THEN N'Hours'
        WHEN {(int)TimeUnit.Days} THEN N'Days'
        WHEN {(int)TimeUnit.Weeks} THEN N'Weeks'
        WHEN {(int)TimeUnit.Months} THEN N'Months'
        WHEN {(int)TimeUnit.Years} THEN N'Years'
        ELSE N'Unknown'
    END,
    CASE
        WHEN NULLIF(LTRIM(RTRIM(COALESCE({alias}.[Description], N''))), N'') IS NULL THEN N''
        WHEN LEN({alias}.[Description]) > 64 THEN CONCAT(N' - ', LEFT({alias}.[Description], 64), N'...')
        ELSE CONCAT(N' - ', {alias}.[Description])
    END
)";
        }

        /// <summary>
        /// Builds a SQL expression that formats User as Domain\Name or Name@Domain (matches User.Name computed property).
        /// </summary>
        private static string BuildUserNameSql(string alias)
        {
            return $"CASE\r\n    WHEN {alias}.[Domain] = '.' OR CHARINDEX('.', {alias}.[Domain]) = 0 THEN CONCAT({alias}.[Domain], N'\\', {alias}.[Name])\r\n    ELSE CONCAT({alias}.[Name], N'@', {alias}.[Domain])\r\nEND";
        }

        /// <summary>
        /// Every relation query yields the same five columns (Id, Type, OtherId, OtherType,
        /// RelationType), so their results can be combined row by row. Type and RelationType are
        /// enum values cast to int literals. DISTINCT removes the duplicate pairs that joins
        /// through link tables produce. For Integration to System the ids come from
        /// I.[IntegrationId] and SY.[SystemId]. A MapType missing from Aliases or ColumnNames
        /// throws KeyNotFoundException while the string is being built.
        /// </summary>
        private string Select(MapType from, MapType to, RelationType relationType)
        {
            return $"SELECT DISTINCT {Aliases[from]}.{ColumnNames[from]} AS [Id], {(int)from} AS [Type], {TargetAlias(from, to)}.{ColumnNames[to]} AS [OtherId], {(int)to} AS [OtherType], {(int)relationType} AS [RelationType]";
        }

        /// <summary>
        /// When an item links to another item of the same kind, its table is joined twice, so the
        /// target needs a second alias or the column references become ambiguous.
        /// </summary>
        private static string TargetAlias(MapType from, MapType to)
        {
            return from != to ? Aliases[to] : SelfEdgeTargetAlias(to);
        }

        /// <summary>
        /// Adds the suffix 2 to the normal alias, for example AR becomes AR2 for an
        /// Article-to-Article edge. The join that defines this alias must use the same text.
        /// </summary>
        private static string SelfEdgeTargetAlias(MapType mapType)
        {
            return $"{Aliases[mapType]}2";
        }

        /// <summary>
        /// Returns a derived table of (ArticleId, OtherArticleId) pairs that gathers every kind of
        /// article-to-article link into one source. It is wrapped in parentheses so it can stand
        /// wherever a table name is expected.
        /// </summary>
        private static string BuildArticleLinksSourceSql()
        {
            // The column names come from the first SELECT, and the later branches line up by
            // position. UNION rather than UNION ALL drops pairs found by more than one branch.
            // Only the second branch filters on IsDeleted and PartKind, where it takes rows whose
            // PartKind is 1 and links their parent to the snippet. The document-profile branch
            // only covers top-level articles, those with a NULL ParentId.
            return "(SELECT [ArticleId], [SnippetArticleId] AS [OtherArticleId] FROM [SnippetsInArticles] WITH (NOLOCK)"
                + " UNION SELECT [ParentId], [SnippetArticleId] FROM [Articles] WITH (NOLOCK) WHERE [PartKind] = 1 AND [IsDeleted] = 0 AND [SnippetArticleId] IS NOT NULL"
                + " UNION SELECT [ArticleId], [DocumentProfileId] FROM [Articles] WITH (NOLOCK) WHERE [DocumentProfileId] IS NOT NULL AND [ParentId] IS NULL"
                + " UNION SELECT [ArticleId], [SourceTemplateId] FROM [Articles] WITH (NOLOCK) WHERE [SourceTemplateId] IS NOT NULL"
                + " UNION SELECT [ArticleId], [ClonedFromArticleId] FROM [Articles] WITH (NOLOCK) WHERE [ClonedFromArticleId] IS NOT NULL)";
        }

        /// <summary>
        /// Maps known MapifyField filter names to the current query's native SQL expression.
        /// </summary>
        private static readonly Dictionary<string, Func<RepositoryRelationsHelper, string?>> MapifyFieldSqlNames = new(StringComparer.Ordinal)
        {
            // Logical base columns are exposed through dynamic expressions so every map type can participate generically.
            ["Name"] = helper => helper._currentFilterMapType.HasValue
                ? GetNodeNameSql(helper._currentFilterMapType.Value, helper._currentFilterAlias)
                : "[Name]",
            ["Description"] = helper => helper._currentFilterMapType.HasValue
                ? GetNodeDescriptionSql(helper._currentFilterMapType.Value, helper._currentFilterAlias)
                : "[Description]",
            ["Type"] = helper => helper._currentFilterMapType.HasValue ? ((int)helper._currentFilterMapType.Value).ToString() : "[Type]",
            ["CreatedBy"] = _ => "[CreatedBy]",
            ["Created"] = _ => "[Created]"
        };

        /// <summary>
        /// Only the kinds listed here can carry tags. Tag, TransportContract, User and the other
        /// missing kinds throw KeyNotFoundException with the indexer and return false with
        /// TryGetValue. Some ConfigItemTypes names differ from the MapType names, for example BPM
        /// maps to ProcessFlow and LogAgentSource maps to LogAgent.
        /// </summary>
        private static readonly Dictionary<MapType, ConfigItemTypes> TaggableItemTypes = new()
    {
        // MapType -> ConfigItemTypes on which Tags can be applied
        { MapType.Integration, ConfigItemTypes.Integration },
        { MapType.System, ConfigItemTypes.System },
        { MapType.Service, ConfigItemTypes.Service },
        { MapType.Contract, ConfigItemTypes.Contract },
        { MapType.MessageType, ConfigItemTypes.MessageType },
        { MapType.EndPoint, ConfigItemTypes.EndPoint },
        { MapType.BPM, ConfigItemTypes.BPM },
        { MapType.Domain, ConfigItemTypes.Domain },
        { MapType.CustomMetaData, ConfigItemTypes.CustomMetaData },
        { MapType.Article, ConfigItemTypes.Article },
        { MapType.C4DiagramSet, ConfigItemTypes.C4DiagramSet },
        { MapType.C4Diagram, ConfigItemTypes.C4Diagram },
        { MapType.SharedAsset, ConfigItemTypes.ImageAsset },
        { MapType.File, ConfigItemTypes.FileAsset },
        { MapType.Resource, ConfigItemTypes.Resource },
        { MapType.MessageView, ConfigItemTypes.MonitorView },
        { MapType.Source, ConfigItemTypes.MonitorAgent },
        { MapType.LogMessageView, ConfigItemTypes.LogView },
        { MapType.LogAgentSource, ConfigItemTypes.LogAgent },
        { MapType.SearchField, ConfigItemTypes.SearchField },
    };

        // MapType -> Alias
        static Dictionary<MapType, string> Aliases = new()
    {
        { MapType.Integration, "I" },
        { MapType.System, "SY" },
        { MapType.Service, "S" },
        { MapType.Contract, "C" },
        { MapType.TransportContract, "TC" },
        { MapType.MessageType, "MT" },
        { MapType.EndPoint, "EP" },
        { MapType.CustomMetaData, "CMD" },
        { MapType.Article, "AR" },
        { MapType.Tag, "TG" },
        { MapType.C4ComponentType, "CT4" },
        { MapType.C4DiagramSet, "C4DS" },
        { MapType.C4Diagram, "C4D" },
        { MapType.SharedAsset, "IMG" },
        { MapType.File, "FIL" },
        { MapType.Resource, "R" },
        { MapType.BPM, "B" },
        { MapType.Domain, "D" },
        { MapType.MessageView, "MV" },
        { MapType.Source, "MA" },
        { MapType.Application, "A" },
        { MapType.Category, "CA" },
        { MapType.Alarm, "AL" },
        { MapType.LogMessageView, "LV" },
        { MapType.LogAgentSource, "LA" },
        { MapType.SearchField, "SF" },
        { MapType.SearchFieldExpression, "SFE" },
        { MapType.LogStatusCode, "LSC" },
        { MapType.DisplayFieldConfiguration, "DFC" },
        { MapType.DisplayField, "DF" },
        { MapType.Stylesheet, "SS" },
        { MapType.Role, "RO" },
        { MapType.UserNotification, "UN" },
        { MapType.TimeIntervalConfig, "TIC" },
        { MapType.TimeInterval, "TI" },
        { MapType.User, "USR" },
        { MapType.ActiveDirectoryGroup, "ADG" },
        { MapType.Policy, "PO" },
        { MapType.Claim, "CL" },
    };

        /// <summary>
        /// Holds the bracketed key column for each kind, and its keys must match Aliases and
        /// TableNames for Select and DBRelation to work. File and SharedAsset share
        /// [SharedAssetId], and LogMessageView and MessageView share [MessageViewId]. Each pair
        /// points at one table and is told apart only by its alias.
        /// </summary>
        static Dictionary<MapType, string> ColumnNames = new()
    {
        { MapType.Integration, "[IntegrationId]" },
        { MapType.System, "[SystemId]" },
        { MapType.Service, "[ServiceId]" },
        { MapType.Contract, "[ContractId]" },
        { MapType.TransportContract, "[TransportContractId]" },
        { MapType.MessageType, "[MessageTypeId]" },
        { MapType.EndPoint, "[EndPointId]" },
        { MapType.CustomMetaData, "[CustomMetaDataId]" },
        { MapType.Article, "[ArticleId]" },
        { MapType.Tag, "[TagId]" },
        { MapType.C4ComponentType, "[C4ComponentTypeId]" },
        { MapType.C4DiagramSet, "[C4DiagramSetId]" },
        { MapType.C4Diagram, "[C4DiagramId]" },
        { MapType.SharedAsset, "[SharedAssetId]" },
        { MapType.File, "[SharedAssetId]" },
        { MapType.Resource, "[ResourceId]" },
        { MapType.BPM, "[BPMId]" },
        { MapType.Domain, "[DomainId]" },
        { MapType.MessageView, "[MessageViewId]" },
        { MapType.Source, "[SourceId]" },
        { MapType.Application, "[ApplicationId]" },
        { MapType.Category, "[CategoryId]" },
        { MapType.Alarm, "[AlarmId]" },
        { MapType.LogMessageView, "[MessageViewId]" },
        { MapType.LogAgentSource, "[LogAgentSourceId]" },
        { MapType.SearchField, "[SearchFieldId]" },
        { MapType.SearchFieldExpression, "[SearchFieldExpressionId]" },
        { MapType.LogStatusCode, "[LogStatusCodeId]" },
        { MapType.DisplayFieldConfiguration, "[DisplayFieldConfigurationId]" },
        { MapType.DisplayField, "[DisplayFieldId]" },
        { MapType.Stylesheet, "[StylesheetId]" },
        { MapType.Role, "[RoleId]" },
        { MapType.UserNotification, "[UserNotificationId]" },
        { MapType.TimeIntervalConfig, "[TimeIntervalConfigId]" },
        { MapType.TimeInterval, "[TimeIntervalId]" },
        { MapType.User, "[UserId]" },
        { MapType.ActiveDirectoryGroup, "[ActiveDirectoryGroupId]" },
        { MapType.Policy, "[PolicyId]" },
        { MapType.Claim, "[ClaimId]" },
    };

        /// <summary>
        /// These strings also serve as keys in HasIsDeletedColumn and
        /// NonStandardNotDeletedPredicates, so they must match those keys character for character,
        /// brackets included. Two MapTypes that share a table resolve to the same key there.
        /// </summary>
        static Dictionary<MapType, string> TableNames = new()
    {
        { MapType.Integration, "[Integrations]" },
        { MapType.System, "[Systems]" },
        { MapType.Service, "[Services]" },
        { MapType.Contract, "[Contracts]" },
        { MapType.TransportContract, "[TransportContracts]" },
        { MapType.MessageType, "[MessageTypes]" },
        { MapType.EndPoint, "[EndPoints]" },
        { MapType.CustomMetaData, "[CustomMetaDatas]" },
        { MapType.Article, "[Articles]" },
        { MapType.Tag, "[Tags]" },
        { MapType.C4ComponentType, "[C4ComponentTypes]" },
        { MapType.C4DiagramSet, "[C4DiagramSets]" },
        { MapType.C4Diagram, "[C4Diagrams]" },
        { MapType.SharedAsset, "[SharedAssets]" },
        { MapType.File, "[SharedAssets]" },
        { MapType.Resource, "[Resources]" },
        { MapType.BPM, "[BPMs]" },
        { MapType.Domain, "[Domains]" },
        { MapType.MessageView, "[MessageViews]" },
        { MapType.Source, "[Sources]" },
        { MapType.Application, "[Applications]" },
        { MapType.Category, "[Categories]" },
        { MapType.Alarm, "[Alarms]" },
        { MapType.LogMessageView, "[MessageViews]" },
        { MapType.LogAgentSource, "[LogAgentSources]" },
        { MapType.SearchField, "[SearchFields]" },
        { MapType.SearchFieldExpression, "[SearchFieldExpressions]" },
        { MapType.LogStatusCode, "[LogStatusCodes]" },
        { MapType.DisplayFieldConfiguration, "[DisplayFieldConfigurations]" },
        { MapType.DisplayField, "[DisplayFields]" },
        { MapType.Stylesheet, "[Stylesheets]" },
        { MapType.Role, "[Roles]" },
        { MapType.UserNotification, "[UserNotifications]" },
        { MapType.TimeIntervalConfig, "[TimeIntervalConfigs]" },
        { MapType.TimeInterval, "[TimeIntervals]" },
        { MapType.User, "[Users]" },
        { MapType.ActiveDirectoryGroup, "[ActiveDirectoryGroups]" },
        { MapType.Policy, "[Policies]" },
        { MapType.Claim, "[Claims]" },
    };

        /// <summary>
        /// This dictionary is keyed by table SQL text, not MapType, so the one [SharedAssets] entry
        /// covers File too, and [MessageViews] covers LogMessageView. Static field initializers run
        /// in the order they appear in the source, so this table must stay below TableNames, or the
        /// type initializer fails on a null dictionary. The subquery key exposes top-level articles
        /// with [ArticleId] repeated as [OtherArticleId] and keeps [IsDeleted], so the soft-delete
        /// test still applies to it. A lookup only matches when the text given is identical to this
        /// string. Tables with no entry here, such as [C4Diagrams] or [TransportContracts], do not
        /// match.
        /// </summary>
        static Dictionary<string, bool> HasIsDeletedColumn = new()
    {
        { TableNames[MapType.Integration], true },
        { TableNames[MapType.System], true },
        { TableNames[MapType.Service], true },
        { TableNames[MapType.Contract], true},
        { TableNames[MapType.MessageType], true },
        { TableNames[MapType.EndPoint], true },
        { TableNames[MapType.CustomMetaData], true },
        { TableNames[MapType.Article], true },
        { TableNames[MapType.Tag], true },
        { TableNames[MapType.SharedAsset], true },
        { TableNames[MapType.Resource], true },
        { TableNames[MapType.BPM], true },
        { TableNames[MapType.Domain], true},
        { TableNames[MapType.MessageView], true},
        { TableNames[MapType.Source], true},
        { TableNames[MapType.Application], true},
        { TableNames[MapType.Category], true},
        { TableNames[MapType.Alarm], true},
        { TableNames[MapType.LogAgentSource], true },
        { TableNames[MapType.SearchField], true },
        { TableNames[MapType.LogStatusCode], true },
        { TableNames[MapType.DisplayFieldConfiguration], true },
        { TableNames[MapType.DisplayField], true },
        { TableNames[MapType.Stylesheet], true },
        { TableNames[MapType.Role], true },
        { TableNames[MapType.TimeIntervalConfig], true },
        { TableNames[MapType.TimeInterval], true },
        { TableNames[MapType.User], true },
        { TableNames[MapType.ActiveDirectoryGroup], true },
        { TableNames[MapType.Policy], true },
        { TableNames[MapType.Claim], true },
        { TableNames[MapType.UserNotification], true },
        // Logical base tables
        { "(SELECT [ArticleId], [ArticleId] AS [OtherArticleId], [IsDeleted] FROM [Articles] WITH (NOLOCK) WHERE [ParentId] IS NULL)", true },
    };

        /// <summary>
        /// The value is a complete predicate, with C4DiagramState.Deleted embedded as an int
        /// literal. Like HasIsDeletedColumn, it relies on TableNames being initialized first and is
        /// looked up by exact table text.
        /// </summary>
        private static readonly Dictionary<string, string> NonStandardNotDeletedPredicates = new()
        {
            // C4Diagram lifecycle is expressed by its DiagramState column, not IsDeleted.
            { TableNames[MapType.C4Diagram], $"[DiagramState] <> {(int)C4DiagramState.Deleted}" }
        };

        // Tables that expose a `ComponentType` column worth rendering as the related
        // entity's glyph (Service / System / Integration / Contract / MessageType /
        // Domain / EndPoint). Any other table would be a wasted column — we add it
        // surgically rather than including `ComponentType` in the SELECT for every
        // outbound relation.
        private static readonly HashSet<MapType> HasComponentTypeColumn = new()
        {
            MapType.Integration,
            MapType.System,
            MapType.Service,
            MapType.Contract,
            MapType.MessageType,
            MapType.EndPoint,
            MapType.Domain,
        };

        /// <summary>
        /// Kept apart from HasComponentTypeColumn. C4ComponentType is listed only here and has no
        /// entry in that set.
        /// </summary>
        private static readonly HashSet<MapType> HasComponentTypeIcon = new()
        {
            MapType.C4ComponentType,
        };

        /// <summary>
        /// Describes one side of a join: the table or derived-table text, the alias it takes, the
        /// column used to match, and whether the table is read without locks. The fields are public
        /// and can be changed after construction.
        /// </summary>
        private class DBRelation
        {
            public string TableName;
            public string Alias;
            public string ColumnName;
            public bool UseNoLock;

            /// <summary>
            /// Takes free-form text, so TableName can be a parenthesized subquery such as the
            /// article link source. Table reads default to no-lock unless false is passed here,
            /// which the other two constructors never allow.
            /// </summary>
            public DBRelation(string table, string alias, string joinColumn, bool useNoLock = true)
            {
                this.TableName = table;
                this.Alias = alias;
                this.ColumnName = joinColumn;
                this.UseNoLock = useNoLock;
            }

            /// <summary>
            /// Reads all three MapType dictionaries, so an unmapped kind throws
            /// KeyNotFoundException here.
            /// </summary>
            public DBRelation(MapType self)
            {
                this.TableName = TableNames[self];
                this.Alias = Aliases[self];
                this.ColumnName = ColumnNames[self];
                this.UseNoLock = true;
            }

            /// <summary>
            /// Keeps the table and alias of the given kind but matches on a different column, such
            /// as a foreign key, in place of its own key.
            /// </summary>
            public DBRelation(MapType type, string foreignKeyName)
            {
                this.TableName = TableNames[type];
                this.Alias = Aliases[type];
                this.ColumnName = foreignKeyName;
                this.UseNoLock = true;
            }
        }

        // class for inner join on matching type column in Id table and table in the list[1..N] defined by list of DBRelation
        private class DBRelationList : DBRelation
        {

            /// <summary>
            /// The tables joined to this one through its matching column, listed in join order. The
            /// list is stored as passed in.
            /// </summary>
            public List<DBRelation> Relations;

            /// <summary>
            /// Always passes true for no-lock. The parameter spelling alaias is used as it stands.
            /// </summary>
            public DBRelationList(string tableName, string alaias, string columnName, List<DBRelation> relations)
                : base(tableName, alaias, columnName, true)
            {
                this.Relations = relations;
            }
            /// <summary>
            /// Takes table, alias and key column from the MapType lookups, then attaches the
            /// related tables.
            /// </summary>
            public DBRelationList(MapType self, List<DBRelation> relation) : base(self)
            {
                this.Relations = relation;
            }
        }

        /// <summary>
        /// One candidate step from the current kind. Edge keeps the relation as declared as a
        /// (from, to) pair, NextType is the kind reached, and Direction records which way the edge
        /// is walked.
        /// </summary>
        private sealed class TraversalNeighbor
        {
            public TraversalNeighbor(
                MapType nextType,
                (MapType from, MapType to) edge,
                TraversalDirection direction)
            {
                this.NextType = nextType;
                this.Edge = edge;
                this.Direction = direction;
            }

            public MapType NextType { get; }

            public (MapType from, MapType to) Edge { get; }

            public TraversalDirection Direction { get; }
        }

        /// <summary>
        /// The state at one point of the walk. CurrentQuery is the SQL that yields the ids of
        /// CurrentType reached so far. UsedStepSignatures is immutable, so when one state branches
        /// into several, each branch can add its own step without changing the set seen by its
        /// siblings.
        /// </summary>
        private sealed class TraversalFrontierState
        {
            public TraversalFrontierState(
                MapType currentType,
                string currentQuery,
                TraversalDirection directionLock,
                ImmutableHashSet<string> usedStepSignatures)
            {
                this.CurrentType = currentType;
                this.CurrentQuery = currentQuery;
                this.DirectionLock = directionLock;
                this.UsedStepSignatures = usedStepSignatures;
            }

            public MapType CurrentType { get; }

            public string CurrentQuery { get; }

            public TraversalDirection DirectionLock { get; }

            public ImmutableHashSet<string> UsedStepSignatures { get; }
        }

        /// <summary>
        /// The outcome of following one path: the kind reached, the ordered list of edges taken,
        /// and the lock and signatures carried on to later steps. Path is a plain List held by
        /// reference, so a list shared between transitions shows changes to all of them.
        /// </summary>
        private sealed class ExpansionTransition
        {
            public ExpansionTransition(
                MapType toType,
                List<(MapType from, MapType to)> path,
                TraversalDirection directionLock,
                ImmutableHashSet<string> usedStepSignatures)
            {
                this.ToType = toType;
                this.Path = path;
                this.DirectionLock = directionLock;
                this.UsedStepSignatures = usedStepSignatures;
            }

            public MapType ToType { get; }

            public List<(MapType from, MapType to)> Path { get; }

            public TraversalDirection DirectionLock { get; }

            public ImmutableHashSet<string> UsedStepSignatures { get; }
        }

        /// <summary>
        /// The result of expanding relations. ExpandedIdQueries gives each reached kind the SQL
        /// that yields its ids. EffectiveRelations pairs each resulting (from, to) relation with
        /// the edge path that produced it.
        /// </summary>
        private sealed class RelatedExpansionPlan
        {
            public RelatedExpansionPlan(
                Dictionary<MapType, string> expandedIdQueries,
                List<(MapType from, MapType to, List<(MapType from, MapType to)> path)> effectiveRelations)
            {
                this.ExpandedIdQueries = expandedIdQueries;
                this.EffectiveRelations = effectiveRelations;
            }

            public Dictionary<MapType, string> ExpandedIdQueries { get; }

            public List<(MapType from, MapType to, List<(MapType from, MapType to)> path)> EffectiveRelations { get; }
        }

        /// <summary>
        /// Inverse search positive/negative operator map.
        /// </summary>
        private static readonly Dictionary<string, string> PositiveOperatorNames = new(StringComparer.Ordinal)
        {
            ["<>"] = "=",
            ["Does not contain"] = "Contains",
            ["Does not start with"] = "Starts with",
            ["Does not end with"] = "Ends with",
            ["Not In"] = "In"
        };
    }
}
