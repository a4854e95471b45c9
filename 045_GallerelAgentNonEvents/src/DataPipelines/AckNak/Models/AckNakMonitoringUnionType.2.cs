using System;
using System.Collections.Generic;
using Gallerel.Agent.NonEvents.DataPipelines.Abstractions;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Services;

namespace Gallerel.Agent.NonEvents.DataPipelines.AckNak.Models;

/// <summary>
/// Carries one view's collection cycle: its groups, or the failure that stopped the search.
/// </summary>
public class AckNakMonitoringUnionType : MonitoringResultBase
{

	/// <summary>
	/// Must be set before use. The null-forgiving default only satisfies the compiler.
	/// </summary>
	public AckNackView View { get; set; } = null!;
	/// <summary>
	/// The view's correlation groups (ADR-085/ADR-087): group identity (ordered value list)
	/// plus the per-group events and count, each group isolated. Projected via
	/// <see cref="AckNakQueryHelper.Project"/> (ADR-087). Null when the search failed; an empty list
	/// for an empty selection (ADR-085).
	/// </summary>
	public IReadOnlyList<AckNakCorrelationGroup>? Groups { get; set; }
	/// <summary>
	/// A configuration error surfaced by the Log API itself (ADR-080): the view's group-by KeyNames
	/// could not be resolved, so the message is attributed to a broken configuration.
	/// <see cref="FlowSearchException"/> carries the API's message for the log file.
	/// </summary>
	public bool GroupByConfigError { get; set; }
	/// <summary>
	/// Detail for log-file diagnostics: the collection-side exception, or the Log API's
	/// message when <see cref="GroupByConfigError"/> is set (ADR-080).
	/// </summary>
	public Exception? FlowSearchException { get; set; }
}
