using Gallerel.Agent.PickupService.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.PickupService.DataPipelines.Source.Monitoring.Models;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.PickupService.DataPipelines;

/// <summary>
/// Represents a union of possible monitoring source payloads that can be processed by the Gallerel Agent pipeline.
/// </summary>
public class MonitorUnionType : UnionTypeBase<SourceType>
{
    /// <summary>
    /// Gets or sets the resource update interval for monitored resources of this type.
    /// </summary>
    public TimeSpan ResourceUpdateInterval { get; set; }

    /// <summary>
    /// Gets or sets the time it took to create this package.
    /// </summary>
    /// <remarks>This property is to be used by Monitor Collectors.</remarks>
    public TimeSpan TimeItTookToCreate { get; set; }

    /// <summary>
    /// Gets or sets the log payload if the source is AI Diagnostics.
    /// </summary>
    /// <remarks>This property is to be used by the AI Diagnostics monitor.</remarks>
    public AIDiagnosticsUnionType? AIDiagnosticsType { get; set; }

    /// <summary>
    /// Gets or sets the log payload if the source is Virtual Source.
    /// </summary>
    /// <remarks>This property is to be used by the Virtual Source monitor.</remarks>
    public VirtualSourceUnionType? VirtualSourceType { get; set; }
}
