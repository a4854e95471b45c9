/*
 * Storage record of the last logged event time for one Logic App, identified by subscription,
 * tenant, resource group and app name.
 */
using System;

namespace Gallerel.Agent.LogicApps.Models.Storage.LogStatus
{
    public class LogicAppLastLoggedStorage
    {
        public string SubscriptionId { get; set; }

        public string TenantId { get; set; }

        public string ResourceGroup { get; set; }

        public string LogicApp { get; set; }

        public DateTime LastLoggedEvent { get; set; }

        public LogicAppLastLoggedStorage()
        {

        }
    }
}
