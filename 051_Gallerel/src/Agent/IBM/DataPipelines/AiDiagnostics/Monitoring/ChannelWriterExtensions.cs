using System.Threading.Channels;

using Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring;

/// <summary>
/// Extension methods for <see cref="ChannelWriter{T}"/> specialized for writing <see cref="MonitorUnionType"/> data points.
/// </summary>
public static class ChannelWriterExtensions
{

    /// <summary>
    /// Writes an AI Diagnostics result data point to the channel asynchronously.
    /// </summary>
    /// <param name="writer">The channel writer instance.</param>
    /// <param name="_aIDiagnosticsResult">The _aIDiagnosticsResult object.</param>
    /// <param name="internalInseconds">The interval between when agent will check if logs are available. Since AI can be expensive, the agent will check at most this often.</param>
    /// <param name="message">The status message.</param>
    /// <param name="statusCode">Resource status.</param>
    /// <param name="startTime">Time the resource probe started.</param>
    public static async Task WriteDataToTheChannelAsync(this ChannelWriter<MonitorUnionType> writer, AIDiagnosticsResult _aIDiagnosticsResult, int internalInseconds, string message, ResourceStatusCodeDto statusCode, DateTime startTime)
    {
        // A single timestamp is shared by every field set below, so Timestamp and
        // LastScanTimestamp are equal after a status change.
        var now = DateTime.UtcNow;

        // Only update tracking fields for new errors or status changes
        if ((_aIDiagnosticsResult.StatusCode == ResourceStatusCodeDto.Error ||
            _aIDiagnosticsResult.StatusCode == ResourceStatusCodeDto.ERROR) &&
            !_aIDiagnosticsResult.IsManuallyCleared &&
            statusCode == ResourceStatusCodeDto.Success)
        {
            // This is a "no errors" result for an existing error state - just update LastScanTimestamp
            _aIDiagnosticsResult.LastScanTimestamp = now;
            // Analysis, StatusCode and Timestamp stay untouched, so the original error diagnosis
            // survives later clean scans until an operator clears it.
            _aIDiagnosticsResult.LastScanResult = "No new errors detected";
        }
        else
        {
            // New error or status change - update all error tracking fields
            _aIDiagnosticsResult.StatusCode = statusCode;
            // Any non-success result, or any result after a manual clear, replaces the stored
            // diagnosis and resets the clear flag.
            _aIDiagnosticsResult.Analysis = message;
            _aIDiagnosticsResult.Timestamp = now;
            _aIDiagnosticsResult.LastScanTimestamp = now;
            _aIDiagnosticsResult.LastScanResult = message;
            _aIDiagnosticsResult.IsManuallyCleared = false;
        }

        // The data point carries the stored status, so a clean scan over a held error still
        // reports that error here.
        var monitorDataPoint = new MonitorUnionType
        {
            Type = SourceType.AIDiagnostics,
            AIDiagnosticsType = new AIDiagnosticsUnionType
            {
                StatusCode = _aIDiagnosticsResult.StatusCode,
                IntervalInSeconds = internalInseconds
            },
            ResourceUpdateInterval = TimeSpan.FromSeconds(internalInseconds)
        };

        // WriteAsync waits while a bounded channel is full, and it throws if the writer has been
        // completed.
        await writer.WriteAsync(monitorDataPoint).ConfigureAwait(false);
    }
}
