using Newtonsoft.Json;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// A configured alarm: which plugin sends it, its recipients and options, and the monitor views it
/// watches.
/// </summary>
[Serializable]
public class Alarm : ConfigDeletedItem
{
	/// <summary>
	/// Starts with an empty plugin reference so Assembly is never null on new alarms.
	/// </summary>
	public Alarm()
	{
		Assembly = new AlarmAssembly();
	}

	public int? AlarmId { get; set; }

	[Required]
	public AlarmAssembly Assembly { get; set; }

	public bool IsDefault { get; set; }

	[Required]
	[StringLength(256)]
	public string Name { get; set; }

	public string Description { get; set; }


	[Display(Name = "Web Site")]
	[StringLength(1024)]
	public string WebSite { get; set; }

	/// <summary>
	/// Has CultureName for key and "To" and "CC" for values
	/// Two CC optional parameters. CC1 and CC2
	/// </summary>
	public string Settings { get; set; }

	/// <summary>
	/// Excluded from JSON and data-contract serialization, so the schema is never sent with the
	/// alarm.
	/// </summary>
	[JsonIgnore]
	[IgnoreDataMember]
	public string SettingsSchema { get; set; }
	/// <summary>
	/// Stylesheet applies only when UsingStylesheet is set.
	/// </summary>
	public bool UsingStylesheet { get; set; }
	public Stylesheet Stylesheet { get; set; }

	// True if the Alarm overrides Monitoring State Options (OK, Warning, Error)
	public bool OverrideMonitoringStateOptions { get; set; }

	// The specific AlarmTriggerType (OK, Warning, Error) that triggers the Alarm
	public AlarmTriggerTypes AlarmTriggerType { get; set; }

	// True if the Alarm overrides Recurrence
	public bool OverrideRecurrenceOptions { get; set; }

	// True if Alarm repeats based on the settings. 
	public bool AllowRecurrence { get; set; }

	// Settings about Repeat Interval
	public AlarmRecurrence Recurrence { get; set; }

	/// <summary>
	/// JSON-string containing alarm specific options, depens on plugin.
	/// </summary>
	public string SpecificOptions { get; set; }

	/// <summary>
	/// JSON-schema, will override default schema for plugin.
	/// </summary>
	public string SpecificOptionsSchema { get; set; }

	/// <summary>
	/// The stylesheet object that goes with SpecificStylesheetId.
	/// </summary>
	public Stylesheet SpecificStylesheet { get; set; }

	/// <summary>
	/// New stylesheet to override default stylesheet by using own stylesheet (or empty to use the base stylesheet)
	/// </summary>
	public int? SpecificStylesheetId { get; set; }


	// Defines the MonitorViews to monitor
	public List<MonitorView> MonitorViews { get; set; }

	/// <summary>
	/// Tags the item as an alarm so generic config handling can dispatch on its type.
	/// </summary>
	public override ConfigItemTypes GetConfigItemType()
	{
		return ConfigItemTypes.Alarm;
	}

	/// <summary>
	/// Returns the alarm id through the shared config item contract.
	/// </summary>
	public override int? GetItemId()
	{
		return AlarmId;
	}
}

/// <summary>
/// Kept only so existing references fail at compile time with a pointer to the replacement.
/// </summary>
[Obsolete("Use Alarm_Id_Comparer instead", true)]
public class AlarmComparer : Alarm_Id_Comparer
{
}

/// <summary>
/// Identifies the plugin that delivers an alarm.
/// </summary>
[Serializable]
public class AlarmAssembly
{
	[Required]
	public Guid PluginGUID { get; set; }
	public string Version { get; set; }

	/// <summary>
	/// Display name for a known plugin id. Any other id, including an empty one, shows "N/A".
	/// </summary>
	public string Type
	{
		get
		{
			var emailAlert = PluginGuids.Email;

			var emailOptionsAlert = PluginGuids.EmailOptions;

			var eventLogAlert = PluginGuids.EventLog;

			var webhookAlert = PluginGuids.Webhook;

			return PluginGUID == emailAlert ? "Email" : PluginGUID == emailOptionsAlert ? "Email options" : PluginGUID == eventLogAlert ? "Event Log" : PluginGUID == webhookAlert ? "Webhook" : "N/A";
		}
	}
}

/// <summary>
/// Groups an alarm with the monitor views it covers and the resources that changed in each view.
/// </summary>
public class AlarmGroup
{
	/// <summary>
	/// Collections start empty so callers can add to them without null checks.
	/// </summary>
	public AlarmGroup()
	{
		Alarm = new Alarm();
		MonitorViews = [];
		ChangedResourcesByMonitorView = [];
	}

	public Alarm Alarm { get; set; }

	public List<MonitorView> MonitorViews { get; set; }

	/// <summary>
	/// Keyed by monitor view id.
	/// </summary>
	public Dictionary<int, List<Resource>> ChangedResourcesByMonitorView { get; set; }
}

/// <summary>
/// When an alarm was last sent for a message view, and with which status.
/// </summary>
[Serializable]
public class AlarmInMessageView
{
	public int MessageViewId { get; set; }
	public int AlarmId { get; set; }

	/// <summary>
	/// Null means the alarm has not been sent for this view yet.
	/// </summary>
	public DateTime? LastSent { get; set; }

	public MonitorStatusCode LastSentStatusCode { get; set; }
}

/// <summary>
/// How often an alarm repeats for each monitoring state, and the last send.
/// </summary>
[Serializable]
public class AlarmRecurrence
{
	public AlarmRecurrence()
	{
	}

	/// <summary>
	/// True if I want to temporarly stop reoccurring alarms
	/// </summary>
	public bool TemporarilyDisableRecurrence { get; set; }

	/// <summary>
	/// Send alarm with Repeat interval Unit with Value->Until OK  
	/// </summary>
	public TimeInterval OkTimeInterval { get; set; }

	/// <summary>
	/// Send alarm with Repeat interval Unit with Value->Until OK  
	/// </summary>
	public TimeInterval WarningTimeInterval { get; set; }

	/// <summary>
	/// Send alarm with Repeat interval Unit with Value->Until OK  
	/// </summary>
	public TimeInterval ErrorTimeInterval { get; set; }

	/// <summary>
	/// Send alarm with Repeat interval Unit with Value->Until OK  
	/// </summary>
	public TimeInterval UnavailableTimeInterval { get; set; }

	/// <summary>
	/// Send alarm with Repeat interval Unit with Value->Until OK  
	/// </summary>
	public TimeInterval ConnectionErrorTimeInterval { get; set; }

	/// <summary>
	/// Compared with the interval for the current state to decide whether the alarm should repeat.
	/// </summary>
	public DateTime LastSent { get; set; }

	public MonitorStatusCode LastSentStatusCode { get; set; }
}
