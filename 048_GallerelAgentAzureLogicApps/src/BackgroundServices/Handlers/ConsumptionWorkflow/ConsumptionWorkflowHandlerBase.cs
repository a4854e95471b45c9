/*
 * Holds what every consumption workflow handler shares: the workflow data access and a link to the
 * next handler. Each handler either acts on the input or forwards the same arguments to its
 * successor.
 */
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ConsumptionWorkflow
{
    public abstract class ConsumptionWorkflowHandlerBase
    {
        /// <summary>
        /// Stays null until SetSuccessor runs, and a later call replaces it. Handlers check it for
        /// null before forwarding.
        /// </summary>
        protected ConsumptionWorkflowHandlerBase _successor;

        protected readonly IWorkflowsDataAccess _workflowsDataAccess;

        public ConsumptionWorkflowHandlerBase(IWorkflowsDataAccess workflowsDataAccess)
        {
            _workflowsDataAccess = workflowsDataAccess;
        }
        public void SetSuccessor(ConsumptionWorkflowHandlerBase successor)
        {
            _successor = successor;
        }

        public abstract Task HandleConsumptionWorkflow(ResourceGroupSettings resourceGroupSettings, DbWorkflow dbWorkflow, WorkflowDTO azureWorkflow, DbResourceGroup dbResourceGroup, SubscriptionSettings subscriptionSettings);

    }
}
