/*
 * Subscription table row pairing its own Guid key and name with the Azure subscription's id and
 * name.
 */
namespace Gallerel.Agent.Azure.Models.Database
{
    using Gallerel.Agent.AzureLogicApps.Models.Database.Base;

    using System;

    public class SubscriptionTableEntry : CreatedChangedColumns
    {
        public Guid SubscriptionId { get; set; }
        public string DisplayName { get; set; }

        public Guid AzureSubscriptionId { get; set; }
        public string AzureName { get; set; }

        public string Id { get; set; }
    }
}
