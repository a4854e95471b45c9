namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Processors;

using Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Evaluates full-day non-event (count = 0) monitor rules.
/// </summary>
public sealed class FullIntervalNonEventProcessor : NonEventMonitorProcessorBase
{
    /// <inheritdoc />
    public FullIntervalNonEventProcessor(ILogger<FullIntervalNonEventProcessor> logger, CategoryTypeService categoryTypes, System.TimeProvider timeProvider)
        : base(logger, categoryTypes, timeProvider)
    {
    }

    /// <inheritdoc />
    public override SourceType HandledType => SourceType.FullInterval;

    /// <inheritdoc />
    protected override int DefaultCategoryId => CategoryTypes.FullInterval.CategoryId;
}
