/*
 * Describes a stored resource group with a string Azure id, name, location, provisioning state and
 * owning subscription; new instances start with logging enabled.
 */
using System;

using Gallerel.Agent.AzureLogicApps.Models.Database.Base;
using Gallerel.Contracts.Agent.Source;

namespace Gallerel.Agent.AzureLogicApps.Models.Database;

public class DbResourceGroup : DbAzureItem<string>
{
    public DbResourceGroup()
    {
        EnableLogging = true;
    }

    public Guid ResourceGroupId { get; set; }

    public string Name { get; set; }
    public string Location { get; set; }
    public string ProvisioningState { get; set; }
    public DbSubscription Subscription { get; set; }
    public bool EnableLogging { get; set; }

    /// <summary>
    /// Returns AzureName when it has non-whitespace text, and otherwise falls back to Name.
    /// </summary>
    internal string GetName() => !string.IsNullOrWhiteSpace(this.AzureName) ? this.AzureName : this.Name;
}
