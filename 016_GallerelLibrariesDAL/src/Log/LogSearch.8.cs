/*
 * Searches logged events across every log database in a server share, building one filter subquery
 * per database and merging them with UNION. GetFlowSearchPostGroupResult groups the merged events
 * and adds one flag or count column for each post-group term. GetFlowSearchResults ranks each
 * service's events to pick its worst, oldest and newest event, plus a page of events when exactly
 * one service is searched; GetFlowSearch writes each of those query branches.
 * PopulateFlowSearchResult turns the rows from GetFlowSearchResults into per-service results
 * through callbacks, then looks up transport contracts in one batch and sorts each service's
 * events. Both query methods pass their table to CorrectDistributed before returning it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Dapper;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Log.Helpers;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Log.Search;

namespace Gallerel.Libraries.DAL.Log
{
    /// <summary>
    /// Implements additional LogSearch DAL functionality to the Data Access Layer
    /// Adds filter selection to the generic model classes for the services layer
    /// Handles parent/child/grandchild structures
    /// Handles sort order and pagination
    /// </summary>
    public partial class LogSearch : DataAccess
    {
        #region FlowSearchEvents

        public DataTable GetFlowSearchPostGroupResult(string applicationDatabase, string commonDatabase, SearchParameters searchParameters, FlowSearchHelper helper, List<string> parameters, DynamicParameters p, ServerShare share, List<FlowSearchHelper.PostGroupTerm> list, bool usedb, bool swapWithEditionDB = true)
        {
            // The outer SQL refers to each of these columns for grouping, the status join or the
            // term ranking, so every per-database subquery must return all of them.
            List<string> columns = new List<string>()
            {
                "EventId", "LogDateTime", "SequenceNo", "AgentSourceId", "LogStatusId"
            };

            // When joins can multiply rows, counting distinct EventId stops an event that appears
            // in several joined rows from being counted more than once. Otherwise every row is
            // counted.
            bool quickGroupBy = helper.HasRowMultiplyingJoins(searchParameters);
            string numberOfEvents = quickGroupBy ? "COUNT_BIG(DISTINCT [SR].[EventId])" : "COUNT_BIG(*)";
            List<string> unionParts = new List<string>();

            foreach (var db in share.LogDatabases)
            {
                bool filterAdded;
                // Each part is wrapped in parentheses because they are joined with UNION, which
                // also drops identical rows returned by more than one database.
                unionParts.Add($"({GetFlowSearchWhereFilter(searchParameters, helper, db, parameters, p, false, out filterAdded, columns, quickGroupBy, usedb, usedb)})");
            }

            string sql = "";
            string onLineCorrection = "";
            string groupBy = helper.GetGroupBy(searchParameters, true, out var groupBySelect, out var _, true, false);
            string lscTable = usedb == true ? "@nnStatusCodes" : "[LogStatusCodes] LSC WITH (NOLOCK)\r\n    JOIN [LogAgentSources] LS WITH (NOLOCK) ON (LS.[LogAgentSourceId]=LSC.[LogAgentSourceId])";
            string lscTableColumns = usedb == true ? "[LogStatus], [LogStatusCodeType], [LogAgentValueId]" : "LSC.[LogStatus], LSC.[LogStatusCodeType], LS.[LogAgentValueId]";
            string whereQuery = $"({string.Join("\r\nUNION\r\n", unionParts)})";

            // Flattens all post-group series into one list. A term's position in this list becomes
            // the number in its Term column, so code that reads Term0, Term1 and so on must
            // flatten the series in the same order.
            IEnumerable<FlowSearchHelper.PostGroupTerm> terms = helper.PostGroupSeries(searchParameters, null, parameters).SelectMany(series => series);
            List<FlowSearchHelper.PostGroupTerm> termList = terms.ToList();
            if (termList.Count > 0)
            {
                // DENSE_RANK gives rank 1 to the newest (nnLatest) and oldest (nnFirst) rows of
                // each database and group. Rows tied on both LogDateTime and SequenceNo all get
                // rank 1. The ranks are computed only when terms exist, because only the term
                // columns read them.
                whereQuery = $@"(
    SELECT [SRLogs].*
        ,DENSE_RANK() OVER (PARTITION BY [SRLogs].[LogDatabaseId], {groupBy} ORDER BY [LogDateTime] DESC, [SequenceNo] DESC) AS [nnLatest]
        ,DENSE_RANK() OVER (PARTITION BY [SRLogs].[LogDatabaseId], {groupBy} ORDER BY [LogDateTime] ASC, [SequenceNo] ASC) AS [nnFirst]
    FROM {whereQuery} AS [SRLogs]
)";

                // DistinctEvents counts each EventId once even when it appears on several rows of
                // the group.
                onLineCorrection = $@"
    ,MAX(CASE WHEN [SR].[nnLatest]=1 THEN [SR].[SequenceNo] END) AS [LatestSequenceNo]
    ,MIN(CASE WHEN [SR].[nnFirst]=1 THEN [SR].[SequenceNo] END) AS [FirstSequenceNo]
    ,COUNT_BIG(DISTINCT [SR].[EventId]) AS [DistinctEvents]"; // Note that we are counting messages and events here, for metrics we do not use the total number of events

                for (int i = 0; i<termList.Count; i++)
                {
                    var condition = termList[i].Condition;
                    string expression;
                    // Example: a group holds three events and only the newest one matches the
                    // condition. [ANY] and [LATEST] give 1, [FIRST] gives 0, and any other
                    // operator gives a count of 1 distinct event.
                    switch (termList[i].Operator)
                    {
                        case "[ANY]":
                            expression = $"MAX(CASE WHEN ({condition}) THEN 1 ELSE 0 END)";
                            break;
                        case "[LATEST]":
                            expression = $"MAX(CASE WHEN [SR].[nnLatest]=1 AND ({condition}) THEN 1 ELSE 0 END)";
                            break;
                        case "[FIRST]":
                            expression = $"MAX(CASE WHEN [SR].[nnFirst]=1 AND ({condition}) THEN 1 ELSE 0 END)";
                            break;
                        default:
                            expression = $"COUNT_BIG(DISTINCT CASE WHEN ({condition}) THEN [SR].[EventId] END)";
                            break;
                    }
                    onLineCorrection += $"\r\n    ,{expression} AS [Term{i.ToString(CultureInfo.InvariantCulture)}]";
                }
            }

            // Status type rule: when no status code matches, a negative LogStatusId counts as 4
            // and a positive one as 1. A zero LogStatusId with no match gives NULL, which MAX
            // ignores. Example: one unmatched row with status -5 and a matched row of type 2 give
            // 4 for the group.
            sql = $@";WITH [LSCodes] AS (
    SELECT {lscTableColumns}
    FROM {lscTable}
)
SELECT TOP ({(MaxGroupFactRows+1).ToString(CultureInfo.InvariantCulture)})
    [SR].[LogDatabaseId]
    ,{groupBySelect}
    ,{numberOfEvents} AS [NumberOfEvents]
    ,CONVERT(NVARCHAR(40), MIN([SR].[LogDateTime]), 127) AS [FirstLogDateTime]
    ,CONVERT(NVARCHAR(40), MAX([SR].[LogDateTime]), 127) AS [LastLogDateTime]
    ,MAX(CASE
        WHEN (LSC.[LogStatusCodeType] IS NULL AND SR.[LogStatusId]<0) THEN 4 -- 4 = error
        WHEN (LSC.[LogStatusCodeType] IS NULL AND SR.[LogStatusId]>0) THEN 1 -- 1 = info
        ELSE LSC.[LogStatusCodeType] END) AS [LogStatusCodeType]{onLineCorrection}
FROM {whereQuery} AS [SR]
LEFT JOIN [LSCodes] LSC ON (LSC.[LogAgentValueId]=SR.[AgentSourceId] AND LSC.[LogStatus]=SR.[LogStatusId])
GROUP BY [SR].[LogDatabaseId], {groupBy} {"OPTION (RECOMPILE)"}";

            DataTable result = GetDataTableWithParameters(sql, p);

            // HandleSpecialBinningForGroupBy can return a different table, so its return value
            // replaces result before the term and distribution steps run.
            result = helper.HandleSpecialBinningForGroupBy(searchParameters, result);

            // Term rows are filled in only when correction is On and the status codes come from
            // the real tables rather than table variables.
            if (searchParameters.CorrectionMethod == CorrectionMethodKind.On && usedb == false)
            {
                helper.PopulateRowsPostGroupTerm(result);
            }

            CorrectDistributed(result, share);

            return result;
        }

        #region getFlowSearchResults
        /// <summary>
        /// Creates SQL and performs a complex UNION SELECT to the LOG database to find Services that matches the search
        /// 
        /// Handles paging already here
        /// </summary>
        public DataTable GetFlowSearchResults(string applicationDatabase, string commonDatabase, SearchParameters searchParameters, FlowSearchHelper helper, List<string> parameters, ServerShare share, DynamicParameters p, out int numberOfRows)
        {
            // usedb is true whenever the share lists any log database. The query then joins the
            // @nnSv table variables instead of the configuration tables.
            bool usedb = share.LogDatabases.Any();

            bool oneService = searchParameters.SearchServices.Count == 1;

            SortOrderKind sortOrder = searchParameters.SortOrder ?? SortOrderKind.Auto;
            // Service ids are written into the SQL as a comma-separated literal list. This list is
            // used only in the non-usedb branch of the Services join.
            string inServiceIds = searchParameters.SearchServices.Count > 0 ? " AND S.[ServiceId] IN (" + string.Join(",", searchParameters.SearchServices) + ") " : string.Empty;

            string sortOrderString = helper.SortOrder(sortOrder);

            // Quick mode applies only when no search groups are given and no joins multiply rows.
            // In quick mode each row stands alone and NumberOfRows comes from a plain per-service
            // count.
            bool quickGroupBy = searchParameters.SearchGroups.Count == 0 && !helper.HasRowMultiplyingJoins(searchParameters);
            string messageType = !quickGroupBy ? ", [SR].[MessageTypeId]" : string.Empty;
            string selectDefinitions = quickGroupBy ? ", 1 AS [DistinctEvents], 0 AS [Term0]" : @",1 AS [DistinctEvents]
        ,MAX(CASE WHEN [SR].[nnLatest]=1 THEN [SR].[SequenceNo] ELSE [SR].[SequenceNo] END) AS [LatestSequenceNo]
        ,MIN(CASE WHEN [SR].[nnFirst]=1 THEN [SR].[SequenceNo] ELSE [SR].[SequenceNo] END) AS [FirstSequenceNo]
        ,0 AS [Term0]";

            List<string> unionParts = new List<string>();
            foreach (var db in share.LogDatabases)
            {
                bool filterAdded;
                unionParts.Add(GetFlowSearchWhereFilter(searchParameters, helper, db, parameters, p, false, out filterAdded, ServiceSearchEventDetailColumns, true, usedb, usedb).ToString());
            }
            
            // SearchResult uses DISTINCT to remove duplicate rows across databases.
            // SearchResult_Outer2 keeps only events whose endpoint and message type belong to the
            // same transport contract of a service, so an event that matches several contracts
            // gives several rows. StatusRank is the status code type, or 4 for a negative and 1
            // for a positive unmatched LogStatusId, else 0. Within each service, RowNumber follows
            // the chosen sort, RowNumber_StatusCode puts the highest StatusRank and then the
            // newest row first, and Newest and Oldest order rows by time. The branches tag rows -1
            // (worst), -2 (oldest), -3 (newest), or with their RowNumber.
            string sql = $@";WITH [SearchResult] AS (
    SELECT DISTINCT [SR].[EventId], [SR].[LogDatabaseId], SR.[LogDateTime], SR.[SequenceNo], [SR].[AgentSourceId], SR.[LogStatusId], SR.[EndPointId], SR.[MessageTypeId]
    FROM ({String.Join("\r\nUNION\r\n", unionParts)}) AS [SR]
)
,[SearchResult_Outer2] AS (
    SELECT
        E.[EventId], LSC.[LogStatusCodeId], S.[ServiceId], TC.[TransportContractId], E.[LogDatabaseId],
        ISNULL([LogStatusCodeType],(CASE WHEN [LogStatusId]<0 THEN 4 WHEN [LogStatusId]>0 THEN 1 ELSE 0 END)) AS [StatusRank],
        ROW_NUMBER() OVER(PARTITION BY S.[ServiceId] ORDER BY [LogDateTime] {sortOrderString}, [SequenceNo] DESC) AS [RowNumber],
        ROW_NUMBER() OVER(PARTITION BY S.[ServiceId] ORDER BY ISNULL([LogStatusCodeType],(CASE WHEN [LogStatusId]<0 THEN 4 WHEN [LogStatusId]>0 THEN 1 ELSE 0 END)) DESC, [LogDateTime] DESC, [SequenceNo] DESC) AS [RowNumber_StatusCode],
        ROW_NUMBER() OVER(PARTITION BY S.[ServiceId] ORDER BY [LogDateTime] DESC, [SequenceNo] DESC) AS [RowNumber_Newest],
        ROW_NUMBER() OVER(PARTITION BY S.[ServiceId] ORDER BY [LogDateTime] ASC, [SequenceNo] ASC) AS [RowNumber_Oldest],
        [LogDateTime], [SequenceNo]{messageType}
    FROM [SearchResult] E
    LEFT JOIN {(usedb ? "@nnSvLogAgentSources LGS" : "[LogAgentSources] LGS WITH (NOLOCK)")} ON (LGS.[LogAgentValueId]=[E].[AgentSourceId])
    LEFT JOIN {(usedb ? "@nnSvLogStatusCodes LSC" : "[LogStatusCodes] LSC WITH (NOLOCK)")} ON (LSC.[LogAgentSourceId]=LGS.[LogAgentSourceId] AND LSC.[LogStatus]=[E].[LogStatusId])
    JOIN {(usedb ? "@nnSvEndPoints EPITC" : "[EndPointsInTransportContracts] EPITC WITH (NOLOCK)")} ON (EPITC.[EndPointId]=[E].[EndPointId])
    JOIN {(usedb ? "@nnSvMessageTypes MTITC" : "[MessageTypesInTransportContracts] MTITC WITH (NOLOCK)")} ON (MTITC.[MessageTypeId]=[E].[MessageTypeId])
    JOIN {(usedb ? "@nnSvTransportContracts TC" : "[TransportContracts] TC WITH (NOLOCK)")} ON (TC.[TransportContractId]=EPITC.[TransportContractId] AND TC.[TransportContractId]=MTITC.[TransportContractId])
    JOIN {(usedb ? "@nnSvServices S ON (TC.[ServiceId]=S.[ServiceId])" : $"[Services] S WITH (NOLOCK) ON (TC.[ServiceId]=S.[ServiceId] AND S.[IsDeleted]=0 {inServiceIds})")}
)
{GetFlowSearch(selectDefinitions, "-1", "(SELECT COUNT(*) FROM [SearchResult_Outer2] E2 WHERE [E].[ServiceId]=[E2].[ServiceId])", quickGroupBy, "[RowNumber_StatusCode]=1")}
UNION ALL
{GetFlowSearch(selectDefinitions, "-2", "0", quickGroupBy, "[RowNumber_Oldest]=1")}
UNION ALL
{GetFlowSearch(selectDefinitions, "-3", "0", quickGroupBy, "[RowNumber_Newest]=1")}{(oneService ? $"\r\nUNION ALL\r\n{GetFlowSearch(selectDefinitions, "[RowNumber]", "0", quickGroupBy, "[RowNumber] <= @end")}" : string.Empty)} {"OPTION (RECOMPILE)"}";
            
            // An empty table gives a count of 0. Otherwise the count is read from a -1 row, or
            // from the first row when there is none. In quick mode only the -1 branch carries a
            // non-zero NumberOfRows, because the -2 and -3 rows carry 0.
            DataTable result = GetDataTableWithParameters(sql, p);
            if (result.Rows.Count == 0)
            {
                numberOfRows = 0;
                return result;
            }

            DataRow countRow = result.Rows.Cast<DataRow>().FirstOrDefault(r => Convert.ToInt64(r["RowNumber"], CultureInfo.InvariantCulture) == -1) ?? result.Rows[0];
            numberOfRows = Convert.ToInt32(countRow["NumberOfRows"], CultureInfo.InvariantCulture);
            CorrectDistributed(result, share);

            return result;
        }
        private static string GetFlowSearch(string selectDefinition, string rowNumberLitteral, string additionalCondition, bool quickGroupBy, string whereCondition)
        {
            return $"SELECT TOP (@limit) [NumberOfRows], [LogDatabaseId], {rowNumberLitteral} AS [RowNumber], [E].[EventId], [StatusRank], [LogStatusCodeId], [ServiceId], [TransportContractId], {(quickGroupBy ? "0 AS [MessageType], [LogDateTime], [SequenceNo]":"[MessageTypeId] AS [MessageType]")} {selectDefinition}\r\nFROM [SearchResult_Outer2] E\r\nCROSS JOIN (SELECT {(quickGroupBy == false ? "MAX([RowNumber_StatusCode]) AS [NumberOfRows]" : $"{additionalCondition} AS [NumberOfRows]")} FROM [SearchResult_Outer2] E2 WHERE [E].[ServiceId]=[E2].[ServiceId]) CA\r\nWHERE ([E].[ServiceId] IS NOT NULL AND {whereCondition})";
        }
        #endregion

        /// <summary>
        /// Fills result.Services with one entry per ServiceId found in the rows from
        /// GetFlowSearchResults. The entries are filled through callbacks handed to
        /// HandleFlowSearchResult, then completed with contracts and sorted events.
        /// </summary>
        public void PopulateFlowSearchResult(string applicationDatabase, string commonDatabase, DataTable rows, FlowSearchResult result, string? requestFilter, ServerShare share, SearchParameters searchParameters, FlowSearchHelper helper, List<string> parameters, bool oneService, List<int> allTransportContractsIDs, List<int> spTransportContractsIDs, List<string> spMessageTypes)
        {
            // - Groups indata per Row["ServiceID"], fyll fält i FlowSearchResult för varje rad: MessageFlow, OldestMessage, LatestMessage
            var dictByServiceId = new Dictionary<int, FlowSearchResultService>();
            // specialCase is 1 when exactly one service was searched and 0 otherwise.
            var specialCase = oneService ? 1 : 0; // Indikator om för har filtrerats med 1 tjänst i taget eller alla

            result.Services = new List<FlowSearchResultService>();

            // The first service entry is created on whichever row arrives first. A positive
            // NumberOfRows always overwrites the total. A -1 row sets the worst Event, sets the
            // total even when it is 0, and creates a new Events list. A -2 row sets OldestEvent
            // and a -3 row sets NewestEvent.
            HandleFlowSearchResult(rows, (serviceId, numberOfRows, rowNumber, e) =>
            {
                if (!dictByServiceId.ContainsKey(serviceId))
                {
                    dictByServiceId[serviceId] = new FlowSearchResultService();
                }

                if (numberOfRows > 0)
                {
                    dictByServiceId[serviceId].TotalNumberOfEvents = numberOfRows;
                }
                
                if (rowNumber == -1)
                {
                    dictByServiceId[serviceId].Event = e;
                    dictByServiceId[serviceId].TotalNumberOfEvents = numberOfRows;
                    dictByServiceId[serviceId].Events = new List<FlowSearchResultEvent>();
                }
                else if (rowNumber == -2)
                {
                    dictByServiceId[serviceId].OldestEvent = e;
                }
                else if (rowNumber == -3)
                {
                    dictByServiceId[serviceId].NewestEvent = e;
                }

                return 1;
            },
            (serviceId, e) => // act when we have granular results (only when we select 1 service at a time)
            {
                // The Events list exists only after the -1 row for this service has been handled,
                // so granular rows must arrive after that row.
                dictByServiceId[serviceId].Events.Add(e);
                return 1;
            },
            // get LogStatusCode metadata for each row and add it to FlowSearchResult object Event
            // Compare DB in search result with Local DB and translate the ID to LocalDB specific
            null,
            !requestFilter.HasValue() && oneService == true ? new Func<int, Guid, Model.Config.LogStatusCode?, int>((serviceId, eventId, LSC) =>
            {
                FlowSearchResultService svc = dictByServiceId[serviceId];
                if (svc.Event.EventId == eventId)
                {
                    svc.Event.LogStatusCode = LSC;
                }
                else if (svc.OldestEvent.EventId == eventId)
                {
                    svc.OldestEvent.LogStatusCode = LSC;
                }
                else if (svc.NewestEvent.EventId == eventId)
                {
                    svc.NewestEvent.LogStatusCode = LSC;
                }

                return 1;
            }):null,
            allTransportContractsIDs, spTransportContractsIDs, spMessageTypes,
            (serviceId, tc) =>
            {
                dictByServiceId[serviceId].TransportContract = tc;
                return 1;
            },
            share, specialCase == 1 && requestFilter.HasValue() ? new FlowSearchResultEvent() { TransportContract = new TransportContract() { Name = requestFilter, StatusTimeThresholdInHours = 24 }, EventId = Guid.Empty, Attachments = new List<Attachment>() } : null);

            // Collects the contract id of each service's worst event and fetches all of them in
            // one call, which is skipped when the list is empty. Each Event then gets its contract
            // by looking up its own id.
            var transportContractIds = dictByServiceId.Where(w => w.Value != null && w.Value.Event != null).Select(s => s.Value.Event.TransportContractId).ToList(); // We need this back as we just need TransportContractId back 
            var contractDictionary = transportContractIds.Count > 0 ? new MetadataDataAccess(dbContext).GetTransportContractsRange(commonDatabase, transportContractIds) : [];
            foreach(var serviceId in dictByServiceId.Keys)
            {
                if (dictByServiceId[serviceId].Event != null)
                {
                    dictByServiceId[serviceId].Event.TransportContract = contractDictionary[dictByServiceId[serviceId].Event.TransportContractId];
                }
            }
            
            // Slutpopulera det som behövs först i Event-objektet och därefter ServiceID-objektet
            foreach (var serviceId in dictByServiceId.Keys)
            {
                // Sort order example: StatusRank 4 comes before 1. At equal rank, an event logged
                // at 10:05 comes before one at 10:00. At equal time, sequence 7 comes before 3.
                Comparison<FlowSearchResultEvent> eventsResult = (FlowSearchResultEvent x, FlowSearchResultEvent y) =>
                {
                    int compare = 0;
                    compare = y.StatusRank.CompareTo(x.StatusRank); // Felaktiga loggposter först
                    if (compare != 0)
                        return compare;

                    compare = y.LogDateTime.CompareTo(x.LogDateTime); // Senaste först
                    if (compare != 0)
                        return compare;

                    compare = y.SequenceNo.CompareTo(x.SequenceNo);
                    return compare;
                    };

                // The worst Event is coalesced with the argument true and the other events with
                // the default. The event list is sorted only after its events are coalesced.
                dictByServiceId[serviceId].Event?.CoalesceGroups(true);
                dictByServiceId[serviceId].OldestEvent?.CoalesceGroups();
                dictByServiceId[serviceId].NewestEvent?.CoalesceGroups();
                dictByServiceId[serviceId].Events?.ForEach(e => e.CoalesceGroups());
                dictByServiceId[serviceId].Events?.Sort(eventsResult);
            }
            

            // The services list is taken from the dictionary values, one entry per ServiceId.
            result.Services = dictByServiceId.Values.ToList();
        }

        #endregion
    }
}
