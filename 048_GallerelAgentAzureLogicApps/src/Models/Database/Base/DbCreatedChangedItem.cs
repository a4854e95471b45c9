using System;

using Gallerel.Agent.AzureLogicApps.Models.Database.Base.Interfaces;

namespace Gallerel.Agent.AzureLogicApps.Models.Database.Base;
/// <summary>
/// Contains a generic Item
/// </summary>
public abstract class DbCreatedChangedItem : IDbCreatedChangedItem
{
    /// <summary>
    /// Represents the user that created the record
    /// </summary>
    public string CreatedBy { get; set; }

    /// <summary>
    /// Represents the time that the record was created
    /// </summary>
    public DateTimeOffset Created { get; set; }

    /// <summary>
    /// Represents the user that modified the record
    /// </summary>
    public string ChangedBy { get; set; }

    /// <summary>
    /// Represents the time that the record was last modified
    /// </summary>
    public DateTimeOffset Changed { get; set; }
}
