/*
 * Exercises the stateful Standard workflow at Values.StatefulSuccessfulStandardWorkflowUrl, whose
 * runs end as Succeeded, through helpers inherited from ActionFiltersTestsBase. Each test is a
 * single forwarding call with that URL and either a workflow name and status or an expected log
 * event count. The counts equal those of the successful Consumption workflow: 23 unfiltered, 21
 * with NoTriggers, 3 for single and AND filters, 14 for OR and 8 for first repetition only. The
 * resource group settings cases (T11 to T18) mirror the T04 to T10 cases one to one.
 */
using System.Threading.Tasks;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Gallerel.Agent.AzureLogicApps.PlaywrightTests;

[TestClass]
public class StatefulSuccessfulStandardTests : ActionFiltersTestsBase
{
    /// <summary>
    /// Passes the name "StatefulSuccessful" and the status "Succeeded". The status must agree with
    /// how runs of the workflow at this URL end.
    /// </summary>
    [TestMethod]
    public async Task StatefulSuccessfulStandardWorkflow_LogicApp_Action_ViewHistory_Resubmit() => await LogicApp_Action_ViewHistory_Resubmit(workflowUrl: Values.StatefulSuccessfulStandardWorkflowUrl, workflowName: "StatefulSuccessful", status: "Succeeded");

    /// <summary>
    /// The unfiltered count of 23 is one more than the 22 expected from the failing Standard
    /// workflow.
    /// </summary>
    [TestMethod]
    public async Task StatefulSuccessfulStandardWorkflow_LogicApp_Without_Filters_InLogView() => await T04_LogicApp_Without_Filters_InLogView(expectedNumberOfLogEvents: 23, workflowUrl: Values.StatefulSuccessfulStandardWorkflowUrl);

    /// <summary>
    /// NoTriggers filtering lowers the expectation by two, from 23 to 21.
    /// </summary>
    [TestMethod]
    public async Task StatefulSuccessfulStandardWorkflow_LogicApp_NoTriggers_Filters_InLogView() => await T05_LogicApp_NoTriggers_Filters_InLogView(expectedNumberOfLogEvents: 21, workflowUrl: Values.StatefulSuccessfulStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulStandardWorkflow_LogicApp_Action_Filters_InLogView() => await T06_LogicApp_Action_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulSuccessfulStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulStandardWorkflow_LogicApp_Action_And_TrackedProperty_Filters_InLogView() => await T07_LogicApp_Action_And_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulSuccessfulStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulStandardWorkflow_LogicApp_TrackedProperty_Filters_InLogView() => await T08_LogicApp_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulSuccessfulStandardWorkflowUrl);

    /// <summary>
    /// From here the OR cases use the Successful_ helper variants. They expect 14 for all matches
    /// and 8 when only the first repetition counts.
    /// </summary>
    [TestMethod]
    public async Task StatefulSuccessfulStandardWorkflow_LogicApp_Action_Or_TrackedProperty_Filters_InLogView() => await T09_Successful_LogicApp_Action_Or_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 14, workflowUrl: Values.StatefulSuccessfulStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulStandardWorkflow_LogicApp_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView() => await T10_Successful_LogicApp_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView(expectedNumberOfLogEvents: 8, workflowUrl: Values.StatefulSuccessfulStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulStandardWorkflow_LogicApp_ResourceGroupSettings_Without_Filters_InLogView() => await T11_LogicApp_ResourceGroupSettings_Without_Filters_InLogView(expectedNumberOfLogEvents: 23, workflowUrl: Values.StatefulSuccessfulStandardWorkflowUrl);

    /// <summary>
    /// The Successful_ T12 helper is given 21, the same as the T05 case it mirrors.
    /// </summary>
    [TestMethod]
    public async Task StatefulSuccessfulStandardWorkflow_LogicApp_ResourceGroupSettings_NoTriggers_Filters_InLogView() => await T12_Successful_LogicApp_ResourceGroupSettings_NoTriggers_Filters_InLogView(expectedNumberOfLogEvents: 21, workflowUrl: Values.StatefulSuccessfulStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulStandardWorkflow_LogicApp_ResourceGroupSettings_Action_Filters_InLogView() => await T13_LogicApp_ResourceGroupSettings_Action_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulSuccessfulStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulStandardWorkflow_LogicApp_ResourceGroupSettings_Action_And_TrackedProperty_Filters_InLogView() => await T15_LogicApp_ResourceGroupSettings_Action_And_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulSuccessfulStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulStandardWorkflow_LogicApp_ResourceGroupSettings_TrackedProperty_Filters_InLogView() => await T16_LogicApp_ResourceGroupSettings_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulSuccessfulStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulStandardWorkflow_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_InLogView() => await T17_Successful_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 14, workflowUrl: Values.StatefulSuccessfulStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulStandardWorkflow_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView() => await T18_Successful_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView(expectedNumberOfLogEvents: 8, workflowUrl: Values.StatefulSuccessfulStandardWorkflowUrl);
}
