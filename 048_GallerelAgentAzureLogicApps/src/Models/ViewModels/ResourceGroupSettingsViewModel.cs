/*
 * Turns a resource group's own logging settings and the global log settings into display values
 * for a settings page. Boolean switches become the text "checked" or an empty string so they can
 * be written straight into checkbox markup. Action filter lists are reduced to their counts, and
 * repetition flags and event limits are copied as they are. The resource group side fills
 * SuccessfulRun and FailedRun, while the global side fills the Global* members, where the
 * repetition flags and limits sit in separate properties rather than inside the Actions objects.
 * The constructor is the only way to build the model, and it reads every nested settings object
 * without null checks.
 */
using Gallerel.Agent.AzureLogicApps.Models.Settings;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Represents the settings for a specific Resource Group.
/// </summary>
public class ResourceGroupSettingsViewModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ResourceGroupSettingsViewModel"/> class from a <see cref="LogSettings"/> and 
    /// <see cref="ResourceGroupSettings"/>.
    /// </summary>
    /// <param name="resourceGroupSettings">The resource group settings (from appsettings.json ).</param>
    /// <param name="globalLogSettings">The log settings (from database).</param>
    public ResourceGroupSettingsViewModel(ResourceGroupSettings resourceGroupSettings, LogSettings globalLogSettings)
    {
        // The top-level switches for enabled state, logging and use of the group's own settings
        // all follow the same rule: true becomes "checked" and false becomes an empty string.
        Enabled = resourceGroupSettings.Enabled ? "checked" : "";
        EnableLogging = resourceGroupSettings.EnableLogging ? "checked" : "";
        UseResourceGroupSettings = resourceGroupSettings.UseResourceGroupSettings ? "checked" : "";

        // Successful-run values come from the top level of the resource group settings, and
        // failed-run values come from its FailedRun member. FiltersConfiguration holds only how
        // many action settings exist, not the filters themselves; for example, three configured
        // action filters give 3. These objects replace the ones created by the property
        // initializers.
        SuccessfulRun = new()
        {
            Trigger = new()
            {
                LogTriggerInputBody = resourceGroupSettings.TriggerSetting.LogTriggerInputBody ? "checked" : "",
                LogTriggerOutputBody = resourceGroupSettings.TriggerSetting.LogTriggerOutputBody ? "checked" : "",
                LogTriggerStart = resourceGroupSettings.TriggerSetting.LogTriggerStart ? "checked" : "",
                LogTriggerEnd = resourceGroupSettings.TriggerSetting.LogTriggerEnd ? "checked" : "",
            },
            Actions = new()
            {
                FiltersConfiguration = resourceGroupSettings.ActionsSettings.Count,
                FirstActionRepBool = resourceGroupSettings.Repetitions1stLevel,
                MaxLogEventsForActions = resourceGroupSettings.MaxActionsLogEvents,
                MaxLogEventsForRepetitions = resourceGroupSettings.MaxRepetitionsLogEvents
            }
        };

        // Mirrors the successful-run block field for field but reads from FailedRun, so
        // FailedRun's TriggerSetting and ActionsSettings must also be non-null.
        FailedRun = new()
        {
            Trigger = new()
            {
                LogTriggerInputBody = resourceGroupSettings.FailedRun.TriggerSetting.LogTriggerInputBody ? "checked" : "",
                LogTriggerOutputBody = resourceGroupSettings.FailedRun.TriggerSetting.LogTriggerOutputBody ? "checked" : "",
                LogTriggerStart = resourceGroupSettings.FailedRun.TriggerSetting.LogTriggerStart ? "checked" : "",
                LogTriggerEnd = resourceGroupSettings.FailedRun.TriggerSetting.LogTriggerEnd ? "checked" : "",
            },
            Actions = new()
            {
                FiltersConfiguration = resourceGroupSettings.FailedRun.ActionsSettings.Count,
                FirstActionRepBool = resourceGroupSettings.FailedRun.Repetitions1stLevel,
                MaxLogEventsForActions = resourceGroupSettings.FailedRun.MaxActionsLogEvents,
                MaxLogEventsForRepetitions = resourceGroupSettings.FailedRun.MaxRepetitionsLogEvents

            }
        };

        // The global trigger flags get the same checked-or-empty conversion as the group's own
        // trigger flags.
        GlobalLogTrigger = new()
        {
            LogTriggerInputBody = globalLogSettings.TriggerSetting.LogTriggerInputBody ? "checked" : "",
            LogTriggerOutputBody = globalLogSettings.TriggerSetting.LogTriggerOutputBody ? "checked" : "",
            LogTriggerStart = globalLogSettings.TriggerSetting.LogTriggerStart ? "checked" : "",
            LogTriggerEnd = globalLogSettings.TriggerSetting.LogTriggerEnd ? "checked" : "",
        };

        // Only the filter count is copied into the global Actions object. Its repetition flag and
        // limits keep their defaults of false and 0, and the actual global values are held in the
        // separate properties set below.
        GlobalLogActions = new()
        {
            FiltersConfiguration = globalLogSettings.ActionsSettings.Count,
        };

        // The global failed-run settings likewise carry only the trigger flags and the filter
        // count. The failed-run repetition flag and limits go to the GlobalFailed* properties
        // instead.
        GlobalFailedRun = new()
        {
            Trigger = new()
            {
                LogTriggerInputBody = globalLogSettings.FailedRun.TriggerSetting.LogTriggerInputBody ? "checked" : "",
                LogTriggerOutputBody = globalLogSettings.FailedRun.TriggerSetting.LogTriggerOutputBody ? "checked" : "",
                LogTriggerStart = globalLogSettings.FailedRun.TriggerSetting.LogTriggerStart ? "checked" : "",
                LogTriggerEnd = globalLogSettings.FailedRun.TriggerSetting.LogTriggerEnd ? "checked" : "",
            },
            Actions = new()
            {
                FiltersConfiguration = globalLogSettings.FailedRun.ActionsSettings.Count
            }
        };

        // These raw booleans back GlobalFailedFirstActionRep and GlobalSuccessfulFirstActionRep,
        // which convert them to checkbox text on each read.
        GlobalFailedFirstActionRepBool = globalLogSettings.FailedRun.Repetitions1stLevel;
        GlobalSuccessfulFirstActionRepBool = globalLogSettings.Repetitions1stLevel;

        // The event limits are plain integers copied without range checks, for both successful and
        // failed runs. GlobalLogEnable is not set anywhere in this constructor, so it stays false
        // until a caller assigns it.
        GlobalMaxLogEventsForActions = globalLogSettings.MaxActionsLogEvents;
        GlobalMaxLogEventsForRepetitions = globalLogSettings.MaxRepetitionsLogEvents;
        GlobalFailedMaxLogEventsForActions = globalLogSettings.FailedRun.MaxActionsLogEvents;
        GlobalFailedMaxLogEventsForRepetitions = globalLogSettings.FailedRun.MaxRepetitionsLogEvents;
    }

    /// <summary>
    /// Gets or sets the global log trigger.
    /// </summary>
    /// <value>The global log trigger.</value>
    public Trigger GlobalLogTrigger { get; set; }

    /// <summary>
    /// Gets or sets the global log actions.
    /// </summary>
    /// <value>The global log actions.</value>
    public Actions GlobalLogActions { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [global log enable].
    /// </summary>
    /// <value><c>true</c> if [global log enable]; otherwise, <c>false</c>.</value>
    public bool GlobalLogEnable { get; set; }

    /// <summary>
    /// Gets or sets the global failed run.
    /// </summary>
    public RunViewModel GlobalFailedRun { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [global successful first action rep bool].
    /// </summary>
    public bool GlobalSuccessfulFirstActionRepBool { get; set; }

    /// <summary>
    /// Gets the global successful first action rep.
    /// </summary>
    public string GlobalSuccessfulFirstActionRep
    {
        get
        {
            // Recomputed from the boolean on every read, so a later change to
            // GlobalSuccessfulFirstActionRepBool changes the markup too.
            return GlobalSuccessfulFirstActionRepBool ? "checked" : "";
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether [global failed first action rep bool].
    /// </summary>
    public bool GlobalFailedFirstActionRepBool { get; set; }

    /// <summary>
    /// Gets the global failed first action rep.
    /// </summary>
    public string GlobalFailedFirstActionRep
    {
        get
        {
            // Works like the successful-run counterpart, reading GlobalFailedFirstActionRepBool.
            return GlobalFailedFirstActionRepBool ? "checked" : "";
        }
    }

    /// <summary>
    /// Gets or sets the global maximum log events for actions.
    /// </summary>
    public int GlobalMaxLogEventsForActions { get; set; }

    /// <summary>
    /// Gets or sets the global maximum log events for repetitions.
    /// </summary>
    public int GlobalMaxLogEventsForRepetitions { get; set; }

    /// <summary>
    /// Gets or sets the global failed maximum log events for actions.
    /// </summary>
    public int GlobalFailedMaxLogEventsForActions { get; set; }

    /// <summary>
    /// Gets or sets the global failed maximum log events for repetitions.
    /// </summary>
    public int GlobalFailedMaxLogEventsForRepetitions { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is enabled.
    /// </summary>
    /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
    public string Enabled { get; set; } = "";

    /// <summary>
    /// Gets or sets a value indicating whether [enable logging].
    /// </summary>
    /// <value><c>true</c> if [enable logging]; otherwise, <c>false</c>.</value>
    public string EnableLogging { get; set; } = "";

    /// <summary>
    /// Gets or sets a value indicating whether [use resource group settings].
    /// </summary>
    /// <value><c>true</c> if [use resource group settings]; otherwise, <c>false</c>.</value>
    public string UseResourceGroupSettings { get; set; } = "";

    /// <summary>
    /// Gets or sets the successful run.
    /// </summary>
    /// <value>The successful run.</value>
    public RunViewModel SuccessfulRun { get; set; } = new();
    /// <summary>
    /// Gets or sets the failed run.
    /// </summary>
    /// <value>The failed run.</value>
    public RunViewModel FailedRun { get; set; } = new();
}

/// <summary>
/// Setting for run configuration
/// </summary>
public class RunViewModel
{
    /// <summary>
    /// RunViewModel
    /// </summary>
    public RunViewModel()
    {
        // Creating both parts here means a RunViewModel built on its own still renders: every
        // trigger string starts empty, every Actions number starts at 0 and FirstActionRep reads
        // as an empty string.
        Trigger = new();
        Actions = new();
    }

    /// <summary>
    /// Gets or sets the trigger.
    /// </summary>
    /// <value>The trigger.</value>
    public Trigger Trigger { get; set; }
    /// <summary>
    /// Gets or sets the actions.
    /// </summary>
    /// <value>The actions.</value>
    public Actions Actions { get; set; }
}
/// <summary>
/// Setting for trigger settings for run configuration
/// </summary>
public class Trigger
{
    /// <summary>
    /// TriggerLogStart
    /// </summary>
    public string LogTriggerStart { get; set; } = "";

    /// <summary>
    /// LogTriggerEnd
    /// </summary>
    public string LogTriggerEnd { get; set; } = "";

    /// <summary>
    /// LogTriggerInputBody
    /// </summary>
    public string LogTriggerInputBody { get; set; } = "";

    /// <summary>
    /// LogTriggerOutputBody
    /// </summary>
    public string LogTriggerOutputBody { get; set; } = "";
}
/// <summary>
/// Actions setting for run configuration
/// </summary>
public class Actions
{
    /// <summary>
    /// Gets or sets a value indicating whether [first action rep bool].
    /// </summary>
    /// <value><c>true</c> if [first action rep bool]; otherwise, <c>false</c>.</value>
    public bool FirstActionRepBool { get; set; }

    /// <summary>
    /// Gets the first action rep.
    /// </summary>
    public string FirstActionRep => FirstActionRepBool ? "checked" : "";

    /// <summary>
    /// Gets or sets the maximum log events for actions.
    /// </summary>
    /// <value>The maximum log events for actions.</value>
    public int MaxLogEventsForActions { get; set; }

    /// <summary>
    /// Gets or sets the maximum log events for repetitions.
    /// </summary>
    /// <value>The maximum log events for repetitions.</value>
    public int MaxLogEventsForRepetitions { get; set; }

    /// <summary>
    /// Gets or sets the filters configuration.
    /// </summary>
    /// <value>The filters configuration.</value>
    public int FiltersConfiguration { get; set; } = 0;
}
