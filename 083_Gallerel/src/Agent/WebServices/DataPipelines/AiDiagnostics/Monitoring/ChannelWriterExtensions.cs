using System.Threading.Channels;
using Gallerel.Agent.WebServices.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.WebServices.DataPipelines.AiDiagnostics.Monitoring;

public static class ChannelWriterExtensions
{
    /// <summary>
    /// Updates the stored result in place, then queues a status message. The queued status is
    /// the stored one, so a held Error or Warning is queued even when the scan passes Success.
    /// </summary>
    public static async Task WriteDataToTheChannelAsync(
        this ChannelWriter<MonitorUnionType> writer,
        AIDiagnosticsResult _aIDiagnosticsResult,
        int internalInseconds,
        string message,
        ResourceStatusCodeDto statusCode,
        DateTime startTime)
    {
        // Read once so every timestamp set in this call holds the same instant.
        var now = DateTime.UtcNow;

        // Preserve error status - only allow clearing through manual API
        if (_aIDiagnosticsResult.StatusCode == ResourceStatusCodeDto.Error ||
            _aIDiagnosticsResult.StatusCode == ResourceStatusCodeDto.Warning)
        {
            // Keep error status, only update last scan info
            if (!_aIDiagnosticsResult.IsManuallyCleared && statusCode == ResourceStatusCodeDto.Success)
            {
                // Don't clear the error automatically
                _aIDiagnosticsResult.LastScanTimestamp = now;
                // Timestamp and Analysis keep the original detection; only the scan fields move.
                _aIDiagnosticsResult.LastScanResult = "No new errors detected";
            }
            else
            {
                // Update with new detection or clear if manually cleared
                _aIDiagnosticsResult.StatusCode = statusCode;
                // A new Error or Warning replaces the earlier one. A manual clear applies only
                // once, since the flag is reset below.
                _aIDiagnosticsResult.Analysis = message;
                _aIDiagnosticsResult.Timestamp = now;
                _aIDiagnosticsResult.LastScanTimestamp = now;
                _aIDiagnosticsResult.LastScanResult = message;
                _aIDiagnosticsResult.IsManuallyCleared = false;
            }
        }
        else
        {
            // Update normally if not in error state
            _aIDiagnosticsResult.StatusCode = statusCode;
            _aIDiagnosticsResult.Analysis = message;
            _aIDiagnosticsResult.Timestamp = now;
            _aIDiagnosticsResult.LastScanTimestamp = now;
            _aIDiagnosticsResult.LastScanResult = message;
            _aIDiagnosticsResult.IsManuallyCleared = false;
        }

        MonitorUnionType monitorUnionType = new()
        {
            Type = SourceType.AIDiagnostics,
            AIDiagnosticsType = new AIDiagnosticsUnionType() { StatusCode = _aIDiagnosticsResult.StatusCode, IntervalInSeconds = internalInseconds },
            ResourceUpdateInterval = TimeSpan.FromSeconds(internalInseconds),
        };

        // Waits while a bounded channel is full, and throws if the channel has been completed.
        await writer.WriteAsync(monitorUnionType).ConfigureAwait(false);
    }
}
