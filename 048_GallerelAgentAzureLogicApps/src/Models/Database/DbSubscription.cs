/*
 * Stores a subscription keyed by a Guid Azure id with its display name; the debugger shows
 * SubscriptionId.
 */
using System;
using System.Diagnostics;

using Gallerel.Agent.AzureLogicApps.Models.Database.Base;

namespace Gallerel.Agent.AzureLogicApps.Models.Database;

[DebuggerDisplay("{SubscriptionId}")]
public class DbSubscription : DbAzureItem<Guid>
{
    public Guid SubscriptionId { get; set; }
    public string DisplayName { get; set; }
}
