/*
 * Folds a new AI diagnostics status into a shared AIDiagnosticsResult, then writes a matching
 * AIDiagnostics message to the monitor channel. The result is changed in place, so every caller
 * holding the same instance sees the update. An Error or Warning already on the result is kept
 * through an Ok scan unless it was manually cleared. Any other combination overwrites the whole
 * result.
 */
using Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

using System;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring
{
    /// <summary>
    /// Shared helper for writing AI Diagnostics unified messages to the data channel.
    /// </summary>
    public static class ChannelWriterExtensions
    {
        /// <summary>
        /// Updates the diagnostics result and writes it to the shared data channel.
        /// </summary>
        public static async Task WriteDataToTheChannelAsync(
            this ChannelWriter<MonitorUnionType> writer,
            AIDiagnosticsResult _aIDiagnosticsResult,
            int internalInseconds,
            string message,
            ResourceStatusCodeDto statusCode,
            DateTime startTime)
        {
            // One clock reading is used so that Timestamp and LastScanTimestamp agree whenever
            // both are set.
            var utcNow = DateTime.UtcNow;

            // Preserve persistent-error state unless new info arrives that changes it
            if (_aIDiagnosticsResult.StatusCode == ResourceStatusCodeDto.Error ||
                _aIDiagnosticsResult.StatusCode == ResourceStatusCodeDto.Warning)
            {
                // A held state meets an Ok scan, so only the last-scan fields move: a Warning
                // stays Warning and Analysis keeps its original message.
                if (!_aIDiagnosticsResult.IsManuallyCleared && statusCode == ResourceStatusCodeDto.Ok)
                {
                    _aIDiagnosticsResult.LastScanTimestamp = utcNow;
                    _aIDiagnosticsResult.LastScanResult = "No new errors detected";
                }
                else
                {
                    // Reached when the new status is not Ok or the held state was manually
                    // cleared. The flag is reset so that a later Ok scan holds a new Error or
                    // Warning again.
                    _aIDiagnosticsResult.StatusCode = statusCode;
                    _aIDiagnosticsResult.Analysis = message;
                    _aIDiagnosticsResult.Timestamp = utcNow;
                    _aIDiagnosticsResult.LastScanTimestamp = utcNow;
                    _aIDiagnosticsResult.LastScanResult = message;
                    _aIDiagnosticsResult.IsManuallyCleared = false;
                }
            }
            else
            {
                // The result holds neither Error nor Warning, so it takes the new status and
                // message whatever they are.
                _aIDiagnosticsResult.StatusCode = statusCode;
                _aIDiagnosticsResult.Analysis = message;
                _aIDiagnosticsResult.Timestamp = utcNow;
                _aIDiagnosticsResult.LastScanTimestamp = utcNow;
                _aIDiagnosticsResult.LastScanResult = message;
                _aIDiagnosticsResult.IsManuallyCleared = false;
            }

            // The message carries the result's status, so after a held Warning it still reports
            // Warning, and the interval is sent both as seconds and as a TimeSpan.
            var item = new MonitorUnionType
            {
                Type = SourceType.AIDiagnostics,
                AIDiagnosticsType = new AIDiagnosticsUnionType
                {
                    StatusCode = _aIDiagnosticsResult.StatusCode,
                    IntervalInSeconds = internalInseconds
                },
                ResourceUpdateInterval = TimeSpan.FromSeconds(internalInseconds)
            };

            // We write to the single, shared data channel
            await writer.WriteAsync(item).ConfigureAwait(false);
        }
    }
}
