/*
 * Abstract serializable base that adds last-changed-by and last-change-date audit fields to the
 * creation fields inherited from LogCreatedItem.
 */
using System;

namespace Gallerel.Libraries.Model.Log.Interfaces;

[Serializable]
public abstract class LogCreatedChangedItem : LogCreatedItem, ILogCreatedChangedItem
{
    /// <summary>
    /// Who changed the entity last time in UPN format.
    /// </summary>
    public string ChangedBy { get; set; }

    /// <summary>
    /// Date for last change.
    /// </summary>
    public DateTimeOffset Changed { get; set; }
}
