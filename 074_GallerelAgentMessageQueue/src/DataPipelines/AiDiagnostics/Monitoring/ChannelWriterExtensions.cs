using System.Threading.Channels;

using Gallerel.Agent.MessageQueue.DataPipelines.AiDiagnostics.Monitoring.Models;

using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.MessageQueue.DataPipelines.AiDiagnostics.Monitoring;

public static class ChannelWriterExtensions
{
    public static async Task WriteDataToTheChannelAsync(this ChannelWriter<MonitorUnionType> writer, AIDiagnosticsResult _aIDiagnosticsResult, int internalInseconds, string message, ResourceStatusCodeDto statusCode, DateTime startTime)
    {
        DateTime now = DateTime.UtcNow;

        // An unresolved error is sticky: an OK scan only updates the last-scan fields. For
        // example, with Critical stored and an OK scan, the result stays Critical until cleared
        // manually.
        if ((_aIDiagnosticsResult.StatusCode == ResourceStatusCodeDto.Critical ||
            _aIDiagnosticsResult.StatusCode == ResourceStatusCodeDto.Warning) &&
            !_aIDiagnosticsResult.IsManuallyCleared &&
            statusCode == ResourceStatusCodeDto.OK)
        {
            _aIDiagnosticsResult.LastScanTimestamp = now;
            _aIDiagnosticsResult.LastScanResult = "No new errors detected";
        }
        else
        {
            // Any other outcome overwrites the result and resets the manual clear, so a new error
            // after a clear becomes sticky again.
            _aIDiagnosticsResult.StatusCode = statusCode;
            _aIDiagnosticsResult.Analysis = message;
            _aIDiagnosticsResult.Timestamp = now;
            _aIDiagnosticsResult.LastScanTimestamp = now;
            _aIDiagnosticsResult.LastScanResult = message;
            _aIDiagnosticsResult.IsManuallyCleared = false;
        }

        // The item carries the stored status, so a stored result that kept its error reports it.
        var item = new MonitorUnionType()
        {
            Type = SourceType.AIDiagnostics,
            AIDiagnosticsType = new AIDiagnosticsUnionType()
            {
                StatusCode = _aIDiagnosticsResult.StatusCode,
                IntervalInSeconds = internalInseconds // Cannot modify the "value" of a property of the DTO compatible with the old IPG architecture.
            },
            ResourceUpdateInterval = TimeSpan.FromSeconds(internalInseconds) // New Heartbeat approach for refresh. Must have actual value.
        };

        await writer.WriteAsync(item).ConfigureAwait(false);
    }
}
