/*
 * Triggers a run of the stateless successful Standard workflow and opens the monitor view filtered
 * to "StatelessSuccessful". It then opens View Run History and waits for the row with the returned
 * run id to show Succeeded.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Playwright;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Gallerel.Agent.AzureLogicApps.PlaywrightTests;

[TestClass]
public class StatelessSuccessfulStandard : PlaywrightBaseTest
{
    [TestMethod]
    public async Task T01_LogicApp_ActionViewHistory_InMonitorView()
    {
        var workflowRunId = await TriggerRun(Values.StatelessSuccessfulStandardWorkflowUrl, "", false);

        await GoToMonitorView("LogicApps");
        await SelectCategory("Logic App");
        await FilterResourcesByName("StatelessSuccessful");

        await ExecuteRemoteAction("View Run History");

        // HasText matches case-insensitive substrings, so Nth(0) picks the first cell containing
        // the run id.
        var runIdColumn = Page.Locator("td").Filter(new LocatorFilterOptions { HasText = workflowRunId }).Nth(0);
        var rowLocator = Page.Locator("tbody tr", new() { Has = runIdColumn });

        await WaitForResultAndRefresh(async () =>
        {
            // Gives the row up to 300000 ms, five minutes, to contain "Succeeded". The
            // "#refreshBtn" selector goes to the refresh helper.
            await Expect(rowLocator).ToContainTextAsync("Succeeded", new LocatorAssertionsToContainTextOptions { Timeout = 300000 });
        }, "#refreshBtn");
    }
}
