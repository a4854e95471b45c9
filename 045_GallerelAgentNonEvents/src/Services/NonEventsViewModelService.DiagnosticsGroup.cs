namespace Gallerel.Agent.NonEvents.Services;

public partial class NonEventsViewModelService
{
    private sealed partial record DiagnosticsGroup
    {
        /// <summary>
        /// True when the group may hold events that were not fetched: the Log API counts more than
        /// were returned, or a widened request filled its whole page.
        /// </summary>
        public bool MayHoldMore => ServerEventCount > Events.Count || FilledPageSize is not null;
    }
}
