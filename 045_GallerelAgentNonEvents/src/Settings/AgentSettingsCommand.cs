using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

using Gallerel.Agent.NonEvents.Models.Settings;

using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.NonEvents.Settings;

/// <summary>
/// The agent's non-encrypted monitoring configuration - the "Settings" section of
/// <c>appsettings.json</c>.
/// </summary>
/// <remarks>
/// Maps to the configuration section
/// <code>Settings</code>
/// in the agent's <c>appsettings.json</c>.
/// </remarks>
[SettingsSection("Settings", Order = 11)]
public class AgentSettingsModel
{
	/// <summary>
	/// Gets or sets the monitoring configuration (interval, pipeline monitoring options, Non Event
	/// Views and ACK/NACK Views).
	/// </summary>
	/// <remarks>
	/// Section: <c>Settings.Monitoring</c>.
	/// </remarks>
	public Monitoring Monitoring { get; set; } = new();
}

/// <summary>
/// The "Monitoring" section in the agent's <c>appsettings.json</c>
/// </summary>
/// <remarks>
/// Maps to the configuration section
/// <code>Settings.Monitoring</code>
/// in the agent's <c>appsettings.json</c>.
/// </remarks>
public class Monitoring
{
	/// <summary>
	/// "Interval in Seconds"
	/// </summary>
	/// <remarks>
	/// Section: <c>Settings.Monitoring</c> · Key: <c>IntervalInSeconds</c>.
	/// </remarks>
	public int IntervalInSeconds { get; set; }

	/// <summary>
	/// "Monitor Pipelines"
	/// </summary>
	/// <remarks>
	/// Section: <c>Settings.Monitoring</c> · Key: <c>MonitorPipelinesConfiguration</c>.
	/// </remarks>
	public NonEventsPipelinesConfiguration MonitorPipelinesConfiguration { get; set; } = new();

	/// <summary>
	/// Thresholds for long-running ACK/NACK queries reported by this agent.
	/// Section name: <c>AgentPerformance</c>.
	/// </summary>
	/// <remarks>
	/// Section: <c>Settings.Monitoring</c> · Key: <c>AgentPerformance</c>.
	/// </remarks>
	public AgentPerformance AgentPerformance { get; set; } = new();


	/// <summary>
	/// A list of Non Event Views that you can use to be alerted when the expectations on regular intervals is not fulfulled.
	/// </summary>
	/// <remarks>
	/// Section: <c>Settings.Monitoring</c> · Key: <c>NonEventViews</c>.
	/// </remarks>
	public List<NonEventView> NonEventViews { get; set; } = [];

	/// <summary>
	/// A list of ACK/NACK Views that you can use to be notified when a message trigger a error or warning interval,
	/// or when the view doesn't match enough messages in a given time span.
	/// </summary>
	/// <remarks>
	/// Section: <c>Settings.Monitoring</c> · Key: <c>AckNackViews</c>.
	/// </remarks>
	public List<AckNackView> AckNackViews { get; set; } = [];
}

/// <summary>
/// Long-running query warning configuration for the agent.
/// </summary>
/// <remarks>
/// Maps to the configuration section
/// <code>Settings.Monitoring.AgentPerformance</code>
/// in the agent's <c>appsettings.json</c>.
/// </remarks>
public class AgentPerformance
{
	/// <summary>
	/// Enables producing "-1" Heartbeat events if the view execution time exceeds the given threshold (LongRunningQueryDurationWarning).
	/// </summary>
	/// <remarks>
	/// Section: <c>Settings.Monitoring.AgentPerformance</c> · Key: <c>LongRunningQueryWarningEnabled</c>.
	/// </remarks>
	public bool LongRunningQueryWarningEnabled { get; set; } = true;

	/// <summary>
	/// The threshold in SECONDS for the AgentPerformance.LongRunningQueryWarningEnabled telling when the query duration is too long.
	/// </summary>
	/// <remarks>
	/// Section: <c>Settings.Monitoring.AgentPerformance</c> · Key: <c>LongRunningQueryDurationWarning</c>.
	/// </remarks>
	public int LongRunningQueryDurationWarning { get; set; } = 60;


}
