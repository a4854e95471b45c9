/*
 * Updates the caller's AIDiagnosticsResult with the outcome of one scan and then writes a
 * MonitorUnionType to the channel. The union carries the resulting status and the polling
 * interval.
 */
using System.Threading.Channels;
using Gallerel.Agent.Azure.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Azure.DataPipelines.AiDiagnostics.Monitoring;

public static class ChannelWriterExtensions
{
    public static async Task WriteDataToTheChannelAsync(this ChannelWriter<MonitorUnionType> writer,
        AIDiagnosticsResult _aIDiagnosticsResult, int internalInseconds, string message, ResourceStatusCodeDto statusCode,
        DateTime startTime)
    {
        var now = DateTime.UtcNow;

        // A Success scan does not overwrite a Critical or Warning result that has not been
        // manually cleared. Only the last-scan fields change, so the earlier status and analysis
        // persist. For example, a stored Warning followed by an incoming Success stays Warning.
        if ((_aIDiagnosticsResult.StatusCode == ResourceStatusCodeDto.Critical ||
             _aIDiagnosticsResult.StatusCode == ResourceStatusCodeDto.Warning) &&
            !_aIDiagnosticsResult.IsManuallyCleared && statusCode == ResourceStatusCodeDto.Success)
        {
            _aIDiagnosticsResult.LastScanTimestamp = now;
            _aIDiagnosticsResult.LastScanResult = "No new errors detected";
        }
        else
        {
            // Every other combination replaces the status and analysis outright. Resetting
            // IsManuallyCleared makes a new Critical or Warning persistent again.
            _aIDiagnosticsResult.StatusCode = statusCode;
            _aIDiagnosticsResult.Analysis = message;
            _aIDiagnosticsResult.Timestamp = now;
            _aIDiagnosticsResult.LastScanTimestamp = now;
            _aIDiagnosticsResult.LastScanResult = message;
            _aIDiagnosticsResult.IsManuallyCleared = false;
        }

        // The status is read back from the result rather than from the statusCode argument. A
        // suppressed Success therefore still publishes the kept Critical or Warning.
        var monitorUnion = new MonitorUnionType
        {
            Type = SourceType.AIDiagnostics,
            AIDiagnosticsType = new AIDiagnosticsUnionType
            {
                StatusCode = _aIDiagnosticsResult.StatusCode,
                IntervalInSeconds = internalInseconds
            },
            ResourceUpdateInterval = TimeSpan.FromSeconds(internalInseconds)
        };

        // On a bounded channel, WriteAsync waits until space is available.
        await writer.WriteAsync(monitorUnion).ConfigureAwait(false);
    }
}
