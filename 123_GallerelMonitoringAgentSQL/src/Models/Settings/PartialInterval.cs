namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    using System;

    /// <summary>
    /// Partial Interval settings for different type of schedules
    /// </summary>
    public class PartialInterval
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PartialInterval" /> class.
        /// </summary>
        public PartialInterval()
        {
            // Every new interval gets a fresh identifier. If the deserializer sets Id from stored
            // settings, that value replaces this one.
            this.Id = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets the identifier of the interval
        /// </summary>
        /// <value>
        /// The interval identifier
        /// </value>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the interval is enabled
        /// </summary>
        /// <value>
        ///   <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the display name of the partial interval used on GUI
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the type of the partial interval
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public PartialIntervalType Type { get; set; }
        
        /// <summary>
        /// Gets or sets the floating time span
        /// </summary>
        /// <value>
        /// The floating time span.
        /// </value>
        public string FloatingTimeSpan { get; set; }

        /// <summary>
        /// Gets or sets the days of week
        /// </summary>
        public DaysOfWeek DaysOfWeek { get; set; }

        /// <summary>
        /// Gets or sets the start day-time
        /// </summary>
        public DayTime Start { get; set; }

        /// <summary>
        /// Gets or sets the end day-time
        /// </summary>
        public DayTime End { get; set; }

        /// <summary>
        /// Gets or sets the warning min-max settings
        /// </summary>
        public MinMax Warning { get; set; }

        /// <summary>
        /// Gets or sets the error min-max settings
        /// </summary>
        public MinMax Error { get; set; }
    }
}
