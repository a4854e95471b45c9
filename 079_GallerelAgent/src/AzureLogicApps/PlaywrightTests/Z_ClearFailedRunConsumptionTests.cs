/*
 * Sets up and checks the clearing of failed runs for a consumption Logic App through the monitor
 * view. The static class initializer loads the saved agent settings and rewrites the configured
 * subscription's log settings and resource groups. It saves them, then posts to the failing
 * workflow's URL and keeps the run id from the response header in a static field. The single test
 * finds that run in the Logic App's run history and waits until its row reads Failed. It then
 * switches to the Failed Runs category, clears all failed runs and expects the "Failed runs exist"
 * text to disappear.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Playwright;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;

namespace Gallerel.Agent.AzureLogicApps.PlaywrightTests;

[TestClass]
public class Z_ClearFailedRunConsumptionTests : PlaywrightBaseTest
{
    /// <summary>
    /// Static because it is written by the static ClassInitialize method, which MSTest runs before
    /// any test method in the class.
    /// </summary>
    private static string _workflowRunId;
    private static IHttpClientFactory _httpClientFactory;

    [ClassInitialize]
    public static async Task RunWorkflow(TestContext context)
    {
        var agentSettingsModel = await PlaywrightBaseTest.GetExistingSettingsModel();
        var settings = agentSettingsModel.AgentSettings;

        // Logs trigger start, end and both bodies at the subscription level and again under
        // FailedRun, with empty action settings in both places.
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

        // First throws if no subscription has the configured name, which stops the class setup
        // before anything is saved.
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

        // Replaces the whole list, so after the save the subscription holds only this one resource
        // group.
        subscription.ResourceGroups = new List<ResourceGroupSettings> { resourceGroup };

        await PlaywrightBaseTest.SaveSettingsModel(agentSettingsModel);

        // A small service container exists only to obtain an IHttpClientFactory for the post
        // below.
        var services = new ServiceCollection();

        services.AddHttpClient();

        var serviceProvider = services.BuildServiceProvider();

        _httpClientFactory = serviceProvider.GetRequiredService<IHttpClientFactory>();

        var httpClient = _httpClientFactory.CreateClient();


        // The body is a fixed placeholder string, and the response status is not checked; only its
        // headers are read.
        var StatefulFailedConsumtionWorkflow = await httpClient.PostAsync(Values.StatefulFailedConsumtionWorkflowUrl, new StringContent("SomeJson"));
        // HttpHeaders.GetValues throws when the header is absent, so a response without a run id
        // makes class setup fail.
        _workflowRunId = StatefulFailedConsumtionWorkflow.Headers.GetValues("x-ms-workflow-run-id")?.FirstOrDefault();
        
    }

    [TestMethod]
    public async Task ClearFailedRunConsumption()
    {
        await GoToMonitorView("LogicApps");
        await SelectCategory("Logic App");
        await FilterResourcesByName("FailingConsumptionWorkflow");
        await ExecuteRemoteAction("View Run History");
        
        // Locate the cell holding the failed run id
        var toTdLocator = Page.Locator("td").Filter(new LocatorFilterOptions() { HasText = _workflowRunId }).Nth(0);
        // The row containing that cell must show "Failed"
        var rowLocator = Page.Locator("tbody tr", new PageLocatorOptions() { Has = toTdLocator });


        // The assertion is passed as a delegate together with the refresh button selector; its
        // timeout of 960 * 1000 ms is 16 minutes.
        await WaitForResultAndRefresh(async () =>
        {
            await Expect(rowLocator).ToContainTextAsync("Failed", new() { Timeout = 960 * 1000 });
        },"#refreshBtn");
        

        // Navigating again leaves the run history view and starts the Failed Runs check from the
        // monitor view.
        await GoToMonitorView("LogicApps");

        await SelectCategory("Failed Runs");

        await FilterResourcesByName("FailingConsumptionWorkflow");

        
        await Expect(Page.GetByRole(AriaRole.Table)).ToContainTextAsync("Failed runs exist", new() { Timeout = 960 * 1000 });

        await ExecuteRemoteAction("Clear all failed runs");

        // Confirms the clear action in the dialog that it opens, then the result dialog is closed.
        await Page.GetByRole(AriaRole.Button, new() { Name = "Yes" }).ClickAsync();

        await Page.GetByRole(AriaRole.Button, new() { Name = "Close" }).ClickAsync();

        // Negated expectation: passes once the text is gone, waiting up to the same 16 minutes.
        await Expect(Page.GetByRole(AriaRole.Table)).Not.ToContainTextAsync("Failed runs exist", new() { Timeout = 960 * 1000 });

    }


}
