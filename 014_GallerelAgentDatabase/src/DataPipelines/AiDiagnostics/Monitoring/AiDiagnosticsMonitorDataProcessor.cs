/*
 * Publishes one AI diagnostics resource whose status comes from each incoming message, and
 * withdraws it when the settings turn the feature off. ProcessAsync reads the Enabled flag through
 * IOptionsMonitor on every call, so a settings change takes effect on the next message without a
 * restart. When the feature is enabled, GetResource builds a fresh Resource and AddOrReplace swaps
 * it in by name, so Resources never holds more than one entry from this processor.
 */
namespace Gallerel.Agent.Database.DataPipelines.AiDiagnostics.Monitoring;

using Microsoft.Extensions.Options;
using Gallerel.Agent.Database.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.Database.Settings;

public class AiDiagnosticsMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;

    public AiDiagnosticsMonitorDataProcessor(
        CategoryTypeService categoryTypes,
        IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor)
    {
        _categoryTypes = categoryTypes;
        _settingsMonitor = settingsMonitor;
    }

    public SourceType HandledType => SourceType.AIDiagnostics;

    /// <summary>
    /// Constant true, so this processor has no warm-up phase that callers must wait for.
    /// </summary>
    public bool InitialProsessingComplete => true;

    public ResourceCollection Resources { get; } = new();

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        if (!_settingsMonitor.CurrentValue.Enabled)
        {
            // Removes by the same fixed name that GetResource assigns, so disabling clears the
            // entry even when the message carries a status.
            Resources.RemoveAll(r => r.Name == "Nod-AI-nite");
            return Task.CompletedTask;
        }

        var resource = GetResource(message);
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
            StatusCode = message.AIDiagnosticsType.StatusCode
        };

        // ERROR and WARNING get text pointing to Details; any other status, including UNAVAILABLE,
        // falls through to the success text.
        if (resource.StatusCode == ResourceStatusCodeDto.ERROR)
        {
            resource.LogText = "AI detected errors in the system logs. Click Details to view analysis and recommended actions.";
        }
        else if (resource.StatusCode == ResourceStatusCodeDto.WARNING)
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
