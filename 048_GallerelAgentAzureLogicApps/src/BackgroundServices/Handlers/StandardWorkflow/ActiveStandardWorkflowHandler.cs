/*
 * Records a Standard Logic App workflow as Active when the settings enable both its resource group
 * and its subscription, and Azure returns the workflow and its website. It is one link of the
 * workflow handler chain, using the workflow data access held by StandardWorkflowHandlerBase, and
 * it forwards every other case to _successor unchanged. Its enabled test is the exact complement
 * of the one in ActiveInAzureStandardWorkflowHandler, so for a workflow and website present in
 * Azure exactly one of the two conditions matches. Writes happen only on a new record or a changed
 * field.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.AzureLogicApps.DataAccess.Data.Abstraction;
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.Settings.ResourceGroup;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

namespace Gallerel.Agent.AzureLogicApps.BackgroundServices.Handlers.StandardWorkflow
{
    /// <summary>
    /// Standard Workflow is found in the Azure and in the settings file and it's marked as Enabled. Initial state is InternalStatus.Active
    /// </summary>
    public class ActiveStandardWorkflowHandler(IWebSitesDataAccess webSitesDataAccess, IWorkflowsDataAccess workflowsDataAccess, ILogger<ActiveStandardWorkflowHandler> logger) : StandardWorkflowHandlerBase(webSitesDataAccess, workflowsDataAccess)
    {
        private readonly ILogger<ActiveStandardWorkflowHandler> _logger = logger;

        public override async Task HandleStandardWorkflow(DbWebSite dbWebsiteInResourceGroup,
                                                          WebSiteDto azureWebsite,
                                                          DbWorkflow dbStandardWorkflowInSite,
                                                          StandardWorkFlowDto azureStandardWorkflow,
                                                          DbResourceGroup dbResourceGroup,
                                                          ResourceGroupSettings resourceGroupSettings,
                                                          SubscriptionSettings subscriptionSettings)
        {
            _logger.LogDebug("Start in {className} - HandleStandardWorkflow", GetType().Name);

            // Both flags must be true. If either one is false, the request is sent to the
            // successor.
            bool isEnabled = resourceGroupSettings.Enabled && subscriptionSettings.Enabled;

            // A workflow missing from Azure, or one whose website Azure lacks, always goes on to
            // the successor, even when enabled.
            if (isEnabled && azureStandardWorkflow != null && azureWebsite != null)
            {
                try
                {
                    bool insert = false;
                    // A new record takes its identity fields (Name, AzureId, AzureName and
                    // WebSiteName) from Azure only here. The update below never touches them, so
                    // an existing record keeps its stored identity.
                    if (dbStandardWorkflowInSite == null)
                    {
                        insert = true;

                        dbStandardWorkflowInSite = new DbWorkflow()
                        {
                            Name = azureStandardWorkflow.Name,
                            ResourceGroup = dbResourceGroup,
                            AzureId = azureStandardWorkflow.Id,
                            AzureName = azureStandardWorkflow.Name.Split('/').Last(),
                            WebSiteName = azureWebsite.Name,
                            Kind = azureStandardWorkflow.Kind,
                        };
                    }

                    // Read once so that the comparison and the stored value agree.
                    var retention = azureStandardWorkflow.RunHistoryRetentionDays;

                    // A record stored earlier as ActiveInAzure, for example while its resource
                    // group was disabled, fails the first test and is rewritten as Active even
                    // when every Azure field is the same. The retention check counts only when
                    // RunHistoryRetentionSupported is true.
                    bool update = dbStandardWorkflowInSite.InternalStatus != InternalStatus.Active ||
                                  !dbStandardWorkflowInSite.State.Compare(azureStandardWorkflow.StandardWorkflowProperties.FlowState, true) ||
                                  !dbStandardWorkflowInSite.AccessEndpoint.Compare("https://" + azureWebsite.Name + ".azurewebsites.net:443/api/" + azureStandardWorkflow.Name.Split('/').Last(), true) ||
                                  !dbStandardWorkflowInSite.ProvisioningState.Compare(azureStandardWorkflow.StandardWorkflowProperties.FlowState, true) ||
                                  !dbStandardWorkflowInSite.Location.Compare(azureStandardWorkflow.Location, true) ||
                                  !dbStandardWorkflowInSite.Kind.Compare(azureStandardWorkflow.Kind, true) ||
                                  (_workflowsDataAccess.RunHistoryRetentionSupported && dbStandardWorkflowInSite.RunHistoryRetentionDays != retention);

                    if (insert || update)
                    {
                        // All tracked fields are overwritten together, including retention, even
                        // when its comparison was skipped.
                        dbStandardWorkflowInSite.State = azureStandardWorkflow.StandardWorkflowProperties.FlowState;
                        dbStandardWorkflowInSite.AccessEndpoint = "https://" + azureWebsite.Name + ".azurewebsites.net:443/api/" + azureStandardWorkflow.Name.Split('/').Last();
                        dbStandardWorkflowInSite.ProvisioningState = azureStandardWorkflow.StandardWorkflowProperties.FlowState;
                        dbStandardWorkflowInSite.Location = azureStandardWorkflow.Location;
                        dbStandardWorkflowInSite.InternalStatus = InternalStatus.Active;
                        dbStandardWorkflowInSite.Kind = azureStandardWorkflow.Kind;
                        dbStandardWorkflowInSite.RunHistoryRetentionDays = retention;

                        if (insert)
                        {
                            // The returned record replaces the local one, which here serves only
                            // the log line.
                            dbStandardWorkflowInSite = await _workflowsDataAccess.InsertAsync(dbStandardWorkflowInSite);
                            _logger.LogDebug("Inserted new Standard Workflow with {azureName}", dbStandardWorkflowInSite.AzureName);
                        }
                        else if (update)
                        {
                            dbStandardWorkflowInSite = await _workflowsDataAccess.UpdateAsync(dbStandardWorkflowInSite);
                            _logger.LogDebug("Updated Standard Workflow with {azureName}", dbStandardWorkflowInSite.AzureName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogCritical(ex, "Error in {className} - HandleStandardWorkflow", GetType().Name);

                    // Rethrown after logging so the failure reaches the caller.
                    throw;
                }
            }
            else
            {
                // With no successor, a case that no handler matched ends here without a write.
                if (_successor != null)
                {
                    _logger.LogDebug("Passing on to successor from {className} - HandleStandardWorkflow. DbWebSite: {dbWebsiteInResourceGroup}, azureWebsite: {azureWebsite}, dbStandardWorkflow: {dbStandardWorkflowInSite}, azureStandardWorkflow: {azureStandardWorkflow} ",
                        GetType().Name,
                        dbWebsiteInResourceGroup?.Name, azureWebsite?.Name, dbStandardWorkflowInSite?.AzureName, azureStandardWorkflow?.Name);

                    await _successor.HandleStandardWorkflow(dbWebsiteInResourceGroup, azureWebsite, dbStandardWorkflowInSite, azureStandardWorkflow, dbResourceGroup, resourceGroupSettings, subscriptionSettings);
                }
            }
        }
    }
}
