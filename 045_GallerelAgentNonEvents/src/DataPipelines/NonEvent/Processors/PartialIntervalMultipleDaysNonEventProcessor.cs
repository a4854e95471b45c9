namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Processors;

using Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Evaluates partial-interval multiple-days non-event (count = 0) monitor rules.
/// </summary>
public sealed class PartialIntervalMultipleDaysNonEventProcessor : NonEventMonitorProcessorBase
{
    /// <inheritdoc />
    public PartialIntervalMultipleDaysNonEventProcessor(ILogger<PartialIntervalMultipleDaysNonEventProcessor> logger, CategoryTypeService categoryTypes, System.TimeProvider timeProvider)
        : base(logger, categoryTypes, timeProvider)
    {
    }

    /// <inheritdoc />
    public override SourceType HandledType => SourceType.PartialIntervalMultipleDays;

    /// <inheritdoc />
    protected override int DefaultCategoryId => CategoryTypes.PartialIntervalMultipleDays.CategoryId;
}
