using Gallerel.Libraries.Model.Log.Types;
using System;

namespace Gallerel.Libraries.Model.Log.Interfaces;

/// <summary>
/// The id is nullable, so callers must handle items without one.
/// </summary>
public interface ILogItem
{
	/// <summary>
	/// Gets the type of the log item.
	/// </summary>
	LogItemTypes GetLogItemType();

	/// <summary>
	/// Gets the item id.
	/// </summary>
	Guid? GetItemId();

}
