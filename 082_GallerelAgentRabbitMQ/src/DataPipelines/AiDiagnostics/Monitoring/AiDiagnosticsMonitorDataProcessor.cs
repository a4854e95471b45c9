/*
 * Turns each incoming monitor message into one fixed-name AI diagnostics resource in Resources, or
 * removes that resource when the feature is disabled in settings. ProcessAsync checks the current
 * settings on every call, so a change to Enabled applies from the next message. When enabled,
 * GetResource builds the resource from the message's status, and it replaces any entry with the
 * same name. All work is synchronous, and a completed task is returned.
 */
using Microsoft.Extensions.Options;
using Gallerel.Agent.RabbitMQ.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.RabbitMQ.Settings;

namespace Gallerel.Agent.RabbitMQ.DataPipelines.AiDiagnostics.Monitoring;

/// <summary>
/// Monitor Processor for AIDiagnostics.
/// </summary>
public class AiDiagnosticsMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;

    /// <inheritdoc/>
    public SourceType HandledType => SourceType.AIDiagnostics;

    /// <inheritdoc/>
    public bool InitialProsessingComplete => true;

    /// <inheritdoc/>
    public ResourceCollection Resources { get; } = new ResourceCollection();

    /// <summary>
    /// Initializes a new instance of the <see cref="AiDiagnosticsMonitorDataProcessor"/> class.
    /// </summary>
    public AiDiagnosticsMonitorDataProcessor(CategoryTypeService categoryTypes, IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor)
    {
        _categoryTypes = categoryTypes;
        _settingsMonitor = settingsMonitor;
    }

    /// <inheritdoc/>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // CurrentValue is read on each message, not cached in the constructor, so a settings
        // reload applies without a restart.
        if (!_settingsMonitor.CurrentValue.Enabled)
        {
            // This name must match the one set in GetResource, or disabling leaves a stale entry
            // behind.
            Resources.RemoveAll(r => r.Name == "Nod-AI-nite");
            return Task.CompletedTask;
        }

        var resource = this.GetResource(message);

        // Matching on Name means a later message updates the entry stored under the fixed name.
        Resources.AddOrReplace(resource, r => r.Name == resource.Name);

        return Task.CompletedTask;
    }

    private Resource GetResource(MonitorUnionType message)
    {
        // Only StatusCode comes from the message. Every other field is constant, so each call
        // yields the same identity.
        var resource = new Resource
        {
            Name = "Nod-AI-nite",
            Description = "AI-based diagnostics and log analysis",
            Application = "AI Diagnostics",
            ApplicationDescription = "AI-based diagnostics and log analysis",
            CategoryId = _categoryTypes.AiDiagnostics.CategoryId,
            StatusCode = message.AIDiagnosticsType.StatusCode,
        };

        // Error and Warning get "detected" text. Any other status, including codes not listed
        // here, falls through to the success text.
        if (resource.StatusCode == ResourceStatusCodeDto.Error)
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
