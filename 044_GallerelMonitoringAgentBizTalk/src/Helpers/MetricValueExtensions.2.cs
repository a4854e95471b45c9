/*
 * Extension methods that store a metric's value as a byte array in MetricValue.Value and read it
 * back as a decimal, long, int, double or UTF-8 string. Every getter and setter first checks the
 * metric's declared data type against the requested type through
 * ThrowExceptionOnInvalidConversion, which throws NotSupportedException on a mismatch unless the
 * declared type is Undefined. Decimals go through BinaryWriter and BinaryReader, the other numbers
 * through BitConverter in machine byte order. The bytes carry no type tag, so a value must be read
 * with the type it was written with.
 */
using System;
using System.IO;
using System.Text;
using Gallerel.Libraries.Models.Generic.Metrics.Storage;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    public static class MetricValueExtensions
    {
        /// <summary>
        /// BinaryReader reads the 16-byte decimal from the start of the array; an array shorter
        /// than 16 bytes ends in EndOfStreamException.
        /// </summary>
        public static decimal GetDecimalValue(this MetricValue metricValue, Metric metric)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Decimal);
            using (var ms = new MemoryStream(metricValue.Value))
            {
                using (var reader = new BinaryReader(ms))
                {
                    return reader.ReadDecimal();
                }
            }
        }

        public static void SetDecimalValue(this MetricValue metricValue, Metric metric, decimal value)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Decimal);
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    // The 16 bytes BinaryWriter emits for a decimal become the stored value,
                    // matching what GetDecimalValue reads back.
                    writer.Write(value);
                    metricValue.Value = stream.ToArray();
                }
            }
        }

        public static long GetLongValue(this MetricValue metricValue, Metric metric)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Long);
            // Reads the first 8 bytes; extra bytes are ignored and an array shorter than 8 bytes
            // makes BitConverter throw ArgumentException.
            return BitConverter.ToInt64(metricValue.Value, 0);
        }

        public static void SetLongValue(this MetricValue metricValue, Metric metric, long value)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Long);
            metricValue.Value = BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Read-modify-write on the stored bytes: a stored 5 with addValue 3 is rewritten as the 8
        /// bytes of 8. In an unchecked context a sum past long.MaxValue wraps to a negative number.
        /// </summary>
        public static void AddLongValue(this MetricValue metricValue, Metric metric, long addValue)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Long);
            var currentValue = BitConverter.ToInt64(metricValue.Value, 0);
            var newValue = currentValue + addValue;
            metricValue.Value = BitConverter.GetBytes(newValue);
        }

        public static int GetIntValue(this MetricValue metricValue, Metric metric)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Integer);
            // Reads only the first 4 bytes, so with an Undefined metric an 8-byte long can be read
            // as an int without an error, keeping just its low-order bytes on a little-endian
            // machine.
            return BitConverter.ToInt32(metricValue.Value, 0);
        }

        public static void SetIntValue(this MetricValue metricValue, Metric metric, int value)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Integer);
            metricValue.Value = BitConverter.GetBytes(value);
        }

        public static double GetDoubleValue(this MetricValue metricValue, Metric metric)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Double);
            return BitConverter.ToDouble(metricValue.Value, 0);
        }

        public static void SetDoubleValue(this MetricValue metricValue, Metric metric, double value)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Double);
            metricValue.Value = BitConverter.GetBytes(value);
        }

        public static string GetStringValue(this MetricValue metricValue, Metric metric)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.String);
            // Decodes the whole array as UTF-8; a null Value throws ArgumentNullException.
            return Encoding.UTF8.GetString(metricValue.Value);
        }

        public static void SetStringValue(this MetricValue metricValue, Metric metric, string value)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.String);
            // A null string throws ArgumentNullException before Value is changed, so the old bytes
            // remain.
            metricValue.Value = Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// Undefined is let through for any target type, so a metric without a declared type can be
        /// read or written as anything.
        /// </summary>
        private static void ThrowExceptionOnInvalidConversion(MetricDataTypes @from, MetricDataTypes to)
        {
            // Example: a metric declared Long read with GetDoubleValue throws with the message
            // "Metric Data Type are not equal Long <> Double".
            if (from != MetricDataTypes.Undefined && from != to)
            {
                throw new NotSupportedException(string.Format("Metric Data Type are not equal {0} <> {1}", from, to));
            }
        }
    }
}
