using System.Text;
using System.Threading.Channels;

using Microsoft.Extensions.AI;
using Microsoft.Extensions.Options;

using Gallerel.Agent.RabbitMQ.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.RabbitMQ.Extensions;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Agent.RabbitMQ.Settings;

namespace Gallerel.Agent.RabbitMQ.DataPipelines.AiDiagnostics.Monitoring;

/// <summary>
/// When AI diagnostics is enabled, sends the warning and error entries written to the agent's
/// diagnostics log files (DiagnosticsFiles/diagnostic.log*.json) since the last pass to the
/// configured chat model, and reports Warning or Error with its analysis. A pass without new
/// entries keeps an earlier Warning or Error until it is cleared.
/// </summary>
public class AiDiagnosticsMonitoringDataCollector(
    IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor,
    IChatClientFactory chatClientFactory,
    AIDiagnosticsResult aIDiagnosticsResult,
    IWebHostEnvironment webHostEnvironment) : IDataCollector<MonitorUnionType, AiDiagnosticsSettingsModel>
{
    private readonly Dictionary<string, long> _fileOffsets = new(settingsMonitor.CurrentValue.Offsets ?? []);

    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        var settings = settingsMonitor.CurrentValue;
        if (!settings.Enabled)
        {
            return false;
        }

        var entries = ReadNewEntries(settings.ReadAllLogFiles);
        var now = DateTime.UtcNow;
        if (entries.Count > 0)
        {
            var response = await chatClientFactory.GetChatClient().GetResponseAsync(
                "These are warning and error entries from a RabbitMQ monitoring agent's log. Answer in three lines starting with " +
                "'Problem:', 'Impact:' and 'Next steps:'.\n" + string.Join("\n", entries),
                new ChatOptions { MaxOutputTokens = settings.MaxTokens > 0 ? settings.MaxTokens : null, Temperature = settings.Temperature },
                stoppingToken).ConfigureAwait(false);

            aIDiagnosticsResult.StatusCode = entries.Any(e => e.Contains("\"Level\":\"Error\"") || e.Contains("\"Level\":\"Fatal\""))
                ? ResourceStatusCodeDto.Error
                : ResourceStatusCodeDto.Warning;
            aIDiagnosticsResult.Analysis = response.Text;
            aIDiagnosticsResult.Timestamp = now;
            aIDiagnosticsResult.IsManuallyCleared = false;
        }
        else if (aIDiagnosticsResult.IsManuallyCleared || aIDiagnosticsResult.StatusCode == ResourceStatusCodeDto.OK)
        {
            aIDiagnosticsResult.StatusCode = ResourceStatusCodeDto.OK;
            aIDiagnosticsResult.Analysis = "No new errors or warnings detected.";
        }

        aIDiagnosticsResult.LastScanTimestamp = now;
        await writer.WriteAsync(new MonitorUnionType
        {
            Type = SourceType.AIDiagnostics,
            AIDiagnosticsType = new AIDiagnosticsUnionType { StatusCode = aIDiagnosticsResult.StatusCode },
            ResourceUpdateInterval = TimeSpan.FromSeconds(settings.GetIntervalInSeconds())
        }, stoppingToken).ConfigureAwait(false);

        return true;
    }

    /// <summary>
    /// Reads each log file from where the last pass stopped (from the start when readAllLogFiles is
    /// set) and keeps the Warning, Error and Fatal lines.
    /// </summary>
    private List<string> ReadNewEntries(bool readAllLogFiles)
    {
        var directory = Path.Combine(webHostEnvironment.ContentRootPath, "DiagnosticsFiles");
        var entries = new List<string>();
        if (!Directory.Exists(directory))
        {
            return entries;
        }

        foreach (var file in Directory.GetFiles(directory, "diagnostic.log*.json").Order())
        {
            using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            var offset = readAllLogFiles ? 0 : _fileOffsets.GetValueOrDefault(Path.GetFileName(file));
            // A file shorter than the saved offset has been rolled over and is read again.
            var start = stream.Seek(offset <= stream.Length ? offset : 0, SeekOrigin.Begin);
            // Only bytes up to the last newline are read; a line still being written is left for
            // the next read.
            var buffer = new byte[stream.Length - start];
            stream.ReadExactly(buffer);
            var completeLength = Array.LastIndexOf(buffer, (byte)'\n') + 1;
            using var reader = new StreamReader(new MemoryStream(buffer, 0, completeLength), Encoding.UTF8);
            while (reader.ReadLine() is string line)
            {
                if (line.Contains("\"Level\":\"Warning\"") || line.Contains("\"Level\":\"Error\"") || line.Contains("\"Level\":\"Fatal\""))
                {
                    entries.Add(line);
                }
            }

            _fileOffsets[Path.GetFileName(file)] = start + completeLength;
        }

        return entries;
    }

    public void Reload(AiDiagnosticsSettingsModel settings, CancellationToken stoppingToken)
    {
    }

    public void ResetLastProcessedTimeForConfiguration(Guid Id)
    {
    }
}
