/*
 * Configuration table row keyed by a Guid, with audit columns inherited from
 * CreatedChangedColumns.
 */
namespace Gallerel.Agent.Azure.Models.Database
{
    using Gallerel.Agent.AzureLogicApps.Models.Database.Base;

    using System;

    public class ConfigurationTableEntry : CreatedChangedColumns
    {
        public Guid ConfigurationId { get; set; }
        public string DisplayName { get; set; }
    }
}
