namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Processors;

using Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Evaluates partial-interval non-event (count = 0) monitor rules.
/// </summary>
public sealed class PartialIntervalNonEventProcessor : NonEventMonitorProcessorBase
{
    /// <inheritdoc />
    public PartialIntervalNonEventProcessor(ILogger<PartialIntervalNonEventProcessor> logger, CategoryTypeService categoryTypes, System.TimeProvider timeProvider)
        : base(logger, categoryTypes, timeProvider)
    {
    }

    /// <inheritdoc />
    public override SourceType HandledType => SourceType.PartialInterval;

    /// <inheritdoc />
    protected override int DefaultCategoryId => CategoryTypes.PartialInterval.CategoryId;
}
