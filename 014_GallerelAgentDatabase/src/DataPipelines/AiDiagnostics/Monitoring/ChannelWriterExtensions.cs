using System.Threading.Channels;
using Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring;

public static class ChannelWriterExtensions
{
    /// <summary>
    /// Updates the shared result in place, then publishes one AI diagnostics message. The published
    /// status is always the new scan's statusCode, even when the stored status keeps an earlier
    /// error. startTime is not read.
    /// </summary>
    public static async Task WriteDataToTheChannelAsync(this ChannelWriter<MonitorUnionType> writer, AIDiagnosticsResult _aIDiagnosticsResult, int internalInseconds, string message, ResourceStatusCodeDto statusCode, DateTime startTime)
    {
        // Use UTC for consistent timestamp handling
        var utcNow = DateTime.UtcNow;
        
        // Keep the last error or warning when it was not manually cleared and the new scan reports OK
        if ((_aIDiagnosticsResult.StatusCode == ResourceStatusCodeDto.Error || 
             _aIDiagnosticsResult.StatusCode == ResourceStatusCodeDto.Warning) &&
            !_aIDiagnosticsResult.IsManuallyCleared && 
            statusCode == ResourceStatusCodeDto.OK)
        {
            // Update scan timestamp even if result is OK
            _aIDiagnosticsResult.LastScanTimestamp = utcNow;
            // Only the LastScan fields change here, so Analysis and Timestamp keep describing the
            // unresolved problem until it is cleared or a non-OK scan replaces it.
            _aIDiagnosticsResult.LastScanResult = "No new errors detected";
            // Don't change status or analysis - preserve last known state
        }
        else
        {
            // Update the status with the new scan result
            _aIDiagnosticsResult.StatusCode = statusCode;
            // Reached for any non-OK scan, for an OK scan over OK, and for any scan after a manual
            // clear.
            _aIDiagnosticsResult.Analysis = message;
            _aIDiagnosticsResult.Timestamp = utcNow;
            
            // Always update scan metadata
            _aIDiagnosticsResult.LastScanTimestamp = utcNow;
            _aIDiagnosticsResult.LastScanResult = message;
            
            // Reset manual clear flag
            _aIDiagnosticsResult.IsManuallyCleared = false;
        }

        // ResourceUpdateInterval carries the same seconds as IntervalInSeconds; for example, 300
        // becomes a five-minute TimeSpan.
        var data = new MonitorUnionType
        {
            Type = SourceType.AIDiagnostics,
            AIDiagnosticsType = new AIDiagnosticsUnionType
            {
                StatusCode = _aIDiagnosticsResult.StatusCode, IntervalInSeconds = internalInseconds
            },
            ResourceUpdateInterval = TimeSpan.FromSeconds(internalInseconds)
        };

        // On a bounded channel this waits while the channel is full. It throws if the channel has
        // been completed.
        await writer.WriteAsync(data).ConfigureAwait(false);
    }
}
