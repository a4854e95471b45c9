/*
 * Records a web site that refers to its subscription and resource group by Guid keys, with its
 * state, location and an enabled flag.
 */
using System;

using Gallerel.Agent.AzureLogicApps.Models.Database.Base;

namespace Gallerel.Agent.AzureLogicApps.Models.Database;

public class DbWebSite : DbAzureItem<string>
{
    public Guid WebSiteId { get; set; }
    public Guid SubscriptionId { get; set; }
    public Guid ResourceGroupId { get; set; }
    public string Name { get; set; }
    public string State { get; set; }
    public string Location { get; set; }
    public bool Enabled { get; set; }

    /// <summary>
    /// Returns AzureName unless it is null or whitespace, in which case Name is returned.
    /// </summary>
    internal string GetName() => !string.IsNullOrWhiteSpace(this.AzureName) ? this.AzureName : this.Name;
}
