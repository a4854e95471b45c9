namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Processors;

using Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Evaluates monthly non-event (count = 0) monitor rules over the month-to-date window.
/// </summary>
public sealed class MonthlyIntervalNonEventProcessor : NonEventMonitorProcessorBase
{
    /// <inheritdoc />
    public MonthlyIntervalNonEventProcessor(ILogger<MonthlyIntervalNonEventProcessor> logger, CategoryTypeService categoryTypes, System.TimeProvider timeProvider)
        : base(logger, categoryTypes, timeProvider)
    {
    }

    /// <inheritdoc />
    public override SourceType HandledType => SourceType.MonthlyInterval;

    /// <inheritdoc />
    protected override int DefaultCategoryId => CategoryTypes.MonthlyInterval.CategoryId;

    /// <inheritdoc />
    protected override string EvaluationErrorLeadIn => "Could not complete the monthly evaluation";

    /// <inheritdoc />
    protected override string EvaluationErrorTrailer => "Review the diagnostics files for more information.";
}
