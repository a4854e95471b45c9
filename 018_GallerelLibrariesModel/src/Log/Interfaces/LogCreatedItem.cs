/*
 * Abstract serializable root for log items: every derived type must report an optional Guid
 * identifier and its LogItemTypes kind, and all share creation audit fields and a byte-array
 * Timestamp.
 */
using System;
using Gallerel.Libraries.Model.Log.Types;

namespace Gallerel.Libraries.Model.Log.Interfaces;

[Serializable]
public abstract class LogCreatedItem : ILogCreatedItem
{
    /// <summary>
    /// Returns Guid?, so a derived item may answer null instead of an identifier.
    /// </summary>
    public abstract Guid? GetItemId();

    /// <summary>
    /// Gets the type of the log item.
    /// </summary>
    /// <returns>
    /// Type of the item as enum.
    /// </returns>
    public abstract LogItemTypes GetLogItemType();

    /// <summary>
    /// Who created the entity in UPN format.
    /// </summary>
    public string CreatedBy { get; set; }

    /// <summary>
    /// Date for creation.
    /// </summary>
    public DateTimeOffset Created { get; set; }

    /// <summary>
    /// Gets or sets the timestamp.
    /// </summary>
    /// <value>
    /// The timestamp.
    /// </value>
    public byte[] Timestamp { get; set; }
}
