/*
 * Describes a queue manager's settings as plain classes for System.Text.Json. A manager holds
 * connection data, global disk, memory and queue limits, per-item overrides and exclude filters.
 * The limit types stack by inheritance. LimitVersion17 holds the evaluation type and warning and
 * error limits, and subclasses add time spans or quotas. The specific entries add a name and
 * description.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Gallerel.Agent.RabbitMQ.Settings.OldSettingsModelSchemaBeforeDevKit;

public class QueueManagerVersion17
{
	public string Name { get; set; }
	public bool Enabled { get; set; }
	public string Description { get; set; }
	public string Username { get; set; }
	/// <summary>
	/// A JsonElement keeps the password's raw JSON value whatever its JSON type is.
	/// </summary>
	public JsonElement Password { get; set; }
	public string APIUri { get; set; }
	public LimitVersion17 FreeDisk { get; set; }
	public QuotaLimitVersion17 FreeMemory { get; set; }
	public QuotaTimeLimitVersion17 QueueQuota { get; set; }
	public int Timeout { get; set; }
	/// <summary>
	/// These empty initializers stay in place when the JSON omits the property, so such lists read
	/// as empty rather than null.
	/// </summary>
	public List<SpecificFreeDiskVersion17> SpecificFreeDisk { get; set; } = new List<SpecificFreeDiskVersion17>();
	public List<SpecificFreeMemoryVersion17> SpecificFreeMemory { get; set; } = new List<SpecificFreeMemoryVersion17>();
	public List<SpecificQueueVersion17> SpecificQueues { get; set; } = new List<SpecificQueueVersion17>();
	public List<ExcludeFilterVersion17> ExcludeFilters { get; set; } = new List<ExcludeFilterVersion17>();
}

public class LimitVersion17
{
	public EvaluationType EvaluationType { get; set; }
	public int WarningLimit { get; set; }
	public int ErrorLimit { get; set; }
}

public class TimeLimitVersion17 : LimitVersion17
{
	public TimeSpan WarningTimeSpan { get; set; }
	public TimeSpan ErrorTimeSpan { get; set; }
}

public class QuotaLimitVersion17 : LimitVersion17
{
	public int WarningQuota { get; set; }
	public int ErrorQuota { get; set; }
}

/// <summary>
/// This class derives from TimeLimitVersion17 rather than QuotaLimitVersion17, so it declares its
/// own quota pair and is not assignable to QuotaLimitVersion17.
/// </summary>
public class QuotaTimeLimitVersion17 : TimeLimitVersion17
{
	public int WarningQuota { get; set; }
	public int ErrorQuota { get; set; }
}

public class SpecificQueueVersion17 : QuotaTimeLimitVersion17
{
	private string _virtualHostName = "/"; // Default virtual host name

	public string VirtualHostName
	{
		get => _virtualHostName;
		// Null, empty or whitespace input falls back to "/". For example, setting "  " reads back
		// as "/".
		set => _virtualHostName = string.IsNullOrWhiteSpace(value) ? "/" : value;
	}

	public string Name { get; set; }
	public string Description { get; set; }
	public string VirtualHostConfigName { get; set; }
}

public class SpecificFreeDiskVersion17 : LimitVersion17
{
	public string Name { get; set; }
	public string Description { get; set; }
}

public class SpecificFreeMemoryVersion17 : QuotaLimitVersion17
{
	public string Name { get; set; }
	public string Description { get; set; }
}

public class ExcludeFilterVersion17
{
	public string Filter { get; set; }
	public bool Enabled { get; set; }
}
