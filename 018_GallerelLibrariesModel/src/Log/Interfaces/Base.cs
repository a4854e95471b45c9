/*
 * Abstract base classes for log items: creator audit fields, optional change audit fields and a
 * Timestamp byte array, with subclasses supplying the id and item type.
 */
using System;

namespace Gallerel.Libraries.Model.Log.Interfaces;

[Serializable]
public abstract class LogCreatedItem : ILogCreatedItem
{
	public string CreatedBy { get; set; }

	public DateTimeOffset Created { get; set; }

	public byte[] Timestamp { get; set; }

	public abstract Guid? GetItemId();

	public abstract Types.LogItemTypes GetLogItemType();
}

[Serializable]
public abstract class LogCreatedChangedItem : LogCreatedItem, ILogCreatedChangedItem
{
	public string ChangedBy { get; set; }

	public DateTimeOffset Changed { get; set; }
}
