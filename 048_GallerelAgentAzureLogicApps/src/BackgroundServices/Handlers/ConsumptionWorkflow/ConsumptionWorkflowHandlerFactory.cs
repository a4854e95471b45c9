/*
 * Wires four consumption workflow handlers into one chain in a fixed order and hands out its head.
 * The first two handlers cover every enabled input, with or without an Azure workflow. Only
 * disabled inputs reach the third handler and then the last one, which gets no successor.
 */
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.StandardWorkflow;
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Subscription;
using Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.Website;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ConsumptionWorkflow
{
    public interface IConsumptionWorkflowHandlerFactory
    {
        ConsumptionWorkflowHandlerBase Get();
    }

    public class ConsumptionWorkflowHandlerFactory : IConsumptionWorkflowHandlerFactory
    {
        private readonly ConsumptionWorkflowHandlerBase _chain;
        public ConsumptionWorkflowHandlerFactory(ActiveInAzureConsumptionWorkflowHandler activeInAzureWorkflowHandler, ActiveInConfigConsumptionWorkflowHandler activeInConfigWorkflowHandler, ActiveConsumptionWorkflowHandler activeWorkflowHandler, InActiveConsumptionWorkflowHandler inActiveInConfigWorkflowHandler)
        {
            activeInAzureWorkflowHandler.SetSuccessor(activeInConfigWorkflowHandler);
            activeInConfigWorkflowHandler.SetSuccessor(activeWorkflowHandler);
            activeWorkflowHandler.SetSuccessor(inActiveInConfigWorkflowHandler);
            _chain = activeInAzureWorkflowHandler;
        }

        /// <summary>
        /// Each call returns the same head, so all callers share one set of successor links.
        /// </summary>
        public ConsumptionWorkflowHandlerBase Get() => _chain;
    }
}
