/*
 * Keeps the monitoring configuration handed over by RegisterMonitoringConfiguration and reads each
 * service's response-time windows from it. Until that call, GetMetrics gives null and saving
 * writes nothing. After it, every save rebuilds the whole file from the enabled services that have
 * metrics.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using Gallerel.Agent.WebServices.Models.Metrics;
using Gallerel.Agent.WebServices.Services.Helpers;
using Gallerel.Agent.WebServices.Settings;

namespace Gallerel.Agent.WebServices.Services;

/// <summary>
/// Gives the controllers the collector's in-memory metrics and writes them to the metrics file.
/// </summary>
public class MetricsService(IWebHostEnvironment environment, ILogger<MetricsService> logger) : IMetricsService
{
    /// <summary>
    /// Named floating-point literals are allowed because empty slots hold NaN. By default
    /// System.Text.Json throws on NaN, so a window with a gap could not be written.
    /// </summary>
    private static readonly JsonSerializerOptions FileOptions = new()
    {
        WriteIndented = true,
        NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
    };

    private Monitoring? _monitoring;

    public void RegisterMonitoringConfiguration(Monitoring monitoringConfig) => _monitoring = monitoringConfig;

    /// <summary>
    /// Null when no enabled service has this name and URI (both ignoring case) or it has no
    /// metrics yet.
    /// </summary>
    public ValueMetrics? GetMetrics(string resourceName, string? uri)
        => _monitoring?.WebServices.FirstOrDefault(ws => ws.Enabled
            && string.Equals(ws.Name, resourceName, StringComparison.OrdinalIgnoreCase)
            && string.Equals(ws.Uri, uri, StringComparison.OrdinalIgnoreCase))?.ResponseTimesMetrics;

    public async Task SaveMetricsToFileAsync()
    {
        // Nothing registered yet, so no file is written.
        if (_monitoring is null)
        {
            return;
        }

        var model = new MetricsModel
        {
            Metrics = [.. _monitoring.WebServices
                .Where(ws => ws.Enabled && ws.ResponseTimesMetrics is not null)
                .Select(ws => new MetricsInFile { Name = ws.Name, Uri = ws.Uri, ResponseTime = new ResponseTimeMetricsInFile(ws.ResponseTimesMetrics!) })]
        };

        var path = Path.Combine(environment.ContentRootPath, Constants.MetricFileName);
        // The file is overwritten whole each time, so disabled services and services without
        // metrics drop out of it.
        await File.WriteAllTextAsync(path, JsonSerializer.Serialize(model, FileOptions));
        logger.LogDebug("Saved metrics of {Count} web services to {Path}", model.Metrics.Count, path);
    }
}
