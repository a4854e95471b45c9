using Gallerel.Agent.NonEvents.Models;

namespace Gallerel.Agent.NonEvents.DataPipelines.Abstractions;

/// <summary>
/// HOW a collection cycle's verdict was produced, orthogonal to WHAT the
/// verdict is. Every collector derives this from its own completed-cycle
/// evaluation: a consecutive-success cycle whose unfiltered source count
/// matched the previous report took the completed-cycle rule (reuse), a
/// startup trigger resolved to live evidence (suppress), or settings
/// failed validation. This fact feeds the duration/count statistics
/// policy; the poison threshold lives with the settings and varies per
/// monitor.
/// </summary>
public enum CollectorOutcome
{
    /// <summary>
    /// None of the modifying events occurred: Unfiltered or Filtered, no exception, and the UI settings were valid.
    /// </summary>
    None,

    /// <summary>
    /// The cycle consulted no live evidence because the validation of
    /// the cycle's own participating settings failed: the monitor's
    /// AgentSettingsModel, the SourceService's proper
    /// *SettingsModels, or the collector's other dependencies on
    /// configuration. The displayed message keeps its SettingsInvalid
    /// (Inconclusive) state (never Settings Valid, never a source failure), and the
    /// statistics gate flags the cycle as poison so it removes nothing
    /// built from other views' evidence and stores no baseline for the
    /// view that produced the invalid settings.
    /// </summary>
    EvaluationError,

    /// <summary>
    /// The completed-cycle rule: the previous cycle was a trusted result
    /// (full window, unreduced source count) and the identity, the
    /// SCHEDULING window and the resolved window values were unchanged, so
    /// the report is re-emitted unchanged without querying. Neutral for the
    /// statistics gate, EXCEPT the identical-content dedup may still suppress
    /// the re-emit's durable outbound write.
    /// </summary>
    ReusePriorState,

    /// <summary>
    /// The cycle ran for an operator-triggered <see cref="ExecutionTrigger">
    /// startup or clear trigger</see> whose settings in effect equal the
    /// settings present when the trigger was requested (for example the
    /// Clear All Failed window). The cycle resolved to LIVE evidence against
    /// those unchanged settings, yet its result carries no new information:
    /// the collected report is discarded and the previously reported
    /// collection state and values are re-emitted unchanged. Statistics are
    /// poisoned exactly like an invalid-settings cycle, and the window stays
    /// frozen; the next cycle without a trigger evaluates normally.
    /// </summary>
    StartupTriggerSuppressed,

    /// <summary>
    /// The cycle's settings failed validation and, combined with the current
    /// clear window, no fresh evidence can be collected (for example a stored
    /// clear timestamp made the one-shot startup window empty). The cycle
    /// consulted no evidence and the collected report is discarded: the
    /// displayed message stays <see cref="CollectionState.SettingsInvalid"/>
    /// and the previously reported collection state and values are
    /// re-emitted unchanged, so the UI shows Settings Invalid instead of the
    /// cycle-blocking clear message. Statistics are poisoned exactly like an
    /// invalid-settings cycle.
    /// </summary>
    InvalidSettingsSuppressed
}
