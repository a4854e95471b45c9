/*
 * Reads and merges log point configuration through stored procedures, turning joined result rows
 * into LogPoint objects with their end point, message type and metric list attached. Public
 * selectors build Dapper DynamicParameters and hand them to one of two private mappers. Query
 * handles the full shape, which includes end point type and log agent. QuerySimple handles the
 * shorter shape used by the merge procedure. Both mappers fold consecutive rows sharing a
 * LogPointId into a single LogPoint, so the procedures must return rows grouped by that id.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.DAL.TableTypes;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.DAL.Config
{
    public class LogPoints : DataAccess
    {
        public LogPoints(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        /// <summary>
        /// Selects LogPoints by either sending, receiving or two-way connections using provided endPointId and/or provided messageTypeId for Pagination.
        /// </summary>
        /// <param name="endPointId">If supplied when we get receiving and sending points by EndPointId.</param>
        /// <param name="messageTypeId">If supplied when we get receiving and sending points by MessageTypeId.</param>
        public List<LogPoint> SelectByEndPointIdOrMessageTypeId(int? endPointId = null, int? messageTypeId = null)
        {
            // Uses a default LogPointsQuery for paging and filtering and discards the total count
            // output, returning only the selected page.
            return SelectByEndPointIdOrMessageTypeId(endPointId, messageTypeId, new LogPointsQuery(), out int totalNumberOfItems);
        }

        /// <summary>
        /// Selects LogPoints by either sending, receiving or two-way connections using provided endPointId and/or provided messageTypeId for Pagination.
        /// </summary>
        /// <param name="endPointId">If supplied when we get receiving and sending points by EndPointId.</param>
        /// <param name="messageTypeId">If supplied when we get receiving and sending points by MessageTypeId.</param>
        /// <param name="query">Query.</param>
        public List<LogPoint> SelectByEndPointIdOrMessageTypeId(int? endPointId, int? messageTypeId, LogPointsQuery query, out int totalNumberOfItems)
        {
            DynamicParameters p = new DynamicParameters();

            // Optional arguments are added only when set, so the procedure falls back to its own
            // defaults for an omitted endPointId, messageTypeId, filter or orderBy. An empty
            // filter or orderBy string counts as omitted.
            if (endPointId.HasValue)
                p.Add("@endPointId", endPointId);

            if (messageTypeId.HasValue)
                p.Add("@messageTypeId", messageTypeId);

            p.Add("@numberOfItems", query.NumberOfItems);
            p.Add("@page", query.Page);

            if (!string.IsNullOrEmpty(query.Filter))
                p.Add("@filter", query.Filter);

            p.Add("@direction", query.Direction);
            p.Add("@includeDeleted", query.IncludeDeleted);
            // Both date bounds are typed DateTime2 so the full .NET DateTime precision and range
            // reach the procedure, rather than the narrower SQL datetime.
            p.Add("@dateTimeStart", query.DateTimeStart, dbType: DbType.DateTime2);
            p.Add("@dateTimeEnd", query.DateTimeEnd, dbType: DbType.DateTime2);

            if (!string.IsNullOrEmpty(query.OrderBy))
                p.Add("@orderBy", query.OrderBy);

            // Output parameter that the procedure fills with the total row count across all pages;
            // it can be read only after the query has run.
            p.Add("@totalNumberOfItems", dbType: DbType.Int32, direction: ParameterDirection.Output);

            List<LogPoint> logPoints = Query(p, "cnfg_LogPoints_SelectByEndPointIdOrMessageTypeId");

            // If the procedure leaves the output null, the total is reported as 0.
            totalNumberOfItems = p.Get<int?>("@totalNumberOfItems") ?? 0;

            return logPoints;
        }

        public List<LogPoint> SelectByMetrics(List<Metric> metrics)
        {
            DynamicParameters p = new DynamicParameters();

            // Every metric must have MetricId set, since .Value on a null id throws
            // InvalidOperationException; the ids go to the procedure as a table-valued parameter
            // named metricIds.
            IdArrayTableType.AddIdTable(p, metrics.Select(m => m.MetricId.Value), "metricIds");

            return Query(p, "cnfg_LogPoints_SelectByMetricIds");
        }

        public List<LogPoint> Merge(List<LogPoint> logPoints)
        {
            DynamicParameters p = new DynamicParameters();

            // The whole list is sent as one table-valued parameter, so a single call merges all
            // rows. The result is read with QuerySimple, whose split columns omit end point type
            // and log agent.
            DataTable logPointsTable = LogPointTableType.Create(logPoints);

            p.Add("@data", logPointsTable, DbType.Object);

            return QuerySimple(p, "cnfg_LogPoints_Merge").ToList();
        }

        /// <summary>
        /// Query with sql.
        /// </summary>
        /// <param name="p"></param>
        /// <param name="procedureName"></param>
        private List<LogPoint> QuerySimple(DynamicParameters p, string procedureName)
        {
            // current holds the LogPoint built for the previous row; Dapper calls the lambda once
            // per row, and a new object is started only when LogPointId changes.
            LogPoint current = null;
            List<LogPoint> logPoints = new List<LogPoint>();

            using (var connection = CreateConnection())
            {
                // splitOn names the first column of each following object, so columns must come in
                // LogPoint, EndPoint, MessageType, Metric order. Example: rows (LogPointId 1,
                // metric 10), (1, 11) and (2, no metric) give two LogPoints, the first holding
                // metrics 10 and 11 and the second an empty list.
                connection.Query<LogPoint, EndPoint, MessageType, Metric, LogPoint>(
                    procedureName,
                    (lp, ep, mt, m) =>
                    {
                        if (current == null || current.LogPointId != lp.LogPointId)
                        {
                            lp.EndPoint = ep;
                            lp.MessageType = mt;

                            // A fresh list per new LogPoint lets later rows with the same id
                            // append to it.
                            lp.Metrics = [];

                            logPoints.Add(lp);

                            current = lp;
                        }

                        // A row without a metric still yields its LogPoint, just with nothing
                        // added.
                        if (m != null)
                            current.Metrics.Add(m);

                        return current;
                    },
                    p,
                    splitOn: "EndPointId,MessageTypeId,MetricId",
                    commandType: CommandType.StoredProcedure,
                    buffered: true);
            }

            // The list built in the callback is returned instead of Dapper's own result, which
            // holds one entry per row, repeats included.
            return logPoints;
        }

        /// <summary>
        /// Query with sql.
        /// </summary>
        /// <param name="p"></param>
        private List<LogPoint> Query(DynamicParameters p, string procedureName)
        {
            LogPoint current = null;
            List<LogPoint> logPoints = new List<LogPoint>();

            using (var connection = CreateConnection())
            {
                // Same row folding as QuerySimple, with EndPointType and LogAgent mapped between
                // EndPoint and MessageType and attached to the end point. If rows for one
                // LogPointId are not adjacent, that log point appears more than once.
                connection.Query<LogPoint, EndPoint, EndPointType, LogAgent, MessageType, Metric, LogPoint>(
                    procedureName,
                    (lp, ep, ept, las, mt, m) =>
                    {
                        if (current == null || current.LogPointId != lp.LogPointId)
                        {
                            lp.EndPoint = ep;
                            // ep is dereferenced here, so each row must carry end point columns,
                            // or a NullReferenceException is thrown.
                            lp.EndPoint.EndPointType = ept;
                            lp.EndPoint.LogAgent = las;
                            lp.MessageType = mt;

                            lp.Metrics = [];

                            logPoints.Add(lp);

                            current = lp;
                        }

                        if (m != null)
                            current.Metrics.Add(m);

                        return current;
                    },
                    p,
                    splitOn: "EndPointId,EndPointTypeId,LogAgentId,MessageTypeId,MetricId",
                    commandType: CommandType.StoredProcedure,
                    buffered: true);
            }

            return logPoints;
        }
    }
}
