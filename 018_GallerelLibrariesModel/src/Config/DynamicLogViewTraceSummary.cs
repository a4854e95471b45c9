using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Aggregate counts for a Dynamic Log View trace response.
    /// </summary>
    [Serializable]
    public class DynamicLogViewTraceSummary
    {
        /// <summary>
        /// Gets or sets distinct message events included after duplicate suppression.
        /// </summary>
        public int Events { get; set; }

        /// <summary>
        /// Gets or sets ordered trace step rows returned to the caller.
        /// </summary>
        public int Steps { get; set; }

        /// <summary>
        /// Gets or sets distinct resolved participant names in the trace.
        /// </summary>
        public int Participants { get; set; }

        /// <summary>
        /// Gets or sets distinct registry systems represented by trace participants.
        /// </summary>
        public int Systems { get; set; }

        /// <summary>
        /// Gets or sets count of resolution issues detected.
        /// </summary>
        public int Issues { get; set; }
    }
}
