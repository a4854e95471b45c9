/*
 * Turns each monitor message into one AI diagnostics resource in Resources while the settings say
 * the feature is enabled, and removes it when they say it is not. The enabled flag is read on
 * every call, so a change to the setting applies from the next message.
 */
using Gallerel.Agent.Boomi.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Agent.Boomi.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Libraries.Agent.Settings;
using Microsoft.Extensions.Options;

namespace Gallerel.Agent.Boomi.DataPipelines.AiDiagnostics.Monitoring;

public class AiDiagnosticsMonitorDataProcessor(
    CategoryTypeService categoryTypes, 
    IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor) 
    : IMonitorProcessor<MonitorUnionType, SourceType>
{
    public SourceType HandledType => SourceType.AIDiagnostics;
    /// <summary>
    /// Always true, so callers never wait on an initial pass from this processor.
    /// </summary>
    public bool InitialProsessingComplete => true;
    public ResourceCollection Resources { get; } = new();

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        if (!settingsMonitor.CurrentValue.Enabled)
        {
            // If disabled, ensure no resources are left over from previous runs
            Resources.RemoveAll(r => r.Name == "Nod-AI-nite");
            return Task.CompletedTask;
        }

        var resource = GetResource(message);

        // Matching on the fixed name ties each message to the same entry that the disabled branch
        // removes.
        Resources.AddOrReplace(resource, r => r.Name == resource.Name);

        return Task.CompletedTask;
    }

    private Gallerel.Libraries.Agent.Models.Resource GetResource(MonitorUnionType message)
    {
        // Expects message.AIDiagnosticsType to be set, since its status code is copied straight
        // into the resource.
        var resource = new Gallerel.Libraries.Agent.Models.Resource
        {
            Name = "Nod-AI-nite",
            Description = "AI-based diagnostics and log analysis",
            Application = "AI Diagnostics",
            ApplicationDescription = "AI-based diagnostics and log analysis",
            CategoryId = categoryTypes.AiDiagnostics.CategoryId,
            StatusCode = message.AIDiagnosticsType.StatusCode
        };

        // Only Error and Warning get a findings message; any other status gets the success text.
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
