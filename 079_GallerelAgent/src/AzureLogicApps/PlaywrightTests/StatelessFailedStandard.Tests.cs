/*
 * Triggers a run of the stateless failing Standard workflow and opens the Logic App monitor view
 * filtered to "StatelessFailing". It then runs View Run History and waits until the table row
 * holding the new run id shows Failed.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Playwright;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Gallerel.Agent.AzureLogicApps.PlaywrightTests;
[TestClass]
public class StatelessFailedStandard : PlaywrightBaseTest
{
    private static string _workflowRunId;
    private static IHttpClientFactory _httpClientFactory;

    [TestMethod]
    public async Task T01_LogicApp_ActionViewHistory_InMonitorView()
    {
        var workflowRunId = await TriggerRun(Values.StatelessFailedStandardWorkflowUrl, "", false);

        await GoToMonitorView("LogicApps");
        await SelectCategory("Logic App");
        await FilterResourcesByName("StatelessFailing");

        await ExecuteRemoteAction("View Run History");

        // Playwright's HasText is a case-insensitive substring match. Nth(0) therefore keeps only
        // the first cell that contains the run id.
        var runIdColumn = Page.Locator("td").Filter(new LocatorFilterOptions { HasText = workflowRunId }).Nth(0);
        var rowLocator = Page.Locator("tbody tr", new() { Has = runIdColumn });

        await WaitForResultAndRefresh(async () =>
        {
            // The assertion waits up to 300000 ms, which is five minutes. It matches "Failed"
            // anywhere in the row's text.
            await Expect(rowLocator).ToContainTextAsync("Failed", new LocatorAssertionsToContainTextOptions { Timeout = 300000 });
        }, "#refreshBtn");
    }
}
