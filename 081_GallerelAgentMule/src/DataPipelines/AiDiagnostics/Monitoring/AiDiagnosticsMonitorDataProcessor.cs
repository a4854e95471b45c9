/*
 * Turns each AI Diagnostics monitor message into one resource entry named "Nod-AI-nite" and keeps
 * it in the Resources collection. ProcessAsync reads the current settings on every call. When the
 * feature is disabled, it removes the entry. Otherwise GetResource builds a fresh resource from
 * the message status, and AddOrUpdate merges it into the collection by name. Resources is the only
 * state carried between calls, and all work runs synchronously before a completed task is
 * returned.
 */
using Gallerel.Agent.Mule.Services;
using Gallerel.Libraries.Agent;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Agent.Settings;

using Microsoft.Extensions.Options;

using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Agent.Mule.DataPipelines.AiDiagnostics.Monitoring;

/// <summary>
/// Processes AI Diagnostics monitor messages into monitoring resources.
/// </summary>
public class AiDiagnosticsMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly CategoryTypeService _categoryTypes;
    /// <summary>
    /// An options monitor is used so that CurrentValue picks up settings changes between messages
    /// without recreating the processor.
    /// </summary>
    private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;

    /// <summary>
    /// Initializes a new instance of the <see cref="AiDiagnosticsMonitorDataProcessor"/> class.
    /// </summary>
    /// <param name="categoryTypes">Category type resolver.</param>
    /// <param name="settingsMonitor">AI Diagnostics settings monitor.</param>
    public AiDiagnosticsMonitorDataProcessor(
        CategoryTypeService categoryTypes,
        IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor)
    {
        _categoryTypes = categoryTypes;
        _settingsMonitor = settingsMonitor;
    }

    /// <summary>
    /// Gets the source type handled by this processor.
    /// </summary>
    public SourceType HandledType => SourceType.AIDiagnostics;

    /// <summary>
    /// Indicates whether initial processing already completed.
    /// </summary>
    public bool InitialProsessingComplete => true;

    /// <summary>
    /// Gets the resources produced by this processor.
    /// </summary>
    public ResourceCollection Resources { get; } = [];

    /// <summary>
    /// Processes an AI Diagnostics monitor message.
    /// </summary>
    /// <param name="message">Source-formatted message.</param>
    /// <param name="token">Cancellation token.</param>
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // When disabled, the message is ignored and any existing entry is dropped, so it no longer
        // appears among the produced resources.
        if (!_settingsMonitor.CurrentValue.Enabled)
        {
            Resources.RemoveAll(r => r.Name == "Nod-AI-nite");
            return Task.CompletedTask;
        }

        var resource = GetResource(message);
        AddOrUpdate(resource);

        return Task.CompletedTask;
    }

    private Resource GetResource(MonitorUnionType message)
    {
        // Every resource gets the same fixed name. Because of this, AddOrUpdate always targets the
        // same entry on every enabled message.
        var resource = new Resource
        {
            Name = "Nod-AI-nite",
            Description = "AI-based diagnostics and log analysis",
            Application = "AI Diagnostics",
            ApplicationDescription = "AI-based diagnostics and log analysis",
            CategoryId = _categoryTypes.AiDiagnostics.CategoryId,
            StatusCode = message.AIDiagnosticsType.StatusCode
        };

        // Error maps to the error text and Warning to the warning text. Any other status code
        // falls through to the success text.
        resource.LogText = resource.StatusCode == ResourceStatusCodeDto.Error
            ? "AI detected errors in the system logs. Click Details to view analysis and recommended actions."
            : resource.StatusCode == ResourceStatusCodeDto.Warning
                ? "AI detected warnings in the system logs. Click Details to view analysis and recommended actions."
                : "AI analysis completed successfully. No critical issues detected.";

        return resource;
    }

    [SuppressMessage(
        "Major Code Smell",
        "S6602:\"Find\" method should be used instead of the \"FirstOrDefault\" extension",
        Justification = "ResourceCollection is not a List<T>, so List.Find is not available.")]
    private void AddOrUpdate(Resource resource)
    {
        // Matching is by Name only, so an earlier entry is refreshed rather than duplicated.
        var found = Resources.FirstOrDefault(r => r.Name == resource.Name);

        if (found is not null)
        {
            // The existing object is updated in place, so anything holding a reference to it sees
            // the new values. ErrorCode is copied from the new resource, which GetResource never
            // sets.
            found.Name = resource.Name;
            found.Description = resource.Description;
            found.CategoryId = resource.CategoryId;
            found.Application = resource.Application;
            found.ApplicationDescription = resource.ApplicationDescription;
            found.StatusCode = resource.StatusCode;
            found.LogText = resource.LogText;
            found.ErrorCode = resource.ErrorCode;
        }
        else
        {
            // This is reached on the first enabled message, or on the first one after a disabled
            // call removed the entry.
            Resources.Add(resource);
        }
    }
}
