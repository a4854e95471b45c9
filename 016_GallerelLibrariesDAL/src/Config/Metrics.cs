/*
 * Reads and writes metric definitions and metric values through SQL stored procedures, using the
 * connection and execution helpers of the DataAccess base class. Writes build Dapper parameters:
 * MergeValues sends all values in one table argument, and InsertInLogPoint reads back the new
 * metric. Value reads build SqlParameter lists. They either fill a DataTable that
 * MetricValuesTableType maps back onto the given metrics, or read rows one by one into MetricValue
 * objects. Each private query helper opens its own connection and disposes it before returning.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.DAL.Config
{
    public class Metrics : Gallerel.Libraries.DAL.Base.DataAccess
    {
        public Metrics(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
        }

        #region Metrics values
        /// <summary>
        /// Inserts or updates metric values
        /// </summary>
        public void MergeValues(List<Gallerel.Libraries.Model.Config.Metric> metricsWithValues, System.Guid correlationId)
        {
            var parameters = new Dapper.DynamicParameters();

            /* The stored procedure expects all metrics with values in a MetricValuesTable table type structure. */
            var metricValuesTable = Gallerel.Libraries.DAL.TableTypes.MetricValuesTableType.Create(metricsWithValues);

            // All metrics and their values travel in this single @data table argument, so one
            // procedure call merges the whole batch instead of one call per value.
            parameters.Add("@data", metricValuesTable, System.Data.DbType.Object);

            using (CreateConnection())
            {
                // Execute from the base class runs cnfg_MetricValues_Merge with the built
                // parameters. Nothing is returned to the caller.
                Execute(parameters, "cnfg_MetricValues_Merge");
            }

        }
        /// <summary>
        /// Gets metric values
        /// </summary>
        public List<Gallerel.Libraries.Model.Config.Metric> SelectValues(List<Gallerel.Libraries.Model.Config.Metric> metrics, Gallerel.Libraries.Model.Config.MetricIntervalTypes metricIntervalType, Gallerel.Libraries.Models.Generic.Base.Time.DateTimeRange dateTimeRange)
        {
            var sqlParameters = new List<global::Microsoft.Data.SqlClient.SqlParameter>();

            // Each metric's MetricId is read through .Value, so every metric passed in must have
            // an id set. The ids become one table parameter named metricIds, so the procedure
            // filters on all of them in a single call.
            Gallerel.Libraries.DAL.TableTypes.IdArrayTableType.AddIdTable(sqlParameters, metrics.Select(m => m.MetricId.Value), "metricIds");

            // The interval type enum is sent as its integer value. The same enum is later passed
            // to GetMetrics so the returned values are read for that interval.
            sqlParameters.Add(new global::Microsoft.Data.SqlClient.SqlParameter("@metricIntervalType", System.Data.SqlDbType.Int) { Value = System.Convert.ToInt32(metricIntervalType) });
            sqlParameters.Add(new global::Microsoft.Data.SqlClient.SqlParameter("@dateTimeStart", System.Data.DbType.DateTime2) { Value = dateTimeRange.Start });
            sqlParameters.Add(new global::Microsoft.Data.SqlClient.SqlParameter("@dateTimeEnd", System.Data.DbType.DateTime2) { Value = dateTimeRange.End });

            // The raw result rows are loaded untyped into a DataTable, and GetMetrics matches them
            // back onto the metrics that were passed in.
            var metricValuesTable = QueryDataTable(sqlParameters, "cnfg_MetricValues_SelectByIds");

            return Gallerel.Libraries.DAL.TableTypes.MetricValuesTableType.GetMetrics(metrics, metricValuesTable, metricIntervalType);
        }

        /// <summary>
        /// Gets metric values
        /// </summary>
        public List<Gallerel.Libraries.Model.Config.MetricValue> SelectValuesInLogPoints(Gallerel.Libraries.Model.Config.MetricIntervalTypes metricIntervalType, Gallerel.Libraries.Models.Generic.Base.Time.DateTimeRange dateTimeRange)
        {
            // Unlike SelectValues, no metric ids are sent, so the procedure is filtered only by
            // interval type and date range.
            List<global::Microsoft.Data.SqlClient.SqlParameter>? sqlParameters = new List<global::Microsoft.Data.SqlClient.SqlParameter>()
            {
                new global::Microsoft.Data.SqlClient.SqlParameter("@metricIntervalType", System.Data.SqlDbType.Int) { Value = System.Convert.ToInt32(metricIntervalType) },
                new global::Microsoft.Data.SqlClient.SqlParameter("@dateTimeStart", System.Data.DbType.DateTime2) { Value = dateTimeRange.Start },
                new global::Microsoft.Data.SqlClient.SqlParameter("@dateTimeEnd", System.Data.DbType.DateTime2) { Value = dateTimeRange.End }

            };

            // The overload taking the interval type reads each row as a timestamp plus a value and
            // stamps every result with that interval type.
            return Query(sqlParameters, "cnfg_MetricValues_SelectInLogPoints", metricIntervalType);
        }
        #endregion

        #region MetricInLogPoint
        /// <summary>
        /// Inserts a new metric in a logpoint
        /// </summary>
        public Gallerel.Libraries.Model.Config.Metric InsertInLogPoint(Gallerel.Libraries.Model.Config.LogPoint logPoint, Gallerel.Libraries.Model.Config.Metric metric, System.Guid correlationId)
        {
            var parameters = new Dapper.DynamicParameters();

            parameters.Add("@logPointId", logPoint.LogPointId.Value);

            parameters.Add("@name", metric.Name);
            parameters.Add("@metricIntervalTypes", metric.MetricIntervalTypes);
            parameters.Add("@metricDataType", metric.MetricDataType);

            parameters.Add("@domainUser", currentUser);
            parameters.Add("@correlationId", correlationId);

            // Single throws if the procedure returns no row or more than one, so a successful call
            // yields exactly one metric as read back by Dapper.
            return Query(parameters, "cnfg_MetricsInLogPoints_Insert").Single();
        }
        #endregion


        /// <summary>
        /// Dapper maps result columns onto Metric properties by name. ToList materializes the rows
        /// before the using block disposes the connection.
        /// </summary>
        List<Gallerel.Libraries.Model.Config.Metric> Query(Dapper.DynamicParameters p, string procedureName)
        {
            using (var connection = CreateConnection())
            {
                return Dapper.SqlMapper.Query<Gallerel.Libraries.Model.Config.Metric>(connection, procedureName, p, commandType: System.Data.CommandType.StoredProcedure).ToList();
            }
        }

        /// <summary>
        /// Runs a stored procedure through a plain SqlCommand and returns all rows untyped.
        /// AsSqlConnection converts the base connection because SqlCommand needs a SqlConnection.
        /// </summary>
        System.Data.DataTable QueryDataTable(List<global::Microsoft.Data.SqlClient.SqlParameter> p, string procedureName)
        {
            var dataTable = new System.Data.DataTable();

            using (var connection = CreateConnection())
            using (var command = new global::Microsoft.Data.SqlClient.SqlCommand(procedureName, AsSqlConnection(connection)))
            {
                command.CommandType = System.Data.CommandType.StoredProcedure;
                command.Parameters.AddRange(p.ToArray());
                // Uses the base class timeout instead of the SqlCommand default.
                command.CommandTimeout = DefaultCommandTimeoutSeconds;

                using (var adapter = new global::Microsoft.Data.SqlClient.SqlDataAdapter(command))
                {
                    // Fill builds the table's columns from the result set and loads every row. An
                    // empty result gives a table with no rows.
                    adapter.Fill(dataTable);
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Queries metric values
        /// </summary>
        List<Gallerel.Libraries.Model.Config.MetricValue> Query(List<global::Microsoft.Data.SqlClient.SqlParameter> sqlParameters, string procedureName, Gallerel.Libraries.Model.Config.MetricIntervalTypes metricIntervalType)
        {
            // Column 0 of every row must be the reading's date and column 1 its value, which
            // ReadValue decodes. All rows are read before the connection is disposed. An empty
            // result gives an empty list.
            var result = new List<Gallerel.Libraries.Model.Config.MetricValue>();

            using (var connection = CreateConnection())
            using (var command = GetSqlCommand(connection, procedureName, sqlParameters))
            {
                var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    var dateTime = reader.GetDateTime(0) /* DateTime of the metric value reading */;

                    var metricValue = Gallerel.Libraries.DAL.TableTypes.MetricValuesTableType.ReadValue(reader, 1);

                    result.Add(new Gallerel.Libraries.Model.Config.MetricValue() { Value = metricValue, MetricIntervalType = metricIntervalType, DateTime = dateTime });
                }
            }

            return result;
        }
    }
}
