/*
 * Holds the category display names used for Logic Apps, failed runs, connectors, subscriptions,
 * resource groups and log configuration.
 */
namespace Gallerel.Agent.AzureLogicApps.Models;

public static class AzureLogicAppCategoryNames
{
    public const string LOGICAPP = "Logic App";
    public const string LOGICAPPFAILEDRUNS = "Failed Runs";
    public const string LOGICAPPCONNECTORS = "Logic App - Connectors";
    public const string AZURESUBSCRIPTION = "Azure Subscription";
    public const string AZURERESOURCEGROUP = "Resource Group";
    public const string LOGCONFIGURATION = "Log Configuration";

}
