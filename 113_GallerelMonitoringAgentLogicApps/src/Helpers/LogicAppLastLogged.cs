/*
 * Records when the last event was logged for one logic app, identified by subscription, tenant,
 * resource group and name.
 */
using System;

namespace Gallerel.MonitoringAgent.LogicApps.Helpers
{
    public class LogicAppLastLogged
    {
        public string SubscriptionId { get; set; }
        public string TenantId { get; set; }
        public string ResourceGroup { get; set; }
        public string LogicApp { get; set; }
        public DateTime LastLoggedEvent { get; set; }
    }
}
