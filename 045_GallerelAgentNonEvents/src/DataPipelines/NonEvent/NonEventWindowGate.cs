namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent;

/// <summary>
/// Outcome of the shared cycle-level cascade, resolved once by
/// <c>NonEventWindowPlanner</c> before any pipeline-specific query branch runs.
/// <see cref="Models.NoWindowReason"/> records why the NoWindow outcome was reached.
/// </summary>
public enum NonEventWindowGate
{
    /// <summary>The cycle's evaluation window is set; the pipeline queries.</summary>
    Evaluate,

    /// <summary>The clear date lies at or after the cycle instant — the cycle is
    /// entirely disabled, silent skip.</summary>
    ClearedDisabled,

    /// <summary>The schedule does not fire on this cycle — silent skip.</summary>
    ScheduleSkipped,

    /// <summary>The cycle's start day is an ignore date — silent skip.</summary>
    StartDayIgnored,

    /// <summary>The type's evaluation window cannot be set — silent skip.</summary>
    NoWindow,

    /// <summary>Monthly skip: the clear date lies within the period.</summary>
    MonthlyClearedDisabled,

    /// <summary>Monthly skip: the configured period is invalid.</summary>
    InvalidMonthlyDay,
}
