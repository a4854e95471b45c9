using System.Threading.Channels;
using Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring;

/// <summary>
/// Extension methods for Channel writer
/// </summary>
public static class ChannelWriterExtensions
{
    /// <summary>
    /// Writes AI Diagnostics monitoring data to the channel.
    /// </summary>
    public static async Task WriteDataToTheChannelAsync(this ChannelWriter<MonitorUnionType> writer, AIDiagnosticsResult _aIDiagnosticsResult, int internalInseconds, string message, ResourceStatusCodeDto statusCode, DateTime startTime)
    {
        var result = _aIDiagnosticsResult;
        var now = DateTime.UtcNow;

        // An existing Error or Warning is kept while the new scan reports OK, unless it was
        // acknowledged; any non-OK status always overwrites it.
        var shouldUpdateResult =
            !(result.StatusCode is ResourceStatusCodeDto.Error or ResourceStatusCodeDto.Warning)
            || result.IsManuallyCleared
            || statusCode != ResourceStatusCodeDto.OK;

        if (shouldUpdateResult)
        {
            result.StatusCode = statusCode;
            result.Analysis = message;
            result.Timestamp = now;
            result.LastScanTimestamp = now;
            result.LastScanResult = message;
            // A fresh status starts unacknowledged, so a later OK scan cannot clear it until it is
            // acknowledged again.
            result.IsManuallyCleared = false;
        }
        else
        {
            // Only the scan timestamp and result are bumped; Timestamp and IsManuallyCleared stay unchanged.
            result.LastScanTimestamp = now;
            // The stored Analysis still holds the earlier error text, and only the scan fields
            // show that this scan was clean.
            result.LastScanResult = "No new errors detected";
        }

        // The published status is the stored one, so a stored result that kept the earlier error
        // reports it.
        var unionType = new MonitorUnionType
        {
            Type = SourceType.AIDiagnostics,
            AIDiagnosticsType = new()
            {
                StatusCode = result.StatusCode,
                IntervalInSeconds = internalInseconds
            },
            ResourceUpdateInterval = TimeSpan.FromSeconds(internalInseconds)
        };

        // No cancellation token is passed, so on a bounded full channel this waits until space
        // frees up.
        await writer.WriteAsync(unionType).ConfigureAwait(false);
    }
}
