/*
 * Runs end-to-end checks against the stateful Consumption workflow at
 * Values.StatefulFailedConsumtionWorkflowUrl, whose runs end as Failed. Every test method here
 * targets that one URL and forwards to a helper inherited from ActionFiltersTestsBase. The filter
 * tests differ only in which helper they call and the number they pass as
 * expectedNumberOfLogEvents. The T11 to T18 helpers repeat the T04 to T10 cases under resource
 * group settings and get the same count as their counterpart, for example 22 for both T04 and T11.
 */
using System.Threading.Tasks;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Gallerel.Agent.AzureLogicApps.PlaywrightTests;

[TestClass]
public class StatefulFailedConsumptionTests : ActionFiltersTestsBase
{
    /// <summary>
    /// Only this test passes a workflow name and a run status. "Failed" here is the value the
    /// successful-workflow classes in this document replace with "Succeeded", so the status must
    /// follow the outcome of the workflow at the given URL.
    /// </summary>
    [TestMethod]
    public async Task FailingConsumptionWorkflow_LogicApp_Action_ViewHistory_Resubmit() => await LogicApp_Action_ViewHistory_Resubmit(workflowUrl: Values.StatefulFailedConsumtionWorkflowUrl, workflowName: "FailingConsumptionWorkflow", status: "Failed");

    /// <summary>
    /// With no filters the helper is told to expect 22 log events. The successful workflows expect
    /// 23 from the same T04 helper, so this count belongs to the failing workflow and changes if
    /// its run changes.
    /// </summary>
    [TestMethod]
    public async Task FailingConsumptionWorkflow_LogicApp_Without_Filters_InLogView() => await T04_LogicApp_Without_Filters_InLogView(expectedNumberOfLogEvents: 22, workflowUrl: Values.StatefulFailedConsumtionWorkflowUrl);

    /// <summary>
    /// The NoTriggers case expects 20, two fewer than the unfiltered 22 above.
    /// </summary>
    [TestMethod]
    public async Task FailingConsumptionWorkflow_LogicApp_NoTriggers_Filters_InLogView() => await T05_LogicApp_NoTriggers_Filters_InLogView(expectedNumberOfLogEvents: 20, workflowUrl: Values.StatefulFailedConsumtionWorkflowUrl);

    /// <summary>
    /// The action, action-and-tracked-property and tracked-property helpers (T06, T07, T08) each
    /// expect the same 3 events for this workflow.
    /// </summary>
    [TestMethod]
    public async Task FailingConsumptionWorkflow_LogicApp_Action_Filters_InLogView() => await T06_LogicApp_Action_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulFailedConsumtionWorkflowUrl);

    [TestMethod]
    public async Task FailingConsumptionWorkflow_LogicApp_Action_And_TrackedProperty_Filters_InLogView() => await T07_LogicApp_Action_And_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulFailedConsumtionWorkflowUrl);

    [TestMethod]
    public async Task FailingConsumptionWorkflow_LogicApp_TrackedProperty_Filters_InLogView() => await T08_LogicApp_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulFailedConsumtionWorkflowUrl);

    /// <summary>
    /// From T09 on, the OR cases call helpers named with Failed_, so a failed-workflow variant of
    /// the helper is selected. The expected 14 still equals what the successful classes pass to
    /// their Successful_ variant.
    /// </summary>
    [TestMethod]
    public async Task FailingConsumptionWorkflow_LogicApp_Action_Or_TrackedProperty_Filters_InLogView() => await T09_Failed_LogicApp_Action_Or_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 14, workflowUrl: Values.StatefulFailedConsumtionWorkflowUrl);

    /// <summary>
    /// The OnlyFirstRepetition variant expects 8, down from the 14 of the plain OR case above.
    /// </summary>
    [TestMethod]
    public async Task FailingConsumptionWorkflow_LogicApp_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView() => await T10_Failed_LogicApp_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView(expectedNumberOfLogEvents: 8, workflowUrl: Values.StatefulFailedConsumtionWorkflowUrl);

    [TestMethod]
    public async Task FailingConsumptionWorkflow_LogicApp_ResourceGroupSettings_Without_Filters_InLogView() => await T11_LogicApp_ResourceGroupSettings_Without_Filters_InLogView(expectedNumberOfLogEvents: 22, workflowUrl: Values.StatefulFailedConsumtionWorkflowUrl);

    /// <summary>
    /// T12 is a Failed_ helper, while T05, which it mirrors, is shared with the successful classes.
    /// Both are given 20.
    /// </summary>
    [TestMethod]
    public async Task FailingConsumptionWorkflow_LogicApp_ResourceGroupSettings_NoTriggers_Filters_InLogView() => await T12_Failed_LogicApp_ResourceGroupSettings_NoTriggers_Filters_InLogView(expectedNumberOfLogEvents: 20, workflowUrl: Values.StatefulFailedConsumtionWorkflowUrl);

    [TestMethod]
    public async Task FailingConsumptionWorkflow_LogicApp_ResourceGroupSettings_Action_Filters_InLogView() => await T13_LogicApp_ResourceGroupSettings_Action_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulFailedConsumtionWorkflowUrl);

    [TestMethod]
    public async Task FailingConsumptionWorkflow_LogicApp_ResourceGroupSettings_Action_And_TrackedProperty_Filters_InLogView() => await T15_LogicApp_ResourceGroupSettings_Action_And_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulFailedConsumtionWorkflowUrl);

    [TestMethod]
    public async Task FailingConsumptionWorkflow_LogicApp_ResourceGroupSettings_TrackedProperty_Filters_InLogView() => await T16_LogicApp_ResourceGroupSettings_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulFailedConsumtionWorkflowUrl);

    [TestMethod]
    public async Task FailingConsumptionWorkflow_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_InLogView() => await T17_Failed_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 14, workflowUrl: Values.StatefulFailedConsumtionWorkflowUrl);

    [TestMethod]
    public async Task FailingConsumptionWorkflow_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView() => await T18_Failed_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView(expectedNumberOfLogEvents: 8, workflowUrl: Values.StatefulFailedConsumtionWorkflowUrl);
}
