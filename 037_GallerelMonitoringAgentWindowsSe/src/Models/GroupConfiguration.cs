using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;
using Gallerel.MonitoringAgent.WindowsServer.Models.ViewModels;

namespace Gallerel.MonitoringAgent.WindowsServer.Models;

/// <summary>
/// One monitored group: thresholds and check options applied to every server listed in Servers.
/// </summary>
public class GroupConfiguration
{
	/// <summary>
	/// Gets or sets a value indicting if monitor is enabled.
	/// </summary>
	public bool Enabled { get; set; }

	/// <summary>
	/// Gets or sets friendly name of group.
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// Gets or sets globally unique identifier for the group as stored in the Gallerel database.
	/// </summary>
	public Guid? Guid { get; set; }

	/// <summary>
	/// Gets or sets list of Windows Servers in the group.
	/// </summary>
	public List<WindowsServerEntry> Servers { get; set; }

	/// <summary>
	/// Gets or sets description of group.
	/// </summary>
	public string Description { get; set; }

	/// <summary>
	/// Gets or sets a value indicating if auto restart (due to low free Memory or high CPU usage) are enabled.
	/// </summary>
	public bool EnabledRestartServer { get; set; }

	/// <summary>
	/// Gets or sets Warning limit for explicit reboot of each Windows Server in the group.
	/// </summary>
	public string UptimeWarningTimeSpan { get; set; }

	/// <summary>
	/// Gets or sets Error limit for explicit reboot of each Windows Server in the group.
	/// </summary>
	public string UptimeErrorTimeSpan { get; set; }

	/// <summary>
	///     Gets or sets a value indicating if pending, on-going reboot tasks should be checked.
	/// </summary>
	/// <returns>True if pending tasks should be checked, otherwise false.</returns>
	public bool RebootCheckPendingFileRenames { get; set; }

	/// <summary>
	///     Gets or sets duration (in minutes) to consider a reboot (that is still ongoing) to be started.
	/// </summary>
	public int RestartDuration { get; set; }

	/// <summary>
	/// Gets or sets thresholds for free Disk space on all harddisks on the Windows Server.
	/// </summary>
	public FreeQuotaLimit FreeDisk { get; set; }

	/// <summary>
	/// Gets or sets error and warning limits for certificate installed in the certificate store.
	/// </summary>
	public CertificateUsage CertificateUsage { get; set; }

	/// <summary>
	/// Gets or sets thresholds for free Disk space on specific harddisks.
	/// </summary>
	public List<SpecificFreeLimit> FreeDiskSpecifics { get; set; }

	/// <summary>
	/// Gets or sets thresholds for free Memory on every Windows Server.
	/// </summary>
	public FreeQuotaLimit FreeMemory { get; set; }

	/// <summary>
	/// Gets or sets thresholds for Cpu usage across all cores.
	/// </summary>
	public CpuUsageLimit CpuUsageLimitOverall { get; set; }

	/// <summary>
	/// Gets or sets thresholds for Cpu usage, on a specific core.
	/// </summary>
	public CpuUsageLimit CpuUsageLimitCores { get; set; }

	/// <summary>
	/// Gets or sets thresholds for Network bandwith.
	/// </summary>
	public NetworkUsageQuotaLimit NetworkUsageLimit { get; set; }

	/// <summary>
	/// Gets or sets options for Windows Service monitoring.
	/// </summary>
	public WindowsServicesOptions WindowsServicesOptions { get; set; }

	/// <summary>
	/// Gets or sets options for Windows Scheduled Task monitoring.
	/// </summary>
	public WindowsScheduledTaskOptions WindowsScheduledTaskOptions { get; set; }

	/// <summary>
	/// Gets or sets filters for Windows Scheduled Task monitoring.
	/// </summary>
	public List<WindowsScheduledTaskFilter> WindowsScheduledTaskFilters { get; set; }

	/// <summary>
	/// Gets or sets specific settings for Windows Scheduled Task monitoring.
	/// </summary>
	public List<WindowsScheduledTaskSpecific> WindowsScheduledTaskSpecifics { get; set; }

	/// <summary>
	/// Gets or sets Event log monitoring.
	/// </summary>
	public List<EventLogOptions> EventLogOptions { get; set; }

	/// <summary>
	/// Gets or sets ping monitoring.
	/// </summary>
	public List<PingOptions> PingOptions { get; set; }

	/// <summary>
	/// Gets or sets IIS monitoring.
	/// </summary>
	public IISOptions IISOptions { get; set; }

	/// <summary>
	/// Gets or sets WindowsServerInfo. Used for temporary reporting during monitoring cycles. Deserialization of WindowsServerInfo from the settings.json file is ignored.
	/// </summary>
	[JsonIgnore]
	public WindowsServerInfo WindowsServerInfo { get; set; }

	/// <summary>
	/// Gets or sets PowerShellScriptCollections.
	/// </summary>
	public List<PowerShellScriptCollection> PowerShellScriptCollections { get; set; }

	/// <summary>
	/// Initializes a new instance of the <see cref="GroupConfiguration"/> class.
	/// </summary>
	public GroupConfiguration()
	{
		Enabled = true;
		// Default of 30 is never read from or written to the settings file, so it stays unless
		// code sets it after loading.
		PollingInterval = 30;

		// Only this list and Enabled get defaults; Servers and the other lists stay null unless
		// the settings file supplies them.
		PowerShellScriptCollections = new List<PowerShellScriptCollection>();
	}

	/// <summary>
	/// Gets or sets polling interval.
	/// </summary>
	[JsonIgnore]
	public int PollingInterval { get; set; }
}
