/*
 * UI tests for the Logic Apps monitor view, covering subscription, resource group, log
 * configuration and Logic App categories plus the remote trigger-evaluation switch. Every test
 * first calls SaveNewConfiguration, which rewrites the saved agent settings for the configured
 * subscription. Each test then opens the monitor view, picks a category and usually filters by a
 * resource name. Some tests also run a remote action before asserting on the table, the action
 * body or the resource group rows. The expected resource names, such as the seven workflows, must
 * exist in the configured resource group for the assertions to hold.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Playwright;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;

namespace Gallerel.Agent.AzureLogicApps.PlaywrightTests;

[TestClass]
public class Z_MonitorViewTest : PlaywrightBaseTest
{

    [TestMethod]
    [Priority(1)]
    public async Task Subscription_ShouldBe_Visible_InMonitorView()
    {
        await SaveNewConfiguration();

        await GoToMonitorView("LogicApps");

        await SelectCategory("Azure Subscription");

        // Checks both the subscription name and the category label in the same table.
        await Expect(Page.GetByRole(AriaRole.Table)).ToContainTextAsync(Values.SubscriptionName);
        await Expect(Page.GetByRole(AriaRole.Table)).ToContainTextAsync("Azure Subscription");
    }


    [TestMethod]
    public async Task Subscription_ActionDetails_InMonitorView()
    {
        await SaveNewConfiguration();

        await GoToMonitorView("LogicApps");

        await SelectCategory("Azure Subscription");

        await FilterResourcesByName(Values.SubscriptionName);

        await ExecuteRemoteAction("Details");

        // Exact matching keeps the title check from also matching longer titles that contain the
        // word Subscription.
        await Expect(Page.GetByTitle("Subscription", new() { Exact = true })).ToBeVisibleAsync();

        await Expect(Page.Locator("#nActionBody")).ToContainTextAsync(Values.SubscriptionName);

        //resourceGroupRows
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync(Values.ResourceGroupName);

    }

    [TestMethod]
    public async Task Subscription_ActionStatistics_InMonitorView()
    {
        await SaveNewConfiguration();

        await GoToMonitorView("LogicApps");

        await SelectCategory("Azure Subscription");

        await FilterResourcesByName(Values.SubscriptionName);

        await ExecuteRemoteAction("Statistics");

        await Expect(Page.GetByTitle("Subscription", new() { Exact = true })).ToBeVisibleAsync();

        await Expect(Page.Locator("#nActionBody")).ToContainTextAsync(Values.SubscriptionName);

    }


    [TestMethod]
    public async Task ResourceGroup_ShouldBe_Visible_InMonitorView()
    {
        await SaveNewConfiguration();

        await GoToMonitorView("LogicApps");

        await SelectCategory("Resource Group");

        await FilterResourcesByName(Values.ResourceGroupName);

        await Expect(Page.GetByRole(AriaRole.Table)).ToContainTextAsync(Values.ResourceGroupName);
        await Expect(Page.GetByRole(AriaRole.Table)).ToContainTextAsync("Resource Group");

    }


    [TestMethod]
    public async Task ResourceGroup_ActionDetails_InMonitorView()
    {
        await SaveNewConfiguration();

        await GoToMonitorView("LogicApps");

        await SelectCategory("Resource Group");

        await FilterResourcesByName(Values.ResourceGroupName);

        await ExecuteRemoteAction("Details");

        // Allows 10 seconds here; the following row checks use the default Expect timeout.
        await Expect(Page.Locator("#nActionBody")).ToContainTextAsync(Values.ResourceGroupName, new() { Timeout= 10000 } );

        //resourceGroupRows
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync("FailingConsumptionWorkflow");
        // Each workflow name must appear in the rows; the count check below expects exactly seven
        // Logic Apps to be listed.
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync("skippedlogicapps");
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync("SuccessfulConsumptionWorkflow");
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync("StatefulFailing");
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync("StatefulSuccessful");
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync("StatelessFailing");
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync("StatelessSuccessful");

        // 7 Logic Apps found. Showing 7 of 7 Logic Apps
        await Expect(Page.GetByLabel("Logic Apps", new() { Exact = true })).ToContainTextAsync("7 Logic Apps found. Showing 7 of 7 Logic Apps");
    }

    [TestMethod]
    public async Task ResourceGroup_ActionStatistics_InMonitorView()
    {
        await SaveNewConfiguration();

        await GoToMonitorView("LogicApps");

        await SelectCategory("Resource Group");

        await FilterResourcesByName(Values.ResourceGroupName);

        await ExecuteRemoteAction("Statistics");

        await Expect(Page.Locator("#nActionBody")).ToContainTextAsync(Values.ResourceGroupName, new() { Timeout = 10000 });

        //resourceGroupRows
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync("FailingConsumptionWorkflow");
        // Unlike the Details test, this list does not check skippedlogicapps, though the message
        // below still expects seven workflows.
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync("SuccessfulConsumptionWorkflow");
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync("StatefulFailing");
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync("StatefulSuccessful");
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync("StatelessFailing");
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync("StatelessSuccessful");

        // ActionInfoMessages
        await Expect(Page.Locator("#nActionBody")).ToContainTextAsync("7 Azure Workflows found. Showing 7 of Azure Workflows");

        // Typing Stateless narrows the list by workflow name while the total found stays at seven.
        await Page.GetByPlaceholder("Filter on workflow name").FillAsync("Stateless");

        // Of the names checked above only StatelessFailing and StatelessSuccessful contain
        // Stateless, giving 2 shown of 7.
        await Expect(Page.Locator("#nActionBody")).ToContainTextAsync("7 Azure Workflows found. Showing 2 of Azure Workflows");

    }

    [TestMethod]
    public async Task LogConfiguration_ShouldBe_Visible_InMonitorView()
    {
        await SaveNewConfiguration();

        await GoToMonitorView("LogicApps");

        await SelectCategory("Log Configuration");

        await FilterResourcesByName(Values.SubscriptionName);

        // The log configuration row is found by subscription name and must show its category
        // label.
        await Expect(Page.GetByRole(AriaRole.Table)).ToContainTextAsync(Values.SubscriptionName);
        await Expect(Page.GetByRole(AriaRole.Table)).ToContainTextAsync("Log Configuration");
    }

    [TestMethod]
    public async Task LogConfiguration_Action_Details()
    {
        await SaveNewConfiguration();

        await GoToMonitorView("LogicApps");

        await SelectCategory("Log Configuration");

        await FilterResourcesByName(Values.SubscriptionName);

        await ExecuteRemoteAction("Details");

        // The first check waits up to 100000 ms (100 seconds) for the run rows to load; the later
        // checks use the default timeout.
        await Expect(Page.Locator("#runRows")).ToContainTextAsync("FailingConsumptionWorkflow",new() { Timeout = 100000});
        await Expect(Page.Locator("#runRows")).ToContainTextAsync(Values.StandardLogicAppName);
        await Expect(Page.Locator("#runRows")).ToContainTextAsync("SuccessfulConsumptionWorkflow");
        // The event hub name is read from the resource group rows, not from the run rows above.
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync(Values.EventhubName);
    }

    [TestMethod]
    public async Task LogicApp_Action_Disable_Enable()
    {
        await SaveNewConfiguration();
        await GoToMonitorView("LogicApps");

        await SelectCategory("Logic App");

        await FilterResourcesByName("FailingConsumptionWorkflow");

        // Disabling goes through a confirmation modal whose text names both the action and the
        // resource.
        await ExecuteRemoteAction("Disable");

        await Expect(Page.Locator("#ConfirmModalResourceAction")).ToContainTextAsync("Do you really want to execute action 'Disable' on resource 'FailingConsumptionWorkflow'");

        await Page.GetByRole(AriaRole.Button, new() { Name = "Yes" }).ClickAsync();

        await Expect(Page.GetByRole(AriaRole.Paragraph)).ToContainTextAsync("The Loic App 'FailingConsumptionWorkflow' is now disabled", new() { Timeout = 10000 });

        await Expect(Page.GetByRole(AriaRole.Strong)).ToContainTextAsync("Success");

        await Page.GetByRole(AriaRole.Button, new() { Name = "Close" }).ClickAsync();

        // Waits up to 300000 ms (5 minutes) for the table to report the Disabled state before the
        // reverse action is tried.
        await Expect(Page.GetByRole(AriaRole.Table)).ToContainTextAsync("State is \"Disabled\"", new() { Timeout = 300000 });

        // Enabling afterwards puts the workflow back in its enabled state before the test ends.
        await ExecuteRemoteAction("Enable");

        await Expect(Page.Locator("#ConfirmModalResourceAction")).ToContainTextAsync("Do you really want to execute action 'Enable' on resource 'FailingConsumptionWorkflow'");

        await Page.GetByRole(AriaRole.Button, new() { Name = "Yes" }).ClickAsync();

        await Expect(Page.GetByRole(AriaRole.Strong)).ToContainTextAsync("Success");

        await Expect(Page.GetByRole(AriaRole.Paragraph)).ToContainTextAsync("The Logic App 'FailingConsumptionWorkflow' is now enabled");

        await Page.GetByRole(AriaRole.Button, new() { Name = "Close" }).ClickAsync();

        // Passes once the Disabled state text is gone, again waiting up to 5 minutes.
        await Expect(Page.GetByRole(AriaRole.Table)).Not.ToContainTextAsync("State is \"Disabled\"", new() { Timeout = 300000 });

    }

    [TestMethod]
    public async Task LogicApp_Action_Edit()
    {

        await SaveNewConfiguration();

        await GoToMonitorView("LogicApps");

        await SelectCategory("Logic App");

        // filter for resource name
        await FilterResourcesByName("SuccessfulConsumptionWorkflow");

        await ExecuteRemoteAction("Edit");

        // Only checks that the remote action modal names the workflow; nothing inside the modal is
        // changed.
        await Expect(Page.Locator("#RemoteActionModal")).ToContainTextAsync("SuccessfulConsumptionWorkflow");

    }

    [TestMethod]
    public async Task LogicApp_Action_Details()
    {

       
        await SaveNewConfiguration();

        await GoToMonitorView("LogicApps");

        await SelectCategory("Logic App");

        // filter for resource name
        await FilterResourcesByName("FailingConsumptionWorkflow");

        await ExecuteRemoteAction("Details");

        // The dependency rows checked below are read after the Diagnostics link in the details
        // view has been clicked.
        await Page.GetByRole(AriaRole.Link, new() { Name = "Diagnostics" }).ClickAsync();

        await Expect(Page.Locator("#nActionBody")).ToContainTextAsync("FailingConsumptionWorkflow");
        await Expect(Page.Locator("#nActionBody")).ToContainTextAsync(Values.ResourceGroupName);

        // Dependency group row contains logic-apps category
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync("logic-apps");
        // The event hub row is expected in namespace/name form, built from the two configured
        // values.
        await Expect(Page.Locator("#resourceGroupRows")).ToContainTextAsync(Values.EventhubNamespaceName + "/" + Values.EventhubName);

    }

    [TestMethod]
    public async Task RemoteConfiguration_Enable_Trigger_Evaluation_of_Workflows()
    {
        // Passing true turns on trigger monitoring so that the Failed Triggers category should
        // appear.
        await SaveNewConfiguration(true);
        await Task.Delay(60000); // Wait for configuration to be applied

        await GoToMonitorView("LogicApps");

        await SelectCategory("Failed Triggers");

        // After the fixed delay the check uses the default Expect timeout.
        await Expect(Page.GetByRole(AriaRole.Table)).ToContainTextAsync("Failed Triggers");
    }

    [TestMethod]
    public async Task RemoteConfiguration_Disable_Trigger_Evaluation_of_Workflows()
    {
        // Passing false turns trigger monitoring off.
        await SaveNewConfiguration(false);
        await Task.Delay(60000); // Wait for configuration to be applied

        await GoToMonitorView("LogicApps");

        // No category is selected; the table as first shown must not mention Failed Triggers.
        await Expect(Page.GetByRole(AriaRole.Table)).Not.ToContainTextAsync("Failed Triggers");
    }

    /// <summary>
    /// Loads the saved model, replaces the configured subscription's log settings and resource
    /// group list, sets the trigger monitoring flag and saves the result. The default of true is
    /// what every test that passes no argument runs with. First throws if the subscription name is
    /// not found, and then nothing is saved.
    /// </summary>
    private async Task SaveNewConfiguration(bool triggerMonitoringIsEnabled = true)
    {
        var agentSettingsModel = await PlaywrightBaseTest.GetExistingSettingsModel();
        var settings = agentSettingsModel.AgentSettings;

        var subscriptionSettings = new LogSettings()
        {
            Enabled = true,
            LogAPI = Values.LogApiUrl,          // Change to your log API URL
            LogAgentId = Values.LogAgentId,    // Change to your log agent id
            FailedRun = new()
            {
                TriggerSetting = new()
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
            TriggerSetting = new()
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

        var subscription = settings.Subscriptions.First(s => s.Name == Values.SubscriptionName);
        subscription.Log = subscriptionSettings;

        var resourceGroup = new ResourceGroupSettings()
        {
            Enabled = true,
            EnableLogging = true,
            Description = "ResourceGroupSettings",
            UseResourceGroupSettings = false,
            Name = Values.ResourceGroupName,
        };

        subscription.ResourceGroups = new List<ResourceGroupSettings> { resourceGroup };

        // The one setting that differs between calls; the rest is rebuilt the same way on each
        // call.
        subscription.Workflows.TriggerMonitoringIsEnabled = triggerMonitoringIsEnabled;


        await PlaywrightBaseTest.SaveSettingsModel(agentSettingsModel);
    }
}
