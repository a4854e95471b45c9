/*
 * Two end-to-end browser tests enable trigger monitoring for one subscription, start a run of a
 * stateful trigger workflow over HTTP, then drive the monitor UI to the trigger history and check
 * that run's status. Each test loads the saved settings and replaces the subscription's log
 * settings and resource group list. It then turns trigger monitoring on and saves, all before
 * triggering, so the run starts with the new settings in place. The run id returned by TriggerRun
 * is the key used to find table rows on every history page the tests visit. Settings access, run
 * triggering, navigation and the refresh-and-wait loop are inherited helpers, and Values supplies
 * the environment's names and URLs.
 */
using System.Net.Http;
using Microsoft.Playwright;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

namespace Gallerel.Agent.AzureLogicApps.PlaywrightTests
{
    [TestClass]
    public class MonitorViewTriggerTests : PlaywrightBaseTest
    {
        [TestMethod]
        public async Task LogicApp_Action_Successful_TriggerHistory()
        {
            // Expected text in the trigger-history row; the test checks it once before and once
            // after visiting the runs history.
            string status = "Succeeded";
            string workflowName = "TriggerConsumptionWorkflow";

            // Prerequisites: load the existing settings
            var baseSettings = await GetExistingSettingsModel();

            // Get the SettingsModel instance
            var settings = baseSettings.AgentSettings;

            // The failed-run block and the top-level block both turn on all four trigger logging
            // flags with an empty action list, while LogIsEnabled stays false in each.
            var logSettings = new LogSettings
            {
                Enabled = true,
                LogAPI = Values.LogApiUrl,
                LogAgentId = Values.LogAgentId,
                FailedRun = new LogSettingsBase
                {
                    TriggerSetting = new TriggerSettings
                    {
                        LogTriggerStart = true,
                        LogTriggerInputBody = true,
                        LogTriggerEnd = true,
                        LogTriggerOutputBody = true
                    },
                    ActionsSettings = [],
                    Repetitions1stLevel = false,
                    LogIsEnabled = false
                },
                TriggerSetting = new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings = [],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            };

            // First throws if no subscription has this name, so the stored settings must already
            // contain it.
            var subscriptionSettings = settings.Subscriptions.First(s => s.Name == Values.SubscriptionName);

            // Overwrites the subscription's previous log settings; the change lives only in memory
            // until SaveSettingsModel runs.
            subscriptionSettings.Log = logSettings;

            ResourceGroupSettings resourceGroupSettings = new ResourceGroupSettings()
            {
                Enabled = true,
                EnableLogging = true,
                Description = "ResourceGroupSettings",
                UseResourceGroupSettings = false,
                Name = Values.ResourceGroupName
            };

            // Replaces the whole resource group list with this single group, so any other groups
            // in the loaded settings are dropped on save.
            subscriptionSettings.ResourceGroups =
            [
                resourceGroupSettings
            ];

            subscriptionSettings.Workflows.TriggerMonitoringIsEnabled = true; // This is the setting we want to test

            // Must come before TriggerRun, otherwise the run could start before trigger monitoring
            // is enabled.
            await SaveSettingsModel(baseSettings);

            // JSON request body for the trigger; the content type is set on the next line so it is
            // sent as application/json.
            var content = new StringContent("{\r\n    \"orderid\": \"123\",\r\n    \"name\": \"test\"\r\n}");
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            // The returned run id is what every later row lookup and element id depends on.
            var workflowRunId = await TriggerRun(Values.StatefulTriggerWorkflowUrl, content);

            await GoToMonitorView(name: "LogicApps");

            await SelectCategory(name: "Logic App");

            await FilterResourcesByName(workflowName);

            await ExecuteRemoteAction(remoteActionName: "View Trigger History");

            // We are on the trigger history page
            // Grab a reference to the row for the RunId we test
            var ridRow = Page.Locator("td").Filter(new()
            {
                HasText = workflowRunId
            }).Nth(0);
            // Matches the table body row holding the first cell whose text contains the run id.
            var rowLocator = Page.Locator("tbody tr", new() { Has = ridRow });

            // Wait for the run to complete
            await WaitForResultAndRefresh(async () =>
            {
                // 16 * 60 * 1000 = 960000 ms, a per-attempt timeout much longer than the default,
                // since the run may take minutes to reach this state.
                await Expect(rowLocator).ToContainTextAsync(status, new LocatorAssertionsToContainTextOptions() { Timeout = 16 * 60 * 1000 }); // Await Succeeded within 16 minutes
            }, refreshBtnSelector: "#refreshBtn");

            // The link id is built from the run id, so it exists only once that run's row is
            // rendered.
            await Page.Locator("#ViewRunInHistory_" + workflowRunId + " svg").ClickAsync();

            await Expect(Page.GetByRole(AriaRole.Heading, new() { Name = "Runs history" })).ToBeVisibleAsync();

            // The lookup is rebuilt on the runs history page using the same run id.
            ridRow = Page.Locator("td").Filter(new()
            {
                HasText = workflowRunId
            }).Nth(0);
            rowLocator = Page.Locator("tbody tr", new() { Has = ridRow });

            // On the runs history page this run must show Failed, even though its trigger row
            // showed Succeeded.
            await Expect(rowLocator).ToContainTextAsync("Failed");

            // Goes back from the run to its trigger, whose link id is also derived from the run
            // id.
            await Page.Locator("#ViewTriggerInHistory_" + workflowRunId + " path").ClickAsync();

            await Expect(Page.GetByRole(AriaRole.Heading, new() { Name = "Triggers history" })).ToBeVisibleAsync();

            ridRow = Page.Locator("td").Filter(new()
            {
                HasText = workflowRunId
            }).Nth(0);
            rowLocator = Page.Locator("tbody tr", new() { Has = ridRow });

            // The trigger must still show Succeeded, this time checked with the default assertion
            // timeout.
            await Expect(rowLocator).ToContainTextAsync(status);
        }

        [TestMethod]
        public async Task LogicApp_Action_Failed_TriggerHistory()
        {
            // This time the trigger row for the run is expected to reach Failed.
            string status = "Failed";
            string workflowName = "TriggerConsumptionWorkflow";

            // Prerequisites: load the existing settings
            var baseSettings = await GetExistingSettingsModel();

            // Get the SettingsModel instance
            var settings = baseSettings.AgentSettings;

            var logSettings = new LogSettings
            {
                Enabled = true,
                LogAPI = Values.LogApiUrl,
                LogAgentId = Values.LogAgentId,
                FailedRun = new LogSettingsBase
                {
                    TriggerSetting = new TriggerSettings
                    {
                        LogTriggerStart = true,
                        LogTriggerInputBody = true,
                        LogTriggerEnd = true,
                        LogTriggerOutputBody = true
                    },
                    ActionsSettings = [],
                    Repetitions1stLevel = false,
                    LogIsEnabled = false
                },
                TriggerSetting = new TriggerSettings
                {
                    LogTriggerStart = true,
                    LogTriggerInputBody = true,
                    LogTriggerEnd = true,
                    LogTriggerOutputBody = true
                },
                ActionsSettings = [],
                Repetitions1stLevel = false,
                LogIsEnabled = false
            };

            var subscriptionSettings = settings.Subscriptions.First(s => s.Name == Values.SubscriptionName);

            subscriptionSettings.Log = logSettings;

            ResourceGroupSettings resourceGroupSettings = new ResourceGroupSettings()
            {
                Enabled = true,
                EnableLogging = true,
                Description = "ResourceGroupSettings",
                UseResourceGroupSettings = false,
                Name = Values.ResourceGroupName
            };

            subscriptionSettings.ResourceGroups =
            [
                resourceGroupSettings
            ];

            subscriptionSettings.Workflows.TriggerMonitoringIsEnabled = true; // This is the setting we want to test

            await SaveSettingsModel(baseSettings);

            // Uses a TriggerRun overload with "123" and true instead of a JSON body; it again
            // returns the run id used for the row lookups.
            var workflowRunId = await TriggerRun(Values.StatefulTriggerWorkflowUrl, "123", true);

            await GoToMonitorView(name: "LogicApps");

            await SelectCategory(name: "Logic App");

            await FilterResourcesByName(workflowName);

            await ExecuteRemoteAction(remoteActionName: "View Trigger History");

            // We are on the trigger history page
            // Grab a reference to the row for the RunId we test
            var ridRow = Page.Locator("td").Filter(new()
            {
                HasText = workflowRunId
            }).Nth(0);
            var rowLocator = Page.Locator("tbody tr", new() { Has = ridRow });

            // Wait for the run to complete
            await WaitForResultAndRefresh(async () =>
            {
                // Same 960000 ms wait as the first test; this test ends here and does not open the
                // runs history.
                await Expect(rowLocator).ToContainTextAsync(status, new LocatorAssertionsToContainTextOptions() { Timeout = 16 * 60 * 1000 }); // Await Failed within 16 minutes
            }, refreshBtnSelector: "#refreshBtn");
        }
    }
}
