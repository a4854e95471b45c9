/*
 * Defines constant category name strings for Logic Apps, their runs and connectors, and Azure
 * subscriptions.
 */
namespace Gallerel.Agent.LogicApps.Models
{
    public static class LogicAppCategoryNames
    {
        public const string LOGICAPP = "Logic App";
        public const string LOGICAPPRUNS = "Logic App - Runs";
        public const string LOGICAPPCONNECTORS = "Logic App - Connectors";
        public const string AZURESUBSCRIPTION = "Azure Subscription";
    }
}
