using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.Database.Extensions;
using Gallerel.Agent.Database.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring;

/// <summary>
/// Reads the warnings and errors the agent logged (JSON lines in DiagnosticsFiles) since the last
/// scan, asks the configured chat model for an analysis and writes the outcome to the channel.
/// </summary>
public class AiDiagnosticsMonitoringDataCollector(
    IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor,
    IChatClientFactory chatClientFactory,
    AIDiagnosticsResult aIDiagnosticsResult,
    IWebHostEnvironment environment,
    ILogger<AiDiagnosticsMonitoringDataCollector> logger) : IDataCollector<MonitorUnionType, AiDiagnosticsSettingsModel>
{
    private const int MaxEntries = 50;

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

            var prompt = new StringBuilder("You analyse the diagnostics log of a database monitoring agent (SQL Server, Azure SQL, PostgreSQL). Answer in three sections, each starting on its own line with 'What went wrong:', 'Why it matters:' and 'Next steps:'.\n");
            foreach (var entry in entries.TakeLast(MaxEntries))
            {
                prompt.AppendLine($"{entry.Timestamp:O} [{entry.Level}] {entry.RenderedMessage ?? entry.MessageTemplate} {entry.Exception}");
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
            if (!_offsets.TryGetValue(file, out var offset) && !settings.Offsets.TryGetValue(Path.GetFileName(file), out offset))
            {
                offset = settings.ReadAllLogFiles ? 0 : stream.Length;
            }

            stream.Seek(offset > stream.Length ? 0 : offset, SeekOrigin.Begin);
            using var reader = new StreamReader(stream);
            while (reader.ReadLine() is { } line)
            {
                try
                {
                    if (JsonSerializer.Deserialize<LogEntry>(line) is { Level: "Warning" or "Error" or "Fatal" } entry && entry.Timestamp > clearTime)
                    {
                        entries.Add(entry);
                    }
                }
                catch (JsonException)
                {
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
