/*
 * Exercises the stateful Standard workflow at Values.StatefulFailedStandardWorkflowUrl, whose runs
 * end as Failed, through helpers inherited from ActionFiltersTestsBase. Each test method is a
 * one-line call that passes that URL, plus either a workflow name and status or an expected number
 * of log events. The expected counts are the same as those used for the failing Consumption
 * workflow: 22, 20, 3, 14 and 8. The resource group settings tests (T11 to T18) reuse the count of
 * their T04 to T10 counterpart, so a change to one usually means the same change to the other.
 */
using System.Threading.Tasks;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Gallerel.Agent.AzureLogicApps.PlaywrightTests;

[TestClass]
public class StatefulFailingStandardActionTests : ActionFiltersTestsBase
{
    /// <summary>
    /// The workflow name "StatefulFailing" and the status "Failed" go to the helper with the URL.
    /// The status has to agree with the outcome of this workflow's runs, which is why the
    /// successful Standard class passes "Succeeded" instead.
    /// </summary>
    [TestMethod]
    public async Task StatefulFailingStandardWorkflow_LogicApp_Action_ViewHistory_Resubmit() => await LogicApp_Action_ViewHistory_Resubmit(workflowUrl: Values.StatefulFailedStandardWorkflowUrl, workflowName: "StatefulFailing", status: "Failed");

    /// <summary>
    /// The unfiltered case expects 22 events, one fewer than the 23 used for the successful
    /// workflows.
    /// </summary>
    [TestMethod]
    public async Task StatefulFailingStandardWorkflow_LogicApp_Without_Filters_InLogView() => await T04_LogicApp_Without_Filters_InLogView(expectedNumberOfLogEvents: 22, workflowUrl: Values.StatefulFailedStandardWorkflowUrl);

    /// <summary>
    /// Expects 20 under the NoTriggers filters, two below the unfiltered 22.
    /// </summary>
    [TestMethod]
    public async Task StatefulFailingStandardWorkflow_LogicApp_NoTriggers_Filters_InLogView() => await T05_LogicApp_NoTriggers_Filters_InLogView(expectedNumberOfLogEvents: 20, workflowUrl: Values.StatefulFailedStandardWorkflowUrl);

    /// <summary>
    /// The action, action-and-tracked-property and tracked-property cases (T06 to T08) all expect
    /// 3.
    /// </summary>
    [TestMethod]
    public async Task StatefulFailingStandardWorkflow_LogicApp_Action_Filters_InLogView() => await T06_LogicApp_Action_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulFailedStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulFailingStandardWorkflow_LogicApp_Action_And_TrackedProperty_Filters_InLogView() => await T07_LogicApp_Action_And_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulFailedStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulFailingStandardWorkflow_LogicApp_TrackedProperty_Filters_InLogView() => await T08_LogicApp_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulFailedStandardWorkflowUrl);

    /// <summary>
    /// The OR cases switch to helpers named with Failed_, chosen for a failing workflow. The 14
    /// passed matches the successful classes' Successful_ calls.
    /// </summary>
    [TestMethod]
    public async Task StatefulFailingStandardWorkflow_LogicApp_Action_Or_TrackedProperty_Filters_InLogView() => await T09_Failed_LogicApp_Action_Or_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 14, workflowUrl: Values.StatefulFailedStandardWorkflowUrl);

    /// <summary>
    /// Only-first-repetition expects 8, fewer than the 14 of the full OR case.
    /// </summary>
    [TestMethod]
    public async Task StatefulFailingStandardWorkflow_LogicApp_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView() => await T10_Failed_LogicApp_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView(expectedNumberOfLogEvents: 8, workflowUrl: Values.StatefulFailedStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulFailingStandardWorkflow_LogicApp_ResourceGroupSettings_Without_Filters_InLogView() => await T11_LogicApp_ResourceGroupSettings_Without_Filters_InLogView(expectedNumberOfLogEvents: 22, workflowUrl: Values.StatefulFailedStandardWorkflowUrl);

    /// <summary>
    /// T12 has a Failed_ variant even though the T05 case it mirrors uses one shared helper. Both
    /// expect 20.
    /// </summary>
    [TestMethod]
    public async Task StatefulFailingStandardWorkflow_LogicApp_ResourceGroupSettings_NoTriggers_Filters_InLogView() => await T12_Failed_LogicApp_ResourceGroupSettings_NoTriggers_Filters_InLogView(expectedNumberOfLogEvents: 20, workflowUrl: Values.StatefulFailedStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulFailingStandardWorkflow_LogicApp_ResourceGroupSettings_Action_Filters_InLogView() => await T13_LogicApp_ResourceGroupSettings_Action_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulFailedStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulFailingStandardWorkflow_LogicApp_ResourceGroupSettings_Action_And_TrackedProperty_Filters_InLogView() => await T15_LogicApp_ResourceGroupSettings_Action_And_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulFailedStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulFailingStandardWorkflow_LogicApp_ResourceGroupSettings_TrackedProperty_Filters_InLogView() => await T16_LogicApp_ResourceGroupSettings_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulFailedStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulFailingStandardWorkflow_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_InLogView() => await T17_Failed_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 14, workflowUrl: Values.StatefulFailedStandardWorkflowUrl);

    [TestMethod]
    public async Task StatefulFailingStandardWorkflow_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView() => await T18_Failed_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView(expectedNumberOfLogEvents: 8, workflowUrl: Values.StatefulFailedStandardWorkflowUrl);
}
