/*
 * Keeps one synthetic monitoring resource named Insight-AI in Resources, reflecting the status
 * code of the latest AI diagnostics message. ProcessAsync reads the Enabled setting on every call.
 * When the feature is off it removes the resource. Otherwise it builds a fresh resource through
 * GetResource and swaps it in by name. The log text is picked from the status code, so the
 * resource carries a message that matches its state.
 */
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.PickupService.Services;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.PickupService.DataPipelines.AiDiagnostics.Monitoring;

/// <summary>
/// Processes AI Diagnostics scan results and creates a synthetic monitoring resource.
/// This resource represents the overall AI diagnostics status.
/// </summary>
public class AiDiagnosticsMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;

    public SourceType HandledType => SourceType.AIDiagnostics;
    /// <summary>
    /// Reports completion at once because there is no initial load; each message fully defines the
    /// resource.
    /// </summary>
    public bool InitialProsessingComplete => true;
    public ResourceCollection Resources { get; } = [];

    public AiDiagnosticsMonitorDataProcessor(
        CategoryTypeService categoryTypes,
        IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor)
    {
        _categoryTypes = categoryTypes;
        _settingsMonitor = settingsMonitor;
    }

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // CurrentValue is read per message, so switching Enabled off takes effect on the next
        // message and removes a resource added earlier.
        if (!_settingsMonitor.CurrentValue.Enabled)
        {
            // Remove the AI diagnostics resource if disabled
            Resources.RemoveAll(r => r.Name == "Insight-AI");
            return Task.CompletedTask;
        }

        // GetResource dereferences AIDiagnosticsType with the null-forgiving operator, so the
        // message must carry that part.
        var resource = GetResource(message);

        // Always update/replace the resource with latest status
        Resources.AddOrReplace(resource, r => r.Name == resource.Name);

        return Task.CompletedTask;
    }

    private Resource GetResource(MonitorUnionType message)
    {
        // Name is fixed to Insight-AI, the key that both removal and replacement in ProcessAsync
        // match on; below, ERROR and WARNING get their own texts and any other status code falls
        // to the success text.
        var resource = new Resource
        {
            Name = "Insight-AI",
            Description = "AI-based diagnostics and log analysis",
            Application = "AI Diagnostics",
            ApplicationDescription = "AI-based diagnostics and log analysis",
            CategoryId = _categoryTypes.AiDiagnostics.CategoryId,
            StatusCode = message.AIDiagnosticsType!.StatusCode
        };

        // Set appropriate LogText based on status
        resource.LogText = resource.StatusCode switch
        {
            Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.ERROR
                => "AI detected errors in the system logs. Click Details to view analysis and recommended actions.",
            Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.WARNING
                => "AI detected warnings in the system logs. Click Details to view analysis and recommended actions.",
            _ => "AI analysis completed successfully. No critical issues detected."
        };

        return resource;
    }
}
