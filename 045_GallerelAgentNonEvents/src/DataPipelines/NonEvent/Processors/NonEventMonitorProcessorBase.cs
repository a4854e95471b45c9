namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Processors;

using Gallerel.Agent.NonEvents.DataPipelines.Abstractions;
using Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Models;
using Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Shared evaluation flow for the non-event (count = 0) monitor source types: classifies the
/// occurrence count against the warning/error thresholds and maps the no-window reason to the
/// resource status and log text. Concrete processors only differ in the source type they
/// handle and the default category.
/// </summary>
public abstract class NonEventMonitorProcessorBase : MonitorViewProcessorBase<NonEventMonitoringUnionType>
{
    /// <summary>
    /// Taken from DI instead of the system clock, so that "now" can be controlled in tests.
    /// </summary>
    private readonly System.TimeProvider _timeProvider;

    /// <inheritdoc />
    protected NonEventMonitorProcessorBase(ILogger logger, CategoryTypeService categoryTypes, System.TimeProvider timeProvider)
        : base(logger, categoryTypes) =>
        _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider)); // NOSONAR — DI treats nullable constructor parameters as optional at runtime; the guard fails fast.

    /// <inheritdoc />
    protected override string MonitorType => "NonEvent";

    /// <inheritdoc />
    protected override string DisplayName => "Non-Event";

    /// <inheritdoc />
    protected override NonEventMonitoringUnionType Extract(MonitorUnionType message) => message.NonEventType!;

    /// <inheritdoc />
    protected override string EvaluationErrorLeadIn => "Could not complete the search";

    /// <inheritdoc />
    protected override string EvaluationErrorTrailer => "Please review the diagnostics files for additional information or contact the System Administrator";

    /// <inheritdoc />
    protected override void ApplyEvaluation(Libraries.Agent.Models.Resource resource, NonEventMonitoringUnionType data)
    {
        // A null Count is the only signal that no search ran. A count of zero is a real result and
        // goes through threshold evaluation.
        if (data.Count is not { } count)
        {
            // No search ran (cleared disabled, ignored day, window not started).
            resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK;
            resource.LogText = NoWindowLogText(data);
            return;
        }

        var thresholds = new NonEventThresholds(data.WarningMin, data.WarningMax, data.ErrorMin, data.ErrorMax, data.WarningLogText, data.ErrorLogText);
        // The window end and the current UTC time are both passed, so the evaluation can take into
        // account whether the window has closed yet.
        var evaluation = NonEventThresholdEvaluation.Evaluate(count, thresholds, data.WindowEndUtc, _timeProvider.GetUtcNow());
        resource.StatusCode = evaluation.StatusCode;
        resource.LogText = evaluation.LogText;
    }

    /// <summary>
    /// An unknown reason, or IntervalStartDateIgnored without IgnoredStartDate, falls through to an
    /// empty log text.
    /// </summary>
    private static string NoWindowLogText(NonEventMonitoringUnionType d) => d.NoWindowReason switch
    {
        NoWindowReason.SlidingWindowNotWarmed => "Monitoring is not yet active because insufficient time has passed to establish the sliding window.",
        NoWindowReason.LookbackExcludesStartDay => $"Monitoring is currently disabled because the lookback period ({d.LookbackTimeSpan}) does not cover the selected start day ({d.StartDayOfWeek}) and start time ({d.StartTime}).",
        NoWindowReason.ClearExcludesStartDay => $"Monitoring is currently disabled because no start day ({d.StartDayOfWeek} {d.StartTime}) has occurred since the clear date.",
        NoWindowReason.StartDayIgnored => "Monitoring is currently disabled because the start day matches one of the dates to ignore.",
        NoWindowReason.IntervalStartDateIgnored when d.IgnoredStartDate is { } startDate => $"Monitoring is disabled for this interval because the start date '{DateTime.SpecifyKind(startDate.Date, DateTimeKind.Local).ToShortDateString()}' is in the list of dates to ignore.",
        NoWindowReason.ClearedDisabled => "Monitoring is currently disabled because the clear time is more recent than the monitoring timespan.",
        NoWindowReason.SlidingWindowClearedDisabled => "Monitoring is currently disabled because the clear date time is more recent than the sliding window lookback period.",
        NoWindowReason.MonthlyClearedDisabled => "This configuration is not monitored for the remainder of the month because of the clear time.",
        _ => string.Empty
    };
}
