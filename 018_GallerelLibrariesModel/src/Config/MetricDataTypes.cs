namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Defines the data types that can be used for metrics in the monitoring system.
    /// </summary>
    public enum MetricDataTypes
    {
        /// <summary>
        /// Undefined or unknown data type.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// A signed 32-bit integer value.
        /// </summary>
        Integer = 1,

        /// <summary>
        /// A signed 64-bit integer value.
        /// </summary>
        Long = 2,

        /// <summary>
        /// A signed 32-bit floating point value.
        /// </summary>
        UnsignedFloat = 3,

        /// <summary>
        /// A signed 64-bit floating point value.
        /// </summary>
        Double = 4,

        /// <summary>
        /// Represents a date and time value.
        /// </summary>
        DateTime = 5,

        /// <summary>
        /// Represents a sequence of characters.
        /// </summary>
        String = 6,

        /// <summary>
        /// Represents a Boolean value.
        /// </summary>
        Boolean = 7,

        /// <summary>
        /// Represents a decimal value.
        /// </summary>
        Decimal = 8,
        Unknown = 9
    }
}
