/*
 * Converts between Metric objects and the tabular form used by the metric value procedures. Create
 * flattens each metric's MetricValues into rows of a six-column table, normalising times to UTC
 * and storing value bytes reversed on little-endian hosts. ReadValue applies the same reversal
 * when reading, so byte order round-trips. GetMetrics walks a result table row by row, using
 * ProcessMetricRow to find the owning metric and rebuild its MetricValues dictionary.
 * ConvertToUtcDateTime, TruncateToMinutePrecision and GetDateTimeZone together build each
 * dictionary key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Gallerel.Libraries.Models.Generic.Base.Time;
using Gallerel.Libraries.Models.Generic.Metrics.Storage;

namespace Gallerel.MonitoringAgent.BizTalk.DAL.TableTypes
{
    internal static class MetricValuesTableType
    {
        /// <summary>
        /// SQL Server maps table-valued parameter columns by position, so this column order has to
        /// match the procedure's table type.
        /// </summary>
        internal static DataTable CreateEmpty()
        {
            DataTable table = new DataTable
            {
                Columns =
                {
                    new DataColumn("MetricId", typeof(int)),
                    new DataColumn("MetricDataType", typeof(int)),
                    new DataColumn("TimeZoneId", typeof(int)),
                    new DataColumn("MetricIntervalType", typeof(int)),
                    new DataColumn("DateTime", typeof(DateTimeOffset)),
                    new DataColumn("Value", typeof(byte[]))
                }
            };
            return table;
        }

        /// <summary>
        /// Produces one row per MetricValue across all metrics, so a metric with an empty
        /// MetricValues adds nothing. TimeZoneId is taken from each value, not from the metric.
        /// </summary>
        internal static DataTable Create(List<Metric> metrics)
        {
            var result = CreateEmpty();
            foreach (var metric in metrics)
            {
                foreach (var metricValue in metric.MetricValues.Values)
                {
                    var dataRow = result.NewRow();
                    dataRow["MetricId"] = metric.MetricId.Value;
                    dataRow["MetricDataType"] = metric.MetricDataType;
                    dataRow["MetricIntervalType"] = metricValue.MetricIntervalType;
                    // Unspecified times are taken as already UTC and Local times are converted.
                    // This lets the DateTimeOffset below use a zero offset, since that constructor
                    // throws for a Local time whose offset differs from the machine's.
                    var dateTime = metricValue.DateTime;
                    if (dateTime.Kind == DateTimeKind.Unspecified)
                    {
                        dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
                    }
                    else if (dateTime.Kind == DateTimeKind.Local)
                    {
                        dateTime = dateTime.ToUniversalTime();
                    }
                    dataRow["DateTime"] = new DateTimeOffset(dateTime, TimeSpan.Zero);
                    if (metricValue.TimeZoneId.HasValue)
                    {
                        dataRow["TimeZoneId"] = metricValue.TimeZoneId.Value;
                    }
                    else
                    {
                        dataRow["TimeZoneId"] = DBNull.Value;
                    }
                    // The reverse works on a copy of the array held by the MetricValue, so the
                    // caller's value keeps its original order after the call.
                    var bytes = metricValue.Value;
                    // Example: on a little-endian host the bytes 01 00 00 00 are stored as 00 00
                    // 00 01. On big-endian hosts the bytes are stored unchanged.
                    if (BitConverter.IsLittleEndian)
                    {
                        bytes = bytes.ToArray();
                        Array.Reverse(bytes);
                    }
                    dataRow["Value"] = bytes;

                    result.Rows.Add(dataRow);
                }
            }
            return result;
        }

        /// <summary>
        /// Fills the passed metrics in place and returns the same list. When there is no data,
        /// every metric keeps whatever MetricValues it already had.
        /// </summary>
        internal static List<Metric> GetMetrics(
            List<Metric> metrics,
            DataTable data,
            MetricIntervalTypes metricIntervalType,
            List<Libraries.Models.Generic.Metrics.Storage.TimeZone> timeZones)
        {
            if (!Libraries.Common.Data.DataTable.HasData(data))
            {
                return metrics;
            }

            // currentMetric is carried from row to row, so a run of rows with the same MetricId
            // reuses one lookup.
            Metric currentMetric = null;
            using (var reader = new DataTableReader(data))
            {
                do
                {
                    while (reader.Read())
                    {
                        currentMetric = ProcessMetricRow(reader, metrics, currentMetric, metricIntervalType, timeZones);
                    }
                }
                while (reader.NextResult());
            }

            return metrics;
        }

        /// <summary>
        /// Reads each row by position: 0 MetricId, 1 DateTime, 2 TimeZoneId, 3 Value. A metric's
        /// rows must be contiguous, because when the id changes its dictionary is replaced and
        /// values read earlier for it are dropped. Single throws if the id is not among the
        /// requested metrics.
        /// </summary>
        private static Metric ProcessMetricRow(
            DataTableReader reader,
            List<Metric> metrics,
            Metric currentMetric,
            MetricIntervalTypes metricIntervalType,
            List<Libraries.Models.Generic.Metrics.Storage.TimeZone> timeZones)
        {
            int metricId = reader.GetInt32(0);

            // Initialize currentMetric if needed
            if (currentMetric == null || currentMetric.MetricId != metricId)
            {
                currentMetric = metrics.Single(m => m.MetricId == metricId);
                currentMetric.MetricValues = new Dictionary<KeyValuePair<MetricIntervalTypes, ZonedDateTime>, MetricValue>();
            }

            // Parse and normalize DateTime to UTC
            DateTime dateTime = ConvertToUtcDateTime(reader.GetValue(1));

            // Truncate to minute precision
            dateTime = TruncateToMinutePrecision(dateTime);

            var timeZone = GetDateTimeZone(reader, timeZones);

            var zonedDateTime = new ZonedDateTime
            {
                DateTime = dateTime,
                Zone = timeZone
            };

            // Every key uses the requested interval type, not one read from the row.
            var key = new KeyValuePair<MetricIntervalTypes, ZonedDateTime>(metricIntervalType, zonedDateTime);
            var byteValue = ReadValue(reader, 3);

            // Add throws ArgumentException when an equal key is already in the dictionary. Two
            // rows with the same time and zone therefore fail the whole read.
            currentMetric.MetricValues.Add(key, new MetricValue
            {
                Value = byteValue,
                MetricIntervalType = metricIntervalType,
                DateTime = dateTime
            });

            return currentMetric;
        }

        /// <summary>
        /// A datetime2 column comes back as an Unspecified DateTime and is treated as UTC, while a
        /// datetimeoffset column is converted through its offset. A NULL column arrives as DBNull
        /// and reaches the throw.
        /// </summary>
        private static DateTime ConvertToUtcDateTime(object dateValue)
        {
            if (dateValue is DateTimeOffset dateTimeOffset)
            {
                return dateTimeOffset.UtcDateTime;
            }

            if (dateValue is DateTime dateTime)
            {
                DateTimeKind kind = dateTime.Kind;
                if (kind == DateTimeKind.Unspecified)
                {
                    return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
                }

                if (kind == DateTimeKind.Local)
                {
                    return dateTime.ToUniversalTime();
                }

                return dateTime;
            }

            // Fail fast on an unexpected type
            throw new InvalidCastException($"Expected DateTime or DateTimeOffset, got {dateValue.GetType()}");
        }

        /// <summary>
        /// Subtracts the seconds and milliseconds parts and keeps the Kind. Example: 10:15:42.250
        /// becomes 10:15:00.000.
        /// </summary>
        private static DateTime TruncateToMinutePrecision(DateTime dateTime)
        {
            return dateTime.Subtract(new TimeSpan(0, 0, 0, dateTime.Second, dateTime.Millisecond));
        }

        /// <summary>
        /// A NULL TimeZoneId gives a null zone. Otherwise the id must appear exactly once in
        /// timeZones, or Single throws.
        /// </summary>
        private static DateTimeZone GetDateTimeZone(
            DataTableReader reader,
            List<Libraries.Models.Generic.Metrics.Storage.TimeZone> timeZones)
        {
            if (reader.IsDBNull(2))
            {
                return null;
            }

            int timeZoneId = reader.GetInt32(2);
            return new DateTimeZone(timeZones.Single(tz => tz.TimeZoneId == timeZoneId).Name);
        }

        /// <summary>
        /// The first GetBytes call with a null buffer returns the field length, which sizes the
        /// array before the second call copies the bytes. Reversing on little-endian hosts undoes
        /// the reversal Create applies.
        /// </summary>
        internal static byte[] ReadValue(DbDataReader reader, int i)
        {
            var size = reader.GetBytes(i, 0, null, 0, 0);
            var byteArray = new byte[size];

            reader.GetBytes(i, 0, byteArray, 0, (int)size);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(byteArray);
            }

            return byteArray;
        }
    }
}
