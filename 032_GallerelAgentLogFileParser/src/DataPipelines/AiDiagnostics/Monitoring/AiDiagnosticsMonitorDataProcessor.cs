/*
 * Keeps one monitored resource named "Nod-AI-nite" that reflects the status carried by each
 * AI-diagnostics message. The settings are read on every message. While the feature is enabled,
 * the resource is rebuilt and replaced. Once it is disabled, the resource is removed and incoming
 * statuses are ignored.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using Gallerel.Agent.LogFileParser.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.LogFileParser.Settings;

namespace Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring;

public class AiDiagnosticsMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;
    public SourceType HandledType => SourceType.AIDiagnostics;
    /// <summary>
    /// Always true, since there is no initial collection phase to wait for.
    /// </summary>
    public bool InitialProsessingComplete => true;

    public ResourceCollection Resources { get; } = [];

    public AiDiagnosticsMonitorDataProcessor(CategoryTypeService categoryTypes, IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor)
    {
        _categoryTypes = categoryTypes;
        _settingsMonitor = settingsMonitor;
    }

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // CurrentValue is checked on every message, so switching the feature off removes the
        // resource at the next message.
        if (!_settingsMonitor.CurrentValue.Enabled)
        {
            // AI Diagnostics has been disabled - remove all resources
            this.Resources.RemoveAll(r => r.Name == "Nod-AI-nite");
            
            return Task.CompletedTask;
        }

        var resource = GetResource(message);

        // Matching by name alone keeps at most one "Nod-AI-nite" entry in the collection.
        Resources.AddOrReplace(resource, r => r.Name == resource.Name);

        return Task.CompletedTask;
    }

    private Resource GetResource(MonitorUnionType message)
    {
        var resource = new Resource
        {
            Name = "Nod-AI-nite",
            Description = "AI-based diagnostics and log analysis",
            Application = "AI Diagnostics",
            ApplicationDescription = "AI-based diagnostics and log analysis",
            CategoryId = _categoryTypes.AiDiagnostics.CategoryId,
            StatusCode = message.AIDiagnosticsType.StatusCode,
        };

        // Critical and Warning get their own texts; any other status, OK included, gets the
        // success text.
        if (resource.StatusCode == ResourceStatusCodeDto.Critical)
        {
            resource.LogText = "AI detected errors in the system logs. Click Details to view analysis and recommended actions.";
        }
        else if (resource.StatusCode == ResourceStatusCodeDto.Warning)
        {
            resource.LogText = "AI detected warnings in the system logs. Click Details to view analysis and recommended actions.";
        }
        else
        {
            resource.LogText = "AI analysis completed successfully. No critical issues detected.";
        }

        return resource;
    }
}
