/*
 * Maps each MapType to its SQL table, alias and id column, and builds SQL text from these maps.
 * The three MapType dictionaries feed the DBRelation constructors, the soft-delete lookup and
 * GetAdmininistrationWorkTableDDLs. For each selected type, that method yields a SELECT that joins
 * the type's table to the paged-node table on type and id, ordered by depth, name and id.
 * MapifyFieldSqlNames turns a filter field name into SQL text from the helper's current filter
 * type and alias. The traversal classes and enum are get-only data holders for stepping between
 * types along (A, B) edges.
 */
namespace Gallerel.Libraries.DAL.Helpers
{
	using System;
	using System.Collections.Generic;

	using Gallerel.Libraries.Model.Config.Types;

	public partial class RepositoryRelationsHelper : Log.Helpers.FlowSearchHelper
	{
		/// <summary>
		/// Keys match ordinally, so 'name' finds no entry. Each value is a lambda run at lookup
		/// time, so it reads the helper's filter type and alias as they are then, not when the
		/// dictionary was built. With no filter type set, every field falls back to its bracketed
		/// column name. 'Type' becomes the enum's integer literal when a filter type is set, so a
		/// condition on it compares against a constant. 'CreatedBy' and 'Created' ignore the helper
		/// entirely.
		/// </summary>
		private static readonly Dictionary<string, Func<RepositoryRelationsHelper, string>> MapifyFieldSqlNames =
			new(StringComparer.Ordinal)
			{
				// 'Name' resolves to the node's per-type SQL name when a filter type is set.
				["Name"] = (helper) => helper._currentFilterMapType.HasValue ? GetNodeNameSql(helper._currentFilterMapType.Value, helper._currentFilterAlias) : "[Name]",

				// 'Description' resolves to the node's per-type Description SQL when a filter type is set.
				["Description"] = (helper) => helper._currentFilterMapType.HasValue ? GetNodeDescriptionSql(helper._currentFilterMapType.Value, helper._currentFilterAlias) : "[Description]",

				["Type"] = (helper) => helper._currentFilterMapType.HasValue ? ((int)helper._currentFilterMapType.Value).ToString() : "[Type]",

				["CreatedBy"] = (_) => "[CreatedBy]",
				["Created"] = (_) => "[Created]"
			};

		/// <summary>
		/// One table in a join: its name, its alias, the column to join on, and whether to read it
		/// WITH (NOLOCK). UseNoLock is true unless the four-argument constructor is passed false.
		/// </summary>
		private class DBRelation
		{
			public string TableName;
			public string Alias;
			public string ColumnName;
			public bool UseNoLock;

			public DBRelation(string tableName, string alias, string columnName, bool useNoLock = true)
			{
				TableName = tableName;
				Alias = alias;
				ColumnName = columnName;
				UseNoLock = useNoLock;
			}

			/// <summary>
			/// Fills all three names from the static maps, so a MapType missing from TableNames,
			/// Aliases or ColumnNames throws KeyNotFoundException here.
			/// </summary>
			public DBRelation(MapType self)
			{
				TableName = RepositoryRelationsHelper.TableNames[self];
				Alias = RepositoryRelationsHelper.Aliases[self];
				ColumnName = RepositoryRelationsHelper.ColumnNames[self];
				UseNoLock = true;
			}

			/// <summary>
			/// Takes the type's table and alias but joins on the given column instead of the type's
			/// id column.
			/// </summary>
			public DBRelation(MapType self, string columnName)
			{
				TableName = RepositoryRelationsHelper.TableNames[self];
				Alias = RepositoryRelationsHelper.Aliases[self];
				ColumnName = columnName;
				UseNoLock = true;
			}
		}

		/// <summary>
		/// A relation with further relations beneath it. The list is stored by reference, so later
		/// changes made by the caller show through.
		/// </summary>
		private class DBRelationList : DBRelation
		{
			public List<DBRelation> Relations;

			/// <summary>
			/// Always reads WITH (NOLOCK), since the base constructor's default is taken.
			/// </summary>
			public DBRelationList(string tableName, string alaias, string columnName, List<DBRelation> relations) : base(tableName, alaias, columnName)
			{
				Relations = relations;
			}

			public DBRelationList(MapType self, List<DBRelation> relations) : base(self)
			{
				Relations = relations;
			}
		}

		/// <summary>
		/// One type reachable from the current one: the type reached, the (A, B) edge used, and the
		/// direction in which it was crossed.
		/// </summary>
		private sealed class TraversalNeighbor
		{
			public TraversalNeighbor(MapType nextType, (MapType A, MapType B) edge, TraversalDirection direction)
			{
				NextType = nextType;
				Edge = edge;
				Direction = direction;
			}

			public MapType NextType { get; }

			public (MapType A, MapType B) Edge { get; }

			public TraversalDirection Direction { get; }
		}

		/// <summary>
		/// Snapshot of one open traversal branch: the type it stands on, the query text built so
		/// far, the direction it is locked to, and the step signatures it has already used.
		/// </summary>
		private sealed class TraversalFrontierState
		{
			public TraversalFrontierState(MapType currentType, string currentQuery, TraversalDirection directionLock, System.Collections.Immutable.ImmutableHashSet<string> usedStepSignatures)
			{
				CurrentType = currentType;
				CurrentQuery = currentQuery;
				DirectionLock = directionLock;
				UsedStepSignatures = usedStepSignatures;
			}

			public MapType CurrentType { get; }

			public string CurrentQuery { get; }

			public TraversalDirection DirectionLock { get; }

			/// <summary>
			/// Being immutable, this set can be shared by several successor states. Adding a
			/// signature produces a new set and leaves this state's set unchanged.
			/// </summary>
			public System.Collections.Immutable.ImmutableHashSet<string> UsedStepSignatures { get; }
		}

		/// <summary>
		/// Result of expanding toward one type: the target, the (A, B) edges walked, and the
		/// direction lock and used signatures carried forward. Path is a mutable List held by
		/// reference.
		/// </summary>
		private sealed class ExpansionTransition
		{
			public ExpansionTransition(
				MapType toType,
				List<(MapType A, MapType B)> path,
				TraversalDirection directionLock,
				System.Collections.Immutable.ImmutableHashSet<string> usedStepSignatures)
			{
				ToType = toType;
				Path = path;
				DirectionLock = directionLock;
				UsedStepSignatures = usedStepSignatures;
			}

			public MapType ToType { get; }

			public List<(MapType A, MapType B)> Path { get; }

			public TraversalDirection DirectionLock { get; }

			public System.Collections.Immutable.ImmutableHashSet<string> UsedStepSignatures { get; }
		}

		/// <summary>
		/// Pairs an id query for each expanded type with the relations that apply. Each relation is
		/// given as a source type, a target type and an edge path.
		/// </summary>
		private sealed class RelatedExpansionPlan
		{
			public RelatedExpansionPlan(
				Dictionary<MapType, string> expandedIdQueries,
				List<(MapType SourceType, MapType TargetType, List<(MapType A, MapType B)> Path)> effectiveRelations)
			{
				ExpandedIdQueries = expandedIdQueries;
				EffectiveRelations = effectiveRelations;
			}

			public Dictionary<MapType, string> ExpandedIdQueries { get; }

			public List<(MapType SourceType, MapType TargetType, List<(MapType A, MapType B)> Path)> EffectiveRelations { get; }
		}

		/// <summary>
		/// None is the first member, so it is the enum's default value (0).
		/// </summary>
		enum TraversalDirection
		{
			None,
			Forward,
			Backward
		}

		/// <summary>
		/// Short SQL alias per type. The DDL builder appends 'CT' to an alias to name the joined
		/// component-type row, so 'SY' becomes 'SYCT'.
		/// </summary>
		private static Dictionary<MapType, string> Aliases = new Dictionary<MapType, string>()
		{
			{ MapType.Integration, "I"},
			{ MapType.System, "SY"},
			{ MapType.Service, "S"},
			{ MapType.Contract, "C"},
			{ MapType.TransportContract, "TC"},
			{ MapType.MessageType, "MT"},
			{ MapType.EndPoint, "EP"},
			{ MapType.CustomMetaData, "CMD"},
			{ MapType.Article, "AR"},
			{ MapType.ArticleTag, "AT"},
			{ MapType.ComponentType, "CT4"},
			{ MapType.Diagram4SetType, "C4DS"},
			{ MapType.Diagram4Type, "C4D"},
			{ MapType.Resource, "R"},
			{ MapType.BPM, "B"},
			{ MapType.Domain, "D"},
			{ MapType.MessageView, "MV"},
			{ MapType.Source, "MA"},
			{ MapType.Application, "A"},
			{ MapType.Category, "CA"},
			{ MapType.Alarm, "AL"},
			{ MapType.LogMessageView, "LV"},
			{ MapType.LogAgentValueView, "LA"},
			{ MapType.SearchField, "SF"},
			{ MapType.SearchFieldExpression, "SFE" },
			{ MapType.LogStatusCode, "LSC" },
			{ MapType.DisplayFieldConfiguration, "DFC" },
			{ MapType.DisplayField, "DF" },
			{ MapType.Stylesheet, "SS" },
			{ MapType.Role, "RO" },
			{ MapType.UserNotification, "UN" },
			{ MapType.TimeIntervalConfig, "TIC" },
			{ MapType.TimeInterval, "TI" }
		};

		/// <summary>
		/// Bracketed id column per type. MessageView and LogMessageView share '[MessageViewId]' and
		/// also share the '[MessageViews]' table.
		/// </summary>
		private static Dictionary<MapType, string> ColumnNames = new Dictionary<MapType, string>()
		{
			{ MapType.Integration, "[IntegrationId]"},
			{ MapType.System, "[SystemId]"},
			{ MapType.Service, "[ServiceId]"},
			{ MapType.Contract, "[ContractId]"},
			{ MapType.TransportContract, "[TransportContractId]"},
			{ MapType.MessageType, "[MessageTypeId]"},
			{ MapType.EndPoint, "[EndPointId]"},
			{ MapType.CustomMetaData, "[CustomMetaDataId]"},
			{ MapType.Article, "[ArticleId]"},
			{ MapType.ArticleTag, "[ArticleTagId]"},
			{ MapType.ComponentType, "[C4ComponentTypeId]"},
			{ MapType.Diagram4SetType, "[C4DiagramSetId]"},
			{ MapType.Diagram4Type, "[C4DiagramId]"},
			{ MapType.Resource, "[ResourceId]"},
			{ MapType.BPM, "[BPMId]"},
			{ MapType.Domain, "[DomainId]"},
			{ MapType.MessageView, "[MessageViewId]"},
			{ MapType.Source, "[SourceId]"},
			{ MapType.Application, "[ApplicationId]"},
			{ MapType.Category, "[CategoryId]"},
			{ MapType.Alarm, "[AlarmId]"},
			{ MapType.LogMessageView, "[MessageViewId]"},
			{ MapType.LogAgentValueView, "[LogAgentSourceId]"},
			{ MapType.SearchField, "[SearchFieldId]"},
			{ MapType.SearchFieldExpression, "[SearchFieldExpressionId]" },
			{ MapType.LogStatusCode, "[LogStatusCodeId]" },
			{ MapType.DisplayFieldConfiguration, "[DisplayFieldConfigurationId]" },
			{ MapType.DisplayField, "[DisplayFieldId]" },
			{ MapType.Stylesheet, "[StylesheetId]" },
			{ MapType.Role, "[RoleId]" },
			{ MapType.UserNotification, "[UserNotificationId]" },
			{ MapType.TimeIntervalConfig, "[TimeIntervalConfigId]" },
			{ MapType.TimeInterval, "[TimeIntervalId]" }
		};

		/// <summary>
		/// HasIsDeletedColumn and NonStandardNotDeletedPredicates index into this map in their
		/// initializers. Static initializers in one file run in textual order, so this map must
		/// stay above them; below them it would still be null when they run.
		/// </summary>
		private static Dictionary<MapType, string> TableNames = new Dictionary<MapType, string>()
		{
			{ MapType.Integration, "[Integrations]"},
			{ MapType.System, "[Systems]"},
			{ MapType.Service, "[Services]"},
			{ MapType.Contract, "[Contracts]"},
			{ MapType.TransportContract, "[TransportContracts]"},
			{ MapType.MessageType, "[MessageTypes]"},
			{ MapType.EndPoint, "[EndPoints]"},
			{ MapType.CustomMetaData, "[CustomMetaDatas]"},
			{ MapType.Article, "[Articles]"},
			{ MapType.ArticleTag, "[ArticleTags]"},
			{ MapType.ComponentType, "[C4ComponentTypes]"},
			{ MapType.Diagram4SetType, "[C4DiagramSets]"},
			{ MapType.Diagram4Type, "[C4Diagrams]"},
			{ MapType.Resource, "[Resources]"},
			{ MapType.BPM, "[BPMs]"},
			{ MapType.Domain, "[Domains]"},
			{ MapType.MessageView, "[MessageViews]"},
			{ MapType.Source, "[Sources]"},
			{ MapType.Application, "[Applications]"},
			{ MapType.Category, "[Categories]"},
			{ MapType.Alarm, "[Alarms]"},
			{ MapType.LogMessageView, "[MessageViews]"},
			{ MapType.LogAgentValueView, "[LogAgentSources]"},
			{ MapType.SearchField, "[SearchFields]"},
			{ MapType.SearchFieldExpression, "[SearchFieldExpressions]" },
			{ MapType.LogStatusCode, "[LogStatusCodes]" },
			{ MapType.DisplayFieldConfiguration, "[DisplayFieldConfigurations]" },
			{ MapType.DisplayField, "[DisplayFields]" },
			{ MapType.Stylesheet, "[Stylesheets]" },
			{ MapType.Role, "[Roles]" },
			{ MapType.UserNotification, "[UserNotifications]" },
			{ MapType.TimeIntervalConfig, "[TimeIntervalConfigs]" },
			{ MapType.TimeInterval, "[TimeIntervals]" }
		};

		/// <summary>
		/// Keyed by table text, not by MapType, so a type counts as having the column when its
		/// table is listed. LogMessageView matches through the shared '[MessageViews]' key. The DDL
		/// builder checks only membership, not the bool. A second entry for a table already
		/// present, such as TableNames[MapType.LogMessageView], would throw a duplicate-key error
		/// during type initialization. The last key is a derived table of parentless articles that
		/// exposes [IsDeleted].
		/// </summary>
		private static Dictionary<string, bool> HasIsDeletedColumn = new Dictionary<string, bool>()
		{
			{TableNames[MapType.Integration], true},
			{TableNames[MapType.System], true},
			{TableNames[MapType.Service], true},
			{TableNames[MapType.Contract], true},
			{TableNames[MapType.MessageType], true},
			{TableNames[MapType.EndPoint], true},
			{TableNames[MapType.CustomMetaData], true},
			{TableNames[MapType.Article], true },
			{TableNames[MapType.ArticleTag], true },
			{TableNames[MapType.Resource], true},
			{TableNames[MapType.BPM], true},
			{TableNames[MapType.Domain], true},
			{TableNames[MapType.MessageView], true},
			{TableNames[MapType.Source], true},
			{TableNames[MapType.Application], true},
			{TableNames[MapType.Category], true},
			{TableNames[MapType.Alarm], true },
			{TableNames[MapType.LogAgentValueView], true},
			{TableNames[MapType.SearchField], true },
			{TableNames[MapType.LogStatusCode], true },
			{TableNames[MapType.DisplayFieldConfiguration], true },
			{TableNames[MapType.DisplayField], true },
			{TableNames[MapType.Stylesheet], true },
			{TableNames[MapType.Role], true },
			{TableNames[MapType.TimeIntervalConfig], true },
			{TableNames[MapType.TimeInterval], true },
			{ "(SELECT [ArticleId], [ArticleId] AS [OtherArticleId], [IsDeleted] " +
			  "FROM [Articles] WITH (NOLOCK) " +
			  "WHERE [ParentId] IS NULL)", true}
		 };

		/// <summary>
		/// Not-deleted predicates for tables whose deleted state is not kept in a standard
		/// '[IsDeleted]' column.
		/// </summary>
		private static readonly Dictionary<string, string> NonStandardNotDeletedPredicates =
			new Dictionary<string, string>()
			{
				[TableNames[MapType.Diagram4Type]] =
					$"[DiagramState] <> {3}"
			};

		/// <summary>
		/// Types whose rows point to a component type through [ComponentTypeId]. For these, the DDL
		/// builder LEFT JOINs [C4ComponentTypes] to fetch the icon.
		/// </summary>
		private static readonly HashSet<MapType> HasComponentTypeColumn = new HashSet<MapType>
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
		/// Types that carry the icon columns on their own row. This set is checked before
		/// HasComponentTypeColumn, so a type in both would take its own icons and get no join.
		/// </summary>
		private static readonly HashSet<MapType> HasComponentTypeIcon = new HashSet<MapType>
		{
			MapType.ComponentType
		};

		/// <summary>
		/// A lazy iterator: nothing runs until the result is enumerated. A null list, or a type
		/// missing from the maps, therefore fails at enumeration, not at the call. It yields one
		/// statement per selected type, in list order, duplicates included.
		/// </summary>
		public IEnumerable<string> GetAdmininistrationWorkTableDDLs(List<MapType> selectedTypes)
		{
			foreach (var type in selectedTypes)
			{
				// Example: System maps to '[Systems]', which is listed, giving 'SY.[IsDeleted] AS
				// [IsDeleted]'. ComponentType's '[C4ComponentTypes]' is not listed, giving the
				// constant 0.
				var isDeletedSelect = HasIsDeletedColumn.ContainsKey(TableNames[type]) ?
					$"{Aliases[type]}.[IsDeleted] AS [IsDeleted]" :
					"0 AS [IsDeleted]";

				var iconClause = string.Empty;

				if (HasComponentTypeIcon.Contains(type))
				{
					// The component type row carries its own icon columns.
					iconClause = $",\n{Aliases[type]}.[IconSource] AS [IconSource],\n{Aliases[type]}.[IconReference] AS [IconReference]";
				}
				else if (HasComponentTypeColumn.Contains(type))
				{
					// The icon comes from the referenced component type row.
					var componentTypeAlias = $"{Aliases[type]}CT";
					iconClause = $",\n{componentTypeAlias}.[IconSource] AS [IconSource],\n{componentTypeAlias}.[IconReference] AS [IconReference]";
				}

				// Article rows also return DocumentType, appended after any icon columns.
				if (type == MapType.Article)
				{
					iconClause += $",\n{Aliases[type]}.[DocumentType] AS [DocumentType]";
				}

				// Traced for System: the statement selects SY.[SystemId] AS [Id], the paged node's
				// name and depth, the type's integer as [Type], SY.[IsDeleted], and the SYCT icon
				// columns. It reads FROM [Systems] SY, joins the paged node on type and id, then
				// LEFT JOINs [C4ComponentTypes] SYCT on SY.[ComponentTypeId]. The LEFT JOIN keeps
				// rows with no matching component type, leaving their icon columns null. Ordering
				// by id last gives rows that tie on depth and name a fixed order.
				var ddl = $"SELECT\r\n" +
					$"{Aliases[type]}.{ColumnNames[type]} AS [Id],\r\n" +
					$"PagedNode.[Name] AS [Name],\r\n" +
					$"{(int)type} AS [Type],\r\n" +
					$"PagedNode.[VisibleDepth] AS [Depth],\r\n" +
					$"{isDeletedSelect}{iconClause}\r\n" +
					$"FROM {TableNames[type]} {Aliases[type]} WITH (NOLOCK)\r\n" +
					$"INNER JOIN {PagedNodesTableName} PagedNode ON PagedNode.[Type] = {(int)type} AND PagedNode.[Id] = {Aliases[type]}.{ColumnNames[type]}" +
					(!HasComponentTypeIcon.Contains(type) && HasComponentTypeColumn.Contains(type) ? $"\nLEFT JOIN [C4ComponentTypes] {Aliases[type] + "CT"} WITH (NOLOCK) ON {Aliases[type] + "CT"}.[C4ComponentTypeId] = {Aliases[type]}.[ComponentTypeId]" : string.Empty) +
					$"\r\nORDER BY PagedNode.[VisibleDepth], PagedNode.[Name], {Aliases[type]}.{ColumnNames[type]};";

				yield return ddl;
			}
		}

        /// <summary>
        /// Metadata bundled from a FilterTree JOIN/WHERE subquery construction.
        /// </summary>
        private sealed partial record MetadataSource(
            string TableAlias,
            string ColumnName,
            string DisplayName,
            KnownSearchFieldDataTypes EnumDataType
        );
	}
}
