namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Processors;

using Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Evaluates partial-interval sliding-window multiple-days non-event (count = 0) monitor rules.
/// </summary>
public sealed class PartialIntervalSlidingWindowMultipleDaysNonEventProcessor : NonEventMonitorProcessorBase
{
    /// <inheritdoc />
    public PartialIntervalSlidingWindowMultipleDaysNonEventProcessor(ILogger<PartialIntervalSlidingWindowMultipleDaysNonEventProcessor> logger, CategoryTypeService categoryTypes, System.TimeProvider timeProvider)
        : base(logger, categoryTypes, timeProvider)
    {
    }

    /// <inheritdoc />
    public override SourceType HandledType => SourceType.PartialIntervalSlidingWindowMultipleDays;

    /// <inheritdoc />
    protected override int DefaultCategoryId => CategoryTypes.PartialIntervalSlidingWindowMultipleDays.CategoryId;
}
