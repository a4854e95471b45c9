namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Processors;

using Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Evaluates partial-interval sliding-window non-event (count = 0) monitor rules.
/// </summary>
public sealed class PartialIntervalSlidingWindowNonEventProcessor : NonEventMonitorProcessorBase
{
    /// <inheritdoc />
    public PartialIntervalSlidingWindowNonEventProcessor(ILogger<PartialIntervalSlidingWindowNonEventProcessor> logger, CategoryTypeService categoryTypes, System.TimeProvider timeProvider)
        : base(logger, categoryTypes, timeProvider)
    {
    }

    /// <inheritdoc />
    public override SourceType HandledType => SourceType.PartialIntervalSlidingWindow;

    /// <inheritdoc />
    protected override int DefaultCategoryId => CategoryTypes.PartialIntervalSlidingWindow.CategoryId;
}
