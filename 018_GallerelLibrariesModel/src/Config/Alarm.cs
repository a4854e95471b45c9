/*
 * Configures one alarm. It holds the plugin it runs, identified through AlarmAssembly, along with
 * its name, description, web site, serialized plugin settings with a JSON schema kept out of
 * serialization, and optional stylesheets. It also holds monitor-health overrides for the trigger
 * type and for recurrence. A second set of specific options, schema and stylesheet sits beside the
 * general settings. The alarm reports its kind and id to generic configuration code through
 * GetConfigItemType and GetItemId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Marked serializable, as are AlarmAssembly and AlarmRecurrence.
/// </summary>
[Serializable]
public class Alarm : ConfigDeletedItem
{
    /// <summary>
    /// Creates an empty AlarmAssembly so that the required Assembly is never null on a new alarm;
    /// its PluginGUID is then Guid.Empty, which matches no plugin, so Assembly.Type reads N/A until
    /// a GUID is set.
    /// </summary>
    public Alarm()
    {
        Assembly = new AlarmAssembly();
    }

    /// <summary>
    /// Null until the alarm has been given an id; GetItemId returns this value unchanged.
    /// </summary>
    public int? AlarmId { get; set; }

    /// <summary>
    /// Gets or sets the assembly (plugin) used by the alarm.
    /// </summary>
    /// <value>
    /// The alarm assembly.
    /// </value>
    [Required]
    public AlarmAssembly Assembly { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is the default alarm.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is default; otherwise, <c>false</c>.
    /// </value>
    public bool IsDefault { get; set; }

    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    [Required]
    [StringLength(256)]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the description.
    /// What does this alarm do...
    /// </summary>
    /// <value>
    /// The description.
    /// </value>
    public string Description { get; set; }

    /// <summary>
    /// Gets or sets the web site.
    /// </summary>
    /// <value>
    /// The web site.
    /// </value>
    [Display(Name = "Web Site")]
    [StringLength(1024)]
    public string WebSite { get; set; }

    /// <summary>
    /// Gets or sets the settings as string (serialized).
    /// </summary>
    /// <value>
    /// The settings.
    /// </value>
    public string Settings { get; set; }

    /// <summary>
    /// Gets or sets the JSON settings schema.
    /// </summary>
    /// <value>
    /// The settings schema.
    /// </value>
    [JsonIgnore]
    [IgnoreDataMember]
    public string SettingsSchema { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether using stylesheet.
    /// </summary>
    /// <value>
    ///   <c>true</c> if using stylesheet; otherwise, <c>false</c>.
    /// </value>
    public bool UsingStylesheet { get; set; }

    /// <summary>
    /// Gets or sets the style sheet.
    /// </summary>
    /// <value>
    /// The style sheet.
    /// </value>
    public Stylesheet Stylesheet { get; set; }

    #region MonitorHealth overrides

    /// <summary>
    /// Gets or sets a value indicating whether [override monitoring state options] .
    /// </summary>
    /// <value>
    ///   <c>true</c> if [override monitoring state options]; otherwise, <c>false</c>.
    /// </value>
    public bool OverrideMonitoringStateOptions { get; set; }

    /// <summary>
    /// Belongs to the monitoring-state overrides alongside OverrideMonitoringStateOptions; the two
    /// are plain, independent properties.
    /// </summary>
    public AlarmTriggerTypes AlarmTriggerType { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [override recurrence options].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [override recurrence options]; otherwise, <c>false</c>.
    /// </value>
    public bool OverrideRecurrenceOptions { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [allow recurrence].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [allow recurrence]; otherwise, <c>false</c>.
    /// </value>
    public bool AllowRecurrence { get; set; }

    /// <summary>
    /// Gets or sets the recurrence.
    /// </summary>
    /// <value>
    /// The recurrence.
    /// </value>
    public AlarmRecurrence Recurrence { get; set; }
    #endregion MonitorHealth overrides

    /// <summary>
    /// Gets or sets the specific options.
    /// </summary>
    /// <value>
    /// The options.
    /// </value>
    public string SpecificOptions { get; set; }

    /// <summary>
    /// Gets or sets the JSON specific options JSON Schema.
    /// </summary>
    /// <value>
    /// The specific options schema.
    /// </value>
    public string SpecificOptionsSchema { get; set; }

    /// <summary>
    /// Gets or sets the specific style sheet.
    /// </summary>
    /// <value>
    /// The style sheet.
    /// </value>
    public Stylesheet SpecificStylesheet { get; set; }

    /// <summary>
    /// Stored separately from the SpecificStylesheet object, and setting one leaves the other
    /// unchanged, so callers keep the two in step themselves.
    /// </summary>
    public int? SpecificStylesheetId { get; set; }

    #region Non-mapped properties
    /// <summary>
    /// Gets or sets the monitor views. Used in ADD/UPDATE calls.
    /// </summary>
    /// <value>
    /// The monitor views.
    /// </value>
    public List<MonitorView> MonitorViews { get; set; }
    #endregion Non-mapped properties

    /// <summary>
    /// Overrides the base item-kind accessor with ConfigItemTypes.Alarm.
    /// </summary>
    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.Alarm;
    }

    /// <summary>
    /// Returns the nullable AlarmId, so an alarm without an id reports null.
    /// </summary>
    public override int? GetItemId()
    {
        return AlarmId;
    }
}
