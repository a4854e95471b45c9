/*
 * Keeps the stored record of a consumption workflow in step with Azure when its resource group and
 * subscription are both enabled and Azure returned the workflow. It creates a record when none was
 * passed. Otherwise it rewrites the tracked fields only when one of them, or the internal status,
 * differs, and saves through the shared data access. Any other input goes unchanged to the
 * successor set through SetSuccessor.
 */
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.ConsumptionWorkflow
{
    public class ActiveInAzureConsumptionWorkflowHandler : ConsumptionWorkflowHandlerBase
    {
        private readonly ILogger<ActiveInAzureConsumptionWorkflowHandler> _logger;

        public ActiveInAzureConsumptionWorkflowHandler(IWorkflowsDataAccess workflowsDataAccess, ILogger<ActiveInAzureConsumptionWorkflowHandler> logger) : base(workflowsDataAccess)
        {
            _logger = logger;
        }

        public override async Task HandleConsumptionWorkflow(ResourceGroupSettings resourceGroupSettings, DbWorkflow dbWorkflow, WorkflowDTO azureWorkflow, DbResourceGroup dbResourceGroup, SubscriptionSettings subscriptionSettings)
        {
            _logger.LogDebug("Start in {className} - HandleConsumptionWorkflow", GetType().Name);

            // Check for consumption workflows in Azure that are active.
            bool isEnabled = resourceGroupSettings.Enabled && subscriptionSettings.Enabled;
            // Both settings flags must be true and Azure must have returned the workflow; a null
            // azureWorkflow or a disabled group or subscription goes straight to the successor
            // branch.
            if (isEnabled && azureWorkflow != null)
            {
                try
                {

                    bool insert = dbWorkflow == null;
                    if (insert)
                    {
                        // A new record takes its id, name and creation time from Azure and is tied
                        // to the given resource group. The remaining fields are filled in below,
                        // on the same path as an update.
                        dbWorkflow = new()
                        {
                            AzureId = azureWorkflow.Id,
                            AzureName = azureWorkflow.Name,
                            Name = azureWorkflow.Name,
                            AzureCreatedTime = azureWorkflow.Properties.CreatedTime,
                            ResourceGroup = dbResourceGroup
                        };
                    }

                    // Each tracked field is checked against the Azure value through the Compare
                    // extension, and any difference, or a status other than ActiveInAzure, forces
                    // a write. For example, a stored State "Enabled" against Azure "Disabled"
                    // makes update true. A fresh record also reaches this check, with the fields
                    // its initializer did not set.
                    bool update = !dbWorkflow.State.Compare(azureWorkflow.Properties.State, true)
                        || !dbWorkflow.Version.Compare(azureWorkflow.Properties.Version, true)
                        || !dbWorkflow.AccessEndpoint.Compare(azureWorkflow.Properties.AccessEndpoint, true)
                        || !dbWorkflow.ProvisioningState.Compare(azureWorkflow.Properties.ProvisioningState, true)
                        || !dbWorkflow.Location.Compare(azureWorkflow.Location, true)
                        || dbWorkflow?.InternalStatus != Models.Database.InternalStatus.ActiveInAzure;
                    if (insert || update)
                    {
                        // AzureChangedTime is copied on every write but is not part of the change
                        // check, so a changed time alone does not cause a write.
                        dbWorkflow.AzureChangedTime = azureWorkflow.Properties.ChangedTime;
                        dbWorkflow.State = azureWorkflow.Properties.State;
                        dbWorkflow.Version = azureWorkflow.Properties.Version;
                        dbWorkflow.AccessEndpoint = azureWorkflow.Properties.AccessEndpoint;
                        dbWorkflow.ProvisioningState = azureWorkflow.Properties.ProvisioningState;
                        dbWorkflow.Location = azureWorkflow.Location;
                        dbWorkflow.InternalStatus = InternalStatus.ActiveInAzure;

                        if (insert)
                        {
                            // The returned record replaces the local reference, so the log line
                            // reports what the data access returned.
                            dbWorkflow = await _workflowsDataAccess.InsertAsync(dbWorkflow);
                            _logger.LogDebug("Inserted new workflow with AzureName {dbWorkflowAzureName}", dbWorkflow.AzureName);
                        }
                        else if (update)
                        {
                            dbWorkflow = await _workflowsDataAccess.UpdateAsync(dbWorkflow);
                            _logger.LogDebug("Updated workflow with AzureName {dbWorkflowAzureName}", dbWorkflow.AzureName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and rethrown, so the caller sees the failure and no
                    // successor is called.
                    _logger.LogCritical(ex, "Error in {ClassName} - HandleConsumptionWorkflow", GetType().Name);
                    throw;
                }

            }
            else
            {
                if (_successor != null)
                {
                    _logger.LogDebug("Passing on to successor from {ClassName} - HandleConsumptionWorkflow", GetType().Name);
                    await _successor.HandleConsumptionWorkflow(resourceGroupSettings, dbWorkflow, azureWorkflow, dbResourceGroup, subscriptionSettings);
                }
            }
        }

    }
}
