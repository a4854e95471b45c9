namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak {
    /// <summary>
    /// Why the configured Message Type filter is not applied to an ACK/NAK
    /// monitor.
    /// </summary>
    internal enum MessageTypeFilterOptOut {
        /// <summary>
        /// Not opted out; the configured Message Type is applied.
        /// </summary>
        None,

        /// <summary>
        /// The monitor has no chain steps; a Message Type opt-out row is shown.
        /// </summary>
        NoChainSteps,

        /// <summary>
        /// A chain step identifies nothing (StepNames evaluates to no steps);
        /// a Message Type opt-out row is shown.
        /// </summary>
        StepNamesNothing,

        /// <summary>
        /// A chain step has a blank or whitespace-only entry (a step reached
        /// via host files / source endpoint / infrastructure); a Message Type
        /// opt-out row is shown.
        /// </summary>
        StepHasBlankEntry,
    }
}
