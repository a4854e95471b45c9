using System;

namespace Gallerel.MonitoringAgent.Database.Models.Settings
{
    /// <summary>
    /// Represents the partial interval.
    /// </summary>
    public class PartialInterval
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PartialInterval"/> class.
        /// </summary>
        public PartialInterval()
        {
            // Each new interval gets a fresh id, so identity is kept only if a stored Id
            // overwrites this value.
            this.Id = Guid.NewGuid();
        }

        /// <summary>
        /// Gets or sets the partialtime span identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether partialtime span is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// DaysOfWeek, Start, End, Warning and Error are not initialized and stay null until they
        /// are assigned.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public PartialIntervalType Type { get; set; }

        /// <summary>
        /// Gets or sets the floatingpartialtime span.
        /// </summary>
        /// <value>The floatingpartialtime span.</value>
        public string FloatingTimeSpan { get; set; }

        /// <summary>
        /// Gets or sets the days of week.
        /// </summary>
        /// <value>The days of week.</value>
        public DaysOfWeek DaysOfWeek { get; set; }

        /// <summary>
        /// Gets or sets the start.
        /// </summary>
        /// <value>The start.</value>
        public DayTime Start { get; set; }

        /// <summary>
        /// Gets or sets the end.
        /// </summary>
        /// <value>The end.</value>
        public DayTime End { get; set; }

        /// <summary>
        /// Gets or sets the warning.
        /// </summary>
        /// <value>The warning.</value>
        public MinMax Warning { get; set; }

        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>The error.</value>
        public MinMax Error { get; set; }
    }
}
