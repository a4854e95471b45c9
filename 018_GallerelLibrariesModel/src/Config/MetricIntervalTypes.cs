using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Specifies the intervals for retrieving aggregated metric data.
    /// </summary>
    [Flags]
    public enum MetricIntervalTypes
    {
        /// <summary>
        /// No intervals are specified.
        /// </summary>
        None = 0,

        /// <summary>
        /// Retrieve metrics aggregated hourly.
        /// </summary>
        Hourly = 1,

        /// <summary>
        /// Retrieve metrics aggregated daily.
        /// </summary>
        Daily = 2,

        /// <summary>
        /// Retrieve metrics aggregated monthly.
        /// </summary>
        Monthly = 4,

        /// <summary>
        /// Retrieve metrics aggregated yearly.
        /// </summary>
        Yearly = 8,

        /// <summary>
        /// Retrieve metrics aggregated based on user defined time of day
        /// </summary>
        Fixed_TimeOfDay = 16,

        /// <summary>
        /// Retrieve metrics aggregated based on user defined day of month
        /// </summary>
        Fixed_DayOfMonth = 32,
        Minute = 64,
        Hour = Hourly,
        Day = Daily,
        Month = Monthly,
        DateTime = 128,
        Year = Yearly
    }
}
