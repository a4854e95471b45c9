/*
 * Reads and writes metric definitions and their values, keyed by interval type and time, through
 * SQL Server stored procedures. Write paths pack every value of the given metrics into one
 * table-valued parameter built by MetricValuesTableType and pass it to a merge procedure. Read
 * paths either map rows to Metric objects with Dapper or, for values, fill a DataTable over a
 * plain SqlCommand. MetricValuesTableType.GetMetrics then loads those rows back into the caller's
 * own Metric instances. Single-item overloads wrap the item in a list and delegate to the list
 * version.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Common.Sql.DAL.Base;
using Gallerel.Libraries.Models.Generic.Base.Time;
using Gallerel.Libraries.Models.Generic.Metrics.Storage;
using Gallerel.MonitoringAgent.BizTalk.DAL.TableTypes;

namespace Gallerel.MonitoringAgent.BizTalk.DAL.Metrics
{
    public class MetricsDataAccess : DataAccessConnect
    {
        public MetricsDataAccess(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Wraps the metric in a one-element list so the batch path handles it.
        /// </summary>
        public void MergeMaxValues(Metric metricsWithValues)
        {
            this.MergeMaxValues(new List<Metric> { metricsWithValues });
        }

        public void MergeMaxValues(List<Metric> metricsWithValues)
        {
            var p = new DynamicParameters();
            p.AddMetricValuesTable(metricsWithValues, "data");
            this.Execute("MetricValues_MergeMax", p);
        }

        public void MergeAddValues(List<Metric> metricsWithValues)
        {
            var p = new DynamicParameters();
            p.AddMetricValuesTable(metricsWithValues, "data");
            using var connection = this.GetSqlConnection();
            this.Execute("MetricValues_MergeAdd", p);
        }

        /// <summary>
        /// GetMetrics returns the same list it was given, so Single yields the passed metric
        /// itself, now filled with values read from the database.
        /// </summary>
        public Metric SelectValues(
            Metric metric,
            MetricIntervalTypes metricIntervalType,
            DateTimeRange dateTimeRange,
            Libraries.Models.Generic.Metrics.Storage.TimeZone timeZone)
        {
            return this.SelectValues(new List<Metric> { metric }, metricIntervalType, dateTimeRange, timeZone).Single();
        }

        /// <summary>
        /// Loads values for all given metrics in one round trip and writes them into each metric's
        /// own MetricValues. The returned list is the input list, and every metric must carry a
        /// MetricId value.
        /// </summary>
        public List<Metric> SelectValues(
            List<Metric> metrics,
            MetricIntervalTypes metricIntervalType,
            DateTimeRange dateTimeRange,
            Libraries.Models.Generic.Metrics.Storage.TimeZone timeZone)
        {
            var p = new List<SqlParameter>();
            p.AddIdTable(metrics.Select(m => m.MetricId.Value), "metricIds");
            p.Add(new SqlParameter("@metricIntervalType", SqlDbType.Int) { Value = Convert.ToInt32(metricIntervalType) });
            // Both range ends pass through StartOf with the minute unit, in line with the minute
            // truncation applied to the returned rows.
            p.Add(new SqlParameter("@dateTimeStart", DbType.DateTime2) { Value = dateTimeRange.Start.StartOf(DateTimes.Unit.Minutes) });
            p.Add(new SqlParameter("@dateTimeEnd", DbType.DateTime2) { Value = dateTimeRange.End.StartOf(DateTimes.Unit.Minutes) });
            // GetMetrics resolves returned TimeZoneId values against this list. With a null
            // timeZone the list stays empty, so any row that still carries a TimeZoneId makes that
            // lookup throw.
            var timeZones = new List<Libraries.Models.Generic.Metrics.Storage.TimeZone>();
            if (timeZone != null)
            {
                timeZones.Add(timeZone);
                p.Add(new SqlParameter("@timeZoneId", SqlDbType.Int) { Value = timeZone.TimeZoneId.Value });
            }
            else
            {
                p.Add(new SqlParameter("@timeZoneId", DBNull.Value));
            }
            // The result comes back as a DataTable because GetMetrics reads it by column position
            // through a DataTableReader.
            var data = this.QueryDataTable(p, "MetricValues_SelectByIds");

            return MetricValuesTableType.GetMetrics(metrics, data, metricIntervalType, timeZones);
        }

        /// <summary>
        /// Runs the stored procedure with ready-made SqlParameter objects and buffers the whole
        /// result into a DataTable. SqlDataAdapter.Fill opens the connection itself if it is
        /// closed, and the using blocks dispose both the connection and the command afterwards.
        /// </summary>
        private DataTable QueryDataTable(List<SqlParameter> p, string procedureName)
        {
            var dataTable = new DataTable();
            using (var connection = this.GetSqlConnection())
            {
                using (var command = new SqlCommand(procedureName, connection)
                {
                    CommandType = CommandType.StoredProcedure
                })
                {
                    command.Parameters.AddRange(p.ToArray());
                    // TimeSpan.FromMinutes(5).TotalSeconds is 300.0, so the command may run for up
                    // to 300 seconds.
                    command.CommandTimeout = Convert.ToInt32(TimeSpan.FromMinutes(5).TotalSeconds);
                    using (var da = new SqlDataAdapter(command))
                    {
                        da.Fill(dataTable);
                    }
                }
            }
            return dataTable;
        }

        public List<Metric> SelectAll()
        {
            var p = new DynamicParameters();
            return this.Query(p, "Metrics_SelectAll");
        }

        /// <summary>
        /// A null commandTimeoutSeconds leaves the command timeout at Dapper's default.
        /// </summary>
        public async Task<List<Metric>> SelectAllAsync(int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
        {
            var p = new DynamicParameters();
            return await this.QueryAsync(p, "Metrics_SelectAll", commandTimeoutSeconds).ConfigureAwait(false);
        }

        /// <summary>
        /// Single requires the insert procedure to return exactly one row. That row is mapped into
        /// a new Metric rather than updating the argument.
        /// </summary>
        public Metric Insert(Metric metric)
        {
            var p = new DynamicParameters();
            p.Add("@name", metric.Name);
            p.Add("@metricIntervalTypes", metric.MetricIntervalTypes);
            p.Add("@metricDataType", metric.MetricDataType);
            return this.Query(p, "Metrics_Insert").Single();
        }

        /// <summary>
        /// SingleOrDefault returns null when no metric has that name and throws if the procedure
        /// returns more than one row.
        /// </summary>
        public Metric SelectByName(string metricName)
        {
            var p = new DynamicParameters();
            p.Add("@name", metricName);
            return this.Query(p, "Metrics_SelectByName").SingleOrDefault();
        }

        /// <summary>
        /// Dapper maps each row's columns to Metric properties by name. ToList materialises every
        /// row before the using disposes the connection.
        /// </summary>
        private List<Metric> Query(DynamicParameters p, string procedureName)
        {
            using var connection = this.GetSqlConnection();
            return connection.Query<Metric>(procedureName, p, commandType: CommandType.StoredProcedure).ToList();
        }

        private async Task<List<Metric>> QueryAsync(DynamicParameters p, string procedureName, int? commandTimeoutSeconds = null)
        {
            using var connection = this.GetSqlConnection();
            // The awaited result is turned into a list inside the method, so all rows are in
            // memory before the connection is disposed.
            return (await connection.QueryAsync<Metric>(new CommandDefinition(
                procedureName,
                p,
                commandType: CommandType.StoredProcedure,
                commandTimeout: commandTimeoutSeconds)).ConfigureAwait(false)).ToList();
        }
    }
}
