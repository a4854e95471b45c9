/*
 * Stores and reads typed values in the byte array of a MetricValue, checking first that the
 * Metric's declared data type matches the requested type. A metric whose type is Unknown passes
 * every check, so any accessor may be used on it. Decimals go through BinaryWriter and
 * BinaryReader, which use 16 bytes, while long, int and double go through BitConverter in the
 * machine's byte order, and strings are UTF-8. A value must be read with the same type it was
 * written with, since the bytes carry no type marker.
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
        /// Reads a 16-byte decimal from the start of the array; BinaryReader throws
        /// EndOfStreamException if fewer bytes are stored.
        /// </summary>
        public static decimal GetDecimalValue(this MetricValue metricValue, Metric metric)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Decimal);

            using var memoryStream = new MemoryStream(metricValue.Value);
            using var reader = new BinaryReader(memoryStream);

            var value = reader.ReadDecimal();
            return value;
        }

        /// <summary>
        /// Replaces Value with the 16 bytes the BinaryWriter produces for the decimal.
        /// </summary>
        public static void SetDecimalValue(this MetricValue metricValue, Metric metric, decimal value)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Decimal);

            using var memoryStream = new MemoryStream();
            using var writer = new BinaryWriter(memoryStream);

            writer.Write(value);

            metricValue.Value = memoryStream.ToArray();
        }

        public static long GetLongValue(this MetricValue metricValue, Metric metric)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Long);

            // Reads the first 8 bytes; a shorter array makes BitConverter throw, and any bytes
            // after the first 8 are ignored.
            return BitConverter.ToInt64(metricValue.Value, 0);
        }

        public static void SetLongValue(this MetricValue metricValue, Metric metric, long value)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Long);

            metricValue.Value = BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Read-modify-write of a long: stored 5 plus addValue 3 stores 8 as 8 new bytes. The Value
        /// must already hold at least 8 bytes, because nothing is seeded when it is empty.
        /// </summary>
        public static void AddLongValue(this MetricValue metricValue, Metric metric, long addValue)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Long);

            // In an unchecked context, a sum past long.MaxValue wraps around to a negative number.
            var newValue = BitConverter.ToInt64(metricValue.Value, 0) + addValue;

            metricValue.Value = BitConverter.GetBytes(newValue);
        }

        public static int GetIntValue(this MetricValue metricValue, Metric metric)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Integer);

            // Reads only the first 4 bytes, so on an Unknown-typed metric it accepts 8 bytes
            // written by SetLongValue and returns their low half on little-endian machines.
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

            // Decodes the whole array, so the stored length decides the string's length.
            return Encoding.UTF8.GetString(metricValue.Value);
        }

        public static void SetStringValue(this MetricValue metricValue, Metric metric, string value)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.String);

            metricValue.Value = Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// Passes when the declared type is Unknown or equal to the requested type: a Long metric
        /// read with GetIntValue throws NotSupportedException, while an Unknown metric read with
        /// GetIntValue does not.
        /// </summary>
        private static void ThrowExceptionOnInvalidConversion(MetricDataTypes from, MetricDataTypes to)
        {
            if (from != MetricDataTypes.Undefined && from != to)
            {
                throw new NotSupportedException($"Metric Data Type are not equal {from} <> {to}");
            }
        }
    }
}
