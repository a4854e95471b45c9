using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;

using Microsoft.Extensions.AI;
using Microsoft.Extensions.Options;

using Gallerel.Agent.WebServices.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.WebServices.Extensions;
using Gallerel.Agent.WebServices.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.WebServices.DataPipelines.AiDiagnostics.Monitoring;

/// <summary>
/// Reads the warnings and errors the agent wrote to its diagnostics files since the last scan and
/// asks the configured chat model what went wrong. Does nothing while AI diagnostics is off.
/// </summary>
public class AiDiagnosticsMonitoringDataCollector(
    IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor,
    IChatClientFactory chatClientFactory,
    AIDiagnosticsResult aIDiagnosticsResult,
    IWebHostEnvironment environment,
    ILogger<AiDiagnosticsMonitoringDataCollector> logger) : IDataCollector<MonitorUnionType, AiDiagnosticsSettingsModel>
{
    private const int MaxEntries = 50;

    /// <summary>
    /// Bytes already read per diagnostics file. A file seen for the first time is read from its end
    /// unless ReadAllLogFiles is set.
    /// </summary>
    private readonly Dictionary<string, long> _offsets = [];

    public async Task<bool> GetDataAsync(ChannelWriter<MonitorUnionType> writer, CancellationToken stoppingToken)
    {
        var settings = settingsMonitor.CurrentValue;
        if (!settings.Enabled)
        {
            return false;
        }

        var interval = settings.GetIntervalInSeconds();
        var startTime = DateTime.UtcNow;

        try
        {
            var entries = ReadNewEntries(settings);
            if (entries.Count == 0)
            {
                await writer.WriteDataToTheChannelAsync(aIDiagnosticsResult, interval, "No new errors or warnings detected.", ResourceStatusCodeDto.OK, startTime);
                return true;
            }

            var prompt = new StringBuilder("You analyse the diagnostics log of a web services monitoring agent. Answer in three sections, each starting on its own line with 'What went wrong:', 'Why it matters:' and 'Next steps:'.\n");
            foreach (var entry in entries.TakeLast(MaxEntries))
            {
                prompt.AppendLine($"{entry.Timestamp:O} [{entry.Level}] {(string.IsNullOrEmpty(entry.RenderedMessage) ? entry.MessageTemplate : entry.RenderedMessage)} {entry.Exception}");
            }

            var options = new ChatOptions { Temperature = settings.Temperature, MaxOutputTokens = settings.MaxTokens > 0 ? settings.MaxTokens : null };
            var response = await chatClientFactory.GetChatClient().GetResponseAsync(prompt.ToString(), options, stoppingToken);
            var status = entries.Any(e => e.Level is "Error" or "Fatal") ? ResourceStatusCodeDto.Error : ResourceStatusCodeDto.Warning;

            await writer.WriteDataToTheChannelAsync(aIDiagnosticsResult, interval, response.Text, status, startTime);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "AI Diagnostics processing failed");
            await writer.WriteDataToTheChannelAsync(aIDiagnosticsResult, interval, $"AI Diagnostics processing failed: {ex.Message}", ResourceStatusCodeDto.Error, startTime);
        }

        return true;
    }

    /// <summary>
    /// Warning, Error and Fatal entries written after the last manual clear (ClearTime).
    /// </summary>
    private List<LogEntry> ReadNewEntries(AiDiagnosticsSettingsModel settings)
    {
        var folder = Path.Combine(environment.ContentRootPath, "DiagnosticsFiles");
        var entries = new List<LogEntry>();
        if (!Directory.Exists(folder))
        {
            return entries;
        }

        DateTimeOffset.TryParse(settings.ClearTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out var clearTime);

        foreach (var file in Directory.GetFiles(folder, "*.json").Order())
        {
            using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            if (!_offsets.TryGetValue(file, out var offset))
            {
                offset = settings.ReadAllLogFiles ? 0 : stream.Length;
            }

            stream.Seek(offset > stream.Length ? 0 : offset, SeekOrigin.Begin);
            using var reader = new StreamReader(stream);
            while (reader.ReadLine() is { } line)
            {
                try
                {
                    var entry = JsonSerializer.Deserialize<LogEntry>(line);
                    if (entry is not null && entry.Level is "Warning" or "Error" or "Fatal" && entry.Timestamp > clearTime)
                    {
                        entries.Add(entry);
                    }
                }
                catch (JsonException)
                {
                    // A line that is not a JSON log event (for example half written) is skipped.
                }
            }

            _offsets[file] = stream.Length;
        }

        return entries;
    }

    public void Reload(AiDiagnosticsSettingsModel settings, CancellationToken stoppingToken)
    {
    }

    public void ResetLastProcessedTimeForConfiguration(Guid Id) => _offsets.Clear();
}
