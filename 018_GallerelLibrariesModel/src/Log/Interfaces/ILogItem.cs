/*
 * Minimal contract for every log entity: it reports its item kind and an optional identifier, both
 * through methods rather than properties.
 */
namespace Gallerel.Libraries.Model.Log.Interfaces
{
    using System;
    using Gallerel.Libraries.Model.Log.Types;

    /// <summary>
    /// Interface for log entities
    /// </summary>
    public interface ILogItem
    {
        LogItemTypes GetLogItemType();

        Guid? GetItemId(); // Can not be named just Id as EF then does not work
    }
}
