namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak {
    /// <summary>
    /// The outcome of evaluating an ACK/NAK group.
    /// </summary>
    internal enum AckNakGroupOutcome {
        /// <summary>
        /// The group is unhealthy.
        /// </summary>
        Unhealthy,

        /// <summary>
        /// The group is healthy.
        /// </summary>
        Healthy,

        /// <summary>
        /// The group is ignored because of its date.
        /// </summary>
        IgnoredByDate,
    }
}
