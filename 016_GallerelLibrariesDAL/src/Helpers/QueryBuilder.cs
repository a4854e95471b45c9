/*
 * Builds SQL Server statement text and matching Dapper parameters for reading, counting and
 * soft-deleting configuration items, keyed by ConfigItemTypes. Static maps supply each type's
 * table, alias, primary key column, select list and the join text between pairs of types, and the
 * entry points Select, Count and SetIsDelete stitch these together. Filter criteria (IQueryWhere
 * lists) go through CreateWhere and RecursiveWhere, which dispatch per item type to a handler that
 * adds condition strings and join strings to shared lists, then nest into each criterion's Joins.
 * Text accumulates in the sql builder and values in Parameters across calls on one instance, so a
 * caller builds one or more statements, then reads ToString() and Parameters together to run them.
 * Types or criteria without a mapping raise NotImplementedException instead of producing partial
 * SQL.
 */
using Dapper;

using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Queries;
using Gallerel.Libraries.Model.Queries.Interfaces;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Gallerel.Libraries.DAL.Helpers
{
    /// <summary>
    /// Query Builder
    /// </summary>
    internal class QueryBuilder
    {
        /// <summary>
        /// Audit column template, where {0} is replaced by the table alias; GetProperties appends
        /// it to the select list unless includeCreatedChanged is false.
        /// </summary>
        private static readonly string ConfigCreatedChangedProperties =
            "{0}.[CreatedBy],{0}.[Created],{0}.[ChangedBy],{0}.[Changed],{0}.[Timestamp]";

        /// <summary>
        /// Soft-delete flags shared by several templates. This must stay declared above
        /// StandardProperties, because static field initializers run in text order. A later
        /// declaration would still be null when StandardProperties concatenates it, and the flags
        /// would silently vanish from the list.
        /// </summary>
        private static readonly string ActiveDeletedProperties = "{0}.[IsActive],{0}.[IsDeleted]";

        /// <summary>
        /// Common columns for named items; with alias SY this gives
        /// SY.[Name],SY.[Description],SY.[WebSite],SY.[IsActive],SY.[IsDeleted].
        /// </summary>
        private static readonly string StandardProperties =
            "{0}.[Name],{0}.[Description],{0}.[WebSite]," + ActiveDeletedProperties;

        /// <summary>
        /// Primary key column per type, as an alias template. MonitorView and LogView map to the
        /// same MessageViewId column because both live in [MessageViews], and the two monitor agent
        /// types use the Source table keys. ConfigProperties and GetConvertedId read this map
        /// during static initialization, so it has to be declared before them.
        /// </summary>
        private static readonly Dictionary<ConfigItemTypes, string> ConfigId = new()
        {
            { ConfigItemTypes.Integration, "{0}.[IntegrationId]" },
            { ConfigItemTypes.System, "{0}.[SystemId]" },
            { ConfigItemTypes.Service, "{0}.[ServiceId]" },
            { ConfigItemTypes.Contract, "{0}.[ContractId]" },
            { ConfigItemTypes.MessageType, "{0}.[MessageTypeId]" },
            { ConfigItemTypes.EndPoint, "{0}.[EndPointId]" },
            { ConfigItemTypes.LogPoint, "{0}.[LogPointId]" },
            { ConfigItemTypes.Article, "{0}.[ArticleId]" },
            { ConfigItemTypes.ArticleTag, "{0}.[ArticleTagId]" },
            { ConfigItemTypes.MonitorView, "{0}.[MessageViewId]" },
            { ConfigItemTypes.LogView, "{0}.[MessageViewId]" },
            { ConfigItemTypes.Role, "{0}.[RoleId]" },
            { ConfigItemTypes.MonitorAgent, "{0}.[SourceId]" },
            {
                ConfigItemTypes.MonitorAgentConfigurationBackup,
                "{0}.[SourceConfigurationBackupId]"
            }
        };

        /// <summary>
        /// Full select list template per type; every {0} placeholder takes the same alias through
        /// string.Format in GetProperties. Several entries rename columns with AS, so result names
        /// differ from table columns; EndPoint, for example, returns Direction twice, as
        /// DirectionId and DirectionValue. Integration and MessageType have no entry, so
        /// GetProperties throws for them and they cannot be selected or included.
        /// </summary>
        private static readonly Dictionary<ConfigItemTypes, string> ConfigProperties = new()
        {
            {
                ConfigItemTypes.Service,
                ConfigId[ConfigItemTypes.Service] + ",{0}.[Direction] AS [DirectionValue]," + StandardProperties
            },
            {
                ConfigItemTypes.System,
                ConfigId[ConfigItemTypes.System] + "," + StandardProperties
            },
            {
                ConfigItemTypes.Contract,
                ConfigId[ConfigItemTypes.Contract] + "," + StandardProperties
            },
            {
                ConfigItemTypes.EndPoint,
                ConfigId[ConfigItemTypes.EndPoint] + ",{0}.[URI],{0}.[DynamicURI],{0}.[LogText],{0}.[Direction] AS [DirectionId],{0}.[Direction] AS [DirectionValue],{0}.[EndPointTypeId],{0}.[LogAgentSourceId],{0}.[DefaultMessageTypeId]," + StandardProperties
            },
            {
                ConfigItemTypes.LogPoint,
                ConfigId[ConfigItemTypes.LogPoint] + ",{0}.[Count],{0}.[FirstSeen],{0}.[LastSeen],{0}.[OverrideDaysToKeep],{0}.[DaysToKeepEvents],{0}.[DaysToKeepMessages] AS [DaysToKeepBodies],{0}.[DaysToKeepContext]," + ConfigCreatedChangedProperties
            },
            {
                ConfigItemTypes.Article,
                ConfigId[ConfigItemTypes.Article] + ",{0}.[Title],{0}.[ContentType]," + ActiveDeletedProperties
            },
            {
                ConfigItemTypes.ArticleTag,
                ConfigId[ConfigItemTypes.ArticleTag] + ",{0}.[Name]," + ActiveDeletedProperties
            },
            {
                ConfigItemTypes.MonitorView,
                ConfigId[ConfigItemTypes.MonitorView] + ",{0}.[ShowCustomizedColumns],{0}.[MessageViewType]," + StandardProperties
            },
            {
                ConfigItemTypes.LogView,
                ConfigId[ConfigItemTypes.LogView] + ",{0}.[ShowLogText],{0}.[ShowIntegrations],{0}.[ShowSystems],{0}.[ShowServices],{0}.[ShowEndpoints],{0}.[ShowLogAgentSources] AS [ShowLogAgents],{0}.[ShowSearchFields],{0}.[ShowRestrictedSearchFields],{0}.[ShowMessageTypes],{0}.[ShowSeqNo],{0}.[ShowCustomizedColumns],{0}.[DisplaySearchFieldsCollapsed],{0}.[SearchByProcessingStateAllowed],{0}.[SearchByLogStatusAllowed],{0}.[SearchByLocalInterchangeIdAllowed],{0}.[AutoStartSearch],{0}.[MessageViewType],{0}.[LockGroupOnDefaultSearchField] AS [LockGroupByFields],{0}.[GroupByLazyLoading],{0}.[GroupDisplayCollapsed],{0}.[GroupDisplaySummary]," + StandardProperties
            },
            {
                ConfigItemTypes.Role,
                ConfigId[ConfigItemTypes.Role] + ",{0}.[Name],{0}.[Description]," + ActiveDeletedProperties
            },
            {
                ConfigItemTypes.MonitorAgent,
                GetConvertedId(ConfigItemTypes.MonitorAgent) + ",{0}.[LastPing],{0}.[PollingInterval],{0}.[Timeout],{0}.[RetryCount],{0}.[RetryInterval],{0}.[Server],{0}.[Environment],{0}.[Version],{0}.[AgentType],{0}.[IsSupportingMetrics],{0}.[IsSupportingDynamicValues],{0}.[LogText]," + ConfigCreatedChangedProperties
            },
            {
                ConfigItemTypes.MonitorAgentConfigurationBackup,
                GetConvertedId(ConfigItemTypes.MonitorAgentConfigurationBackup) + ",{0}.[Hash],{0}.[Size],{0}.[Version],{0}.[Pinned],{0}.[Comment]," + ConfigCreatedChangedProperties
            }
        };

        /// <summary>
        /// Join text keyed by the ordered pair (from type, to type). Only the listed directions
        /// exist, so GetJoinTable throws for any other pair. Placeholders are {0} for the join
        /// keyword, {1} for the from table's alias and {2} for the to table's alias. Article to
        /// ArticleTag needs two joins through the ArticleTagsInArticles link table under the fixed
        /// alias ATIA, and its second join keeps only tags with IsDeleted=0 in its condition.
        /// </summary>
        private static readonly
            Dictionary<KeyValuePair<ConfigItemTypes, ConfigItemTypes>, List<string>> JoinTableNames = new()
            {
                {
                    new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.System,
                        ConfigItemTypes.Service),
                    new List<string>
                    {
                        "{0} [Services] AS {2} ON {2}.[SystemId] = {1}.[SystemId]"
                    }
                },
                {
                    new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.System,
                        ConfigItemTypes.Contract),
                    new List<string>
                    {
                        "{0} [Contracts] AS {2} ON {2}.[SystemId] = {1}.[SystemId]"
                    }
                },
                {
                    new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.Service,
                        ConfigItemTypes.System),
                    new List<string>
                    {
                        "{0} [Systems] AS {2} ON {2}.[SystemId] = {1}.[SystemId]"
                    }
                },
                {
                    new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.Service,
                        ConfigItemTypes.Contract),
                    new List<string>
                    {
                        "{0} [Contracts] AS {2} ON {2}.[ServiceId] = {1}.[ServiceId]"
                    }
                },
                {
                    new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.Contract,
                        ConfigItemTypes.System),
                    new List<string>
                    {
                        "{0} [Systems] AS {2} ON {2}.[SystemId] = {1}.[SystemId]"
                    }
                },
                {
                    new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.Contract,
                        ConfigItemTypes.Service),
                    new List<string>
                    {
                        "{0} [Services] AS {2} ON {2}.[ServiceId] = {1}.[ServiceId]"
                    }
                },
                {
                    new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.Article,
                        ConfigItemTypes.ArticleTag),
                    new List<string>
                    {
                        "{0} [ArticleTagsInArticles] AS [ATIA] ON [ATIA].[ArticleId] = {1}.[ArticleId]",
                        "{0} [ArticleTags] {2} ON {2}.[ArticleTagId] = [ATIA].[ArticleTagId] AND {2}.IsDeleted=0"
                    }
                },
                {
                    new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.MonitorAgentConfigurationBackup,
                        ConfigItemTypes.MonitorAgent),
                    new List<string>
                    {
                        "{0} [Sources] AS {2} ON {2}.[SourceId] = {1}.[SourceId]"
                    }
                },
                {
                    new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.LogPoint,
                        ConfigItemTypes.EndPoint),
                    new List<string>
                    {
                        "{0} [EndPoints] AS {2} ON {2}.[EndPointId] = {1}.[EndPointId]"
                    }
                },
                {
                    new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(ConfigItemTypes.LogPoint,
                        ConfigItemTypes.MessageType),
                    new List<string>
                    {
                        "{0} [MessageTypes] AS {2} ON {2}.[MessageTypeId] = {1}.[MessageTypeId]"
                    }
                }
            };

        /// <summary>
        /// Table name with an alias placeholder; for example, System with SY gives [Systems] AS SY.
        /// MonitorView and LogView share [MessageViews], and CreateWhere tells them apart by
        /// MessageViewType.
        /// </summary>
        private static readonly Dictionary<ConfigItemTypes, string> TableNames = new()
        {
            { ConfigItemTypes.Integration, "[Integrations] AS {0}" },
            { ConfigItemTypes.System, "[Systems] AS {0}" },
            { ConfigItemTypes.Service, "[Services] AS {0}" },
            { ConfigItemTypes.Contract, "[Contracts] AS {0}" },
            { ConfigItemTypes.MessageType, "[MessageTypes] AS {0}" },
            { ConfigItemTypes.EndPoint, "[EndPoints] AS {0}" },
            { ConfigItemTypes.LogPoint, "[LogPoints] AS {0}" },
            { ConfigItemTypes.Article, "[Articles] AS {0}" },
            { ConfigItemTypes.ArticleTag, "[ArticleTags] AS {0}" },
            { ConfigItemTypes.MonitorView, "[MessageViews] AS {0}" },
            { ConfigItemTypes.LogView, "[MessageViews] AS {0}" },
            { ConfigItemTypes.Role, "[Roles] AS {0}" },
            { ConfigItemTypes.MonitorAgent, "[Sources] AS {0}" },
            {
                ConfigItemTypes.MonitorAgentConfigurationBackup,
                "[SourceConfigurationBackups] AS {0}"
            }
        };

        /// <summary>
        /// Alias used for each type's table in every generated statement. All fourteen values
        /// differ, which lets one statement join several types without alias clashes and lets
        /// JoinAlias identify joins by alias. A new type needs a distinct alias here.
        /// </summary>
        private static readonly Dictionary<ConfigItemTypes, string> ShortNames = new()
        {
            { ConfigItemTypes.Integration, "I" },
            { ConfigItemTypes.System, "SY" },
            { ConfigItemTypes.Service, "S" },
            { ConfigItemTypes.Contract, "C" },
            { ConfigItemTypes.MessageType, "MT" },
            { ConfigItemTypes.EndPoint, "EP" },
            { ConfigItemTypes.LogPoint, "LP" },
            { ConfigItemTypes.Article, "A" },
            { ConfigItemTypes.ArticleTag, "AT" },
            { ConfigItemTypes.MonitorView, "MV" },
            { ConfigItemTypes.LogView, "LV" },
            { ConfigItemTypes.Role, "R" },
            { ConfigItemTypes.MonitorAgent, "MA" },
            { ConfigItemTypes.MonitorAgentConfigurationBackup, "MACB" }
        };

        /// <summary>
        /// Returns the primary key template renamed for the two monitor agent types; for example,
        /// MonitorAgent gives {0}.[SourceId] AS [MonitorAgentId]. Every other type gets its plain
        /// ConfigId entry. It is used only while building ConfigProperties.
        /// </summary>
        private static string GetConvertedId(ConfigItemTypes configItemTypes)
        {
            var convertId = string.Empty;

            if (configItemTypes == ConfigItemTypes.MonitorAgent)
            {
                convertId = " AS [MonitorAgentId]";
            }
            else if (configItemTypes == ConfigItemTypes.MonitorAgentConfigurationBackup)
            {
                convertId = " AS [MonitorAgentConfigurationBackupId]";
            }

            // A type missing from ConfigId throws KeyNotFoundException here, which during static
            // initialization surfaces as a TypeInitializationException on first use of the class.
            return ConfigId[configItemTypes] + convertId;
        }

        protected readonly string currentUser;

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryBuilder"/> class.
        /// </summary>
        /// <param name="currentUser">The current user.</param>
        public QueryBuilder(string currentUser)
        {
            this.currentUser = currentUser;
            // Parameters and ParametersCount start empty, so the first LIKE parameter is named
            // @value1. Both keep growing for the life of the instance.
            Parameters = new DynamicParameters();
            ParametersCount = 0;
        }

        /// <summary>
        /// Gets or sets the Dapper Parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        public DynamicParameters Parameters { get; set; }

        /// <summary>
        /// Gets or sets the count of parameters.
        /// </summary>
        /// <value>
        /// The parameters count.
        /// </value>
        public int ParametersCount { get; set; }

        /// <summary>
        /// Statement text shared by Select, Count and SetIsDelete. Each call appends, so calling
        /// several methods on one instance produces consecutive statements in one batch, read back
        /// with ToString.
        /// </summary>
        internal StringBuilder sql = new();

        /// <summary>
        /// Formats the key column for an alias; for example, (Service, "S") gives S.[ServiceId].
        /// Unmapped types throw NotImplementedException.
        /// </summary>
        internal string GetPrimaryId(ConfigItemTypes type, string shortName)
        {
            if (ConfigId.TryGetValue(type, out string configIdProperty))
            {
                return string.Format(configIdProperty, shortName);
            }

            throw new NotImplementedException($"Could not get primary key for {type}");
        }

        /// <summary>
        /// Formats the select list for an alias. With includeCreatedChanged true, the audit columns
        /// are appended before formatting so they carry the same alias. For example, (Role, "R")
        /// gives
        /// R.[RoleId],R.[Name],R.[Description],R.[IsActive],R.[IsDeleted],R.[CreatedBy],R.[Created],R.[ChangedBy],R.[Changed],R.[Timestamp].
        /// </summary>
        internal string GetProperties(ConfigItemTypes type, string shortName, bool includeCreatedChanged = true)
        {
            if (ConfigProperties.TryGetValue(type, out string configProperties))
            {
                if (includeCreatedChanged)
                {
                    // Strings are immutable, so this concatenation builds a new local string and
                    // the shared template in the dictionary stays unchanged for later calls.
                    configProperties += "," + ConfigCreatedChangedProperties;
                }

                return string.Format(configProperties, shortName);
            }

            throw new NotImplementedException($"Could not get properties for {type}");
        }

        /// <summary>
        /// Unmapped types throw here, so every lookup that starts from the alias fails at this
        /// point for them.
        /// </summary>
        internal string GetShortName(ConfigItemTypes type)
        {
            if (ShortNames.TryGetValue(type, out string shortName))
            {
                return shortName;
            }

            throw new NotImplementedException($"Could not get short name for {type}");
        }

        /// <summary>
        /// Formats the FROM item; for example, (Contract, "C") gives [Contracts] AS C.
        /// </summary>
        internal string GetTable(ConfigItemTypes type, string shortName)
        {
            if (TableNames.TryGetValue(type, out string tableName))
            {
                return string.Format(tableName, shortName);
            }

            throw new NotImplementedException($"Could not get table name for {type}");
        }

        /// <summary>
        /// Looks up the template for the pair and fills in the keyword, the caller's alias for
        /// type1 and type2's own alias. For example, ("LEFT JOIN", System, Service, "SY") gives
        /// LEFT JOIN [Services] AS S ON S.[SystemId] = SY.[SystemId]. A new list is returned each
        /// call, so callers may add it to their own join lists.
        /// </summary>
        internal List<string> GetJoinTable(string joinType, ConfigItemTypes type1, ConfigItemTypes type2,
            string type1ShortName)
        {
            if (JoinTableNames.TryGetValue(
                    new KeyValuePair<ConfigItemTypes, ConfigItemTypes>(type1, type2), out List<string> joinTable))
            {
                // The joined side always uses its fixed alias from ShortNames, so condition
                // methods can address it with GetShortName without the alias being handed back.
                var type2ShortName = GetShortName(type2);
                return joinTable.Select(j => string.Format(j, joinType, type1ShortName, type2ShortName)).ToList();
            }

            throw new NotImplementedException($"Could not get join table name for {type1}, {type2}");
        }

        /// <summary>
        /// Appends a SELECT for one type and its included related types, filtered by queryWhere and
        /// ordered through limitResult. Paged requests use common table expressions to number the
        /// rows and cut out a page; otherwise a plain SELECT with ORDER BY is written. A null
        /// limitResult is accepted and means unpaged with the default order.
        /// </summary>
        internal void Select(ConfigItemTypes type, ItemSelect select, List<IQueryWhere> queryWhere,
            OrderedPagedResult limitResult)
        {
            // This is the main type's alias; every column list, join and condition in the
            // statement refers to it.
            var shortName = GetShortName(type);

            var join = new List<string>();

            // Paging also needs UsePages set; a limitResult without it only contributes its
            // OrderBy.
            if (limitResult != null && limitResult.UsePages)
            {
                var whereJoin = new List<string>();
                // The filter is built first, so its joins are known before deciding whether the
                // distinct-id step is needed.
                var where = CreateWhere(type, shortName, queryWhere, whereJoin);
                // The leading semicolon ends any statement already in the builder, since a WITH
                // clause must begin its own statement.
                sql.Append(";WITH");

                // Filter joins to one-to-many tables can repeat the main row, which would skew the
                // row numbers. So [SelectResult] first reduces the matches to distinct ids, and
                // [PagedResult] then joins back to the table by id, numbering each item once.
                if (whereJoin.Count > 0)
                {
                    sql.AppendLine($"[SelectResult] AS (SELECT DISTINCT {GetPrimaryId(type, shortName)} AS [Id]");
                    sql.AppendLine($" FROM {GetTable(type, shortName)}");
                    // Distinct drops repeated join text, such as the same link table join produced
                    // by two criteria.
                    foreach (var j in whereJoin.Distinct())
                    {
                        sql.AppendLine(j);
                    }

                    sql.AppendLine(where);
                    // Closes [SelectResult]; the comma chains the [PagedResult] expression after
                    // it.
                    sql.Append("),");
                    sql.AppendLine(PagedResult(type, limitResult, shortName));
                    // Joining back to the table under the main alias lets [shortName].* and the
                    // order expression inside PagedResult see the full row.
                    sql.AppendLine($"FROM [SelectResult] JOIN {GetTable(type, shortName)} ON {GetPrimaryId(type, shortName)} = [Id]");
                }
                else
                {
                    // Without filter joins the rows cannot repeat, so [PagedResult] numbers the
                    // filtered table directly.
                    sql.AppendLine(PagedResult(type, limitResult, shortName));
                    sql.AppendLine($" FROM {GetTable(type, shortName)}");
                    sql.AppendLine(where);
                }

                // Closes whichever [PagedResult] expression PagedResult opened.
                sql.AppendLine(")");

                // The outer query reads [PagedResult] under the main type's alias, so the same
                // alias-based column list and include joins work unchanged against the numbered
                // rows.
                sql.Append($"SELECT {GetProperties(type, shortName)}");
                SelectIncludeJoin(select, shortName, join);
                // Aliasing the expression as [shortName] lets it stand in for the table wherever
                // the column list and include joins use the alias.
                sql.AppendLine($" FROM [PagedResult] AS [{shortName}]");
                foreach (var j in join.Distinct())
                {
                    sql.AppendLine(j);
                }

                // Keeps one page by row number, using the range text from limitResult.SqlBetween.
                // Ordering by [RowNumber] then preserves the order chosen inside PagedResult.
                sql.AppendLine($"WHERE [RowNumber] {limitResult.SqlBetween}");
                sql.Append("ORDER BY [RowNumber]");

                // When articles are selected with their tags, one article spans several rows, one
                // per tag, and adding the tag name as a second sort key orders those rows within
                // each article.
                if (select.Included != null && select.Included.Count > 0
                                            && type == ConfigItemTypes.Article)
                {
                    if (select.Included.Any(i => i.Type == ConfigItemTypes.ArticleTag))
                    {
                        // HACK under a paged select if order by is on the real order by items
                        // we need to select them, if they need to be sorted
                        sql.Append($", {GetShortName(ConfigItemTypes.ArticleTag)}.[Name]");
                    }
                }
            }
            else
            {
                // On the unpaged path, the columns of the main type and of each include go into
                // the select list and their LEFT JOINs into join. The filter then adds its own
                // inner JOINs to the same list.
                sql.Append($"SELECT {GetProperties(type, shortName)}");
                SelectIncludeJoin(select, shortName, join);
                var where = CreateWhere(type, shortName, queryWhere, join);
                sql.AppendLine($" FROM {GetTable(type, shortName)}");
                // Collects the aliases of the inner joins added by the filter. An include LEFT
                // JOIN whose alias an inner join already introduces is left out, because that
                // table is already in the statement and declaring the alias twice is invalid SQL.
                // For example, including Service while filtering System by a Service criterion
                // yields both LEFT JOIN and JOIN for alias S, and only the JOIN is written.
                var innerAliases = join.Where(j => !j.StartsWith("LEFT JOIN")).Select(JoinAlias).ToList();
                foreach (var j in join.Distinct().Where(j => !j.StartsWith("LEFT JOIN") || !innerAliases.Contains(JoinAlias(j))))
                {
                    sql.AppendLine(j);
                }

                sql.AppendLine(where);
                // Unpaged results are still ordered, by limitResult.OrderBy when given or
                // otherwise by the per-type default.
                sql.AppendLine($"ORDER BY {GetOrderByClause(limitResult, shortName, type)}");
            }
        }

        /// <summary>
        /// Opens the [PagedResult] expression with every column of the aliased table plus a
        /// ROW_NUMBER in the requested order. The caller appends FROM and the filter and closes the
        /// parenthesis, so the order text must name columns reachable through that alias.
        /// </summary>
        private string PagedResult(ConfigItemTypes type, OrderedPagedResult limitResult, string shortName) =>
            $"[PagedResult] AS (SELECT [{shortName}].*, ROW_NUMBER() OVER(ORDER BY {GetOrderByClause(limitResult, shortName, type)}) AS [RowNumber]";

        /// <summary>
        /// Extracts the alias of a join string: the last word before " ON ", with brackets removed.
        /// For example, JOIN [Services] AS S ON ... gives S, and JOIN [ArticleTagsInArticles] AS
        /// [ATIA] ON ... gives ATIA. Every join built in this class contains " ON ", and text
        /// without it would make Substring throw.
        /// </summary>
        private static string JoinAlias(string join)
        {
            var beforeOn = join.Substring(0, join.IndexOf(" ON ", StringComparison.Ordinal));
            return beforeOn.Substring(beforeOn.LastIndexOf(' ') + 1).Trim('[', ']');
        }

        /// <summary>
        /// Method adding joined tables to selectClause.
        /// </summary>
        private void SelectIncludeJoin(ItemSelect select, string shortName, List<string> join)
        {
            // Each included type adds its full column list, audit columns included, under its own
            // alias. It also adds a LEFT JOIN from select.Type, so main rows without a related row
            // still appear with nulls. The joins are only collected here and the caller writes
            // them after FROM; a pair without a JoinTableNames entry throws.
            if (select.Included != null && select.Included.Count > 0)
            {
                foreach (var include in select.Included)
                {
                    sql.Append($",{GetProperties(include.Type, GetShortName(include.Type))}");
                    join.AddRange(GetJoinTable("LEFT JOIN", select.Type, include.Type, shortName));
                }
            }
        }

        /// <summary>
        /// Returns limitResult.OrderBy as given when it has text. Otherwise it picks a default by
        /// type: Title for Article, Created for MonitorAgentConfigurationBackup, and the Name
        /// column for every other type; for example, alias SY gives SY.[Name].
        /// </summary>
        private string GetOrderByClause(OrderedPagedResult limitResult, string shortName,
            ConfigItemTypes defaultType)
        {
            if (limitResult != null &&
                string.IsNullOrWhiteSpace(limitResult.OrderBy) == false)
            {
                return limitResult.OrderBy;
            }
            else
            {
                if (defaultType == ConfigItemTypes.Article)
                {
                    return shortName + ".[Title]";
                }
                else if (defaultType == ConfigItemTypes.MonitorAgentConfigurationBackup)
                {
                    return shortName + ".[Created]";
                }
                else
                {
                    return shortName + ".[Name]";
                }
            }
        }

        /// <summary>
        /// Appends a row count for one type, filtered through the same CreateWhere as Select so
        /// both agree on which items match. No paging or ordering applies.
        /// </summary>
        internal void Count(ConfigItemTypes type, List<IQueryWhere> queryWhere)
        {
            var shortName = GetShortName(type);
            var join = new List<string>();
            var where = CreateWhere(type, shortName, queryWhere, join);
            // With filter joins a row can repeat once per related row, so distinct primary keys
            // are counted. Without joins each row is one item and COUNT(1) is enough.
            if (join.Count > 0)
            {
                sql.AppendLine($"SELECT COUNT(DISTINCT {GetPrimaryId(type, shortName)}) FROM {GetTable(type, shortName)}");
                foreach (var j in join.Distinct())
                {
                    sql.AppendLine(j);
                }
            }
            else
            {
                sql.AppendLine($"SELECT COUNT(1) FROM {GetTable(type, shortName)}");
            }

            sql.AppendLine(where);
        }

        /// <summary>
        /// Appends an UPDATE that sets or clears the soft-delete flag on every item of the type
        /// matching queryWhere, stamping ChangedBy and Changed. Only types whose enum member
        /// carries ImplementsIsDeletedAttribute are accepted; any other type throws
        /// NotImplementedException before any SQL is written.
        /// </summary>
        internal void SetIsDelete(ConfigItemTypes type, List<IQueryWhere> queryWhere, bool value)
        {
            var showDeleteAttribute = Enums.GetAttributeOfType<ImplementsIsDeletedAttribute>(type);
            if (showDeleteAttribute != null)
            {
                var shortName = GetShortName(type);
                var join = new List<string>();
                var where = CreateWhere(type, shortName, queryWhere, join);
                // The UPDATE alias ... FROM table AS alias form lets the filter joins take part in
                // choosing rows. For alias R and value true, the statement begins UPDATE R SET
                // R.[IsDeleted] = 1, R.[ChangedBy] = @currentUser, R.[Changed] = SYSUTCDATETIME()
                // FROM [Roles] AS R.
                sql.AppendLine($"UPDATE {shortName} SET {shortName}.[IsDeleted] = {BitValue(value)}, {shortName}.[ChangedBy] = @currentUser, {shortName}.[Changed] = SYSUTCDATETIME() FROM {GetTable(type, shortName)} ");
                if (join.Count > 0)
                {
                    foreach (var j in join.Distinct())
                    {
                        sql.AppendLine(j);
                    }
                }

                sql.AppendLine(where);
                // The filter may be empty, so either a WHERE is opened here or the extra condition
                // is ANDed onto the existing clause.
                if (string.IsNullOrEmpty(where))
                {
                    sql.AppendLine("WHERE");
                }
                else
                {
                    sql.Append("AND ");
                }

                // Only rows not yet in the target state are touched. Repeating the call therefore
                // changes nothing, does not refresh ChangedBy or Changed, and the affected row
                // count reflects real changes.
                sql.AppendLine($"{shortName}.[IsDeleted] <> {BitValue(value)}");
                // The user is supplied as a parameter value matching the @currentUser placeholder
                // in the SET list.
                Parameters.Add("currentUser", currentUser);
                return;
            }

            throw new NotImplementedException($"The type {type} is not implementing IsDeleted");
        }

        /// <summary>
        /// Renders the flag as a T-SQL bit literal: true gives 1 and false gives 0.
        /// </summary>
        private string BitValue(bool value)
        {
            if (value)
            {
                return "1";
            }

            return "0";
        }

        /// <summary>
        /// Builds the WHERE clause text for one type and returns it instead of appending, so
        /// callers can place it after FROM and the joins. Joins that the conditions need are added
        /// to the caller's list as a side effect. The local sql builder here is separate from the
        /// sql field.
        /// </summary>
        private string CreateWhere(ConfigItemTypes type, string shortName, List<IQueryWhere> queryWhere,
            List<string> join)
        {
            var where = new List<string>();
            // MonitorView and LogView share [MessageViews], so MessageViewType = 2 selects monitor
            // views and values below 2 select log views. This condition applies even when there
            // are no criteria.
            if (type == ConfigItemTypes.MonitorView)
            {
                where.Add(shortName + ".[MessageViewType] = 2");
            }
            else if (type == ConfigItemTypes.LogView)
            {
                where.Add(shortName + ".[MessageViewType] < 2");
            }

            // Criteria and their nested criteria add their conditions after the view type
            // condition.
            RecursiveWhere(type, shortName, queryWhere, where, join);
            var sql = new StringBuilder();
            // With no conditions an empty string is returned, which callers write as a blank line;
            // SetIsDelete checks for it to decide whether to open its own WHERE.
            if (where.Count > 0)
            {
                sql.AppendLine("WHERE");
                // Identical conditions are dropped and the rest joined with AND. For example,
                // SY.[SystemId] = 4 and SY.[Name] LIKE @value1 ESCAPE '\' become SY.[SystemId] = 4
                // AND SY.[Name] LIKE @value1 ESCAPE '\'. Aggregate throws on an empty list, hence
                // the count check.
                sql.AppendLine(where.Distinct().Aggregate((c, n) => $"{c} AND {n}"));
            }

            return sql.ToString();
        }

        /// <summary>
        /// Walks the criteria tree. Criteria are grouped by runtime class and dispatched on the
        /// type being filtered. Each criterion's Joins list is then processed the same way against
        /// that criterion's own type and alias, so nested filters on related items share the one
        /// where list and join list. A null list ends the recursion.
        /// </summary>
        private void RecursiveWhere(ConfigItemTypes type, string shortName, List<IQueryWhere> queryWhere,
            List<string> where, List<string> join)
        {
            if (queryWhere != null)
            {
                // The handlers receive the whole group and are called once per member of it, so a
                // group of several criteria produces its conditions and joins on each pass. The
                // Distinct calls in CreateWhere and in the writers collapse repeated strings that
                // are textually identical.
                foreach (var group in queryWhere.GroupBy(qw => qw.GetType()))
                {
                    foreach (var qw in group)
                    {
                        // IncludeDeletedWhere is handled the same way for every type, ahead of the
                        // per-type dispatch. When it targets another type, that type's alias
                        // receives the condition and an inner join from JoinTableNames brings its
                        // table in.
                        if (group.Key == typeof(IncludeDeletedWhere))
                        {
                            if (type == qw.Type)
                            {
                                where.IncludeDeleted(shortName, qw);
                            }
                            else
                            {
                                where.IncludeDeleted(GetShortName(qw.Type), qw);
                                // Only type pairs listed in JoinTableNames are possible here; any
                                // other pair throws.
                                join.AddRange(GetJoinTable("JOIN", type, qw.Type, shortName));
                            }
                        }
                        else if (type == ConfigItemTypes.Article)
                        {
                            ArticleWhere(shortName, where, join, group);
                        }
                        else if (type == ConfigItemTypes.MonitorView)
                        {
                            MonitorViewWhere(shortName, where, join, group);
                        }
                        else if (type == ConfigItemTypes.MonitorAgentConfigurationBackup)
                        {
                            MonitorAgentConfigurationBackupWhere(shortName, where, join, group);
                        }
                        else if (type == ConfigItemTypes.LogPoint)
                        {
                            LogPointWhere(shortName, where, join, group);
                        }
                        else if (type == ConfigItemTypes.Contract)
                        {
                            ContractWhere(shortName, where, join, group);
                        }
                        else if (type == ConfigItemTypes.Service)
                        {
                            ServiceWhere(shortName, where, join, group);
                        }
                        else if (type == ConfigItemTypes.System)
                        {
                            SystemWhere(shortName, where, join, group);
                        }
                        else
                        {
                            // Integration, MessageType, EndPoint, ArticleTag, LogView, Role and
                            // MonitorAgent have no handler, so any criterion other than
                            // IncludeDeletedWhere on them throws.
                            throw new NotImplementedException($"Could not check where for {type}");
                        }

                        // Nested criteria are evaluated against the criterion's own type. For
                        // example, a Service criterion under a System query recurses with type
                        // Service and alias S, and conditions written there refer to S, so that
                        // table has to be joined by the parent's criterion.
                        var subShortName = GetShortName(qw.Type);

                        RecursiveWhere(qw.Type, subShortName, qw.Joins, where, join);
                    }
                }
            }
        }

        /// <summary>
        /// Turns one group of criteria on a System query into conditions. ItemWhere on System
        /// filters SY itself, while ItemWhere on Service or Contract joins S or C from SY and
        /// filters that alias. ItemIdWhere accepts only Contract. IntItemPropertyWhere applies only
        /// entries for System and skips others without error, and any other criterion class throws.
        /// </summary>
        private void SystemWhere(string shortName, List<string> where, List<string> join,
            IGrouping<Type, IQueryWhere> group)
        {
            if (group.Key == typeof(ItemWhere))
            {
                // Grouping by target type gives one condition set per type; for example, two
                // System ItemWhere ids 2 and 5 become SY.[SystemId] IN (2,5).
                foreach (var innerGroup in group.Cast<ItemWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key == ConfigItemTypes.System)
                    {
                        CreateItemWhere(shortName, where, innerGroup, "SystemId");
                    }
                    else if (innerGroup.Key == ConfigItemTypes.Service)
                    {
                        join.AddRange(GetJoinTable("JOIN", ConfigItemTypes.System, innerGroup.Key, shortName));
                        var joinShortName = GetShortName(ConfigItemTypes.Service);
                        CreateItemWhere(joinShortName, where, innerGroup, "ServiceId");
                    }
                    else if (innerGroup.Key == ConfigItemTypes.Contract)
                    {
                        join.AddRange(GetJoinTable("JOIN", ConfigItemTypes.System, innerGroup.Key, shortName));
                        var joinShortName = GetShortName(ConfigItemTypes.Contract);
                        CreateItemWhere(joinShortName, where, innerGroup, "ContractId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key == typeof(ItemIdWhere))
            {
                foreach (var innerGroup in group.Cast<ItemIdWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key == ConfigItemTypes.Contract)
                    {
                        join.AddRange(GetJoinTable("JOIN", ConfigItemTypes.System, innerGroup.Key, shortName));
                        CreateItemIdWhere(GetShortName(ConfigItemTypes.Contract), where, innerGroup, "ContractId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key == typeof(IntItemPropertyWhere))
            {
                // Grouping on type and property name keeps each property's values in its own
                // condition; for example, values 1 and 3 for one property P give SY.[P] IN (1,3).
                foreach (var innerGroup in group.Cast<IntItemPropertyWhere>().ToList()
                             .GroupBy(g => new { g.Type, g.PropertyName }))
                {
                    if (innerGroup.Key.Type == ConfigItemTypes.System)
                    {
                        CreateItemIntWhere(shortName, where, innerGroup.AsEnumerable(), innerGroup.Key.PropertyName);
                    }
                }
            }
            else
            {
                throw new NotImplementedException($"No implementation for where type {group.Key}");
            }
        }

        /// <summary>
        /// Same layout as the System handler, with Service as the home type. ItemWhere may target
        /// Service, System or Contract, ItemIdWhere only Contract, and IntItemPropertyWhere entries
        /// count only for Service.
        /// </summary>
        private void ServiceWhere(string shortName, List<string> where, List<string> join,
            IGrouping<Type, IQueryWhere> group)
        {
            if (group.Key == typeof(ItemWhere))
            {
                foreach (var innerGroup in group.Cast<ItemWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key == ConfigItemTypes.Service)
                    {
                        CreateItemWhere(shortName, where, innerGroup, "ServiceId");
                    }
                    else if (innerGroup.Key == ConfigItemTypes.System)
                    {
                        join.AddRange(GetJoinTable("JOIN", ConfigItemTypes.Service, innerGroup.Key, shortName));
                        var joinShortName = GetShortName(ConfigItemTypes.System);
                        CreateItemWhere(joinShortName, where, innerGroup, "SystemId");
                    }
                    else if (innerGroup.Key == ConfigItemTypes.Contract)
                    {
                        join.AddRange(GetJoinTable("JOIN", ConfigItemTypes.Service, innerGroup.Key, shortName));
                        var joinShortName = GetShortName(ConfigItemTypes.Contract);
                        CreateItemWhere(joinShortName, where, innerGroup, "ContractId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key == typeof(ItemIdWhere))
            {
                foreach (var innerGroup in group.Cast<ItemIdWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key == ConfigItemTypes.Contract)
                    {
                        join.AddRange(GetJoinTable("JOIN", ConfigItemTypes.Service, innerGroup.Key, shortName));
                        CreateItemIdWhere(GetShortName(ConfigItemTypes.Contract), where, innerGroup, "ContractId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key == typeof(IntItemPropertyWhere))
            {
                foreach (var innerGroup in group.Cast<IntItemPropertyWhere>().ToList()
                             .GroupBy(g => new { g.Type, g.PropertyName }))
                {
                    if (innerGroup.Key.Type == ConfigItemTypes.Service)
                    {
                        CreateItemIntWhere(shortName, where, innerGroup.AsEnumerable(), innerGroup.Key.PropertyName);
                    }
                }
            }
            else
            {
                throw new NotImplementedException($"No implementation for where type {group.Key}");
            }
        }

        /// <summary>
        /// Contract as home type: ItemWhere on System or Service joins from C. ItemIdWhere for
        /// Contract filters C directly with no join, whereas the System and Service handlers need
        /// the join for a Contract id.
        /// </summary>
        private void ContractWhere(string shortName, List<string> where, List<string> join,
            IGrouping<Type, IQueryWhere> group)
        {
            if (group.Key == typeof(ItemWhere))
            {
                foreach (var innerGroup in group.Cast<ItemWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key == ConfigItemTypes.Contract)
                    {
                        CreateItemWhere(shortName, where, innerGroup, "ContractId");
                    }
                    else if (innerGroup.Key == ConfigItemTypes.System)
                    {
                        join.AddRange(GetJoinTable("JOIN", ConfigItemTypes.Contract, innerGroup.Key, shortName));
                        CreateItemWhere(GetShortName(ConfigItemTypes.System), where, innerGroup, "SystemId");
                    }
                    else if (innerGroup.Key == ConfigItemTypes.Service)
                    {
                        join.AddRange(GetJoinTable("JOIN", ConfigItemTypes.Contract, innerGroup.Key, shortName));
                        CreateItemWhere(GetShortName(ConfigItemTypes.Service), where, innerGroup, "ServiceId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key == typeof(ItemIdWhere))
            {
                foreach (var innerGroup in group.Cast<ItemIdWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key == ConfigItemTypes.Contract)
                    {
                        CreateItemIdWhere(shortName, where, innerGroup, "ContractId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key == typeof(IntItemPropertyWhere))
            {
                foreach (var innerGroup in group.Cast<IntItemPropertyWhere>().ToList()
                             .GroupBy(g => new { g.Type, g.PropertyName }))
                {
                    if (innerGroup.Key.Type == ConfigItemTypes.Contract)
                    {
                        CreateItemIntWhere(shortName, where, innerGroup.AsEnumerable(), innerGroup.Key.PropertyName);
                    }
                }
            }
            else
            {
                throw new NotImplementedException($"No implementation for where type {group.Key}");
            }
        }

        /// <summary>
        /// Log points support only id criteria. LogPoint ids and MessageType ids both filter
        /// columns of LP itself, so no join is added. A group of ItemWhere throws on its first
        /// entry, and other criterion classes throw as well.
        /// </summary>
        private void LogPointWhere(string shortName, List<string> where, List<string> join,
            IGrouping<Type, IQueryWhere> group)
        {
            if (group.Key == typeof(ItemWhere))
            {
                foreach (var innerGroup in group.Cast<ItemWhere>().GroupBy(qw => qw.Type))
                {
                    throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                }
            }
            else if (group.Key == typeof(ItemIdWhere))
            {
                foreach (var innerGroup in group.Cast<ItemIdWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key == ConfigItemTypes.LogPoint)
                    {
                        CreateItemIdWhere(shortName, where, innerGroup, "LogPointId");
                    }
                    else if (innerGroup.Key == ConfigItemTypes.MessageType)
                    {
                        CreateItemIdWhere(shortName, where, innerGroup, "MessageTypeId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else
            {
                throw new NotImplementedException($"No implementation for where type {group.Key}");
            }
        }

        /// <summary>
        /// Backups filter on their own key column, or for MonitorAgent criteria join [Sources] as
        /// MA by SourceId and filter there. The inline join text equals what JoinTableNames gives
        /// for this pair with JOIN, so Distinct merges the two when both appear.
        /// </summary>
        private void MonitorAgentConfigurationBackupWhere(string shortName, List<string> where, List<string> join,
            IGrouping<Type, IQueryWhere> group)
        {
            if (group.Key == typeof(ItemWhere))
            {
                foreach (var innerGroup in group.Cast<ItemWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key == ConfigItemTypes.MonitorAgentConfigurationBackup)
                    {
                        CreateItemWhere(shortName, where, innerGroup, "SourceConfigurationBackupId");
                    }
                    else if (innerGroup.Key == ConfigItemTypes.MonitorAgent)
                    {
                        var joinShortName = GetShortName(ConfigItemTypes.MonitorAgent);
                        var joinTable = GetTable(ConfigItemTypes.MonitorAgent, joinShortName);
                        // string.Format on already interpolated text without braces returns it
                        // unchanged.
                        join.Add(string.Format($"JOIN {joinTable} ON {joinShortName}.[SourceId] = {shortName}.[SourceId]"));
                        CreateItemWhere(joinShortName, where, innerGroup, "SourceId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key == typeof(ItemIdWhere))
            {
                foreach (var innerGroup in group.Cast<ItemIdWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key == ConfigItemTypes.MonitorAgentConfigurationBackup)
                    {
                        CreateItemIdWhere(shortName, where, innerGroup, "SourceConfigurationBackupId");
                    }
                    else if (innerGroup.Key == ConfigItemTypes.MonitorAgent)
                    {
                        var joinShortName = GetShortName(ConfigItemTypes.MonitorAgent);
                        var joinTable = GetTable(ConfigItemTypes.MonitorAgent, joinShortName);
                        join.Add(string.Format($"JOIN {joinTable} ON {joinShortName}.[SourceId] = {shortName}.[SourceId]"));
                        CreateItemIdWhere(joinShortName, where, innerGroup, "SourceId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else
            {
                throw new NotImplementedException($"No implementation for where type {group.Key}");
            }
        }

        /// <summary>
        /// Also adds the monitor view type condition that CreateWhere already added, and Distinct
        /// collapses the two. Integration and Role criteria go through the link tables IIMV and
        /// RIMV. For ItemWhere the related table is joined as well so Name and Description can be
        /// matched, while ItemIdWhere filters the link table's id column and needs no second join.
        /// </summary>
        private void MonitorViewWhere(string shortName, List<string> where, List<string> join,
            IGrouping<Type, IQueryWhere> group)
        {
            where.Add(shortName + ".[MessageViewType] = 2");
            if (group.Key == typeof(ItemWhere))
            {
                foreach (var innerGroup in group.Cast<ItemWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key == ConfigItemTypes.MonitorView)
                    {
                        CreateItemWhere(shortName, where, innerGroup, "MessageViewId");
                    }
                    else if (innerGroup.Key == ConfigItemTypes.Integration)
                    {
                        join.Add($"JOIN [IntegrationsInMessageViews] AS [IIMV] ON IIMV.[MessageViewId] = {shortName}.[MessageViewId]");
                        var joinShortName = GetShortName(ConfigItemTypes.Integration);
                        var joinTable = GetTable(ConfigItemTypes.Integration, joinShortName);
                        join.Add(string.Format($"JOIN {joinTable} ON {joinShortName}.[IntegrationId] = IIMV.[IntegrationId]"));
                        CreateItemWhere(joinShortName, where, innerGroup, "IntegrationId");
                    }
                    else if (innerGroup.Key == ConfigItemTypes.Role)
                    {
                        join.Add($"JOIN [RolesInMessageViews] AS [RIMV] ON RIMV.[MessageViewId] = {shortName}.[MessageViewId]");
                        var joinShortName = GetShortName(ConfigItemTypes.Role);
                        var joinTable = GetTable(ConfigItemTypes.Role, joinShortName);
                        join.Add(string.Format($"JOIN {joinTable} ON {joinShortName}.[RoleId] = RIMV.[RoleId]"));
                        CreateItemWhere(joinShortName, where, innerGroup, "RoleId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key == typeof(ItemIdWhere))
            {
                foreach (var innerGroup in group.Cast<ItemIdWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key == ConfigItemTypes.MonitorView)
                    {
                        CreateItemIdWhere(shortName, where, innerGroup, "MessageViewId");
                    }
                    else if (innerGroup.Key == ConfigItemTypes.Integration)
                    {
                        join.Add($"JOIN [IntegrationsInMessageViews] AS [IIMV] ON IIMV.[MessageViewId] = {shortName}.[MessageViewId]");
                        CreateItemIdWhere("IIMV", where, innerGroup, "IntegrationId");
                    }
                    else if (innerGroup.Key == ConfigItemTypes.Role)
                    {
                        join.Add($"JOIN [RolesInMessageViews] AS [RIMV] ON RIMV.[MessageViewId] = {shortName}.[MessageViewId]");
                        CreateItemIdWhere("RIMV", where, innerGroup, "RoleId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else
            {
                throw new NotImplementedException($"No implementation for where type {group.Key}");
            }
        }

        /// <summary>
        /// ItemWhere on ArticleTag matches tag names through ATIA and [ArticleTags] AS AT.
        /// ItemTitleWhere on Article matches ids and titles on A, and ItemIdWhere takes Article ids
        /// on A or tag ids on the link table ATIA. These inner joins restrict articles to those
        /// with a matching tag, unlike the include LEFT JOIN, and can repeat an article once per
        /// matching tag.
        /// </summary>
        private void ArticleWhere(string shortName, List<string> where, List<string> join,
            IGrouping<Type, IQueryWhere> group)
        {
            if (group.Key == typeof(ItemWhere))
            {
                foreach (var innerGroup in group.Cast<ItemWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key == ConfigItemTypes.ArticleTag)
                    {
                        join.Add($"JOIN [ArticleTagsInArticles] AS [ATIA] ON ATIA.[ArticleId] = {shortName}.[ArticleId]");
                        var joinShortName = GetShortName(ConfigItemTypes.ArticleTag);
                        var joinTable = GetTable(ConfigItemTypes.ArticleTag, joinShortName);
                        join.Add(string.Format($"JOIN {joinTable} ON {joinShortName}.[ArticleTagId] = ATIA.[ArticleTagId]"));
                        CreateItemWhere(joinShortName, where, innerGroup, "ArticleTagId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key == typeof(ItemTitleWhere))
            {
                foreach (var innerGroup in group.Cast<ItemTitleWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key == ConfigItemTypes.Article)
                    {
                        CreateItemWhere(shortName, where, innerGroup, "ArticleId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else if (group.Key == typeof(ItemIdWhere))
            {
                foreach (var innerGroup in group.Cast<ItemIdWhere>().GroupBy(qw => qw.Type))
                {
                    if (innerGroup.Key == ConfigItemTypes.Article)
                    {
                        CreateItemIdWhere(shortName, where, innerGroup, "ArticleId");
                    }
                    else if (innerGroup.Key == ConfigItemTypes.ArticleTag)
                    {
                        join.Add($"JOIN [ArticleTagsInArticles] AS [ATIA] ON ATIA.[ArticleId] = {shortName}.[ArticleId]");
                        CreateItemIdWhere("ATIA", where, innerGroup, "ArticleTagId");
                    }
                    else
                    {
                        throw new NotImplementedException($"Could not check where for {innerGroup.Key}");
                    }
                }
            }
            else
            {
                throw new NotImplementedException($"No implementation for where type {group.Key}");
            }
        }

        /// <summary>
        /// Writes one property filter: several values give an IN list and a single value gives an
        /// equality. Values go into the SQL text as formatted, not as parameters. Groups from
        /// GroupBy are never empty, so Single finds exactly one item in the else branch.
        /// </summary>
        private void CreateItemIntWhere(string shortName, List<string> where,
            IEnumerable<IntItemPropertyWhere> items, string propertyName)
        {
            if (items.Count() > 1)
            {
                var ids = items.Select(i => $"{i.Value}")
                    .Aggregate((c, n) => $"{c},{n}");
                where.Add($"{shortName}.[{propertyName}] IN ({ids})");
            }
            else
            {
                where.Add($"{shortName}.[{propertyName}] = {items.Single().Value}");
            }
        }

        /// <summary>
        /// Filters a key column by the ids that are set. Entries with a null Id are skipped, and if
        /// none remain no condition is added. ItemWhere and ItemTitleWhere groups are passed in as
        /// well, through IGrouping covariance, which is how both CreateItemWhere overloads reuse
        /// this.
        /// </summary>
        private void CreateItemIdWhere(string shortName, List<string> @where,
            IGrouping<ConfigItemTypes, ItemIdWhere> innerGroup,
            string propertyName)
        {
            var ids = innerGroup.Where(i => i.Id.HasValue);
            if (ids.Count() > 0)
            {
                // For example, ids 3, null and 7 for alias S and ServiceId give S.[ServiceId] IN
                // (3,7), while a single id 4 gives S.[ServiceId] = 4.
                if (ids.Count() > 1)
                {
                    var idsString = ids.Select(i => $"{i.Id}")
                        .Aggregate((c, n) => $"{c},{n}");
                    where.Add($"{shortName}.[{propertyName}] IN ({idsString})");
                }
                else
                {
                    where.Add($"{shortName}.[{propertyName}] = {ids.Single().Id}");
                }
            }
        }

        /// <summary>
        /// Matches ItemWhere criteria first by id through CreateItemIdWhere, then by text on Name
        /// and Description using parameterised LIKE contains-searches. Each criterion's conditions
        /// are added separately, so all of them end up ANDed together.
        /// </summary>
        private void CreateItemWhere(string shortName, List<string> where,
            IGrouping<ConfigItemTypes, ItemWhere> innerGroup, string propertyName)
        {
            // Se om Id är definierat
            CreateItemIdWhere(shortName, where, innerGroup, propertyName);

            // Se om Name och Description är definierat
            foreach (var iw in innerGroup)
            {
                // Tags are matched on Name only; a Description on the criterion is not used.
                if (innerGroup.Key == ConfigItemTypes.ArticleTag)
                {
                    // Ignore that Name & Description is the same
                    if (string.IsNullOrEmpty(iw.Name) == false)
                    {
                        where.Add(CreateLikeEscaped(shortName + ".[Name] {0}",
                            iw.Name));
                    }
                }
                else
                {
                    // When Name and Description are both set and Strings.Compare reports them
                    // equal, one OR condition searches either column with a single parameter. For
                    // example, alias S gives (S.[Name] LIKE @valueN ESCAPE '\' OR S.[Description]
                    // LIKE @valueN ESCAPE '\'). The doubled braces survive interpolation as the
                    // {0} slot that CreateLikeEscaped fills.
                    if (string.IsNullOrEmpty(iw.Name) == false &&
                        string.IsNullOrEmpty(iw.Description) == false &&
                        Strings.Compare(iw.Name, iw.Description))
                    {
                        where.Add(CreateLikeEscaped($"({shortName}.[Name] {{0}} OR {shortName}.[Description] {{0}})",
                            iw.Name));
                    }
                    else
                    {
                        // Otherwise each field that is set must match in its own column, ANDed
                        // with the other conditions.
                        if (string.IsNullOrEmpty(iw.Name) == false)
                        {
                            where.Add(CreateLikeEscaped(shortName + ".[Name] {0}",
                                iw.Name));
                        }

                        if (string.IsNullOrEmpty(iw.Description) == false)
                        {
                            where.Add(CreateLikeEscaped(shortName + ".[Description] {0}",
                                iw.Description));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Title variant for articles: the id filter comes first, then one contains-search on Title
        /// for each criterion that has a title.
        /// </summary>
        private void CreateItemWhere(string shortName, List<string> where,
            IGrouping<ConfigItemTypes, ItemTitleWhere> innerGroup, string propertyName)
        {
            // Se om Id är definierat
            CreateItemIdWhere(shortName, where, innerGroup, propertyName);

            foreach (var iw in innerGroup)
            {
                // Null or empty titles add no condition, so a criterion with neither id nor title
                // leaves the filter unchanged.
                if (string.IsNullOrEmpty(iw.Title) == false)
                {
                    where.Add(CreateLikeEscaped(shortName + ".[Title] {0}",
                        iw.Title));
                }
            }
        }

        /// <summary>
        /// Registers a new Dapper string parameter for a contains-search and returns the format
        /// with its LIKE clause filled in. The running ParametersCount gives each call a fresh
        /// name, so several searches in one builder never share a parameter. Callers pass only
        /// non-empty text, since Replace on null would throw.
        /// </summary>
        internal string CreateLikeEscaped(string format, string value)
        {
            ParametersCount++;
            var nameParameterKey = $"@value{ParametersCount}";
            // Backslash is the escape character. It is doubled first, or the backslashes added for
            // % and _ would be doubled too. For example, 50%_a\b becomes 50\%\_a\\b, so the
            // wildcards match literally.
            var escaped = value.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
            // The value is wrapped in % on both sides, so the search matches the text anywhere in
            // the column.
            Parameters.Add(nameParameterKey, "%" + escaped + "%", DbType.String);
            // For example, format SY.[Name] {0} with the third parameter gives SY.[Name] LIKE
            // @value3 ESCAPE '\'.
            return string.Format(format, "LIKE " + nameParameterKey + " ESCAPE '\\'");
        }

        /// <summary>
        /// Returns all statement text appended so far; run it with the Parameters of the same
        /// instance.
        /// </summary>
        public override string ToString()
        {
            return this.sql.ToString();
        }
    }
}
