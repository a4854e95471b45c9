/*
 * Turns AI diagnostics monitor messages into a single resource named "Nod-AI-nite" in Resources.
 * Each message first reads the Enabled setting through the options monitor, so a settings change
 * takes effect on the next message. When the feature is disabled, the resource is removed.
 * Otherwise a fresh resource is built from the message's status code and replaces any existing
 * entry with the same name.
 */
using Microsoft.Extensions.Options;

using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.LogFileParser.DataPipelines.AiDiagnostics.Monitoring;

/// <summary>
/// Monitor Data processor for <see cref="Enums.SourceType.AIDiagnostics"/>.
/// </summary>
public class AiDiagnosticsMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;

    /// <summary>
    /// Gets the message type category this class handles
    /// </summary>
    public SourceType HandledType => SourceType.AIDiagnostics;

    /// <summary>
    /// Always true, so this processor never waits for an initial collection phase.
    /// </summary>
    public bool InitialProsessingComplete => true;

    public ResourceCollection Resources { get; } = new();

    public AiDiagnosticsMonitorDataProcessor(CategoryTypeService categoryTypes, IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor)
    {
        this._categoryTypes = categoryTypes;
        this._settingsMonitor = settingsMonitor;
    }

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // The resource is removed by name, so it disappears on the first message after the feature
        // is turned off and comes back on the first message after it is turned on again.
        if (!this._settingsMonitor.CurrentValue.Enabled)
        {
            // Remove from resource list
            Resources.RemoveAll(r => r.Name == "Nod-AI-nite");
            return Task.CompletedTask;
        }

        var resource = GetResource(message);

        // Update resource - replace if exists (by Name only)
        this.Resources.AddOrReplace(resource, r => r.Name == resource.Name);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Expects the message to carry AIDiagnosticsType; the null-forgiving access means a message
    /// without it throws here.
    /// </summary>
    private Resource GetResource(MonitorUnionType message)
    {
        var result = new Resource
        {
            Name = "Nod-AI-nite",
            Description = "AI-based diagnostics and log analysis",
            Application = "AI Diagnostics",
            ApplicationDescription = "AI-based diagnostics and log analysis",
            CategoryId = this._categoryTypes.AiDiagnostics.CategoryId,
            StatusCode = message.AIDiagnosticsType!.StatusCode
        };

        // Critical gets the errors text and Warning gets the warnings text; every other status,
        // including Unknown, gets the success text.
        if (result.StatusCode == ResourceStatusCodeDto.Critical)
        {
            result.LogText = "AI detected errors in the system logs. Click Details to view analysis and recommended actions.";
        }
        else if (result.StatusCode == ResourceStatusCodeDto.Warning)
        {
            result.LogText = "AI detected warnings in the system logs. Click Details to view analysis and recommended actions.";
        }
        else
        {
            result.LogText = "AI analysis completed successfully. No critical issues detected.";
        }

        return result;
    }
}
