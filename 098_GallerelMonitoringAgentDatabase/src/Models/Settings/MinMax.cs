namespace Gallerel.MonitoringAgent.Database.Models.Settings
{
    /// <summary>
    /// Represents the Minimum and Maximum amount of something.
    /// </summary>
    public class MinMax
    {
        /// <summary>
        /// Gets or sets the log text.
        /// </summary>
        public string LogText { get; set; }

        /// <summary>
        /// Gets or sets the min.
        /// </summary>
        /// <value>The min.</value>
        public int Min { get; set; }

        /// <summary>
        /// Gets or sets the max.
        /// </summary>
        /// <value>The max.</value>
        public int Max { get; set; }
    }
}
