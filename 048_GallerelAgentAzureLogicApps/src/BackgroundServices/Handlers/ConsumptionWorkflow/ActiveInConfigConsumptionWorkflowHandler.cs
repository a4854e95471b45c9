/*
 * Marks a stored consumption workflow as ActiveInConfig when its resource group and subscription
 * are enabled but Azure did not return it. Records that are already ActiveInConfig or Inactive are
 * left untouched, and nothing is created when no record exists. Inputs outside this case go to the
 * successor.
 */
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ConsumptionWorkflow
{
    public class ActiveInConfigConsumptionWorkflowHandler : ConsumptionWorkflowHandlerBase
    {
        private readonly ILogger<ActiveInConfigConsumptionWorkflowHandler> _logger;

        public ActiveInConfigConsumptionWorkflowHandler(IWorkflowsDataAccess workflowsDataAccess, ILogger<ActiveInConfigConsumptionWorkflowHandler> logger) : base(workflowsDataAccess)
        {
            _logger = logger;
        }

        public override async Task HandleConsumptionWorkflow(ResourceGroupSettings resourceGroupSettings, DbWorkflow dbWorkflow, WorkflowDTO azureWorkflow, DbResourceGroup dbResourceGroup, SubscriptionSettings subscriptionSettings)
        {
            _logger.LogDebug("Start in {className} - HandleConsumptionWorkflow", GetType().Name);

            // The workflow is enabled in config but does not exist in Azure
            bool isEnabled = resourceGroupSettings.Enabled && subscriptionSettings.Enabled;
            if (isEnabled && azureWorkflow == null)
            {
                try
                {
                    // With no stored record and no Azure workflow there is nothing to track, and
                    // the call ends here without reaching the successor.
                    if (dbWorkflow != null)
                    {
                        // For example, a record still marked ActiveInAzure after the workflow
                        // disappeared from Azure is updated, while an Inactive one keeps its
                        // status.
                        bool update = dbWorkflow.InternalStatus != Models.Database.InternalStatus.ActiveInConfig && dbWorkflow.InternalStatus != Models.Database.InternalStatus.Inactive;
                        if (update)
                        {
                            dbWorkflow.InternalStatus = Models.Database.InternalStatus.ActiveInConfig;
                            // The provisioning state is set to the literal "Unknown" because Azure
                            // gave no value to copy.
                            dbWorkflow.ProvisioningState = "Unknown";

                            dbWorkflow = await _workflowsDataAccess.UpdateAsync(dbWorkflow);

                            _logger.LogDebug("Updated workflow with AzureName {dbWorkflowAzureName}", dbWorkflow.AzureName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and rethrown so the failure reaches the caller.
                    _logger.LogCritical(ex, "Error in {ClassName} - HandleConsumptionWorkflow", GetType().Name);
                    throw;
                }
            }
            else
            {
                if (_successor != null)
                {
                    _logger.LogDebug("Passing on to successor from {ClassName}", GetType().Name);
                    await _successor.HandleConsumptionWorkflow(resourceGroupSettings, dbWorkflow, azureWorkflow, dbResourceGroup, subscriptionSettings);
                }
            }
        }
    }
}
