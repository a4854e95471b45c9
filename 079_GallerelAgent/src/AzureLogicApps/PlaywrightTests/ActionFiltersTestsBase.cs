/*
 * Drives parameterised end-to-end scenarios that rewrite the logging configuration of one
 * subscription and its resource group, save it, and then check the effect either on the monitor
 * page or through the inherited log-arrival wait. Each scenario loads the model with
 * GetExistingSettingsModel and builds a LogSettings tree of trigger flags, per-action filter
 * entries, a separate FailedRun block and a first-level repetition flag. It then replaces Log and
 * ResourceGroups on the subscription named by Values.SubscriptionName and awaits SaveSettingsModel
 * before any check starts. Scenarios differ only in which flags and filters are set and in
 * UseResourceGroupSettings; callers supply expected counts, statuses and workflow URLs.
 */
using Microsoft.Playwright;

using Microsoft.Extensions.Logging;
using Microsoft.VisualStudio.TestTools.UnitTesting;

using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;
using Gallerel.Agent.Core.Abstractions;
using Gallerel.Agent.Core.Models.Settings;
using Gallerel.Contracts;

using ResourceGroup = Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;

namespace Gallerel.Agent.AzureLogicApps.PlaywrightTests;

/// <summary>
/// Inherits Page, Expect, Values and the settings, navigation and waiting helpers from
/// PlaywrightBaseTest and adds no fields, so scenarios share state only through the stored settings
/// model. Every method overwrites both Log and ResourceGroups of the target subscription, so no
/// scenario picks up those two values from whichever scenario ran before it.
/// </summary>
public class ActionFiltersTestsBase : PlaywrightBaseTest
{
    /// <summary>
    /// Sets up plain trigger logging and starts a run. It then waits on the run history page until
    /// that run shows the expected status, resubmits it, and expects two rows carrying the run id
    /// afterwards. workflowUrl is passed to TriggerRun, workflowName narrows the resource list, and
    /// status is matched as text inside the run's row.
    /// </summary>
    public async Task LogicApp_Action_ViewHistory_Resubmit(string workflowUrl, string workflowName, string status)
    {
        // Starts from the stored model rather than a new one, so everything this method does not
        // overwrite, such as other subscriptions and the rest of AgentSettings, is handed back
        // unchanged to SaveSettingsModel.
        var currentModel = await GetExistingSettingsModel();
        // All edits below go through AgentSettings, but it is currentModel, the whole model, that
        // is passed to SaveSettingsModel further down.
        var settingsModel = currentModel.AgentSettings;

        // Both the normal block and the FailedRun block log trigger start, trigger end and both
        // trigger bodies, and neither lists any action entries. Enabled is true while LogIsEnabled
        // and Repetitions1stLevel are false; these are separate properties and each is set on its
        // own.
        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = true,
                LogTriggerInputBody = true,
                LogTriggerEnd = true,
                LogTriggerOutputBody = true
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // First throws InvalidOperationException when no subscription has the configured name,
        // which ends the scenario before anything is saved. Assigning Log replaces the
        // subscription's previous log settings as a whole rather than merging into them.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        // UseResourceGroupSettings is false and no trigger, action or FailedRun blocks are given,
        // so those properties keep whatever ResourceGroupSettings starts them with. Logging stays
        // enabled for the group named by Values.ResourceGroupName.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = false,
            Name = Values.ResourceGroupName
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Trigger run and get its run id
        var workflowRunId = await TriggerRun(workflowUrl);

        // Navigation starts only after TriggerRun has returned the run id, because that id is what
        // picks out the run's row in the history table below.
        await GoToMonitorView("LogicApps");

        // Set category to Logic App
        await SelectCategory("Logic App");

        // Enter search text to filter resources
        await FilterResourcesByName(workflowName);

        // Open the run history
        await ExecuteRemoteAction("View Run History");

        // Locate the row by checking if any cell has the text
        var cell = Page.Locator("td")
            .Filter(new() { HasText = workflowRunId })
            .Nth(0);

        // Playwright evaluates a Has locator inside each candidate row, so Nth(0) picks the first
        // matching cell within a row, not one cell for the whole page. rowLocator can therefore
        // match several rows, which the count of two asserted after resubmitting depends on.
        // HasText with a string is a case-insensitive substring match.
        var rowLocator = Page.Locator("tbody tr",
            new PageLocatorOptions { Has = cell });

        // The status assertion is handed to WaitForResultAndRefresh along with the #refreshBtn
        // selector. The assertion waits up to 960_000 ms, that is 960 seconds or 16 minutes, for
        // the row to contain status. This is a substring match, so a status of Failed is also met
        // by any longer text that contains that word.
        await WaitForResultAndRefresh(async () =>
        {
            // Expect the row to show the expected status
            await Expect(rowLocator).ToContainTextAsync(status, new() { Timeout = 960_000 });
        }, refreshBtnSelector: "#refreshBtn");

        // Runs only after the status check has passed. Nth(1) is zero-based, so the second button
        // in the run's row is clicked. Next comes the link inside the Action cell whose accessible
        // name matches the escaped character followed by Run Resubmit, then the confirmation, then
        // a wait of up to 16 minutes for the row count.
        await WaitForResultAndRefresh(async () =>
        {
            // Click on the 2nd button in rowLocator role button
            await rowLocator.GetByRole(AriaRole.Button).Nth(1).ClickAsync();

            // Click on cell role with name Action and then child a element
            await Page.GetByRole(AriaRole.Cell,
                new PageGetByRoleOptions
                {
                    Name = $"Action \uf107 Run Resubmit"
                }).Locator("a").ClickAsync();

            // The Yes button is looked up only after the Action link has been clicked, so it has
            // to appear in response to that click. It is found by its accessible name, not by a
            // CSS selector.
            await Page.GetByRole(AriaRole.Button, new() { Name = "Yes" })
            .ClickAsync();

            // Rerun an existing failed Workflow run
            await Expect(rowLocator).ToHaveCountAsync(2, new() { Timeout = 960_000 });
        }, refreshBtnSelector: "#refreshBtn");
    }

    /// <summary>
    /// Sets up full trigger logging with no action filters and no resource-group override, then
    /// hands expectedNumberOfLogEvents and workflowUrl to WaitForLogsToArriveInGallerel. Unlike the
    /// resubmit scenario, it triggers no run and opens no page itself.
    /// </summary>
    public async Task T04_LogicApp_Without_Filters_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        // Reloaded for this scenario, so it does not depend on any in-memory model left behind by
        // another method.
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        // Same values as the resubmit scenario: all four trigger flags on in both blocks, empty
        // action lists, and the repetition and LogIsEnabled flags off. The later scenarios vary
        // this baseline by switching trigger flags off or by adding filter entries.
        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = true,
                LogTriggerInputBody = true,
                LogTriggerEnd = true,
                LogTriggerOutputBody = true
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // Replaces the subscription's Log as a whole. If no subscription matches the configured
        // name, First throws here, before the save.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        // The group keeps logging enabled but does not use its own settings, so only the
        // subscription-level values built above are given explicitly here.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = false,
            Name = Values.ResourceGroupName
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Runs only after SaveSettingsModel has completed, so the wait begins against the
        // configuration just stored. The expected event count comes entirely from the caller.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// Same shape as the baseline, but every trigger flag is false in both the normal and the
    /// FailedRun block and there are no action entries. The caller's expected count therefore
    /// applies to a configuration with all trigger options off.
    /// </summary>
    public async Task T05_LogicApp_NoTriggers_Filters_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        // Each scenario reads the stored model again instead of reusing one built by a previous
        // method.
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        // All eight trigger flags are false here, four in the normal block and four in FailedRun.
        // Enabled stays true, and LogAPI and LogAgentId still come from Values, so the connection
        // is configured while every trigger option is off.
        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = false,
                    LogTriggerInputBody = false,
                    LogTriggerEnd = false,
                    LogTriggerOutputBody = false
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = false,
                LogTriggerInputBody = false,
                LogTriggerEnd = false,
                LogTriggerOutputBody = false
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // As in the other scenarios, Log is replaced before the resource group list. Both changes
        // reach storage only when the model is saved below.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        // No group-level blocks and UseResourceGroupSettings false, matching the baseline; only
        // the subscription's trigger flags differ from it.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = false,
            Name = Values.ResourceGroupName
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Waits for the caller's expected number of events for workflowUrl. The method returns
        // only once that helper completes.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// Puts the only action setting in the FailedRun block: one entry with the single action filter
    /// Initialize and no tracked-property filters. Both trigger blocks are off and the normal block
    /// has no action entries.
    /// </summary>
    public async Task T06_LogicApp_Action_Filters_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        // Only the connection values are set in the initializer. FailedRun, TriggerSetting,
        // ActionsSettings and both flags are assigned one by one below. The result matches a
        // single initializer because every property is set before logSettings is attached to the
        // subscription.
        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
        };

        // The failed-run block has all trigger flags off and exactly one action entry, the only
        // configuration here beyond the connection values.
        logSettings.FailedRun = new LogSettingsBase
        {
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = false,
                LogTriggerInputBody = false,
                LogTriggerEnd = false,
                LogTriggerOutputBody = false
            },
            ActionsSettings =
            [
                new()
                {
                    // The action entry is enabled and logs tracked properties and both bodies. Its
                    // TrackedPropertiesFilters list is empty, which leaves the action filter below
                    // as its only filter.
                    Enabled = true,
                    Description = "Initialize",
                    ActionFilters =
                    [
                        new()
                        {
                            // The single enabled filter carries the text Initialize. T07 keeps
                            // this entry and adds a tracked-property filter beside it.
                            Enabled = true,
                            Filter = "Initialize"
                        }
                    ],
                    TrackedPropertiesFilters =
                    [
                    ],
                    LogTrackedProperties = true,
                    LogInputBody = true,
                    LogOutputBody = true
                }
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // TrigggerSettings
        logSettings.TriggerSetting = new TriggerSettings
        {
            LogTriggerStart = false,
            LogTriggerInputBody = false,
            LogTriggerEnd = false,
            LogTriggerOutputBody = false
        };

        // The normal block gets an empty action list, so in this scenario the Initialize entry
        // exists only under FailedRun.
        logSettings.ActionsSettings =
        [
        ];

        // First-level repetitions stay off for the normal block, as they are in FailedRun above.
        logSettings.Repetitions1stLevel = false;
        // LogIsEnabled is false here as well, matching the FailedRun block.
        logSettings.LogIsEnabled = false;

        // Log receives the fully assembled object; logSettings is not changed after this
        // assignment.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        // The group again does not use its own settings, so the subscription-level configuration
        // above is the only one this scenario spells out.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = false,
            Name = Values.ResourceGroupName
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Verification through the inherited wait, started after the save has been awaited.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// Builds on T06. The FailedRun entry keeps the Initialize action filter and gains the
    /// tracked-property filter TrackedPropertyInitialize. The normal trigger block turns all four
    /// flags on, while the failed-run trigger block keeps them off.
    /// </summary>
    public async Task T07_LogicApp_Action_And_TrackedProperty_Filters_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        // Connection values first; the remaining blocks are attached below in the same order as in
        // T06.
        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
        };

        // Failed-run triggers are all off. The single action entry in this block carries both an
        // action filter and a tracked-property filter.
        logSettings.FailedRun = new LogSettingsBase
        {
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = false,
                LogTriggerInputBody = false,
                LogTriggerEnd = false,
                LogTriggerOutputBody = false
            },
            ActionsSettings =
            [
                new()
                {
                    // Enabled entry that logs tracked properties and both bodies, with one filter
                    // in each of its two filter lists.
                    Enabled = true,
                    Description = "Initialize",
                    ActionFilters =
                    [
                        new()
                        {
                            // Action filter text Initialize, the same as in T06.
                            Enabled = true,
                            Filter = "Initialize"
                        }
                    ],
                    TrackedPropertiesFilters =
                    [
                        new()
                        {
                            // Tracked-property filter text TrackedPropertyInitialize, the one
                            // filter added compared with T06.
                            Enabled = true,
                            Filter = "TrackedPropertyInitialize"
                        }
                    ],
                    LogTrackedProperties = true,
                    LogInputBody = true,
                    LogOutputBody = true
                }
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // TrigggerSettings
        logSettings.TriggerSetting = new TriggerSettings
        {
            LogTriggerStart = true,
            LogTriggerInputBody = true,
            LogTriggerEnd = true,
            LogTriggerOutputBody = true
        };

        // No action entries in the normal block; apart from the added filter, only the normal
        // trigger flags set just above differ from T06.
        logSettings.ActionsSettings =
        [
        ];

        // Repetition flag off in both blocks, as in the scenarios before.
        logSettings.Repetitions1stLevel = false;
        // LogIsEnabled off as well.
        logSettings.LogIsEnabled = false;

        // Replaces Log with the assembled settings. If the name from Values matches no
        // subscription, First throws and nothing is saved.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        // Same non-overriding group as in the other subscription-level scenarios.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = false,
            Name = Values.ResourceGroupName
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Waits for the caller's expected event count for the given workflow, only after the new
        // settings are stored.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// Keeps only the tracked-property filter. The FailedRun entry has an empty ActionFilters list
    /// and the filter TrackedPropertyInitialize, and both trigger blocks have all flags on.
    /// </summary>
    public async Task T08_LogicApp_TrackedProperty_Filters_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        // Connection values only; the blocks follow as separate assignments.
        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
        };

        // Unlike T06 and T07, the failed-run trigger flags are all on in this scenario.
        logSettings.FailedRun = new LogSettingsBase
        {
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = true,
                LogTriggerInputBody = true,
                LogTriggerEnd = true,
                LogTriggerOutputBody = true
            },
            ActionsSettings =
            [
                new()
                {
                    // The entry's ActionFilters list is given explicitly as empty, so
                    // TrackedPropertiesFilters holds its only filter.
                    Enabled = true,
                    Description = "Initialize",
                    ActionFilters =
                    [
                    ],
                    TrackedPropertiesFilters =
                    [
                        new()
                        {
                            // Tracked-property filter TrackedPropertyInitialize, the same text T07
                            // used.
                            Enabled = true,
                            Filter = "TrackedPropertyInitialize"
                        }
                    ],
                    LogTrackedProperties = true,
                    LogInputBody = true,
                    LogOutputBody = true
                }
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // TrigggerSettings
        logSettings.TriggerSetting = new TriggerSettings
        {
            LogTriggerStart = true,
            LogTriggerInputBody = true,
            LogTriggerEnd = true,
            LogTriggerOutputBody = true
        };

        // The normal block again has no action entries.
        logSettings.ActionsSettings =
        [
        ];

        // Repetition flag off, unchanged from the earlier scenarios.
        logSettings.Repetitions1stLevel = false;
        // LogIsEnabled off.
        logSettings.LogIsEnabled = false;

        // Attaches the finished settings to the target subscription, replacing its previous Log.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        // The group does not use its own settings, so the subscription-level block above is what
        // this scenario varies.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = false,
            Name = Values.ResourceGroupName
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // The wait starts only after the save has been awaited.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// First scenario with action entries in the normal block: two entries, one with the action
    /// filter Increment and one with the tracked-property filter TrackedPropertyCompose. All
    /// trigger flags are on and the FailedRun action list is empty. Splitting the two filters into
    /// separate entries, instead of one entry holding both, sets it apart from T07.
    /// </summary>
    public async Task T09_Successful_LogicApp_Action_Or_TrackedProperty_Filters_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        // Built in one initializer. FailedRun keeps full trigger logging and has no action
        // entries.
        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = true,
                LogTriggerInputBody = true,
                LogTriggerEnd = true,
                LogTriggerOutputBody = true
            },

            ActionsSettings =
            [
                new()
                {
                    // The first entry, described as Action, sets only ActionFilters, written as an
                    // explicit List<LogicAppsRunsFilter>. Its TrackedPropertiesFilters is not
                    // assigned and keeps the type's initial value.
                    Enabled = true,
                    Description = "Action",
                    ActionFilters = new List<LogicAppsRunsFilter>
                            {
                                new()
                                {
                                    // Action filter text Increment.
                                    Enabled = true,
                                    Filter = "Increment"
                                },
                            },
                    LogTrackedProperties = true,
                    LogInputBody = true,
                    LogOutputBody = true
                },
                new()
                {
                    Enabled = true,
                    Description = "TrackedProperty",
                    TrackedPropertiesFilters =
                    [
                        new()
                        {
                            // The second entry, described as TrackedProperty, sets only
                            // TrackedPropertiesFilters, with the text TrackedPropertyCompose. Its
                            // ActionFilters is left unassigned.
                            Enabled = true,
                            Filter = "TrackedPropertyCompose"
                        }
                    ],
                    LogTrackedProperties = true,
                    LogInputBody = true,
                    LogOutputBody = true
                },
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // Attaches the two-entry configuration to the subscription.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        // The group still does not use its own settings.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = false,
            Name = Values.ResourceGroupName
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Waits for the expected event count for workflowUrl.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// Same two entries as the successful variant, moved from the normal block into FailedRun. The
    /// normal action list is empty and all trigger flags are on in both blocks.
    /// </summary>
    public async Task T09_Failed_LogicApp_Action_Or_TrackedProperty_Filters_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        // Connection values first, the blocks after.
        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
        };

        // Failed-run block with full trigger logging and both the Increment and
        // TrackedPropertyCompose entries.
        logSettings.FailedRun = new LogSettingsBase
        {
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = true,
                LogTriggerInputBody = true,
                LogTriggerEnd = true,
                LogTriggerOutputBody = true
            },
            ActionsSettings =
            [
                new()
                {
                    // Action entry with one enabled filter; as in the successful variant, its
                    // TrackedPropertiesFilters is not assigned.
                    Enabled = true,
                    Description = "Action",
                    ActionFilters = new List<LogicAppsRunsFilter>
                            {
                                new()
                                {
                                    // Filter text Increment.
                                    Enabled = true,
                                    Filter = "Increment"
                                },
                            },
                    LogTrackedProperties = true,
                    LogInputBody = true,
                    LogOutputBody = true
                },
                new()
                {
                    Enabled = true,
                    Description = "TrackedProperty",
                    TrackedPropertiesFilters =
                    [
                        new()
                        {
                            // Tracked-property filter TrackedPropertyCompose in the second
                            // FailedRun entry.
                            Enabled = true,
                            Filter = "TrackedPropertyCompose"
                        }
                    ],
                    LogTrackedProperties = true,
                    LogInputBody = true,
                    LogOutputBody = true
                },
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // TrigggerSettings
        logSettings.TriggerSetting = new TriggerSettings
        {
            LogTriggerStart = true,
            LogTriggerInputBody = true,
            LogTriggerEnd = true,
            LogTriggerOutputBody = true
        };

        // The normal block has no action entries, so the two filter entries appear only under
        // FailedRun.
        logSettings.ActionsSettings =
        [
        ];

        // Repetitions1stLevel stays false here and in FailedRun; only the T10 variants set it.
        logSettings.Repetitions1stLevel = false;
        // LogIsEnabled off.
        logSettings.LogIsEnabled = false;

        // Replaces the subscription's Log with this failed-run-only filter setup.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = false,
            Name = Values.ResourceGroupName
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Waits for the caller's expected events after saving.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// Same two normal-block entries as the successful T09 scenario, with Repetitions1stLevel
    /// switched on for the normal block. FailedRun keeps full trigger logging, no action entries
    /// and the flag off.
    /// </summary>
    public async Task T10_Successful_LogicApp_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        // Connection values first; each block is assigned below.
        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
        };

        // FailedRun has no action entries and its repetition flag is false.
        logSettings.FailedRun = new LogSettingsBase
        {
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = true,
                LogTriggerInputBody = true,
                LogTriggerEnd = true,
                LogTriggerOutputBody = true
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // TrigggerSettings
        logSettings.TriggerSetting = new TriggerSettings
        {
            LogTriggerStart = true,
            LogTriggerInputBody = true,
            LogTriggerEnd = true,
            LogTriggerOutputBody = true
        };

        // Both filter entries go into the normal block's action list.
        logSettings.ActionsSettings =
        [
            new()
            {
                // Action entry whose explicit list holds one filter.
                Enabled = true,
                Description = "Action",
                ActionFilters = new List<LogicAppsRunsFilter>
            {
                                new()
                                {
                                    // Filter text Increment.
                                    Enabled = true,
                                    Filter = "Increment"
                                },
                            },
                LogTrackedProperties = true,
                LogInputBody = true,
                LogOutputBody = true
            },
            new()
            {
                Enabled = true,
                Description = "TrackedProperty",
                TrackedPropertiesFilters =
                [
                    new()
                    {
                        // Tracked-property filter TrackedPropertyCompose; this entry has no
                        // ActionFilters assigned.
                        Enabled = true,
                        Filter = "TrackedPropertyCompose"
                    },
                ],
                LogTrackedProperties = true,
                LogInputBody = true,
                LogOutputBody = true
            }
        ];
        // This value alone separates this scenario from the successful T09 configuration:
        // first-level repetitions on for the normal block.
        logSettings.Repetitions1stLevel = true;
        // LogIsEnabled stays off.
        logSettings.LogIsEnabled = false;

        // Attaches the settings to the subscription.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = false,
            Name = Values.ResourceGroupName
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Waits for the caller's expected events for the workflow.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// Failed-run counterpart of the previous method. The two entries and Repetitions1stLevel set
    /// to true sit in FailedRun, while the normal block has no entries and its flag is false.
    /// </summary>
    public async Task T10_Failed_LogicApp_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
        };

        // The failed-run block holds both entries and sets Repetitions1stLevel to true, unlike the
        // normal block assigned further down.
        logSettings.FailedRun = new LogSettingsBase
        {
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = true,
                LogTriggerInputBody = true,
                LogTriggerEnd = true,
                LogTriggerOutputBody = true
            },
            ActionsSettings =
            [
                new()
                {
                    // Action entry with one enabled filter; no tracked-property filters assigned.
                    Enabled = true,
                    Description = "Action",
                    ActionFilters = new List<LogicAppsRunsFilter>
                            {
                                new()
                                {
                                    // Filter text Increment.
                                    Enabled = true,
                                    Filter = "Increment"
                                },
                            },
                    LogTrackedProperties = true,
                    LogInputBody = true,
                    LogOutputBody = true
                },
                new()
                {
                    Enabled = true,
                    Description = "TrackedProperty",
                    TrackedPropertiesFilters =
                    [
                        new()
                        {
                            // Tracked-property filter TrackedPropertyCompose.
                            Enabled = true,
                            Filter = "TrackedPropertyCompose"
                        }
                    ],
                    LogTrackedProperties = true,
                    LogInputBody = true,
                    LogOutputBody = true
                },
            ],
            Repetitions1stLevel = true,
            LogIsEnabled = false
        };

        // TrigggerSettings
        logSettings.TriggerSetting = new TriggerSettings
        {
            LogTriggerStart = true,
            LogTriggerInputBody = true,
            LogTriggerEnd = true,
            LogTriggerOutputBody = true
        };

        // Empty normal action list.
        logSettings.ActionsSettings =
        [
        ];

        // The normal block's repetition flag is false; in this scenario only FailedRun has it on.
        logSettings.Repetitions1stLevel = false;
        logSettings.LogIsEnabled = false;

        // Replaces the subscription's Log.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = false,
            Name = Values.ResourceGroupName
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Waits for the expected events after the save.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// First scenario with UseResourceGroupSettings true. The subscription's normal trigger flags
    /// are all off and its failed-run triggers on. The resource group turns all trigger flags on in
    /// both of its blocks, and there are no action entries anywhere.
    /// </summary>
    public async Task T11_LogicApp_ResourceGroupSettings_Without_Filters_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        // Subscription-level values: normal triggers off, failed-run triggers on, no action
        // entries.
        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = false,
                LogTriggerInputBody = false,
                LogTriggerEnd = false,
                LogTriggerOutputBody = false
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // The group sets UseResourceGroupSettings to true and supplies its own FailedRun,
        // TriggerSetting and action lists. Its normal trigger flags are on, unlike the
        // subscription's flags, which are off.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = true,
            Name = Values.ResourceGroupName,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = true,
                LogTriggerInputBody = true,
                LogTriggerEnd = true,
                LogTriggerOutputBody = true
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // Add ResourceGroupSettings to the Subscription
        var subscription = settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName);
        // Looks the subscription up once and assigns both properties through that one reference,
        // where the other methods call First twice; the model ends up the same either way.
        subscription.Log = logSettings;
        // ResourceGroups is replaced by a one-element list, dropping any groups the stored model
        // held for this subscription.
        subscription.ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Waits for the expected event count once the combined subscription and group settings are
        // saved.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// Gives the resource group its own blocks but leaves UseResourceGroupSettings false. The
    /// group's values match the subscription's, with normal triggers off and failed-run triggers
    /// on, so both levels describe the same configuration.
    /// </summary>
    public async Task T12_Successful_LogicApp_ResourceGroupSettings_NoTriggers_Filters_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        // Subscription: normal triggers off, failed-run triggers on, no action entries.
        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = false,
                LogTriggerInputBody = false,
                LogTriggerEnd = false,
                LogTriggerOutputBody = false
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // Log is replaced first; the group list follows.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        // The group's blocks mirror the subscription exactly, and UseResourceGroupSettings is
        // false.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = false,
            Name = Values.ResourceGroupName,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = false,
                LogTriggerInputBody = false,
                LogTriggerEnd = false,
                LogTriggerOutputBody = false
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // A one-element group list replaces the existing list on the subscription.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Waits for the caller's count after saving.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// Mirror of the previous scenario: on both levels the failed-run triggers are off and the
    /// normal triggers on, and UseResourceGroupSettings is again false.
    /// </summary>
    public async Task T12_Failed_LogicApp_ResourceGroupSettings_NoTriggers_Filters_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        // Subscription: failed-run triggers off, normal triggers on, no action entries.
        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = false,
                    LogTriggerInputBody = false,
                    LogTriggerEnd = false,
                    LogTriggerOutputBody = false
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = true,
                LogTriggerInputBody = true,
                LogTriggerEnd = true,
                LogTriggerOutputBody = true
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        // The group's blocks repeat the subscription's values, with UseResourceGroupSettings
        // false.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = false,
            Name = Values.ResourceGroupName,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = false,
                    LogTriggerInputBody = false,
                    LogTriggerEnd = false,
                    LogTriggerOutputBody = false
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = true,
                LogTriggerInputBody = true,
                LogTriggerEnd = true,
                LogTriggerOutputBody = true
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // The group list is replaced by this single group.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Waits for the expected events.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// The resource group sets UseResourceGroupSettings to true, and its FailedRun block holds one
    /// entry with the action filter Initialize, with full trigger logging in both group blocks. The
    /// subscription keeps normal triggers off, failed-run triggers on and no entries.
    /// </summary>
    public async Task T13_LogicApp_ResourceGroupSettings_Action_Filters_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = false,
                LogTriggerInputBody = false,
                LogTriggerEnd = false,
                LogTriggerOutputBody = false
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // Subscription Log replaced before the group is built.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        // The group overrides the subscription settings. Its normal block has triggers on and no
        // entries, and its FailedRun block carries the filter entry.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = true,
            Name = Values.ResourceGroupName,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                    new()
                    {
                        // Enabled entry logging tracked properties and both bodies; its
                        // TrackedPropertiesFilters list is empty.
                        Enabled = true,
                        Description = "Initialize",
                        ActionFilters =
                        [
                            new()
                            {
                                // Group-level action filter text Initialize, the same as the
                                // subscription-level filter in T06.
                                Enabled = true,
                                Filter = "Initialize"
                            }
                        ],
                        TrackedPropertiesFilters =
                        [
                        ],
                        LogTrackedProperties = true,
                        LogInputBody = true,
                        LogOutputBody = true
                    }
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = true,
                LogTriggerInputBody = true,
                LogTriggerEnd = true,
                LogTriggerOutputBody = true
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Waits for the expected events once the group-level filter is stored.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// Group-level version of T07. The group's FailedRun entry has the action filter Initialize
    /// plus the tracked-property filter TrackedPropertyInitialize, and UseResourceGroupSettings is
    /// true.
    /// </summary>
    public async Task T15_LogicApp_ResourceGroupSettings_Action_And_TrackedProperty_Filters_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = false,
                LogTriggerInputBody = false,
                LogTriggerEnd = false,
                LogTriggerOutputBody = false
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // Subscription Log, with normal triggers off and failed-run triggers on, replaced first.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        // The group supplies full trigger logging in both blocks, and the only filters in this
        // scenario sit in its FailedRun block.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = true,
            Name = Values.ResourceGroupName,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                    new()
                    {
                        // One entry with a filter in each list, logging tracked properties and
                        // both bodies.
                        Enabled = true,
                        Description = "Initialize",
                        ActionFilters =
                        [
                            new()
                            {
                                // Action filter text Initialize.
                                Enabled = true,
                                Filter = "Initialize"
                            }
                        ],
                        TrackedPropertiesFilters =
                        [
                            new()
                            {
                                // Tracked-property filter TrackedPropertyInitialize, the addition
                                // compared with T13.
                                Enabled = true,
                                Filter = "TrackedPropertyInitialize"
                            }
                        ],
                        LogTrackedProperties = true,
                        LogInputBody = true,
                        LogOutputBody = true
                    }
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = true,
                LogTriggerInputBody = true,
                LogTriggerEnd = true,
                LogTriggerOutputBody = true
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Waits for the caller's count after the save.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// Group-level version of T08: the group's FailedRun entry has an empty ActionFilters list and
    /// the tracked-property filter TrackedPropertyInitialize, with UseResourceGroupSettings true.
    /// </summary>
    public async Task T16_LogicApp_ResourceGroupSettings_TrackedProperty_Filters_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = false,
                LogTriggerInputBody = false,
                LogTriggerEnd = false,
                LogTriggerOutputBody = false
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // Subscription Log replaced with the same values as in T13 and T15.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        // The group overrides the subscription, with triggers on in both blocks and one FailedRun
        // entry.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = true,
            Name = Values.ResourceGroupName,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                    new()
                    {
                        // ActionFilters is explicitly empty, so the tracked-property filter below
                        // is the entry's only filter.
                        Enabled = true,
                        Description = "Initialize",
                        ActionFilters =
                        [
                        ],
                        TrackedPropertiesFilters =
                        [
                            new()
                            {
                                // Tracked-property filter text TrackedPropertyInitialize.
                                Enabled = true,
                                Filter = "TrackedPropertyInitialize"
                            }
                        ],
                        LogTrackedProperties = true,
                        LogInputBody = true,
                        LogOutputBody = true
                    }
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = true,
                LogTriggerInputBody = true,
                LogTriggerEnd = true,
                LogTriggerOutputBody = true
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Waits for the expected events.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// Group-level version of the successful T09 scenario. The group's normal block holds the
    /// Increment action entry and the TrackedPropertyCompose entry, with UseResourceGroupSettings
    /// true and an empty group FailedRun action list.
    /// </summary>
    public async Task T17_Successful_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = false,
                LogTriggerInputBody = false,
                LogTriggerEnd = false,
                LogTriggerOutputBody = false
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // Subscription Log, with normal triggers off and failed-run triggers on, replaced first.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        // TriggerSetting is listed before FailedRun in this initializer; the properties are
        // independent, so the order does not change the result.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = true,
            Name = Values.ResourceGroupName,
            TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            ActionsSettings =
            [
                new()
                {
                    // Action entry with an explicit filter list and no tracked-property filters
                    // assigned.
                    Enabled = true,
                    Description = "Action",
                    ActionFilters = new List<LogicAppsRunsFilter>
                            {
                                new()
                                {
                                    // Filter text Increment.
                                    Enabled = true,
                                    Filter = "Increment"
                                },
                            },
                    LogTrackedProperties = true,
                    LogInputBody = true,
                    LogOutputBody = true
                },
                new()
                {
                    Enabled = true,
                    Description = "TrackedProperty",
                    TrackedPropertiesFilters =
                    [
                        new()
                        {
                            // Tracked-property filter TrackedPropertyCompose in the second group
                            // entry, which has no ActionFilters assigned.
                            Enabled = true,
                            Filter = "TrackedPropertyCompose"
                        }
                    ],
                    LogTrackedProperties = true,
                    LogInputBody = true,
                    LogOutputBody = true
                }
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Waits for the expected count after saving.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// Same two entries as the previous method, moved into the group's FailedRun block. The group's
    /// normal action list is empty and all group trigger flags are on.
    /// </summary>
    public async Task T17_Failed_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = false,
                LogTriggerInputBody = false,
                LogTriggerEnd = false,
                LogTriggerOutputBody = false
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // Subscription Log replaced with the same values as the other group-override scenarios.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        // The group overrides the subscription and places both filter entries under FailedRun.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = true,
            Name = Values.ResourceGroupName,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                    new()
                    {
                        // Action entry with one enabled filter.
                        Enabled = true,
                        Description = "Action",
                        ActionFilters = new List<LogicAppsRunsFilter>
                            {
                                new()
                                {
                                    // Filter text Increment.
                                    Enabled = true,
                                    Filter = "Increment"
                                },
                            },
                        LogTrackedProperties = true,
                        LogInputBody = true,
                        LogOutputBody = true
                    },
                    new()
                    {
                        Enabled = true,
                        Description = "TrackedProperty",
                        TrackedPropertiesFilters =
                        [
                            new()
                            {
                                // Tracked-property filter TrackedPropertyCompose.
                                Enabled = true,
                                Filter = "TrackedPropertyCompose"
                            }
                        ],
                        LogTrackedProperties = true,
                        LogInputBody = true,
                        LogOutputBody = true
                    }
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Waits for the expected events.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// Like the successful T17 scenario, but the group's normal block also sets Repetitions1stLevel
    /// to true. The group FailedRun block keeps no entries and the flag off.
    /// </summary>
    public async Task T18_Successful_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = false,
                LogTriggerInputBody = false,
                LogTriggerEnd = false,
                LogTriggerOutputBody = false
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // Subscription Log replaced first, with normal triggers off and failed-run triggers on.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        // The group overrides the subscription; in this scenario its repetition flag is on in the
        // normal block only.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = true,
            Name = Values.ResourceGroupName,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
            ActionsSettings =
            [
                new()
                {
                    // Action entry with an explicit one-filter list.
                    Enabled = true,
                    Description = "Action",
                    ActionFilters = new List<LogicAppsRunsFilter>
                            {
                                new()
                                {
                                    // Filter text Increment.
                                    Enabled = true,
                                    Filter = "Increment"
                                },
                            },
                    LogTrackedProperties = true,
                    LogInputBody = true,
                    LogOutputBody = true
                },
                new()
                {
                    Enabled = true,
                    Description = "TrackedProperty",
                    TrackedPropertiesFilters =
                    [
                        new()
                        {
                            // Tracked-property filter TrackedPropertyCompose.
                            Enabled = true,
                            Filter = "TrackedPropertyCompose"
                        }
                    ],
                    LogTrackedProperties = true,
                    LogInputBody = true,
                    LogOutputBody = true
                }
            ],
            Repetitions1stLevel = true,
            LogIsEnabled = false
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Waits for the caller's count after saving.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }

    /// <summary>
    /// Failed-run counterpart at group level. Both entries sit in the group's FailedRun block with
    /// Repetitions1stLevel true, and the group's normal block, which has no entries, also sets that
    /// flag to true.
    /// </summary>
    public async Task T18_Failed_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView(int expectedNumberOfLogEvents, string workflowUrl)
    {
        var currentModel = await GetExistingSettingsModel();
        var settingsModel = currentModel.AgentSettings;

        var logSettings = new LogSettings
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,
            LogAgentId = Values.LogAgentId,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                ],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            },
            TriggerSetting =
            new TriggerSettings
            {
                LogTriggerStart = false,
                LogTriggerInputBody = false,
                LogTriggerEnd = false,
                LogTriggerOutputBody = false
            },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = false,
            LogIsEnabled = false
        };

        // Subscription Log replaced with the same values as the other group-override scenarios.
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).Log = logSettings;

        // The group overrides the subscription and sets Repetitions1stLevel to true in both of its
        // blocks.
        var resourceGroupSettings = new ResourceGroup.ResourceGroupSettings
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = true,
            Name = Values.ResourceGroupName,
            FailedRun = new LogSettingsBase
            {
                TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings =
                [
                    new()
                    {
                        // Action entry with one enabled filter.
                        Enabled = true,
                        Description = "Action",
                        ActionFilters = new List<LogicAppsRunsFilter>
                            {
                                new()
                                {
                                    // Filter text Increment.
                                    Enabled = true,
                                    Filter = "Increment"
                                },
                            },
                        LogTrackedProperties = true,
                        LogInputBody = true,
                        LogOutputBody = true
                    },
                    new()
                    {
                        Enabled = true,
                        Description = "TrackedProperty",
                        TrackedPropertiesFilters =
                        [
                            new()
                            {
                                // Tracked-property filter TrackedPropertyCompose.
                                Enabled = true,
                                Filter = "TrackedPropertyCompose"
                            }
                        ],
                        LogTrackedProperties = true,
                        LogInputBody = true,
                        LogOutputBody = true
                    }
                ],
                Repetitions1stLevel = true,
                LogIsEnabled = false
            },
            TriggerSetting =
                new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
            ActionsSettings =
            [
            ],
            Repetitions1stLevel = true,
            LogIsEnabled = false
        };

        // Add ResourceGroupSettings to the Subscription
        settingsModel.Subscriptions
            .First(s => s.Name == Values.SubscriptionName).ResourceGroups = [resourceGroupSettings];

        // Save the settings model
        await SaveSettingsModel(currentModel);

        // Waits for the expected event count for workflowUrl once the saved group settings are in
        // place.
        await WaitForLogsToArriveInGallerel(expectedNumberOfLogEvents, workflowUrl);
    }
}
