namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Defines the possible time units.
    /// </summary>
    public enum TimeUnit
    {
        /// <summary>
        /// Unit seconds (time interval)
        /// </summary>
        Seconds,

        /// <summary>
        /// Unit minutes (time interval)
        /// </summary>
        Minutes,

        /// <summary>
        /// Unit hours (time interval)
        /// </summary>
        Hours,

        /// <summary>
        /// Unit days (time interval)
        /// </summary>
        Days,

        /// <summary>
        /// Unit weeks (time interval)
        /// </summary>
        Weeks,

        /// <summary>
        /// Unit months (time interval)
        /// </summary>
        Months,

        /// <summary>
        /// Unit years (time interval)
        /// </summary>
        Years,
        Minute = Minutes
    };
}
