
/*
 * Builds the view model for a resource group's logging settings page from two sources: the group's
 * own settings and the global log settings. The constructor turns each boolean into "checked" or
 * "" so a view can write it straight into a checkbox, and copies the numeric caps unchanged.
 * Successful and failed runs each become a RunViewModel made of a Trigger and an Actions object.
 * The global values are copied alongside as reference values, and action filter lists are reduced
 * to their count.
 */
namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

public class ResourceGroupSettingsViewModel
{
    public string Enabled { get; set; } = "";

    public string EnableLogging { get; set; } = "";

    public string UseResourceGroupSettings { get; set; } = "";

    public RunViewModel SuccessfulRun { get; set; } = new RunViewModel();

    public RunViewModel FailedRun { get; set; } = new RunViewModel();

    /// <summary>
    /// Both arguments must be non-null, as must their TriggerSetting, FailedRun and ActionsSettings
    /// members; each is dereferenced without a check.
    /// </summary>
    public ResourceGroupSettingsViewModel(Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup.ResourceGroupSettings resourceGroupSettings, Gallerel.Agent.AzureLogicApps.Models.Settings.LogSettings globalLogSettings)
    {
        this.Enabled = resourceGroupSettings.Enabled ? "checked" : "";
        this.EnableLogging = resourceGroupSettings.EnableLogging ? "checked" : "";
        this.UseResourceGroupSettings = resourceGroupSettings.UseResourceGroupSettings ? "checked" : "";
        // The successful-run view reads the resource group's top-level settings, and the
        // failed-run view below reads its nested FailedRun object. For example,
        // Repetitions1stLevel true becomes FirstActionRepBool true, which Actions.FirstActionRep
        // renders as "checked".
        this.SuccessfulRun = new RunViewModel()
        {
            Trigger = new Trigger()
            {
                LogTriggerInputBody = resourceGroupSettings.TriggerSetting.LogTriggerInputBody ? "checked" : "",
                LogTriggerOutputBody = resourceGroupSettings.TriggerSetting.LogTriggerOutputBody ? "checked" : "",
                LogTriggerStart = resourceGroupSettings.TriggerSetting.LogTriggerStart ? "checked" : "",
                LogTriggerEnd = resourceGroupSettings.TriggerSetting.LogTriggerEnd ? "checked" : ""
            },
            Actions = new Actions()
            {
                FiltersConfiguration = resourceGroupSettings.ActionsSettings.Count,
                FirstActionRepBool = resourceGroupSettings.Repetitions1stLevel,
                MaxLogEventsForActions = resourceGroupSettings.MaxActionsLogEvents,
                MaxLogEventsForRepetitions = resourceGroupSettings.MaxRepetitionsLogEvents
            }
        };

        this.FailedRun = new RunViewModel()
        {
            Trigger = new Trigger()
            {
                LogTriggerInputBody = resourceGroupSettings.FailedRun.TriggerSetting.LogTriggerInputBody ? "checked" : "",
                LogTriggerOutputBody = resourceGroupSettings.FailedRun.TriggerSetting.LogTriggerOutputBody ? "checked" : "",
                LogTriggerStart = resourceGroupSettings.FailedRun.TriggerSetting.LogTriggerStart ? "checked" : "",
                LogTriggerEnd = resourceGroupSettings.FailedRun.TriggerSetting.LogTriggerEnd ? "checked" : ""
            },
            Actions = new Actions()
            {
                FiltersConfiguration = resourceGroupSettings.FailedRun.ActionsSettings.Count,
                FirstActionRepBool = resourceGroupSettings.FailedRun.Repetitions1stLevel,
                MaxLogEventsForActions = resourceGroupSettings.FailedRun.MaxActionsLogEvents,
                MaxLogEventsForRepetitions = resourceGroupSettings.FailedRun.MaxRepetitionsLogEvents
            }
        };

        // Populate Global Log Settings as reference values
        this.GlobalLogTrigger = new Trigger()
        {
            LogTriggerInputBody = globalLogSettings.TriggerSetting.LogTriggerInputBody ? "checked" : "",
            LogTriggerOutputBody = globalLogSettings.TriggerSetting.LogTriggerOutputBody ? "checked" : "",
            LogTriggerStart = globalLogSettings.TriggerSetting.LogTriggerStart ? "checked" : "",
            LogTriggerEnd = globalLogSettings.TriggerSetting.LogTriggerEnd ? "checked" : ""
        };

        // Only the filter count is set for the global actions, so GlobalLogActions keeps false and
        // 0 for its repetition flag and caps; those global values go into the separate Global*
        // properties below instead.
        this.GlobalLogActions = new Actions()
        {
            FiltersConfiguration = globalLogSettings.ActionsSettings.Count
        };

        this.GlobalFailedRun = new RunViewModel()
        {
            Trigger = new Trigger()
            {
                LogTriggerInputBody = globalLogSettings.FailedRun.TriggerSetting.LogTriggerInputBody ? "checked" : "",
                LogTriggerOutputBody = globalLogSettings.FailedRun.TriggerSetting.LogTriggerOutputBody ? "checked" : "",
                LogTriggerStart = globalLogSettings.FailedRun.TriggerSetting.LogTriggerStart ? "checked" : "",
                LogTriggerEnd = globalLogSettings.FailedRun.TriggerSetting.LogTriggerEnd ? "checked" : ""
            },
            Actions = new Actions()
            {
                FiltersConfiguration = globalLogSettings.FailedRun.ActionsSettings.Count
            }
        };

        // These plain values back the GlobalSuccessfulFirstActionRep and
        // GlobalFailedFirstActionRep strings and the global caps that are shown next to the
        // resource group's own numbers.
        this.GlobalFailedFirstActionRepBool = globalLogSettings.FailedRun.Repetitions1stLevel;
        this.GlobalSuccessfulFirstActionRepBool = globalLogSettings.Repetitions1stLevel;
        this.GlobalMaxLogEventsForActions = globalLogSettings.MaxActionsLogEvents;
        this.GlobalMaxLogEventsForRepetitions = globalLogSettings.MaxRepetitionsLogEvents;
        this.GlobalFailedMaxLogEventsForActions = globalLogSettings.FailedRun.MaxActionsLogEvents;
        this.GlobalFailedMaxLogEventsForRepetitions = globalLogSettings.FailedRun.MaxRepetitionsLogEvents;
    }

    public Trigger GlobalLogTrigger { get; set; }
    public Actions GlobalLogActions { get; set; }
    /// <summary>
    /// The constructor never sets GlobalLogEnable, so it stays false unless a caller assigns it.
    /// </summary>
    public bool GlobalLogEnable { get; set; }

    public RunViewModel GlobalFailedRun { get; set; }

    public bool GlobalSuccessfulFirstActionRepBool { get; set; }

    /// <summary>
    /// Computed on each read from GlobalSuccessfulFirstActionRepBool, so changing the bool changes
    /// the checkbox string.
    /// </summary>
    public string GlobalSuccessfulFirstActionRep => (this.GlobalSuccessfulFirstActionRepBool ? "checked" : "");

    public bool GlobalFailedFirstActionRepBool { get; set; }

    public string GlobalFailedFirstActionRep => (this.GlobalFailedFirstActionRepBool ? "checked" : "");

    public int GlobalMaxLogEventsForActions { get; set; }
    public int GlobalMaxLogEventsForRepetitions { get; set; }
    public int GlobalFailedMaxLogEventsForActions { get; set; }
    public int GlobalFailedMaxLogEventsForRepetitions { get; set; }
}

public class RunViewModel
{
    /// <summary>
    /// Both parts start as empty objects, so a view can read Trigger and Actions fields without
    /// null checks even when the instance was never filled.
    /// </summary>
    public RunViewModel()
    {
        this.Trigger = new Trigger();
        this.Actions = new Actions();
    }

    public Trigger Trigger { get; set; }

    public Actions Actions { get; set; }
}

/// <summary>
/// Each property holds "checked" or "" rather than a bool, ready for a checkbox attribute; the
/// default "" means unchecked.
/// </summary>
public class Trigger
{
    public string LogTriggerStart { get; set; } = "";

    public string LogTriggerEnd { get; set; } = "";

    public string LogTriggerInputBody { get; set; } = "";

    public string LogTriggerOutputBody { get; set; } = "";
}

public class Actions
{
    public bool FirstActionRepBool { get; set; }

    public string FirstActionRep => (this.FirstActionRepBool ? "checked" : "");

    public int MaxLogEventsForActions { get; set; }

    public int MaxLogEventsForRepetitions { get; set; }

    /// <summary>
    /// Holds how many action filter settings are configured, not the filters themselves; 0 means
    /// none.
    /// </summary>
    public int FiltersConfiguration { get; set; } = 0;
}
