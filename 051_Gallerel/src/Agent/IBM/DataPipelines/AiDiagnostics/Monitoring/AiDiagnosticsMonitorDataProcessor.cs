/*
 * Turns each AI diagnostics monitor message into one resource entry named "Insight-AI" in
 * Resources. The entry's status code is copied from the message, and its log text is picked from
 * that status. Settings are read through the options monitor on every call, so switching the
 * feature off takes effect on the next message. When the feature is off, that message removes the
 * entry instead of updating it. Resources is the only state kept between calls, and both paths
 * finish synchronously.
 */
using Gallerel.Agent.IBM.Models;
using Gallerel.Agent.IBM.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Agent.Settings;

using Microsoft.Extensions.Options;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Agent.IBM.DataPipelines.AiDiagnostics.Monitoring;

/// <summary>
/// Processes AI diagnostics monitoring results and reports warnings/errors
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
  public ResourceCollection Resources { get; } = [];

  /// <summary>
  /// Constructor.
  /// </summary>
  public AiDiagnosticsMonitorDataProcessor(
    CategoryTypeService categoryTypes,
    IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor)
  {
    _categoryTypes = categoryTypes;
    _settingsMonitor = settingsMonitor;
  }

  /// <inheritdoc/>
  public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
  {
    // Check if AI Diagnostics is disabled
    if (!_settingsMonitor.CurrentValue.Enabled)
    {
      // This removal matches the same fixed name that GetResource writes, so disabling the feature
      // clears the entry added by earlier messages.
      Resources.RemoveAll(r => r.Name == "Insight-AI");
      return Task.CompletedTask;
    }

    var resource = GetResource(message);

    // The predicate matches on that fixed name, so every message targets the entry left by earlier
    // ones.
    Resources.AddOrReplace(resource, r => r.Name == resource.Name);

    return Task.CompletedTask;
  }

  /// <summary>
  /// LogText is chosen from the status code: Error gives the errors text and Warning gives the
  /// warnings text. Any other status code falls through to the success text.
  /// </summary>
  private Resource GetResource(MonitorUnionType message) => new Resource
  {
    Name = "Insight-AI",
    Description = "AI-based diagnostics and log analysis",
    Application = "AI Diagnostics",
    ApplicationDescription = "AI-based diagnostics and log analysis",
    CategoryId = _categoryTypes.AiDiagnostics.CategoryId,
    StatusCode = message.AIDiagnosticsType.StatusCode,
    LogText = message.AIDiagnosticsType.StatusCode == Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error
      ? "AI detected errors in the system logs. Click Details to view analysis and recommended actions."
      : message.AIDiagnosticsType.StatusCode == Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning
        ? "AI detected warnings in the system logs. Click Details to view analysis and recommended actions."
        : "AI analysis completed successfully. No critical issues detected."
  };
}
