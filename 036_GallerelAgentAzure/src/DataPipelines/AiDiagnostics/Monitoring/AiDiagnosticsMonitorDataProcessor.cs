/*
 * Turns each AI diagnostics monitor message into a single resource with a fixed name, or removes
 * that resource when the feature is switched off. ProcessAsync reads the settings through
 * IOptionsMonitor.CurrentValue on every call, so a change to Enabled takes effect with the next
 * message and needs no restart. GetResource copies the status code from the message's
 * AIDiagnosticsType and picks one of three log texts by severity. Resources is matched by name
 * alone, so repeated messages keep updating one entry instead of adding new ones.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.Azure.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.Azure.DataPipelines.AiDiagnostics.Monitoring;

public class AiDiagnosticsMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;

    public SourceType HandledType => SourceType.AIDiagnostics;
    /// <summary>
    /// Fixed at true, so this processor never holds back anything that waits for an initial
    /// processing pass.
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
        // If AI Diagnostics is disabled, remove resource from Resources if present and return early
        if (!_settingsMonitor.CurrentValue.Enabled)
        {
            // This literal must stay equal to the Name set in GetResource, otherwise disabling the
            // feature would leave the last reported entry in place.
            Resources.RemoveAll(r => r.Name == "Nod-AI-nite");
            return Task.CompletedTask;
        }

        // GetResource dereferences AIDiagnosticsType with the null-forgiving operator, so a
        // message reaching this point when enabled must carry that part.
        var resource = GetResource(message);
        // The predicate matches on name only, so the new resource takes the place of the previous
        // one with the same fixed name.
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
            StatusCode = message.AIDiagnosticsType!.StatusCode
        };

        // Set LogText based on severity
        if (resource.StatusCode == ResourceStatusCodeDto.Error)
        {
            resource.LogText =
                "AI detected errors in the system logs. Click Details to view analysis and recommended actions.";
        }
        else if (resource.StatusCode == ResourceStatusCodeDto.Warning)
        {
            resource.LogText =
                "AI detected warnings in the system logs. Click Details to view analysis and recommended actions.";
        }
        else
        {
            // Any status code other than Error or Warning falls through to this success text.
            resource.LogText = "AI analysis completed successfully. No critical issues detected.";
        }

        return resource;
    }
}
