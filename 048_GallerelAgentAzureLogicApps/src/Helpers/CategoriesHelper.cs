/*
 * Supplies the fixed set of categories this agent reports under, built as a new list on each call.
 * Each entry pairs an identifier from AzureLogicAppCategories with a display name and an empty
 * description.
 */
using Gallerel.Libraries.Api;
using Gallerel.Agent.AzureLogicApps.Models;
using System.Collections.Generic;

namespace Gallerel.Agent.AzureLogicApps.Helpers
{

    public static class CategoriesHelper
    {
        /// <summary>
        /// Returns five categories in a fixed order: subscription, resource group, Logic App, runs
        /// and log configuration. Callers get their own list, so changing it does not affect later
        /// calls.
        /// </summary>
        internal static List<Gallerel.Libraries.Contracts.DataContracts.Category> CreateCategories()
        {
            return new List<Gallerel.Libraries.Contracts.DataContracts.Category> {
                new Gallerel.Libraries.Contracts.DataContracts.Category {
                    CategoryId = AzureLogicAppCategories.AzureSubscription,
                    Name = "Azure Subscription",
                    Description = ""
                },
                new Gallerel.Libraries.Contracts.DataContracts.Category {
                    CategoryId = AzureLogicAppCategories.AzureResourceGroup,
                    Name = "Resource Group",
                    Description = ""
                },
                new Gallerel.Libraries.Contracts.DataContracts.Category {
                    CategoryId = AzureLogicAppCategories.LogicApp,
                    Name = "Logic App",
                    Description = ""
                },
                new Gallerel.Libraries.Contracts.DataContracts.Category {
                    CategoryId = AzureLogicAppCategories.LogicAppRuns,
                    Name = "Failed Runs",
                    Description = ""
                },
                new Gallerel.Libraries.Contracts.DataContracts.Category {
                    CategoryId = AzureLogicAppCategories.LogConfiguration,
                    Name = "Log Configuration",
                    Description = ""
                }
            };
        }
    }
}
