/*
 * Opens the agent database through one of five table-specific data-access classes, all built from
 * the same connection string. Each method creates a new data-access object, checks its CanConnect
 * property, and throws a plain Exception if the check fails. Callers therefore get either an
 * object whose connection check passed or an exception, never null.
 */
using Gallerel.Libraries.Service;
using Gallerel.Agent.AzureLogicApps.DAL.Data;
using System;

namespace Gallerel.Agent.AzureLogicApps.Helpers
{
    public static class DataAccessHelper
    {
        /// <summary>
        /// The same construct, check and return pattern repeats in every method below, with only
        /// the data-access type changing.
        /// </summary>
        public static SubscriptionsDataAccess TryGetSubscriptionDataAccess(string monitorAgentConnectionString)
        {
            var dataAccess = new SubscriptionsDataAccess(monitorAgentConnectionString);
            // Checking here makes a connection failure show up when the object is requested,
            // before any query is run through it.
            if (!dataAccess.CanConnect)
            {
                throw new Exception("There is a problem to connect with the Agent database ");
            }

            return dataAccess;
        }

        public static ResourceGroupsDataAccess TryGetResourceGroupDataAccess(string monitorAgentConnectionString)
        {
            var dataAccess = new ResourceGroupsDataAccess(monitorAgentConnectionString);
            if (!dataAccess.CanConnect)
            {
                throw new Exception("There is a problem to connect with the Agent database ");
            }

            return dataAccess;
        }

        public static WebSitesDataAccess TryGetWebSiteDataAccess(string monitorAgentConnectionString)
        {
            var dataAccess = new WebSitesDataAccess(monitorAgentConnectionString);
            if (!dataAccess.CanConnect)
            {
                throw new Exception("There is a problem to connect with the Agent database ");
            }

            return dataAccess;
        }

        public static WorkflowsDataAccess TryGetWorkflowDataAccess(string monitorAgentConnectionString)
        {
            var dataAccess = new WorkflowsDataAccess(monitorAgentConnectionString);
            if (!dataAccess.CanConnect)
            {
                throw new Exception("There is a problem to connect with the agent database");
            }

            return dataAccess;
        }

        /// <summary>
        /// Unlike the other four methods, this one is internal, so only code in this assembly can
        /// call it.
        /// </summary>
        internal static WorkflowRunsDataAccess TryGetWorkflowRunsDataAccess(string monitorAgentConnectionString)
        {
            var dataAccess = new WorkflowRunsDataAccess(monitorAgentConnectionString);
            if (!dataAccess.CanConnect)
            {
                throw new Exception("There is a problem to connect with the agent database");
            }

            return dataAccess;
        }
    }
}
