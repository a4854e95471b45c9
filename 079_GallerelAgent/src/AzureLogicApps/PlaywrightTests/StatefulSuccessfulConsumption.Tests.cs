/*
 * Runs end-to-end checks against the stateful Consumption workflow at
 * Values.StatefulSuccessfulConsumptionWorkflowUrl, whose runs end as Succeeded, using helpers
 * inherited from ActionFiltersTestsBase. Every test method forwards that URL with either a
 * workflow name and status or an expected number of log events. The T09, T10, T12, T17 and T18
 * calls use Successful_ helper variants; the rest call the same helpers as the failing-workflow
 * classes. The unfiltered and NoTriggers counts are 23 and 21, one more than the failing
 * workflows' 22 and 20. The resource group settings tests (T11 to T18) reuse the count of the T04
 * to T10 case they mirror.
 */
using System.Threading.Tasks;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Gallerel.Agent.AzureLogicApps.PlaywrightTests;

[TestClass]
public class StatefulSuccessfulConsumptionTests : ActionFiltersTestsBase
{
    /// <summary>
    /// The name "SuccessfulConsumptionWorkflow" and the status "Succeeded" are passed with the URL.
    /// They pair the history check with this workflow's run outcome, where the failing classes pass
    /// "Failed".
    /// </summary>
    [TestMethod]
    public async Task StatefulSuccessfulConsumptionWorkflow_LogicApp_Action_ViewHistory_Resubmit() => await LogicApp_Action_ViewHistory_Resubmit(workflowUrl: Values.StatefulSuccessfulConsumptionWorkflowUrl, workflowName: "SuccessfulConsumptionWorkflow", status: "Succeeded");

    /// <summary>
    /// Expects 23 events without filters, where the failing workflows expect 22 from the same
    /// helper.
    /// </summary>
    [TestMethod]
    public async Task StatefulSuccessfulConsumptionWorkflow_LogicApp_Without_Filters_InLogView() => await T04_LogicApp_Without_Filters_InLogView(expectedNumberOfLogEvents: 23, workflowUrl: Values.StatefulSuccessfulConsumptionWorkflowUrl);

    /// <summary>
    /// NoTriggers filtering brings the expected count from 23 down to 21.
    /// </summary>
    [TestMethod]
    public async Task StatefulSuccessfulConsumptionWorkflow_LogicApp_NoTriggers_Filters_InLogView() => await T05_LogicApp_NoTriggers_Filters_InLogView(expectedNumberOfLogEvents: 21, workflowUrl: Values.StatefulSuccessfulConsumptionWorkflowUrl);

    /// <summary>
    /// The action, action-and-tracked-property and tracked-property cases each expect 3, the same
    /// counts as for the failing workflows.
    /// </summary>
    [TestMethod]
    public async Task StatefulSuccessfulConsumptionWorkflow_LogicApp_Action_Filters_InLogView() => await T06_LogicApp_Action_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulSuccessfulConsumptionWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulConsumptionWorkflow_LogicApp_Action_And_TrackedProperty_Filters_InLogView() => await T07_LogicApp_Action_And_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulSuccessfulConsumptionWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulConsumptionWorkflow_LogicApp_TrackedProperty_Filters_InLogView() => await T08_LogicApp_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulSuccessfulConsumptionWorkflowUrl);

    /// <summary>
    /// Calls the Successful_ variant of the T09 helper. Its expected 14 is the value the failing
    /// classes pass to the Failed_ variant.
    /// </summary>
    [TestMethod]
    public async Task StatefulSuccessfulConsumptionWorkflow_LogicApp_Action_Or_TrackedProperty_Filters_InLogView() => await T09_Successful_LogicApp_Action_Or_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 14, workflowUrl: Values.StatefulSuccessfulConsumptionWorkflowUrl);

    /// <summary>
    /// The OnlyFirstRepetition case expects 8, against 14 for the full OR case above.
    /// </summary>
    [TestMethod]
    public async Task StatefulSuccessfulConsumptionWorkflow_LogicApp_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView() => await T10_Successful_LogicApp_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView(expectedNumberOfLogEvents: 8, workflowUrl: Values.StatefulSuccessfulConsumptionWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulConsumptionWorkflow_LogicApp_ResourceGroupSettings_Without_Filters_InLogView() => await T11_LogicApp_ResourceGroupSettings_Without_Filters_InLogView(expectedNumberOfLogEvents: 23, workflowUrl: Values.StatefulSuccessfulConsumptionWorkflowUrl);

    /// <summary>
    /// The T12 helper is the Successful_ variant, and it is given 21 to match the T05 case above.
    /// </summary>
    [TestMethod]
    public async Task StatefulSuccessfulConsumptionWorkflow_LogicApp_ResourceGroupSettings_NoTriggers_Filters_InLogView() => await T12_Successful_LogicApp_ResourceGroupSettings_NoTriggers_Filters_InLogView(expectedNumberOfLogEvents: 21, workflowUrl: Values.StatefulSuccessfulConsumptionWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulConsumptionWorkflow_LogicApp_ResourceGroupSettings_Action_Filters_InLogView() => await T13_LogicApp_ResourceGroupSettings_Action_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulSuccessfulConsumptionWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulConsumptionWorkflow_LogicApp_ResourceGroupSettings_Action_And_TrackedProperty_Filters_InLogView() => await T15_LogicApp_ResourceGroupSettings_Action_And_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulSuccessfulConsumptionWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulConsumptionWorkflow_LogicApp_ResourceGroupSettings_TrackedProperty_Filters_InLogView() => await T16_LogicApp_ResourceGroupSettings_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 3, workflowUrl: Values.StatefulSuccessfulConsumptionWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulConsumptionWorkflow_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_InLogView() => await T17_Successful_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_InLogView(expectedNumberOfLogEvents: 14, workflowUrl: Values.StatefulSuccessfulConsumptionWorkflowUrl);

    [TestMethod]
    public async Task StatefulSuccessfulConsumptionWorkflow_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView() => await T18_Successful_LogicApp_ResourceGroupSettings_Action_Or_TrackedProperty_Filters_OnlyFirstRepetition_InLogView(expectedNumberOfLogEvents: 8, workflowUrl: Values.StatefulSuccessfulConsumptionWorkflowUrl);
}
