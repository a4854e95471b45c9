using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Gallerel.Libraries.DAL.TableTypes;
/// <summary>
/// dbo.[MetricValuesTableType]
/// </summary>
class MetricValuesTableType
{
    /// <summary>
    /// Will return an empty DataTable with columns MetricId (int), MetricDataType (int), MetricIntervalType (int), DateTime (DateTime) and Value (byte[]).
    /// </summary>
    /// <returns></returns>
    internal static DataTable CreateEmpty()
    {
        return new DataTable()
        {
            Columns = {
                        new DataColumn("MetricId", typeof(int)),
                        new DataColumn("MetricDataType", typeof(int)),
                        new DataColumn("MetricIntervalType", typeof(int)),
                        new DataColumn("DateTime", typeof(DateTime)),
                        new DataColumn("Value", typeof(byte[]))
                    }
        };
    }

    /// <summary>
    /// Creates DataTable with columns MetricId (int), MetricDataType (int), MetricIntervalType (int), DateTime (DateTime) and Value (byte[]).
    /// </summary>
    /// <param name="metrics"></param>
    /// <returns></returns>
    internal static DataTable Create(List<Metric> metrics)
    {
        DataTable table = CreateEmpty();

        foreach (var metric in metrics)
        {
            // Each metric is expanded into one row per stored value, so a metric with no values
            // contributes no rows.
            foreach (var metricValue in metric.MetricValues)
            {
                var row = table.NewRow();
                // MetricId must have a value; a metric without an id throws here.
                row["MetricId"] = metric.MetricId.Value;
                row["MetricDataType"] = metric.MetricDataType;
                row["MetricIntervalType"] = metricValue.Value.MetricIntervalType;
                row["DateTime"] = metricValue.Value.DateTime;
                byte[] value = metricValue.Value.Value;
                // On little-endian hosts the bytes are reversed so the database always stores
                // big-endian; ReadValue undoes this. For example, 01 02 03 04 is stored as 04 03
                // 02 01.
                if (BitConverter.IsLittleEndian)
                {
                    // The array is cloned before reversing so the metric's own value is not
                    // changed in place.
                    value = (byte[])value.Clone();
                    Array.Reverse(value);
                }
                row["Value"] = value;

                table.Rows.Add(row);
            }
        }

        return table;
    }

    /// <summary>
    /// Inserter will process the saved data rows and merge metric data into inputted list.
    /// </summary>
    /// <param name="metrics"></param>
    /// <param name="data"></param>
    /// <param name="metricIntervalType"></param>
    /// <returns></returns>
    internal static List<Metric> GetMetrics(List<Metric> metrics, DataTable data, MetricIntervalTypes metricIntervalType)
    {
        if (Gallerel.Libraries.Common.Data.DataTable.HasData(data))
        {
            Metric metric = null;

            using (var reader = new DataTableReader(data))
            {
                do
                {
                    while (reader.Read())
                    {
                        int metricId = reader.GetInt32(0);
                        // Rows must arrive grouped by MetricId; each time the id changes, that
                        // metric's values are reset, so a metric appearing in two separate runs
                        // keeps only its last run.
                        if (metric is null || metric.MetricId != metricId)
                        {
                            // Single throws if the id is absent from the list or appears in it
                            // more than once.
                            metric = metrics.Single(m => m.MetricId == metricId);
                            metric.MetricValues = new ConcurrentDictionary<KeyValuePair<MetricIntervalTypes, DateTime>, MetricValue>();
                        }

                        DateTime dateTime = reader.GetDateTime(1);
                        // The key uses the interval type passed in, not one read from the row, so
                        // all rows are taken as that interval.
                        KeyValuePair<MetricIntervalTypes, DateTime> key = new KeyValuePair<MetricIntervalTypes, DateTime>(metricIntervalType, dateTime);

                        byte[] value = ReadValue(reader, 2);

                        // TryAdd keeps the first value for a duplicate interval and time and
                        // silently drops later ones.
                        metric.MetricValues.TryAdd(key, new MetricValue() { Value = value, MetricIntervalType = metricIntervalType, DateTime = dateTime });
                    }
                }
                while (reader.NextResult());
            }
        }

        return metrics;
    }

    /// <summary>
    /// Helper method to get data from SQL.
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="i"></param>
    /// <returns></returns>
    internal static byte[] ReadValue(DbDataReader reader, int i)
    {
        // Calling GetBytes with a null buffer returns the full length of the field, used to size
        // the array exactly.
        long l = reader.GetBytes(i, 0, null, 0, 0);
        byte[] result = new byte[l];
        reader.GetBytes(i, 0, result, 0, (int)l);
        if (BitConverter.IsLittleEndian)
        {
            // This reverses the big-endian storage order to match Create.
            Array.Reverse(result);
        }

        return result;
    }

}
