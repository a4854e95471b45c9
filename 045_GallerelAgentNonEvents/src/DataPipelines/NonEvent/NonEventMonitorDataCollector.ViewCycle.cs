using Gallerel.Agent.NonEvents.Services;

namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent;

public sealed partial class NonEventMonitorDataCollector
{
    private sealed partial class ViewCycle
    {
        /// <summary>
        /// Counts the view's log events in one window through the Log API, timed and reported like
        /// every query of the collector. Before the first count of the cycle a URI that selects a
        /// preset time interval is refused. A failure is kept as the view's failure, so the
        /// intervals after it report it instead of querying again; when the Log View's time
        /// interval configuration refuses the agent's window, that refusal replaces the failure.
        /// </summary>
        public async Task<long> QueryCountAsync(DateTimeOffset from, DateTimeOffset to)
        {
            try
            {
                if (!_windowRefusalChecked)
                {
                    _windowRefusalChecked = true;
                    await PresetTimeIntervalGuardHelper.ThrowIfPresetSelectedAsync(
                        () => _collector.LogViewService.GetLogView(View, Token), View).ConfigureAwait(false);
                }

                var uri = FlowSearchHelper.FixUri(View, from, to, 1);

                return await _collector.MeasureAndReportQueryAsync(View, Clock,
                    () => _collector.FlowSearch.DoFlowSearchCount(View, uri, Token)).ConfigureAwait(false);
            }
            catch (Exception ex) when (!Token.IsCancellationRequested)
            {
                ViewFailure = ex;

                if (ex is not FlowSearchRequestException)
                {
                    try
                    {
                        await PresetTimeIntervalGuardHelper.ThrowIfWindowRefusedAsync(
                            () => _collector.LogViewService.GetLogView(View, Token), View, ex).ConfigureAwait(false);
                    }
                    catch (FlowSearchRequestException refused)
                    {
                        ViewFailure = refused;
                        throw;
                    }
                }

                throw;
            }
        }
    }
}
