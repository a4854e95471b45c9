using System;
using System.IO;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a metric value
    /// </summary>
    [Serializable]
    public class MetricValue
    {

        /// <summary>
        /// The unique id MetricValue
        /// </summary>
        public Guid? MetricValueId { get; set; }

        /// <summary>
        /// The metric object
        /// </summary>
        public Metric Metric { get; set; }
        /// <summary>
        /// GetField the Metric Interval Type
        /// </summary>
        public MetricIntervalTypes MetricIntervalType { get; set; }
        /// <summary>
        /// GetField the Datetime of this value
        /// </summary>
        public DateTime DateTime { get; set; }
        /// <summary>
        /// GetField the value as byte Array
        /// </summary>
        public byte[] Value { get; set; }
        /// <summary>
        /// GetField time stamp
        /// </summary>
        public byte[] Timestamp { get; set; }



        /// <summary>
        ///  Convert the value to a valid <see cref="decimal"/>
        /// </summary>
        /// <param name="metric"></param>
        /// <returns></returns>
        public decimal GetDecimalValue(Metric metric)
        {
            // A metric of type Undefined passes this check, so the bytes are read as a decimal
            // whatever they were written as.
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Decimal);

            // Value must hold the 16 bytes written by SetDecimalValue; a shorter or null array
            // makes the read throw.
            using (MemoryStream ms = new MemoryStream(Value))
            using (BinaryReader br = new BinaryReader(ms))
            {
                // BinaryReader reads the same 16-byte layout that BinaryWriter.Write(decimal)
                // produces, so both sides must keep using these classes.
                Decimal d = br.ReadDecimal();
                return d;
            }
        }

        /// <summary>
        ///  Set the value from a <see cref="decimal"/>
        /// </summary>
        /// <param name="metric"></param>
        /// <param name="value"></param>
        public void SetDecimalValue(Metric metric, decimal value)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Decimal);

            // The writer is wrapped around a fresh stream so Value receives exactly the 16 bytes
            // of this decimal and nothing else.
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
                bw.Write(value);
                // ToArray copies only the written bytes, unlike the stream's larger internal
                // buffer.
                Value = ms.ToArray();
            }
        }

        /// <summary>
        ///  Convert the value to a valid <see cref="long"/>
        /// </summary>
        /// <param name="metric"></param>
        /// <returns></returns>
        public long GetLongValue(Metric metric)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Long);

            // Reads the first 8 bytes in machine byte order; Value needs at least 8 bytes or this
            // throws.
            return BitConverter.ToInt64(this.Value, 0);
        }

        /// <summary>
        ///  Set the value from a <see cref="long"/>
        /// </summary>
        /// <param name="metric"></param>
        /// <param name="value"></param>
        public void SetLongValue(Metric metric, long value)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Long);

            // Stores 8 bytes in machine byte order, the same layout GetLongValue and AddLongValue
            // expect.
            this.Value = BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Adds a value to the current value
        /// </summary>
        /// <param name="metric">The Metric</param>
        /// <param name="addValue">The value to add</param>
        public void AddLongValue(Metric metric, long addValue)
        {
            // The sum is computed unchecked, so adding 1 to long.MaxValue wraps to long.MinValue
            // instead of throwing.
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Long);

            // Read the current vallue
            long _currentValue = BitConverter.ToInt64(this.Value, 0);

            // Add our value
            _currentValue = _currentValue + addValue;

            // Convert and set
            this.Value = BitConverter.GetBytes(_currentValue);

        }

        /// <summary>
        ///  Convert the value to a valid <see cref="int"/>
        /// </summary>
        /// <param name="metric"></param>
        /// <returns></returns>
        public int GetIntValue(Metric metric)
        {
            // Reading an 8-byte long value here takes only its first 4 bytes, so the type check is
            // what keeps the sizes matched.
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Integer);

            // Reads the first 4 bytes in machine byte order; Value needs at least 4 bytes.
            return BitConverter.ToInt32(this.Value, 0);
        }

        /// <summary>
        ///  Set the value from an <see cref="int"/>
        /// </summary>
        /// <param name="metric"></param>
        /// <param name="value"></param>
        public void SetIntValue(Metric metric, int value)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Integer);

            this.Value = BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Adds a value to the current value
        /// </summary>
        /// <param name="metric">The Metric</param>
        /// <param name="addValue">The value to add</param>
        public void AddIntValue(Metric metric, int addValue)
        {
            // The sum wraps on overflow, so adding 1 to int.MaxValue gives int.MinValue.
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Integer);

            // Read the current vallue
            int _currentValue = BitConverter.ToInt32(this.Value, 0);

            // Add our value
            _currentValue = _currentValue + addValue;

            // Convert and set
            this.Value = BitConverter.GetBytes(_currentValue);

        }


        /// <summary>
        /// Convert the byte[] to an <see cref="double"/>.
        /// </summary>
        /// <param name="metric"></param>
        /// <returns></returns>
        public double GetDoubleValue(Metric metric)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Double);

            // Reads the first 8 bytes as an IEEE double; Value needs at least 8 bytes.
            return BitConverter.ToDouble(this.Value, 0);
        }

        /// <summary>
        ///  Set the value from a <see cref="double"/>
        /// </summary>
        /// <param name="metric"></param>
        /// <param name="value"></param>
        public void SetDoubleValue(Metric metric, double value)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.Double);

            this.Value = BitConverter.GetBytes(value);
        }

        /// <summary>
        ///  Convert the value to a valid <see cref="string"/>
        /// </summary>
        /// <param name="metric"></param>
        /// <returns></returns>
        public string GetStringValue(Metric metric)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.String);

            // Decodes every byte of Value as UTF-8; no length prefix is stored.
            return global::System.Text.Encoding.UTF8.GetString(this.Value);
        }


        /// <summary>
        ///  Set the value from a <see cref="string"/>
        /// </summary>
        /// <param name="metric"></param>
        /// <param name="value"></param>
        public void SetStringValue(Metric metric, string value)
        {
            ThrowExceptionOnInvalidConversion(metric.MetricDataType, MetricDataTypes.String);

            // A null value makes GetBytes throw, so a null string cannot be stored.
            this.Value = global::System.Text.Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// Validates that MetricTypes are equals
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        private void ThrowExceptionOnInvalidConversion(MetricDataTypes from, MetricDataTypes to)
        {


            // Undefined is the one type that allows any conversion; every other pair must match
            // exactly.
            if (from != MetricDataTypes.Undefined)
            {
                if (from != to)
                    throw new NotSupportedException($"Metric Data Type are note equal {from.ToString()} <> {to.ToString()}");
            }
        }
    }
}
