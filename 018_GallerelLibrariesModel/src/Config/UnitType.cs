namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Members take implicit values 0 to 6 in declared order, so inserting or reordering them
    /// changes any setting stored as a number.
    /// </summary>
    public enum UnitType
    {
        /// <summary>
        /// Seconds
        /// </summary>
        Seconds,
        /// <summary>
        /// Minutes
        /// </summary>
        Minutes,
        /// <summary>
        /// Hours
        /// </summary>
        Hours,
        /// <summary>
        /// Days
        /// </summary>
        Days,
        /// <summary>
        /// Weeks
        /// </summary>
        Weeks,
        /// <summary>
        /// Months
        /// </summary>
        Months,
        /// <summary>
        /// Years
        /// </summary>
        Years
    }
}
