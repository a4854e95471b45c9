using Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using System;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring;

/// <summary>
/// Extension methods for ChannelWriter to simplify writing monitoring data.
/// </summary>
public static class ChannelWriterExtensions
{
    /// <summary>
    /// Writes AI diagnostics data to the channel and updates the cached diagnostics state.
    /// </summary>
    /// <param name="writer">The channel writer to write to.</param>
    /// <param name="_aIDiagnosticsResult">The AI diagnostics result to update and cache.</param>
    /// <param name="internalInseconds">The monitoring interval in seconds.</param>
    /// <param name="message">The analysis or status message.</param>
    /// <param name="statusCode">The resource status code.</param>
    /// <param name="startTime">The start time of the monitoring operation.</param>
    public static async Task WriteDataToTheChannelAsync<TResult>(
        this ChannelWriter<MonitorUnionType> writer,
        TResult _aIDiagnosticsResult,
        int internalInseconds,
        string message,
        ResourceStatusCodeDto statusCode,
        DateTime startTime) where TResult : AIDiagnosticsResult
    {
        // One UTC value is shared by Timestamp and LastScanTimestamp, so after a full update that
        // changes the status both are equal.
        var now = DateTime.UtcNow;

        // If we are in a persistent error state and the new result is OK,
        // DO NOT update the cache timestamp or analysis text. This preserves the "Initial Failure" timestamp.

        bool isPersistentError = (_aIDiagnosticsResult.StatusCode == ResourceStatusCodeDto.Error ||
                                  _aIDiagnosticsResult.StatusCode == ResourceStatusCodeDto.Warning) &&
                                  !_aIDiagnosticsResult.IsManuallyCleared;

        // Any status other than OK takes the full-update branch, including Unknown-style codes.
        bool isNewResultOk = statusCode == ResourceStatusCodeDto.OK;

        // Only an OK scan is suppressed during a persistent error. A new Error or Warning still
        // overwrites Analysis, but Timestamp moves only when the status changes, so a repeated
        // failure keeps the initial-failure time.
        bool isSameFailure = isPersistentError && _aIDiagnosticsResult.StatusCode == statusCode;

        if (isPersistentError && isNewResultOk)
        {
            // Only update heartbeat/LastScan info, but preserve the Core 'Timestamp' and 'Analysis'
            _aIDiagnosticsResult.LastScanTimestamp = now;
            _aIDiagnosticsResult.LastScanResult = "No new errors detected";
        }
        else
        {
            // Update everything
            _aIDiagnosticsResult.StatusCode = statusCode;
            // Once IsManuallyCleared is false, the next OK scan after an Error or Warning is
            // swallowed and the status stays unchanged.
            _aIDiagnosticsResult.Analysis = message;
            if (!isSameFailure)
                _aIDiagnosticsResult.Timestamp = now;
            _aIDiagnosticsResult.LastScanTimestamp = now;
            _aIDiagnosticsResult.LastScanResult = message;
            // A manual clear lasts only until the next non-suppressed scan.
            _aIDiagnosticsResult.IsManuallyCleared = false;
        }

        // Create a new unified monitoring type instead of modifying the collected data
        var resourceMonitor = new MonitorUnionType
        {
            Type = SourceType.AIDiagnostics,
            AIDiagnosticsType = new AIDiagnosticsUnionType
            {
                StatusCode = _aIDiagnosticsResult.StatusCode,
                IntervalInSeconds = internalInseconds
            },
            ResourceUpdateInterval = TimeSpan.FromSeconds(internalInseconds)
        };

        // The emitted status is the cached one, so an OK scan during a persistent error is sent
        // as the Error or Warning the cache keeps.
        await writer.WriteAsync(resourceMonitor).ConfigureAwait(false);
    }
}
