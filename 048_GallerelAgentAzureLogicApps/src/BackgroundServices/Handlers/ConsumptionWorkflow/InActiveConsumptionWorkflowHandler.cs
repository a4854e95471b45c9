/*
 * Marks a stored consumption workflow Inactive when its resource group or subscription is disabled
 * and Azure did not return it. A record is written only if it is not already Inactive, and a
 * missing record is ignored. Other inputs are forwarded only if a successor was set, and the
 * factory's chain sets none for this handler.
 */
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ConsumptionWorkflow
{
    public class InActiveConsumptionWorkflowHandler : ConsumptionWorkflowHandlerBase
    {
        private readonly ILogger<InActiveConsumptionWorkflowHandler> _logger;

        public InActiveConsumptionWorkflowHandler(IWorkflowsDataAccess workflowsDataAccess, ILogger<InActiveConsumptionWorkflowHandler> logger) : base(workflowsDataAccess)
        {
            _logger = logger;
        }

        public override async Task HandleConsumptionWorkflow(ResourceGroupSettings resourceGroupSettings, DbWorkflow dbWorkflow, WorkflowDTO azureWorkflow, DbResourceGroup dbResourceGroup, SubscriptionSettings subscriptionSettings)
        {
            _logger.LogDebug("Start in {className} - HandleConsumptionWorkflow", GetType().Name);

            // The inactive workflow does not exists in Azure
            bool isEnabled = resourceGroupSettings.Enabled && subscriptionSettings.Enabled;
            // isEnabled is false when either flag is false, so an enabled resource group in a
            // disabled subscription qualifies.
            if (!isEnabled && azureWorkflow == null)
            {
                try
                {
                    if (dbWorkflow != null)
                    {
                        // Records that are already Inactive are skipped, so repeated passes do not
                        // write them again.
                        bool update = dbWorkflow.InternalStatus != Models.Database.InternalStatus.Inactive;
                        if (update)
                        {
                            dbWorkflow.InternalStatus = Models.Database.InternalStatus.Inactive;

                            dbWorkflow = await _workflowsDataAccess.UpdateAsync(dbWorkflow);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogCritical(ex, "Error in {className} - HandleConsumptionWorkflow", GetType().Name);
                    throw;
                }
            }
            else
            {
                // End chain
                if (_successor != null)
                {
                    // In the factory's chain this handler has no successor, so a disabled input
                    // that still exists in Azure stops here unchanged.
                    _logger.LogDebug("Passing on to successor from {className}", GetType().Name);
                    await _successor.HandleConsumptionWorkflow(resourceGroupSettings, dbWorkflow, azureWorkflow, dbResourceGroup, subscriptionSettings);
                }
            }
        }
    }
}
